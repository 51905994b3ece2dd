using System;
using System.Reflection;

namespace Example
{
    /// <summary>
    /// The host's part: loads the mod for a save, then runs one command a line from standard input.
    /// Options: --save NAME, --with-keybinds, --with-boost, --with-designer-toolkit, --with-cheatpp (its Instant Build on),
    /// --overlord-owner MODID (another mod claimed the Overlord keybind first),
    /// --game-version X.Y.Z (the game's version, read by the mod once per process).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string save = "MySave";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--save" && i + 1 < args.Length) save = args[++i];
                // The other mods are found by type name in the loaded assemblies, so loading them is the switch.
                else if (args[i] == "--with-keybinds") Assembly.Load("KeybindFramework");
                else if (args[i] == "--with-boost") Assembly.Load("BoostPP");
                else if (args[i] == "--with-designer-toolkit") Assembly.Load("DesignerToolkit");
                // The player had switched Cheat++'s Instant Build on.
                else if (args[i] == "--with-cheatpp") Assembly.Load("CheatPP").GetType("CheatPP.CheatPPMod").GetProperty("InstantBuild").SetValue(null, true);
                else if (args[i] == "--game-version" && i + 1 < args.Length)
                {
                    int[] v = Array.ConvertAll(args[++i].Split('.'), int.Parse);
                    Mafi.GameVersion.Version = new Mafi.VersionSlim(v[0], v[1], v[2]);
                }
                else if (args[i] == "--overlord-owner" && i + 1 < args.Length) CyleRio.Overlord.OverlordHub.ClaimKeybindOwner(args[++i]);
            }
            var host = new Host(Console.Out);
            host.Load(save);
            Console.WriteLine("Type 'help' for the commands.");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit") break;
                host.Execute(line);
            }
            return 0;
        }
    }
}
