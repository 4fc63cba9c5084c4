/*
 * Runs the game's weather on a schedule. Every interval it takes the next entry from a four-item
 * queue of weighted random picks, blends from the current weather to it over a few seconds, and
 * posts a feed notice. OnTick is the only driver and must be called repeatedly: it starts
 * transitions, advances the blend, places seasonal props, and runs storm effects while the current
 * weather is ThunderStorm. OnTick, StartWeatherTransition and UpdateWeatherTransition share
 * currentWeather, targetWeather and the timestamps. hurricaneInitialized makes sure the wind and
 * rain overrides are applied once and undone once. Settings are read once, in the constructor, and
 * fall back to the default given with each key.
 */
using GTA;
using GTA.Math;
using GTA.Native;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

public class Weather
{
    /// <summary>
    /// Milliseconds between automatic changes. The default of 600000 is ten minutes.
    /// </summary>
    private readonly int weatherChangeInterval;
    /// <summary>
    /// Blend length in seconds. transitionDuration holds the same value as a TimeSpan, and
    /// SetTransitionDuration keeps the two in step.
    /// </summary>
    private int weatherTransitionDuration;
    public bool FestivePropsDuringXmas;
    public bool FestivePropsAllYear;
    private readonly List<Prop> props = new List<Prop>();
    private readonly Random random = new Random();
    private bool FestivePropsAreThere = false;
    public bool NotificationsOn;
    public bool HalloweenPropsDuringHalloween;
    public bool HalloweenPropsAllYear;
    private bool HalloweenPropsExist;
    /// <summary>
    /// Public and read on every draw, so changes take effect at the next pick. Weathers already in
    /// the queue are not rechecked.
    /// </summary>
    public Dictionary<GTA.Weather, bool> allowedWeather;
    private int lastWeatherChangeTime;
    /// <summary>
    /// Relative integer weights, not percentages. The defaults sum to 115, so ExtraSunny's 10 is
    /// about 8.7 percent before the allowed filter is applied.
    /// </summary>
    private readonly Dictionary<GTA.Weather, int> weatherProbabilities;
    /// <summary>
    /// Holds exactly four entries after construction, because each transition dequeues one and
    /// enqueues one.
    /// </summary>
    private Queue<GTA.Weather> upcomingWeathers = new Queue<GTA.Weather>();
    public bool HurricaneIsOn;
    private const float HURRICANE_WIND_SPEED = 50f; // Adjust as needed
    private const float HURRICANE_RAIN_INTENSITY = 5f; // Adjust as needed
    private bool hurricaneInitialized = false;
    public int WeatherChangeInterval => weatherChangeInterval;
    /// <summary>
    /// Weather hash for each enum value, passed to the transition native. A weather missing here is
    /// not blended and only switches when the transition completes.
    /// </summary>
    private readonly Dictionary<GTA.Weather, uint> weatherHashes = new Dictionary<GTA.Weather, uint>
{
        { GTA.Weather.Clear, 916995460u },
        { GTA.Weather.ExtraSunny, 2544503417u },
        { GTA.Weather.Clouds, 821931868u },
        { GTA.Weather.Overcast, 3146353965u },
        { GTA.Weather.Raining, 1420204096u },
        { GTA.Weather.Clearing, 1840358669u },
        { GTA.Weather.ThunderStorm, 3061285535u },
        { GTA.Weather.Smog, 282916021u },
        { GTA.Weather.Foggy, 2926802500u },
        { GTA.Weather.Christmas, 2865350805u },
        { GTA.Weather.Snowlight, 603685163u },
        { GTA.Weather.Blizzard, 669657108u },
        { GTA.Weather.Neutral, 2764706598u },
        { GTA.Weather.Halloween, 712535605u },
        { GTA.Weather.Snowing, 3615163842u }
};
    // Weather transition state
    private GTA.Weather currentWeather;
    private GTA.Weather targetWeather;
    /// <summary>
    /// Game time in milliseconds when the current blend began. Blend progress is measured from it.
    /// </summary>
    private int transitionStartTime;
    private TimeSpan transitionDuration;

