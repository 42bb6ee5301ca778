// A plain stand-in for the game and its script host (ScriptHookVDotNet v3), not the real thing: a world
// of static state that lets the script run off the game. The host sets that state, runs the frames and
// hands keys down; what a frame draws is kept as text lines in GTA.UI.Screen.Lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using GTA.Math;
using Screen = GTA.UI.Screen;

namespace GTA
{
    public abstract class Script
    {
        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;
        public event EventHandler Aborted;

        // The host's part: one frame of the given length, with the controls held down during it.
        public void RunFrame(float seconds, params Control[] pressed)
        {
            Screen.Lines.Clear();
            Game.Disabled.Clear();
            Game.Pressed = pressed;
            Game.LastFrameTime = seconds;
            Tick?.Invoke(this, EventArgs.Empty);
        }

        // The host's part: one key goes down.
        public void PressKey(Keys key) => KeyDown?.Invoke(this, new KeyEventArgs(key));

        // The host's part: the script is stopped, as when scripts are reloaded.
        public void Abort() => Aborted?.Invoke(this, EventArgs.Empty);
    }

    public static class Game
    {
        internal static Control[] Pressed = new Control[0];
        internal static readonly HashSet<Control> Disabled = new HashSet<Control>();

        public static float LastFrameTime { get; internal set; }
        public static Player Player { get; set; } = new Player();

        /// <summary>
        /// A control counts as just pressed on every frame it is in the pressed list, not only on
        /// the frame it goes down as in the game. A control disabled this frame reads false, as the
        /// game's IS_CONTROL_JUST_PRESSED does.
        /// </summary>
        public static bool IsControlJustPressed(Control control) => Array.IndexOf(Pressed, control) >= 0 && !Disabled.Contains(control);
    }

    public class Player
    {
        public Ped Character { get; } = new Ped();
        public int Money { get; set; }
    }

    public class Ped
    {
        public Vector3 Position { get; set; }
        public int Health { get; set; } = 200;
        public bool IsDead => Health <= 0;
        public bool IsRunning { get; set; }
        public bool IsSprinting { get; set; }
        public bool IsSwimming { get; set; }
        public bool IsInWater { get; set; }

        public void ApplyDamage(int amount) => Health -= amount;
    }

    public static class World
    {
        public static int ClockHours { get; set; }
        public static readonly List<Blip> Blips = new List<Blip>();

        public static Blip CreateBlip(Vector3 position)
        {
            var blip = new Blip { Position = position };
            Blips.Add(blip);
            return blip;
        }
    }

    public class Blip
    {
        public Vector3 Position { get; set; }
        public BlipSprite Sprite { get; set; }
        public BlipColor Color { get; set; }
        public string Name { get; set; }

        public void Delete() => World.Blips.Remove(this);
    }

    public enum BlipSprite { Standard, Store }
    public enum BlipColor { White, Green }
    public enum Control { Context, FrontendUp, FrontendDown, FrontendAccept, FrontendCancel }
}

namespace GTA.Math
{
    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public float DistanceTo(Vector3 other) => (float)System.Math.Sqrt((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y) + (Z - other.Z) * (Z - other.Z));

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}", X, Y, Z);
    }
}

namespace GTA.Native
{
    public enum Hash
    {
        GET_CLOCK_HOURS, DRAW_RECT, BEGIN_TEXT_COMMAND_DISPLAY_HELP, ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME,
        END_TEXT_COMMAND_DISPLAY_HELP, DISPLAY_HELP_TEXT_THIS_FRAME, DISABLE_CONTROL_ACTION
    }

    public static class Function
    {
        private static string help;

        /// <summary>
        /// Only GET_CLOCK_HOURS gets an answer, taken from World.ClockHours; any other native
        /// throws here, where the game would run it.
        /// </summary>
        public static T Call<T>(Hash hash, params object[] args) =>
            hash == Hash.GET_CLOCK_HOURS ? (T)(object)World.ClockHours : throw new NotSupportedException(hash.ToString());

        public static void Call(Hash hash, params object[] args)
        {
            switch (hash)
            {
                case Hash.DRAW_RECT:
                    Screen.Lines.Add(string.Format(CultureInfo.InvariantCulture, "rect at {0}, {1} size {2} x {3} colour {4}, {5}, {6}, {7}", args));
                    break;
                case Hash.BEGIN_TEXT_COMMAND_DISPLAY_HELP:
                    help = "help: ";
                    break;
                case Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME:
                    help += args[0];
                    break;
                case Hash.END_TEXT_COMMAND_DISPLAY_HELP:
                case Hash.DISPLAY_HELP_TEXT_THIS_FRAME:
                    if (!Screen.Lines.Contains(help))
                        Screen.Lines.Add(help);
                    break;
                case Hash.DISABLE_CONTROL_ACTION:
                    // Only args[1], the control, is read; the pad index and any further argument
                    // are ignored, and the set is cleared at the start of each frame.
                    Game.Disabled.Add((Control)args[1]);
                    break;
            }
        }
    }
}

namespace GTA.UI
{
    public static class Notification
    {
        public static void Show(string message) => Console.WriteLine("notification: " + message);
    }

    public static class Screen
    {
        // What this frame drew: rectangles, help text and the visible menus.
        public static readonly List<string> Lines = new List<string>();
    }
}
