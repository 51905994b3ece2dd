using System;
using System.Diagnostics;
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
        // One settings folder for the process, emptied before each test: the mod reads some paths once per process.
        protected static readonly string SettingsDir = Path.Combine(Path.GetTempPath(), "upp-tests-" + Guid.NewGuid().ToString("N"));

        protected HostTest()
        {
            if (Directory.Exists(SettingsDir)) Directory.Delete(SettingsDir, true);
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

        // Runs the example program as a child process, for what can't be undone in this one (another mod loaded,
        // the game version read once per process).
        protected string RunExample(string options, params string[] commands)
        {
            var psi = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "example.dll") + "\" " + options)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            psi.Environment["XDG_CONFIG_HOME"] = SettingsDir;
            using var p = Process.Start(psi);
            p.StandardInput.Write(string.Join("\n", commands) + "\nquit\n");
            p.StandardInput.Close();
            string output = p.StandardOutput.ReadToEnd();
            Assert.True(p.WaitForExit(60000));
            Assert.Equal(0, p.ExitCode);
            return output;
        }

        public virtual void Dispose()
        {
            Host.Dispose();
        }
    }
}
