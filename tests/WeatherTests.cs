/*
 * Drives the weather changer through Session with INIs built by Changer, which gives every
 * GTA.Weather name a zero weight except those passed and turns off seasonal props by date. The
 * tests cover the forecast and the timed blend to the forecast weather, seasonal props placed on a
 * script's first frame only, and the hurricane's wind, rain and lightning. They also call the
 * Weather class directly. Game time moves only by Host.Wait, so each step of a blend is reached by
 * waiting a set number of milliseconds. World.Weather is static, so tests that depend on the
 * starting weather set it first.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using GTA;
using Xunit;

public class WeatherTests
{
    /// <summary>A [WeatherChanger] section where only the given weathers have a weight; no seasonal props by date.</summary>
    private static string Changer(string settings, params (string weather, int weight)[] weights) =>
        "[WeatherChanger]\nFestivePropsDuringXmas = false\nHalloweenPropsDuringHalloween = false\n" + settings +
        string.Concat(Enum.GetNames(typeof(GTA.Weather)).Select(name =>
            $"{name}Probability = {weights.Where(w => w.weather == name).Sum(w => w.weight)}\n"));

    [Fact]
    public void ChangerBlendsToTheForecastWeatherAfterTheInterval()
    {
        World.Weather = GTA.Weather.Clear;
        // Foggy carries nearly all the weight, but FoggyAllowed = false keeps it out, so all four
        // forecast columns must be Overcast.
        string ini = Changer("ChangeInterval = 5000\nWeatherTransitionDuration = 2\nFoggyAllowed = false\n", ("Foggy", 1000), ("Overcast", 1));
        using (var session = new Session(ini))
        {
            var forecast = Session.Texts(session.Frame(Keys.N)).Select(t => t.text).ToList();
            Assert.Equal(4, forecast.Count(t => t == "Overcast"));
            Assert.DoesNotContain("Foggy", forecast);

            // 5001 ms is just past the 5000 ms ChangeInterval.
            Host.Wait(5001);
            string[] started = session.Frame();
            Assert.Contains(started, l => l.Contains("Transitioning to: Overcast."));
            Assert.Contains("SET_WEATHER_TYPE_TRANSITION 916995460 3146353965 0", started);
            Host.Wait(1000);
            // One of the two transition seconds has passed, so the blend stands at 0.5.
            Assert.Contains("SET_WEATHER_TYPE_TRANSITION 916995460 3146353965 0.5", session.Frame());
            Host.Wait(1000);
            // At two seconds the blend ends and World.Weather is set outright.
            Assert.Contains("World.Weather = Overcast", session.Frame());
            Assert.Equal(GTA.Weather.Overcast, World.Weather);
        }
    }

    [Fact]
    public void SeasonalPropsArePlacedOncePerSession()
    {
        using (var session = new Session(Changer("FestivePropsAllYear = true\n", ("Clear", 1))))
        {
            // The festive props use two models, nine props in all, placed on the first frame and
            // not on the next.
            Assert.Equal(9, session.Frame().Count(l => l.StartsWith("World.CreateProp 238789712 ") || l.StartsWith("World.CreateProp 118627012 ")));
            Assert.DoesNotContain(session.Frame(), l => l.StartsWith("World.CreateProp"));
        }
        using (var session = new Session(Changer("HalloweenPropsAllYear = true\n", ("Clear", 1))))
        {
            // A new script instance places its props again, here sixteen Halloween props.
            Assert.Equal(16, session.Frame().Count(l => l.StartsWith("World.CreateProp 751369575 ")));
        }
    }

    [Fact]
    public void HurricaneSetsWindAndRainOncePerStormAndFlashesLightning()
    {
        World.Weather = GTA.Weather.Clear;
        using (var session = new Session(Changer("ChangeInterval = 100000\nWeatherTransitionDuration = 1\nHurricaneIsOn = true\n", ("ThunderStorm", 1))))
        {
            session.Frame();
            Host.Wait(100001);
            // Once the 100000 ms interval has passed, the switch to ThunderStorm posts the
            // hurricane alert.
            Assert.Contains(session.Frame(), l => l.Contains("Alert: Hurricane incoming! Seek shelter immediately."));
            Host.Wait(1000);
            // The clock stands still through these 300 frames. A single SET_WIND_SPEED 50 and a
            // single SET_RAIN_FX_INTENSITY 5 among them show that both are set once when the storm
            // begins, not every frame.
            string[] storm = Enumerable.Range(0, 300).SelectMany(i => session.Frame()).ToArray();
            Assert.Equal(1, storm.Count(l => l.StartsWith("SET_WIND_SPEED 50")));
            Assert.Equal(1, storm.Count(l => l.StartsWith("SET_RAIN_FX_INTENSITY 5")));
            // The first flash is followed at once by the thunder sound and then the camera shake.
            int flash = Array.IndexOf(storm, "FORCE_LIGHTNING_FLASH");
            Assert.StartsWith("PLAY_SOUND -1 \"THUNDER\"", storm[flash + 1]);
            Assert.StartsWith("SHAKE_GAMEPLAY_CAM", storm[flash + 2]);
        }
    }

    [Fact]
    public void HurricaneHandsWindAndRainBackWhenTheStormEnds()
    {
        World.Weather = GTA.Weather.ThunderStorm;
        using (var session = new Session(Changer("ChangeInterval = 100000\nWeatherTransitionDuration = 1\nHurricaneIsOn = true\n", ("Clear", 1))))
        {
            // Starting in ThunderStorm, the first frame already sets the storm wind.
            Assert.Contains("SET_WIND_SPEED 50", session.Frame());
            Host.Wait(100001);
            session.Frame();
            Host.Wait(1000);
            string[] cleared = session.Frame();
            // Once the blend to Clear ends, wind and rain are both set to -1.
            Assert.Contains("SET_WIND_SPEED -1", cleared);
            Assert.Contains("SET_RAIN_FX_INTENSITY -1", cleared);
        }
    }

    [Fact]
    public void ManagerCallsChangeNowPostTheWholeMinutesAndSetTheBlendLength()
    {
        World.Weather = GTA.Weather.Clear;
        using (var session = new Session(Changer("ChangeInterval = 3900000\n", ("Smog", 1))))
        {
            // Weather here is the script's own class, which hides the imported GTA.Weather enum,
            // so the enum is written with its namespace throughout.
            var weather = new Weather();
            weather.ShowTimeRemaining();
            // 3900000 ms is 65 whole minutes, posted as 65 minutes and 0 seconds. Printed drains
            // the captured output, so each check sees only the lines since the one before.
            Assert.Contains(session.Printed(), l => l.Contains("in approximately 65 minutes and 0 seconds."));

            weather.ChangeWeather();
            Assert.Contains(session.Printed(), l => l.Contains("Transitioning to: Smog."));
            // With a 4-second blend, 3000 ms in gives 0.75, and 4000 ms ends it with World.Weather
            // set to Smog.
            weather.SetTransitionDuration(4);
            Host.Wait(3000);
            weather.OnTick();
            Assert.Contains("SET_WEATHER_TYPE_TRANSITION 916995460 282916021 0.75", session.Printed());
            Host.Wait(1000);
            weather.OnTick();
            Assert.Contains("World.Weather = Smog", session.Printed());
        }
    }
}