    public Weather() {
        ScriptSettings settings = ScriptSettings.Load("./scripts/LocationWeatherTime.ini");
        weatherChangeInterval = settings.GetValue<int>("WeatherChanger", "ChangeInterval", 600000);
        weatherTransitionDuration = settings.GetValue<int>("WeatherChanger", "WeatherTransitionDuration", 3);
        transitionDuration = TimeSpan.FromSeconds(weatherTransitionDuration);
        NotificationsOn = settings.GetValue<bool>("WeatherChanger", "NotificationsOn", true);
        FestivePropsDuringXmas = settings.GetValue<bool>("WeatherChanger", "FestivePropsDuringXmas", true);
        FestivePropsAllYear = settings.GetValue<bool>("WeatherChanger", "FestivePropsAllYear", false);
        HalloweenPropsDuringHalloween = settings.GetValue<bool>("WeatherChanger", "HalloweenPropsDuringHalloween", true);
        HalloweenPropsAllYear = settings.GetValue<bool>("WeatherChanger", "HalloweenPropsAllYear", false);
        HurricaneIsOn = settings.GetValue<bool>("WeatherChanger", "HurricaneIsOn", true);

        weatherProbabilities = new Dictionary<GTA.Weather, int>
    {
        { GTA.Weather.ExtraSunny, settings.GetValue<int>("WeatherChanger", "ExtraSunnyProbability", 10) },
        { GTA.Weather.Clear, settings.GetValue<int>("WeatherChanger", "ClearProbability", 15) },
        { GTA.Weather.Clouds, settings.GetValue<int>("WeatherChanger", "CloudsProbability", 10) },
        { GTA.Weather.Smog, settings.GetValue<int>("WeatherChanger", "SmogProbability", 5) },
        { GTA.Weather.Foggy, settings.GetValue<int>("WeatherChanger", "FoggyProbability", 10) },
        { GTA.Weather.Overcast, settings.GetValue<int>("WeatherChanger", "OvercastProbability", 10) },
        { GTA.Weather.Raining, settings.GetValue<int>("WeatherChanger", "RainingProbability", 15) },
        { GTA.Weather.ThunderStorm, settings.GetValue<int>("WeatherChanger", "ThunderStormProbability", 5) },
        { GTA.Weather.Clearing, settings.GetValue<int>("WeatherChanger", "ClearingProbability", 5) },
        { GTA.Weather.Neutral, settings.GetValue<int>("WeatherChanger", "NeutralProbability", 5) },
        { GTA.Weather.Blizzard, settings.GetValue<int>("WeatherChanger", "BlizzardProbability", 5) },
        { GTA.Weather.Snowlight, settings.GetValue<int>("WeatherChanger", "SnowlightProbability", 5) },
        { GTA.Weather.Christmas, settings.GetValue<int>("WeatherChanger", "ChristmasProbability", 5) },
        { GTA.Weather.Halloween, settings.GetValue<int>("WeatherChanger", "HalloweenProbability", 5) },
        { GTA.Weather.Snowing, settings.GetValue<int>("WeatherChanger", "SnowingProbability", 5) },
    };
        allowedWeather = new Dictionary<GTA.Weather, bool>
    {
        { GTA.Weather.ExtraSunny, settings.GetValue<bool>("WeatherChanger", "ExtraSunnyAllowed", true) },
        { GTA.Weather.Clear, settings.GetValue<bool>("WeatherChanger", "ClearAllowed", true) },
        { GTA.Weather.Clouds, settings.GetValue<bool>("WeatherChanger", "CloudsAllowed", true) },
        { GTA.Weather.Smog, settings.GetValue<bool>("WeatherChanger", "SmogAllowed", true) },
        { GTA.Weather.Foggy, settings.GetValue<bool>("WeatherChanger", "FoggyAllowed", true) },
        { GTA.Weather.Overcast, settings.GetValue<bool>("WeatherChanger", "OvercastAllowed", true) },
        { GTA.Weather.Raining, settings.GetValue<bool>("WeatherChanger", "RainingAllowed", true) },
        { GTA.Weather.ThunderStorm, settings.GetValue<bool>("WeatherChanger", "ThunderStormAllowed", true) },
        { GTA.Weather.Clearing, settings.GetValue<bool>("WeatherChanger", "ClearingAllowed", true) },
        { GTA.Weather.Neutral, settings.GetValue<bool>("WeatherChanger", "NeutralAllowed", true) },
        { GTA.Weather.Blizzard, settings.GetValue<bool>("WeatherChanger", "BlizzardAllowed", true) },
        { GTA.Weather.Snowlight, settings.GetValue<bool>("WeatherChanger", "SnowlightAllowed", true) },
        { GTA.Weather.Christmas, settings.GetValue<bool>("WeatherChanger", "ChristmasAllowed", true) },
        { GTA.Weather.Halloween, settings.GetValue<bool>("WeatherChanger", "HalloweenAllowed", true) },
        { GTA.Weather.Snowing, settings.GetValue<bool>("WeatherChanger", "SnowingAllowed", true) },
    };
        // Because the timer starts here, the first automatic change comes one full interval later.
        // Setting the target equal to the current weather keeps UpdateWeatherTransition idle until
        // then.
        lastWeatherChangeTime = Game.GameTime;
        currentWeather = World.Weather;
        targetWeather = currentWeather;
        
        // Prepopulate upcoming weathers
        for (int i = 0; i < 4; i++)
        {
            upcomingWeathers.Enqueue(GetWeightedRandomWeather());
        }
    }

