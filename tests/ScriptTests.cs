using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using Xunit;

public class ScriptTests
{
    [Fact]
    public void HudDrawsLocationDateAndTimeAndTheSpriteOnceTexturesLoad()
    {
        Host.PutPlayer(new Vector3(1, 2, 3), 90f, "ALTA", "Power Street");
        using (var session = new Session("[Visibility]\nShowWeather = false\n"))
        {
            string[] first = session.Frame();
            var texts = Session.Texts(first).Select(t => t.text).ToList();
            // The zone code ALTA is shown as Alta under the street name.
            Assert.Contains("Power Street\nAlta", texts);
            Assert.Contains(World.CurrentDate.ToString("dd/MM/yyyy"), texts);
            Assert.Contains("TIME\n" + World.CurrentDate.ToString("HH:mm"), texts);
            Assert.Contains(first, l => l.StartsWith("DRAW_RECT "));
            Assert.DoesNotContain(first, l => l.StartsWith("DRAW_SPRITE "));

            string[] second = session.Frame();
            Assert.DoesNotContain(second, l => l.StartsWith("DRAW_RECT "));
            // Word 0 of a printed line is the native's name and word 1 the dictionary, so word 2
            // is the quoted texture name.
            var sprites = second.Where(l => l.StartsWith("DRAW_SPRITE ")).Select(l => l.Split(' ')[2]).ToList();
            Assert.Equal(new[] { "\"lwt_bg\"", "\"arrow\"" }, sprites);
            // The player's heading of 90 appears among the arrow sprite's arguments.
            Assert.Contains(second, l => l.StartsWith("DRAW_SPRITE \"lwt\" \"arrow\"") && l.Contains(" 90 "));
        }
    }

    /// <summary>
    /// MTCHIL contains CHIL, yet it must give Mount Chiliad, while CHIL alone gives Vinewood Hills.
    /// </summary>
    [Theory]
    [InlineData("MTCHIL", "Mount Chiliad")]
    [InlineData("NCHU", "North Chumash")]
    [InlineData("WVINE", "West Vinewood")]
    [InlineData("WMIRROR", "West Mirror Drive")]
    [InlineData("CHIL", "Vinewood Hills")]
    public void LocationShowsTheRegionOfALongerZoneCode(string zone, string region)
    {
        Host.PutPlayer(new Vector3(1, 2, 3), 0f, zone, "Route 68");
        using (var session = new Session(""))
        {
            Assert.Contains(Session.Texts(session.Frame()), t => t.text == "Route 68\n" + region);
        }
    }

    [Fact]
    public void ForecastKeyShowsFourColumnsAndSavesTheMode()
    {
        using (var session = new Session("[Visibility]\nShowUpcomingWeather = false\n"))
        {
            // N turns the forecast on from the INI's false and saves it, and the saved bool is
            // written as True with a capital.
            var texts = Session.Texts(session.Frame(Keys.N)).Select(t => t.text).ToList();
            // The default interval is ten minutes: five in-game hours between columns.
            var times = Enumerable.Range(1, 4).Select(i => World.CurrentDate.AddHours(5 * i).ToString("HH:mm"));
            Assert.All(times, time => Assert.Contains(time, texts));
            // Exactly eight texts means the forecast view draws its four times and four other
            // texts, which WeatherTests shows are weather names, and no clock or location.
            Assert.Equal(8, texts.Count);
            Assert.DoesNotContain(texts, t => t.StartsWith("TIME"));
            Assert.Contains("ShowUpcomingWeather = True", File.ReadAllLines(session.IniPath));
        }
    }

    [Fact]
    public void MenuSliderMovesItsElementBySensitivityAndCheckboxIsSaved()
    {
        using (var session = new Session("[Controls]\nSensitivity = 2\n"))
        {
            // This first frame requests the textures, so the lwt_bg sprite that backgroundX reads
            // is drawn on the frame that opens the menu.
            session.Frame();
            string[] opened = session.Frame(Keys.F6);
            Assert.Contains(Session.Texts(opened), t => t.text == "LWT - SETTINGS");
            // Down moves the selection from row 0 to row 1, the Background X slider.
            session.Frame(Keys.Down);
            string[] moved = session.Frame(Keys.Right);
            Func<string[], float> backgroundX = lines => Session.Numbers(lines.First(l => l.Contains("\"lwt_bg\"")))[0];
            float before = backgroundX(opened), after = backgroundX(moved);
            // At sensitivity 2, one Right moves the lwt_bg sprite's x by 2/10000, and the saved
            // BackgroundX goes from 0.0145 to 0.0147.
            Assert.Equal(before + 1 / 10000f * 2, after, 5);
            Assert.Equal(0.0145f + 0.0002f, Session.IniFloat(session.IniPath, "BackgroundX"), 5);
            Assert.Contains(Session.Texts(moved), t => t.text == "> Background X 146/10000");

            for (int i = 0; i < 13; i++)
            {
                session.Frame(Keys.Down);
            }
            session.Frame(Keys.Enter);
            Assert.DoesNotContain(session.Frame(), l => l.Contains("\"lwt_bg\""));
            Assert.Contains("ShowBackground = False", File.ReadAllLines(session.IniPath));
        }
    }

    [Fact]
    public void MenuKeyAndClampedSensitivityAreReadAtStart()
    {
        using (var session = new Session("[Controls]\nMenuKey = F7\nSensitivity = 50\n"))
        {
            // With MenuKey set to F7, F6 no longer opens the menu.
            Assert.DoesNotContain(Session.Texts(session.Frame(Keys.F6)), t => t.text == "LWT - SETTINGS");
            Assert.Contains(Session.Texts(session.Frame(Keys.F7)), t => t.text == "LWT - SETTINGS");
            session.Frame(Keys.Down);
            session.Frame(Keys.Right);
            // A sensitivity of 50 is clamped to 10, so one Right moves BackgroundX by 10/10000
            // from 0.0145.
            Assert.Equal(0.0145f + 1 / 10000f * 10, Session.IniFloat(session.IniPath, "BackgroundX"), 5);
        }
    }
}
