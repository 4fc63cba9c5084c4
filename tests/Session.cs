using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GTA;
using Xunit;

// The host's state, the console and the working folder are shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the host's part for one test: a temporary folder with scripts/LocationWeatherTime.ini, the
/// script created there, and the lines that the stand-in prints for each frame.
/// </summary>
internal sealed class Session : IDisposable
{
    private readonly string previousDirectory = Environment.CurrentDirectory;
    private readonly TextWriter previousOut = Console.Out;
    private readonly StringWriter output = new StringWriter();
    private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    public Session(string ini)
    {
        Directory.CreateDirectory(Path.Combine(folder, "scripts"));
        File.WriteAllText(IniPath, ini);
        Environment.CurrentDirectory = folder;
        Console.SetOut(output);
        Script = new LocationWeatherTimeMod();
    }

    public LocationWeatherTimeMod Script { get; }

    public string IniPath => Path.Combine(folder, "scripts", "LocationWeatherTime.ini");

    /// <summary>Releases the key, if any, runs one frame and gives what was printed since the last call.</summary>
    public string[] Frame(Keys? key = null)
    {
        if (key.HasValue)
        {
            Host.ReleaseKey(Script, key.Value);
        }
        Host.RunFrame(Script);
        return Printed();
    }

    public string[] Printed()
    {
        string text = output.ToString();
        output.GetStringBuilder().Clear();
        return text.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>Each text drawn on screen, as the stand-in printed it, with the position it was drawn at.</summary>
    public static List<(string text, float x, float y)> Texts(string[] lines)
    {
        var texts = new List<(string, float, float)>();
        for (int i = 1; i < lines.Length; i++)
        {
            if (lines[i].StartsWith("END_TEXT_COMMAND_DISPLAY_TEXT "))
            {
                string text = lines[i - 1].Substring("ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME ".Length).Trim('"').Replace("\\n", "\n");
                float[] position = Numbers(lines[i]);
                texts.Add((text, position[0], position[1]));
            }
        }
        return texts;
    }

    /// <summary>The numbers among a printed line's arguments, in order.</summary>
    public static float[] Numbers(string line) => line.Split(' ')
        .Select(word => float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out float number) ? (float?)number : null)
        .Where(number => number.HasValue).Select(number => number.Value).ToArray();

    public static float IniFloat(string path, string key) =>
        float.Parse(File.ReadAllLines(path).First(l => l.StartsWith(key + " =")).Split('=')[1], CultureInfo.InvariantCulture);

    public void Dispose()
    {
        Console.SetOut(previousOut);
        Environment.CurrentDirectory = previousDirectory;
        Directory.Delete(folder, true);
    }
}