    public void OnTick() {
        // The comparison is strictly greater, so with the default interval a change starts on the
        // first tick after 600000 ms. The timer is reset only here, so ChangeWeather does not push
        // back the next automatic change.
        if (Game.GameTime - lastWeatherChangeTime > weatherChangeInterval) {
            StartWeatherTransition();
            lastWeatherChangeTime = Game.GameTime;
        }

        // Runs before the storm block. A transition that finishes this tick has therefore already
        // applied hurricane effects and set hurricaneInitialized, so they are not initialised a
        // second time below.
        UpdateWeatherTransition();


        // The month is checked on every tick until the props are placed. After that the flag stops
        // any further placement for this instance, even if the month changes.
        if (!FestivePropsAreThere) {
            int month = DateTime.Today.Month; // Get the current month (1-12)
            if ((month == 12 && FestivePropsDuringXmas) || FestivePropsAllYear)
            {
                AddFestiveProps();
            }
        }

        if (!HalloweenPropsExist)
        {
            int month = DateTime.Today.Month; // Get the current month (1-12)
            if ((month == 10 && HalloweenPropsDuringHalloween) || HalloweenPropsAllYear)
            {
                AddHalloweenProps();
            }
        }

        // currentWeather changes only when a blend finishes, so storm effects start after arrival,
        // not while blending toward ThunderStorm. The init branch here covers a storm the
        // transition did not set up, such as the game already being in ThunderStorm when the
        // constructor read it.
        if (HurricaneIsOn && currentWeather == GTA.Weather.ThunderStorm)
        {
            if (!hurricaneInitialized)
            {
                InitializeHurricane();
                hurricaneInitialized = true;
            }
            TriggerLightningAndThunder();
        }
        else
        {
            // Clearing the flag after EndHurricane lets the overrides be applied again on the next
            // storm.
            if (hurricaneInitialized) EndHurricane();
            hurricaneInitialized = false;
        }
    }

