// Stands in for the script host: creates the script as the host does, runs its frames of 1/60 s,
// hands it keys and stops it at the end, on the game stand-in in stubs/. Commands, one a line, come
// from standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using Control = GTA.Control;

static class Program
{
    private static readonly Dictionary<Keys, Control> MenuControls = new Dictionary<Keys, Control>
    {
        { Keys.Up, Control.FrontendUp },
        { Keys.Down, Control.FrontendDown },
        { Keys.Enter, Control.FrontendAccept },
        { Keys.Escape, Control.FrontendCancel }
    };

    private static void Main()
    {
        // The script saves its settings in the game folder's scripts/ folder.
        Directory.CreateDirectory("scripts");
        var script = new Hunger_ThirstV();
        // World.Blips starts empty and nothing else adds to it, so any blip listed here was
        // created while the script was being constructed.
        foreach (Blip blip in World.Blips)
            Console.WriteLine($"blip: {blip.Name}, {blip.Sprite}, {blip.Color}, at {blip.Position}");

        Ped player = Game.Player.Character;
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string command = words.Length > 0 ? words[0] : "";
            var pressed = new Control[0];
            int frames = 1;
            switch (command)
            {
                // An empty line still runs one frame with no control held.
                case "":
                    break;
                case "wait":
                    // Seconds to frames: wait 1.5 gives Math.Round(90) = 90 frames of 1/60 s, and
                    // wait 0 gives none.
                    frames = (int)Math.Round(Number(words[1]) * 60);
                    break;
                case "money":
                    Game.Player.Money = (int)Number(words[1]);
                    break;
                case "hour":
                    World.ClockHours = (int)Number(words[1]);
                    break;
                case "health":
                    player.Health = (int)Number(words[1]);
                    break;
                case "goto":
                    player.Position = new Vector3(Number(words[1]), Number(words[2]), Number(words[3]));
                    break;
                case "run":
                case "swim":
                case "walk":
                    // Each of the three commands sets both states, so walk clears running and
                    // swimming; IsSprinting is never changed here.
                    player.IsRunning = command == "run";
                    player.IsSwimming = player.IsInWater = command == "swim";
                    break;
                default:
                    if (!Enum.TryParse(command, out Keys key))
                    {
                        Console.WriteLine($"unknown command: {line}");
                        // Skipping the rest of the loop means an unknown command runs no frame and
                        // prints no screen lines.
                        continue;
                    }
                    script.PressKey(key);
                    if (MenuControls.TryGetValue(key, out Control control))
                        pressed = new[] { control };
                    break;
            }

            for (int i = 0; i < frames; i++)
                script.RunFrame(1f / 60, pressed);
            // RunFrame clears Screen.Lines first, so only the last frame's drawing is printed:
            // after wait 2, that is the 120th frame's.
            foreach (string drawn in GTA.UI.Screen.Lines)
                Console.WriteLine(drawn);
        }
        script.Abort();
        Console.WriteLine($"script stopped: {World.Blips.Count} blips left");
    }

    private static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);
}
