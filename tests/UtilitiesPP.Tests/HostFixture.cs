using System;
using System.IO;
using Example;
using Mafi;
using UnityEngine;
using Xunit;

// The mod keeps per-process state (Harmony patches, static settings), so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UtilitiesPP.Tests
{
    /// <summary>
    /// Starts the program as the example does: a fresh settings folder, the stand-in engine reset, the mod loaded
    /// through its entry class for a save. Run sends typed commands and returns what they printed.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        protected readonly StringWriter Out = new StringWriter();
        protected readonly Host Host;
        protected readonly string SettingsDir;

        protected HostTest()
        {
            SettingsDir = Path.Combine(Path.GetTempPath(), "upp-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(SettingsDir);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", SettingsDir);
            AppDomain.CurrentDomain.SetData("CyleRio_Overlord_ExtraSize", null);
            EngineLoop.Reset();
            GameVersion.Version = new VersionSlim(0, 8, 5);
            Host = new Host(Out);
            Host.Load("TestSave");
        }

        protected string Run(params string[] commands)
        {
            Out.GetStringBuilder().Clear();
            foreach (string c in commands) Host.Execute(c);
            return Out.ToString();
        }

        public virtual void Dispose()
        {
            Host.Dispose();
            try { Directory.Delete(SettingsDir, true); } catch (IOException) { }
        }
    }
}