    public void AddFestiveProps() {
        // Add your festive props here
        CreateProp(238789712, new Vector3(-801.29694f, 176.47008f, 72.090965f), new Vector3(0.0000f, 0.0000f, 10.602527f), false);
        CreateProp(238789712, new Vector3(9.113997f, 526.24854f, 173.8845f), new Vector3(0.0000f, 0.0000f, -151.70605f), false);
        CreateProp(238789712, new Vector3(-9.902593f, -1436.4728f, 30.357824f), new Vector3(0.0000f, 0.0000f, -151.12454f), false);
        CreateProp(238789712, new Vector3(-1157.438f, -1518.6206f, 9.897008f), new Vector3(0.0000f, 0.0000f, 99.99979f), false);
        CreateProp(118627012, new Vector3(236.48315f, -880.348f, 29.491693f), new Vector3(0f, 0f, -87.499985f), false);
        CreateProp(238789712, new Vector3(110.72891f, -758.92816f, 45.007923f), new Vector3(0.0000f, 0.0000f, -170.05128f), false);
        CreateProp(238789712, new Vector3(116.24533f, -735.05994f, 241.40839f), new Vector3(0.0f, 0.0f, 71.806366f), false);
        CreateProp(238789712, new Vector3(-1081.9407f, -252.51071f, 43.277428f), new Vector3(0f, 0f, 117.28072f), false);
        CreateProp(238789712, new Vector3(-1076.0438f, -247.9405f, 37.019558f), new Vector3(0f, 0f, -30.477833f), false);
        
        FestivePropsAreThere = true;
    }

    private void InitializeHurricane()
    {
        // Set global wind speed
        Function.Call(Hash.SET_WIND_SPEED, HURRICANE_WIND_SPEED);

        // Enhance rain intensity
        Function.Call(Hash.SET_RAIN_FX_INTENSITY, HURRICANE_RAIN_INTENSITY);
    }

    private void EndHurricane()
    {
        // -1 hands wind speed and rain intensity back to the weather.
        Function.Call(Hash.SET_WIND_SPEED, -1f);
        Function.Call(Hash.SET_RAIN_FX_INTENSITY, -1f);
    }

    private void TriggerLightningAndThunder()
    {
        // Simulate lightning at random intervals
        if (random.NextDouble() < 0.05) // Adjust likelihood as needed
        {
            Function.Call(Hash.FORCE_LIGHTNING_FLASH); 
            // Play a thunder sound
            Function.Call(Hash.PLAY_SOUND, -1, "THUNDER", "HUD_AWARDS", false, 0, true);
            
            // Shake the camera for the lightning strike
            ApplyScreenShake();
        }
    }

    private void ApplyScreenShake()
    {
        Function.Call(Hash.SHAKE_GAMEPLAY_CAM, "SMALL_EXPLOSION_SHAKE", 0.1f);
    }

    public void AddHalloweenProps() {
        // Add your halloween props here
        CreateProp(751369575, new Vector3(-10.071f, -1443.242f, 29.675f), new Vector3(0.000f, 0.000f, -183.374f), false);
        CreateProp(751369575, new Vector3(-20.026f, -1441.565f, 29.725f), new Vector3(0.000f, 0.000f, -67.701f), false);
        CreateProp(751369575, new Vector3(-8.561f, -1430.509f, 29.673f), new Vector3(0.000f, 0.000f, -322.511f), false);
        CreateProp(751369575, new Vector3(-7.154f, 518.279f, 174.059f), new Vector3(0.000f, 0.000f, -43.201f), false);
        CreateProp(751369575, new Vector3(19.042f, 538.395f, 169.628f), new Vector3(0.000f, 0.000f, -198.470f), false);
        CreateProp(751369575, new Vector3(-818.530f, 180.458f, 71.222f), new Vector3(0.000f, 0.000f, -89.666f), false);
        CreateProp(751369575, new Vector3(-815.857f, 188.896f, 71.479f), new Vector3(0.000f, 0.000f, -265.848f), false);
        CreateProp(751369575, new Vector3(-768.993f, 184.125f, 72.137f), new Vector3(0.000f, 0.000f, -108.413f), false);
        CreateProp(751369575, new Vector3(-766.580f, 168.464f, 66.475f), new Vector3(0.000f, 0.000f, -150.886f), false);
        CreateProp(751369575, new Vector3(1969.661f, 3813.987f, 32.429f), new Vector3(0.000f, 0.000f, -26.487f), false);
        CreateProp(751369575, new Vector3(1969.881f, 3818.296f, 32.494f), new Vector3(0.000f, 0.000f, -305.801f), false);
        CreateProp(751369575, new Vector3(1978.542f, 3819.143f, 32.429f), new Vector3(0.000f, 0.000f, -75.133f), false);
        CreateProp(751369575, new Vector3(1962.765f, 3820.649f, 31.397f), new Vector3(0.000f, 0.000f, -280.513f), false);
        CreateProp(751369575, new Vector3(1973.731f, 3822.339f, 31.443f), new Vector3(0.000f, 0.000f, -72.600f), false);
        CreateProp(751369575, new Vector3(1970.309f, 3813.493f, 31.393f), new Vector3(0.000f, 0.000f, -172.203f), false);
        CreateProp(751369575, new Vector3(1962.628f, 3815.686f, 31.397f), new Vector3(0.000f, 0.000f, -80.021f), false);
        HalloweenPropsExist = true;
    }

