using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Math;

/// <summary>
/// Plays the game's host for the script, over the stand-in: each line of standard input is one frame,
/// and the stand-in prints what that frame drew and posted. A line is a key name (F6, N, Up, Down, Left,
/// Right, Enter) to release, "wait MS" to move the game clock, "at X Y Z HEADING ZONE STREET NAME" to put
/// the player on a spot, or empty to just run a frame.
/// </summary>
public static class Program
{
    public static void Main()
    {
        // The script reads ./scripts/LocationWeatherTime.ini, which the build puts beside this program.
        Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        Host.PutPlayer(new Vector3(-1370f, -500f, 33f), 45f, "DELPE", "Prosperity Street");
        var script = new LocationWeatherTimeMod();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Console.WriteLine("== " + line);
            if (words.Length == 2 && words[0] == "wait")
            {
                Host.Wait(int.Parse(words[1]));
            }
            else if (words.Length >= 7 && words[0] == "at")
            {
                float[] numbers = words.Skip(1).Take(4).Select(word => float.Parse(word, CultureInfo.InvariantCulture)).ToArray();
                Host.PutPlayer(new Vector3(numbers[0], numbers[1], numbers[2]), numbers[3], words[5], string.Join(" ", words.Skip(6)));
            }
            else if (words.Length == 1 && Enum.TryParse(words[0], out Keys key))
            {
                Host.ReleaseKey(script, key);
            }
            else if (words.Length > 0)
            {
                Console.Error.WriteLine("Not a key, wait or at: " + line);
            }
            Host.RunFrame(script);
        }
    }
}
