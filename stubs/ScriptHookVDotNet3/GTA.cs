// A plain stand-in for the game and its script host (namespaces GTA and GTA.Math): only the members
// that src/ and the LemonUI replacement call, written from those callers. Props and weather changes
// print one line each, so a run can be read.
using System;
using System.Globalization;
using System.Windows.Forms;

namespace GTA
{
    public abstract class Script
    {
        public event EventHandler Tick;
        public event KeyEventHandler KeyUp;

        // Models load as soon as they are requested here, so there is never anything to wait for.
        public static void Yield()
        {
        }

        internal void RaiseTick() => Tick?.Invoke(this, EventArgs.Empty);

        internal void RaiseKeyUp(Keys key) => KeyUp?.Invoke(this, new KeyEventArgs(key));
    }

    /// <summary>The menu controls that the LemonUI replacement reads.</summary>
    public enum Control
    {
        MenuUp,
        MenuDown,
        MenuLeft,
        MenuRight,
        MenuAccept
    }

    public static class Game
    {
        /// <summary>Milliseconds since the host started; only Host.Wait moves it.</summary>
        public static int GameTime { get; internal set; }

        public static Player Player { get; } = new Player();

        public static bool IsControlJustPressed(Control control) => Host.PressedControls.Contains(control);
    }

    public sealed class Player
    {
        public Ped Character { get; } = new Ped();
    }

    public class Entity
    {
        public Math.Vector3 Position { get; set; }
    }

    public sealed class Ped : Entity
    {
        public float Heading { get; set; }
    }

    public sealed class Prop : Entity
    {
        public int LodDistance { get; set; }
        public bool IsPositionFrozen { get; set; }
    }

    public sealed class Model
    {
        public Model(int hash)
        {
            Hash = hash;
        }

        public int Hash { get; }
        public bool IsLoaded { get; private set; }

        public void Request(int timeout)
        {
            IsLoaded = true;
        }
    }

    public enum Weather
    {
        ExtraSunny,
        Clear,
        Clouds,
        Smog,
        Foggy,
        Overcast,
        Raining,
        ThunderStorm,
        Clearing,
        Neutral,
        Snowing,
        Blizzard,
        Snowlight,
        Christmas,
        Halloween
    }

    public static class World
    {
        private static readonly DateTime clockStart = new DateTime(2025, 1, 1, 8, 0, 0);
        private static Weather weather = Weather.Clear;

        public static Weather Weather
        {
            get => weather;
            set
            {
                weather = value;
                Console.WriteLine("World.Weather = " + value);
            }
        }

        /// <summary>The in-game clock: 30 game seconds pass for each second of GameTime.</summary>
        public static DateTime CurrentDate => clockStart.AddSeconds(Game.GameTime / 1000.0 * 30);

        public static Prop CreateProp(Model model, Math.Vector3 position, Math.Vector3 rotation, bool dynamic, bool onGround)
        {
            Console.WriteLine($"World.CreateProp {model.Hash} {position} {rotation} {dynamic} {onGround}");
            return new Prop { Position = position };
        }
    }
}

namespace GTA.Math
{
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", X, Y, Z);
    }
}