    /// <summary>
    /// Yields to the game each frame until the model has loaded, so one call can span several
    /// frames of OnTick. The position is set again after creation, the draw distance is raised to
    /// 500, and non-dynamic props are frozen in place. Each prop is kept in props.
    /// </summary>
    public void CreateProp(int hash, Vector3 position, Vector3 rotation, bool dynamic) {
        Model model = new Model(hash);

        model.Request(10000);
        while (!model.IsLoaded) Script.Yield();

        Prop prop = World.CreateProp(model, position, rotation, dynamic, false);
        prop.Position = position;
        prop.LodDistance = 500;

        if (!dynamic) {
            prop.IsPositionFrozen = true;
        }
        props.Add(prop);
    }

    public bool IsWeatherAllowed(GTA.Weather weather) {
        // A weather with no entry counts as not allowed.
        return allowedWeather.ContainsKey(weather) && allowedWeather[weather];
    }

    private void StartWeatherTransition() {
        // The queue head becomes the target and a fresh pick refills the tail, so
        // GetUpcomingWeathers matches what will actually come. If the target equals the current
        // weather, UpdateWeatherTransition does nothing, but the notice below is still sent.
        targetWeather = upcomingWeathers.Dequeue();
        upcomingWeathers.Enqueue(GetWeightedRandomWeather());
        transitionStartTime = Game.GameTime;



        // There are three notice texts: a hurricane warning when storm effects are on, a fixed
        // thunderstorm text, or the enum name of any other target.
        if (NotificationsOn) {
            if (HurricaneIsOn && targetWeather == GTA.Weather.ThunderStorm) {
                string message = "Alert: Hurricane incoming! Seek shelter immediately.";
                SendMessageToPhone("Los Santos Weather Service", message);
            }
            else if (targetWeather == GTA.Weather.ThunderStorm) {
                string message = "Transitioning to: Thunderstorm. Please be prepared.";
                SendMessageToPhone("Los Santos Weather Service", message);
            }
            else {
                string message = $"Transitioning to: {targetWeather}. Please be prepared.";
                SendMessageToPhone("Los Santos Weather Service", message);

            }
        }
    }


    public List<GTA.Weather> GetUpcomingWeathers(int count) {
        // Returns at most four items, since the queue holds four. The first item is the next
        // weather to arrive.
        return upcomingWeathers.Take(count).ToList();
    }

    public int GetTimeUntilNextWeatherChange() {
        int currentTime = Game.GameTime;
        int elapsedTime = currentTime - lastWeatherChangeTime;
        // Clamped at zero. With an interval of 600000 and 450000 ms elapsed this returns 150000.
        // Once the interval has passed it returns 0 until OnTick resets the timer.
        return Math.Max(weatherChangeInterval - elapsedTime, 0);
    }

