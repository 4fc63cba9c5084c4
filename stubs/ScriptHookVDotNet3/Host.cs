// The host's side of the stand-in, for the example and the tests: it runs a script's frames, releases
// keys, moves the game clock and puts the player on a spot. It is not part of the script host's API.
using System.Collections.Generic;
using System.Windows.Forms;
using GTA.Math;
using GTA.Native;

namespace GTA
{
    public static class Host
    {
        internal static readonly HashSet<Control> PressedControls = new HashSet<Control>();
        private static readonly Dictionary<string, int> textureRequests = new Dictionary<string, int>();
        private static readonly Dictionary<int, string> streetNames = new Dictionary<int, string>();
        private static int framesRun;
        private static string zone = "";
        private static string street = "";

        /// <summary>Runs one frame of the script; controls pressed for it are released after.</summary>
        public static void RunFrame(Script script)
        {
            script.RaiseTick();
            PressedControls.Clear();
            framesRun++;
        }

        /// <summary>Raises the script's KeyUp; an arrow key or Enter also presses its menu control for the next frame.</summary>
        public static void ReleaseKey(Script script, Keys key)
        {
            script.RaiseKeyUp(key);
            switch (key)
            {
                case Keys.Up: PressedControls.Add(Control.MenuUp); break;
                case Keys.Down: PressedControls.Add(Control.MenuDown); break;
                case Keys.Left: PressedControls.Add(Control.MenuLeft); break;
                case Keys.Right: PressedControls.Add(Control.MenuRight); break;
                case Keys.Enter: PressedControls.Add(Control.MenuAccept); break;
            }
        }

        public static void Wait(int milliseconds)
        {
            Game.GameTime += milliseconds;
        }

        public static void PutPlayer(Vector3 position, float heading, string zoneCode, string streetName)
        {
            Game.Player.Character.Position = position;
            Game.Player.Character.Heading = heading;
            zone = zoneCode;
            street = streetName;
            streetNames[streetName.GetHashCode()] = streetName;
        }

        internal static object Answer(Hash hash, InputArgument[] arguments)
        {
            switch (hash)
            {
                case Hash.REQUEST_STREAMED_TEXTURE_DICT:
                    textureRequests[(string)arguments[0].Value] = framesRun;
                    return null;
                case Hash.HAS_STREAMED_TEXTURE_DICT_LOADED:
                    // Loaded once a whole frame has run since the request.
                    return textureRequests.TryGetValue((string)arguments[0].Value, out int requestedAt) && framesRun > requestedAt;
                case Hash.GET_STREET_NAME_AT_COORD:
                    arguments[3].Value = street.GetHashCode();
                    return null;
                case Hash.GET_STREET_NAME_FROM_HASH_KEY:
                    return streetNames.TryGetValue((int)arguments[0].Value, out string name) ? name : "";
                case Hash.GET_NAME_OF_ZONE:
                    return zone;
                default:
                    return null;
            }
        }
    }
}