    private void UpdateWeatherTransition() {
        if (targetWeather == currentWeather) return;

        int elapsedTime = Game.GameTime - transitionStartTime;
        // Integer milliseconds divided by a double give a fraction: with the default 3 s, 1500 ms
        // elapsed gives 0.5. Progress is recomputed from transitionDuration each tick, so
        // SetTransitionDuration also stretches or shortens a blend already under way.
        double transitionProgress = elapsedTime / transitionDuration.TotalMilliseconds;

        // On completion the weather is set outright, and hurricane effects are switched on or off
        // to match the new weather.
        if (transitionProgress >= 1.0) {
            currentWeather = targetWeather;
            World.Weather = targetWeather;

            // Initialize hurricane effects if needed
            if (HurricaneIsOn && targetWeather == GTA.Weather.ThunderStorm) {
                InitializeHurricane();
                hurricaneInitialized = true;
            }
            else {
                if (hurricaneInitialized) EndHurricane();
                hurricaneInitialized = false;
            }
        }
        else {
            // Ensure the weather hashes are correctly initialized
            if (weatherHashes.ContainsKey(currentWeather) && weatherHashes.ContainsKey(targetWeather)) {
                // The fraction is passed again each tick, so the game mixes the two weathers by
                // the current amount.
                Function.Call(Hash.SET_WEATHER_TYPE_TRANSITION,weatherHashes[currentWeather], weatherHashes[targetWeather], (float)transitionProgress);
            }
        }
    }

    /// <summary>
    /// Starts a transition to the queue head at once, without resetting lastWeatherChangeTime.
    /// </summary>
    public void ChangeWeather() {
        // Initiate a gradual change to a new weather type
        StartWeatherTransition();
    }

    public void ShowTimeRemaining() {
        int currentTime = Game.GameTime;
        int elapsedTime = currentTime - lastWeatherChangeTime;
        // Nothing is sent when the interval has already run out or notifications are off.
        int remainingTime = weatherChangeInterval - elapsedTime;
        // Calculate the time remaining in minutes and seconds
        if (remainingTime > 0) {
            TimeSpan timeRemaining = TimeSpan.FromMilliseconds(remainingTime);
            // Example: 150000 ms is 2.5 total minutes. It shows as 2 minutes and 30 seconds,
            // because the minutes are truncated and Seconds gives the remainder.
            string message = $"The weather is expected to change in approximately {(int)timeRemaining.TotalMinutes} minutes and {timeRemaining.Seconds} seconds.";
            if (NotificationsOn) {
                SendMessageToPhone("Los Santos Weather Service", message);
            }
        }
    }

    public void SendMessageToPhone(string sender, string message) {
        // The plain STRING template inserts the message text unchanged as the post's only
        // component.
        Function.Call(Hash.BEGIN_TEXT_COMMAND_THEFEED_POST, "STRING");
        Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, message);
        // Shows a feed post with the news icon, then posts it to the ticker; "~b~" colours the sender's name.
        Function.Call(Hash.END_TEXT_COMMAND_THEFEED_POST_MESSAGETEXT, "news_weazelnews", "news_weazelnews", true, 0, "~b~" + sender, "");
        Function.Call(Hash.END_TEXT_COMMAND_THEFEED_POST_TICKER, false, true);
    }

    public GTA.Weather GetWeightedRandomWeather() {
        // A cumulative walk over the weights. A random number in [0, total) is reduced by each
        // weight until it falls inside one. With the defaults, 12 passes ExtraSunny (12 < 10
        // fails, leaving 2) and lands on Clear (2 < 15). If the landing weather is not allowed,
        // the number goes negative, so the next allowed weather in enumeration order takes its
        // share. If none follows, or the total is zero, Clear is returned.
        int totalChances = weatherProbabilities.Values.Sum();
        int randomValue = random.Next(totalChances);

        foreach (var entry in weatherProbabilities) {
            if (randomValue < entry.Value && IsWeatherAllowed(entry.Key)) {
                return entry.Key;
            }
            randomValue -= entry.Value;
        }
        return GTA.Weather.Clear; // Default return value
    }

    public void SetTransitionDuration(int durationInSeconds) {
        // Both fields are updated together so the seconds value and its TimeSpan stay in step.
        weatherTransitionDuration = durationInSeconds;
        transitionDuration = TimeSpan.FromSeconds(durationInSeconds);
    }
}
