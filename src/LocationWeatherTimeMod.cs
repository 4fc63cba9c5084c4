/*
 * Draws a small on-screen panel every game tick. In its normal mode the panel shows the player's
 * street and region, an arrow turned by the player's heading, the current weather icon, and the
 * in-game date and clock. In its other mode it shows a strip of the next four weather changes with
 * their in-game times. Settings are read once from an INI file at construction, edited through a
 * LemonUI menu built from those loaded values, and written back to the same file after every
 * change. On each tick the menu pool and the weather manager are updated first, and then each
 * element is drawn. While the streamed texture dictionary is not loaded, the background and the
 * forecast strip fall back to a plain rectangle or to text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;
using LemonUI;
using LemonUI.Elements;
using LemonUI.Menus;
using System.Collections.Generic;
using System.Linq;

public class LocationWeatherTimeMod : Script
{
    /// <summary>
    /// Holds the settings menu; OnTick calls Process on it every frame so the menu can draw and
    /// take input.
    /// </summary>
    private readonly ObjectPool pool = new ObjectPool();
    private NativeMenu menu;
    private ScriptSettings settings;
    /// <summary>
    /// The path is relative to the game's working directory. SaveSettings reuses the ScriptSettings
    /// instance loaded from this path, so saves go back to this file.
    /// </summary>
    private string iniFilePath = "./scripts/LocationWeatherTime.ini";
    /// <summary>
    /// Background top-left corner and size, as fractions of screen width and height. OnTick turns
    /// the corner into a centre because the sprite and rectangle natives take centre coordinates.
    /// </summary>
    private float bgXPos = 0.0145f;
    private float bgYPos = 0.74f;
    private float bgWidth = 0.142f;
    private float bgHeight = 0.06f;
    /// <summary>
    /// Offsets for the arrow, location, weather, date and time. OnTick adds them to the background
    /// corner, so moving the background moves every element with it.
    /// </summary>
    private float arrowXPos = 0.011f;
    private float arrowYPos = 0.032f;
    private float locationXPos = 0.02f;
    private float locationYPos = 0.007f;
    private float weatherXPos = 0.102f;
    private float weatherYPos = 0.03f;
    private float dateXPos = 0.126f;
    private float dateYPos = 0.035f;
    private float timeXPos = 0.1245f;
    private float timeYPos = 0.0045f;
    /// <summary>
    /// Multiplier applied to slider movements. LoadSettings clamps it to 1–10, so this initial 0.01
    /// is replaced during construction.
    /// </summary>
    private float sensitivity = 0.01f;
    private bool showBackground = true;
    private bool showArrow = true;
    private bool showLocation = true;
    private bool showWeather = true;
    private bool showDate = true;
    private bool showTime = true;
    /// <summary>
    /// Master switch for drawing. When false, OnTick stops after updating the menu and the weather
    /// manager.
    /// </summary>
    private bool isVisible = true;
    /// <summary>
    /// Chooses between the normal panel and the four-slot forecast strip in OnTick. The checkbox
    /// and showUpcomingWeatherKey both flip it.
    /// </summary>
    private bool showUpcomingWeather = false;
    private bool textureDictLoaded = false;
    private bool menuVisible = false;
    /// <summary>
    /// These initial keys stay in effect when the INI entry does not parse as a Keys name.
    /// </summary>
    private Keys menuKey = Keys.F6;
    private Keys showUpcomingWeatherKey = Keys.N;
    /// <summary>
    /// The last slider values seen by each ValueChanged handler. Positions move by the difference
    /// from these baselines, never to the slider value itself.
    /// </summary>
    private int prevBgXSliderValue;
    private int prevBgYSliderValue;
    private int prevArrowXSliderValue;
    private int prevArrowYSliderValue;
    private int prevLocXSliderValue;
    private int prevLocYSliderValue;
    private int prevWeatherXSliderValue;
    private int prevWeatherYSliderValue;
    private int prevDateXSliderValue;
    private int prevDateYSliderValue;
    private int prevTimeXSliderValue;
    private int prevTimeYSliderValue;
    /// <summary>
    /// Supplies the upcoming weather list, the time until the next change and the change interval
    /// that GetUpcomingWeathers reads. OnTick advances it once per tick.
    /// </summary>
    private Weather weatherManager;
    /// <summary>
    /// Streamed texture dictionary requested in the constructor. Every sprite draw checks
    /// HAS_STREAMED_TEXTURE_DICT_LOADED for it first.
    /// </summary>
    private const string TextureDict = "lwt";

    public LocationWeatherTimeMod()
    {
        Tick += OnTick;
        KeyUp += OnKeyUp;

        // This only requests the dictionary; streaming completes later, which is why OnTick checks
        // for it before each sprite draw.
        Function.Call(Hash.REQUEST_STREAMED_TEXTURE_DICT, TextureDict, false);
        weatherManager = new Weather();
        settings = ScriptSettings.Load(iniFilePath);
        // LoadSettings must run before SetupMenu, because the sliders, checkboxes and sensitivity
        // list take their starting values from the fields. The menu is only added to the pool
        // after SetupMenu has created it.
        LoadSettings();
        SetupMenu();
        pool.Add(menu);
    }

    /// <summary>
    /// Reads every field from the Positions, Controls and Visibility sections. Each GetValue falls
    /// back to the default passed in when the stored value is not available.
    /// </summary>
    private void LoadSettings()
    {
        bgXPos = settings.GetValue<float>("Positions", "BackgroundX", 0.0145f);
        bgYPos = settings.GetValue<float>("Positions", "BackgroundY", 0.74f);
        arrowXPos = settings.GetValue<float>("Positions", "ArrowX", 0.011f);
        arrowYPos = settings.GetValue<float>("Positions", "ArrowY", 0.032f);
        locationXPos = settings.GetValue<float>("Positions", "LocationX", 0.02f);
        locationYPos = settings.GetValue<float>("Positions", "LocationY", 0.007f);
        weatherXPos = settings.GetValue<float>("Positions", "WeatherX", 0.102f);
        weatherYPos = settings.GetValue<float>("Positions", "WeatherY", 0.03f);
        dateXPos = settings.GetValue<float>("Positions", "DateX", 0.126f);
        dateYPos = settings.GetValue<float>("Positions", "DateY", 0.035f);
        timeXPos = settings.GetValue<float>("Positions", "TimeX", 0.1245f);
        timeYPos = settings.GetValue<float>("Positions", "TimeY", 0.0045f);
        // Clamped into 1–10 to match the menu list. The default 0.01 therefore becomes 1, and a
        // stored 25 becomes 10.
        sensitivity = Math.Max(1f, Math.Min(10f, settings.GetValue<float>("Controls", "Sensitivity", 0.01f)));
        showBackground = settings.GetValue<bool>("Visibility", "ShowBackground", true);
        showArrow = settings.GetValue<bool>("Visibility", "ShowArrow", true);
        showLocation = settings.GetValue<bool>("Visibility", "ShowLocation", true);
        showWeather = settings.GetValue<bool>("Visibility", "ShowWeather", true);
        showDate = settings.GetValue<bool>("Visibility", "ShowDate", true);
        showTime = settings.GetValue<bool>("Visibility", "ShowTime", true);
        isVisible = settings.GetValue<bool>("Visibility", "IsVisible", true);
        showUpcomingWeather = settings.GetValue<bool>("Visibility", "ShowUpcomingWeather", false);
        string menuKeyStr = settings.GetValue<string>("Controls", "MenuKey", "F6");
        // If TryParse fails, menuKey keeps its current value, which is F6 on first load; the same
        // holds for the forecast key below.
        if (Enum.TryParse(menuKeyStr, out Keys parsedMenuKey))
        {
            menuKey = parsedMenuKey;
        }
        string showUpcomingWeatherKeyStr = settings.GetValue<string>("Controls", "ShowUpcomingWeatherKey", "N");
        if (Enum.TryParse(showUpcomingWeatherKeyStr, out Keys parsedShowUpcomingWeatherKey))
        {
            showUpcomingWeatherKey = parsedShowUpcomingWeatherKey;
        }

        // During construction menu is still null at this point, so this branch only acts if
        // LoadSettings runs after SetupMenu.
        if (menu != null)
        {
            menu.Visible = menuVisible;
        }
    }

    /// <summary>
    /// Writes every field back and saves the file. Each menu handler and key toggle calls this, so
    /// any single change rewrites the whole file. Keys are stored by enum name so LoadSettings can
    /// parse them back.
    /// </summary>
    private void SaveSettings()
    {
        settings.SetValue("Positions", "BackgroundX", bgXPos);
        settings.SetValue("Positions", "BackgroundY", bgYPos);
        settings.SetValue("Positions", "ArrowX", arrowXPos);
        settings.SetValue("Positions", "ArrowY", arrowYPos);
        settings.SetValue("Positions", "LocationX", locationXPos);
        settings.SetValue("Positions", "LocationY", locationYPos);
        settings.SetValue("Positions", "WeatherX", weatherXPos);
        settings.SetValue("Positions", "WeatherY", weatherYPos);
        settings.SetValue("Positions", "DateX", dateXPos);
        settings.SetValue("Positions", "DateY", dateYPos);
        settings.SetValue("Positions", "TimeX", timeXPos);
        settings.SetValue("Positions", "TimeY", timeYPos);
        settings.SetValue("Controls", "Sensitivity", sensitivity);
        settings.SetValue("Visibility", "ShowBackground", showBackground);
        settings.SetValue("Visibility", "ShowArrow", showArrow);
        settings.SetValue("Visibility", "ShowLocation", showLocation);
        settings.SetValue("Visibility", "ShowWeather", showWeather);
        settings.SetValue("Visibility", "ShowDate", showDate);
        settings.SetValue("Visibility", "ShowTime", showTime);
        settings.SetValue("Visibility", "IsVisible", isVisible);
        settings.SetValue("Visibility", "ShowUpcomingWeather", showUpcomingWeather);
        settings.SetValue("Controls", "MenuKey", menuKey.ToString());
        settings.SetValue("Controls", "ShowUpcomingWeatherKey", showUpcomingWeatherKey.ToString());
        settings.Save();
    }

    private void SetupMenu()
    {
        // The menu starts hidden; OnKeyUp toggles it with menuKey.
        menu = new NativeMenu("LWT", "SETTINGS", "Settings", new ScaledTexture(PointF.Empty, new SizeF(431, 107), "commonmenu", "gradient_bgd"))
        {
            Visible = false
        };

        // Sensitivity List
        var sensitivityList = new NativeListItem<float>("Adjustment Sensitivity Speed", "Adjust sensitivity for position sliders (1 to 10)", new[] {
            1f, 1.5f, 2f, 2.5f, 3f, 3.5f, 4f, 4.5f, 5f, 5.5f, 6f, 6.5f, 7f, 7.5f, 8f, 8.5f, 9f, 9.5f, 10f
        });
        // A list selection replaces sensitivity and persists it at once. Element positions do not
        // change; only later slider moves use the new factor.
        sensitivityList.ItemChanged += (s, e) =>
        {
            sensitivity = sensitivityList.SelectedItem;
            SaveSettings();
        };
        // Preselects the entry closest to the loaded sensitivity. For example, 2.3 picks 2.5,
        // which is 0.2 away, over 2, which is 0.3 away. OrderBy is stable, so on a tie the
        // earlier, smaller entry wins: 2.25 picks 2.
        sensitivityList.SelectedItem = sensitivityList.Items.OrderBy(x => Math.Abs(x - sensitivity)).First();
        menu.Add(sensitivityList);

        // Position Sliders
        var bgXSlider = new NativeSliderItem("Background X", 10000, (int)(bgXPos * 10000)) { Description = "Adjust Background X Position (0 to 1)" };
        var bgYSlider = new NativeSliderItem("Background Y", 10000, (int)(bgYPos * 10000)) { Description = "Adjust Background Y Position (0 to 1)" };
        var arrowXSlider = new NativeSliderItem("Arrow X", 10000, (int)(arrowXPos * 10000)) { Description = "Adjust Arrow X Position (0 to 1)" };
        var arrowYSlider = new NativeSliderItem("Arrow Y", 10000, (int)(arrowYPos * 10000)) { Description = "Adjust Arrow Y Position (0 to 1)" };
        var locXSlider = new NativeSliderItem("Location X", 10000, (int)(locationXPos * 10000)) { Description = "Adjust Location Text X Position (0 to 1)" };
        var locYSlider = new NativeSliderItem("Location Y", 10000, (int)(locationYPos * 10000)) { Description = "Adjust Location Text Y Position (0 to 1)" };
        var weatherXSlider = new NativeSliderItem("Weather X", 10000, (int)(weatherXPos * 10000)) { Description = "Adjust Weather Icon X Position (0 to 1)" };
        var weatherYSlider = new NativeSliderItem("Weather Y", 10000, (int)(weatherYPos * 10000)) { Description = "Adjust Weather Icon Y Position (0 to 1)" };
        var dateXSlider = new NativeSliderItem("Date X", 10000, (int)(dateXPos * 10000)) { Description = "Adjust Date Text X Position (0 to 1)" };
        var dateYSlider = new NativeSliderItem("Date Y", 10000, (int)(dateYPos * 10000)) { Description = "Adjust Date Text Y Position (0 to 1)" };
        var timeXSlider = new NativeSliderItem("Time X", 10000, (int)(timeXPos * 10000)) { Description = "Adjust Time Text X Position (0 to 1)" };
        var timeYSlider = new NativeSliderItem("Time Y", 10000, (int)(timeYPos * 10000)) { Description = "Adjust Time Text Y Position (0 to 1)" };

        // Baselines for the first ValueChanged delta. Without them the first move would be
        // measured from zero, making the element jump.
        prevBgXSliderValue = bgXSlider.Value;
        prevBgYSliderValue = bgYSlider.Value;
        prevArrowXSliderValue = arrowXSlider.Value;
        prevArrowYSliderValue = arrowYSlider.Value;
        prevLocXSliderValue = locXSlider.Value;
        prevLocYSliderValue = locYSlider.Value;
        prevWeatherXSliderValue = weatherXSlider.Value;
        prevWeatherYSliderValue = weatherYSlider.Value;
        prevDateXSliderValue = dateXSlider.Value;
        prevDateYSliderValue = dateYSlider.Value;
        prevTimeXSliderValue = timeXSlider.Value;
        prevTimeYSliderValue = timeYSlider.Value;

        // Turns slider movement into a position change. A move of 100 steps at sensitivity 2 gives
        // 100 / 10000 * 2 = 0.02. The result is clamped to 0–1, and the new slider value becomes
        // the next baseline. The other eleven handlers below work the same way on their own field.
        bgXSlider.ValueChanged += (s, e) =>
        {
            float delta = (bgXSlider.Value - prevBgXSliderValue) / 10000f * sensitivity;
            // The clamp applies to the position, so movement past 0 or 1 is lost and the slider
            // and element stop lining up. A later reverse move pulls the element off the edge
            // straight away.
            bgXPos = Math.Max(0f, Math.Min(1f, bgXPos + delta));
            prevBgXSliderValue = bgXSlider.Value;
            SaveSettings();
        };
        bgYSlider.ValueChanged += (s, e) =>
        {
            float delta = (bgYSlider.Value - prevBgYSliderValue) / 10000f * sensitivity;
            bgYPos = Math.Max(0f, Math.Min(1f, bgYPos + delta));
            prevBgYSliderValue = bgYSlider.Value;
            SaveSettings();
        };
        arrowXSlider.ValueChanged += (s, e) =>
        {
            float delta = (arrowXSlider.Value - prevArrowXSliderValue) / 10000f * sensitivity;
            arrowXPos = Math.Max(0f, Math.Min(1f, arrowXPos + delta));
            prevArrowXSliderValue = arrowXSlider.Value;
            SaveSettings();
        };
        arrowYSlider.ValueChanged += (s, e) =>
        {
            float delta = (arrowYSlider.Value - prevArrowYSliderValue) / 10000f * sensitivity;
            arrowYPos = Math.Max(0f, Math.Min(1f, arrowYPos + delta));
            prevArrowYSliderValue = arrowYSlider.Value;
            SaveSettings();
        };
        locXSlider.ValueChanged += (s, e) =>
        {
            float delta = (locXSlider.Value - prevLocXSliderValue) / 10000f * sensitivity;
            locationXPos = Math.Max(0f, Math.Min(1f, locationXPos + delta));
            prevLocXSliderValue = locXSlider.Value;
            SaveSettings();
        };
        locYSlider.ValueChanged += (s, e) =>
        {
            float delta = (locYSlider.Value - prevLocYSliderValue) / 10000f * sensitivity;
            locationYPos = Math.Max(0f, Math.Min(1f, locationYPos + delta));
            prevLocYSliderValue = locYSlider.Value;
            SaveSettings();
        };
        weatherXSlider.ValueChanged += (s, e) =>
        {
            float delta = (weatherXSlider.Value - prevWeatherXSliderValue) / 10000f * sensitivity;
            weatherXPos = Math.Max(0f, Math.Min(1f, weatherXPos + delta));
            prevWeatherXSliderValue = weatherXSlider.Value;
            SaveSettings();
        };
        weatherYSlider.ValueChanged += (s, e) =>
        {
            float delta = (weatherYSlider.Value - prevWeatherYSliderValue) / 10000f * sensitivity;
            weatherYPos = Math.Max(0f, Math.Min(1f, weatherYPos + delta));
            prevWeatherYSliderValue = weatherYSlider.Value;
            SaveSettings();
        };
        dateXSlider.ValueChanged += (s, e) =>
        {
            float delta = (dateXSlider.Value - prevDateXSliderValue) / 10000f * sensitivity;
            dateXPos = Math.Max(0f, Math.Min(1f, dateXPos + delta));
            prevDateXSliderValue = dateXSlider.Value;
            SaveSettings();
        };
        dateYSlider.ValueChanged += (s, e) =>
        {
            float delta = (dateYSlider.Value - prevDateYSliderValue) / 10000f * sensitivity;
            dateYPos = Math.Max(0f, Math.Min(1f, dateYPos + delta));
            prevDateYSliderValue = dateYSlider.Value;
            SaveSettings();
        };
        timeXSlider.ValueChanged += (s, e) =>
        {
            float delta = (timeXSlider.Value - prevTimeXSliderValue) / 10000f * sensitivity;
            timeXPos = Math.Max(0f, Math.Min(1f, timeXPos + delta));
            prevTimeXSliderValue = timeXSlider.Value;
            SaveSettings();
        };
        timeYSlider.ValueChanged += (s, e) =>
        {
            float delta = (timeYSlider.Value - prevTimeYSliderValue) / 10000f * sensitivity;
            timeYPos = Math.Max(0f, Math.Min(1f, timeYPos + delta));
            prevTimeYSliderValue = timeYSlider.Value;
            SaveSettings();
        };

        // Items appear in the order they are added: sensitivity first, then the twelve sliders,
        // then the checkboxes.
        menu.Add(bgXSlider);
        menu.Add(bgYSlider);
        menu.Add(arrowXSlider);
        menu.Add(arrowYSlider);
        menu.Add(locXSlider);
        menu.Add(locYSlider);
        menu.Add(weatherXSlider);
        menu.Add(weatherYSlider);
        menu.Add(dateXSlider);
        menu.Add(dateYSlider);
        menu.Add(timeXSlider);
        menu.Add(timeYSlider);

        // Boolean Items
        var hudCheckbox = new NativeCheckboxItem("Show HUD", isVisible) { Description = "Toggle HUD Visibility" };
        var bgCheckbox = new NativeCheckboxItem("Show Background", showBackground) { Description = "Toggle Background Visibility" };
        var arrowCheckbox = new NativeCheckboxItem("Show Arrow", showArrow) { Description = "Toggle Arrow Visibility" };
        var locCheckbox = new NativeCheckboxItem("Show Location", showLocation) { Description = "Toggle Location Text Visibility" };
        var weatherCheckbox = new NativeCheckboxItem("Show Weather", showWeather) { Description = "Toggle Weather Icon Visibility" };
        var dateCheckbox = new NativeCheckboxItem("Show Date", showDate) { Description = "Toggle Date Text Visibility" };
        var timeCheckbox = new NativeCheckboxItem("Show Time", showTime) { Description = "Toggle Time Text Visibility" };
        var upcomingWeatherCheckbox = new NativeCheckboxItem("Show Upcoming Weather", showUpcomingWeather) { Description = "Toggle Upcoming Weather Display" };

        hudCheckbox.CheckboxChanged += (s, e) =>
        {
            isVisible = hudCheckbox.Checked;
            SaveSettings();
        };
        bgCheckbox.CheckboxChanged += (s, e) =>
        {
            showBackground = bgCheckbox.Checked;
            SaveSettings();
        };
        arrowCheckbox.CheckboxChanged += (s, e) =>
        {
            showArrow = arrowCheckbox.Checked;
            SaveSettings();
        };
        locCheckbox.CheckboxChanged += (s, e) =>
        {
            showLocation = locCheckbox.Checked;
            SaveSettings();
        };
        weatherCheckbox.CheckboxChanged += (s, e) =>
        {
            showWeather = weatherCheckbox.Checked;
            SaveSettings();
        };
        dateCheckbox.CheckboxChanged += (s, e) =>
        {
            showDate = dateCheckbox.Checked;
            SaveSettings();
        };
        timeCheckbox.CheckboxChanged += (s, e) =>
        {
            showTime = timeCheckbox.Checked;
            SaveSettings();
        };
        upcomingWeatherCheckbox.CheckboxChanged += (s, e) =>
        {
            showUpcomingWeather = upcomingWeatherCheckbox.Checked;
            SaveSettings();
        };

        menu.Add(hudCheckbox);
        menu.Add(bgCheckbox);
        menu.Add(arrowCheckbox);
        menu.Add(locCheckbox);
        menu.Add(weatherCheckbox);
        menu.Add(dateCheckbox);
        menu.Add(timeCheckbox);
        menu.Add(upcomingWeatherCheckbox);
    }

    /// <summary>
    /// Runs every frame. It processes the menu and the weather manager, then draws either the
    /// normal panel or the forecast strip.
    /// </summary>
    private void OnTick(object sender, EventArgs e)
    {
        pool.Process();
        // Called before the visibility check, so the weather manager keeps being updated while the
        // HUD is hidden.
        weatherManager.OnTick();
        if (!isVisible) return;

        if (!textureDictLoaded)
        {
            if (Function.Call<bool>(Hash.HAS_STREAMED_TEXTURE_DICT_LOADED, TextureDict))
            {
                textureDictLoaded = true;
            }
        }

        // The background is centred at its corner plus half its size; with the defaults, x =
        // 0.0145 + 0.142 / 2 = 0.0855. Without the dictionary, a black rectangle at alpha 200 is
        // drawn in the same place.
        if (showBackground)
        {
            if (Function.Call<bool>(Hash.HAS_STREAMED_TEXTURE_DICT_LOADED, TextureDict))
            {
                Function.Call(Hash.DRAW_SPRITE, TextureDict, "lwt_bg", bgXPos + bgWidth / 2, bgYPos + bgHeight / 2, bgWidth, bgHeight, 0f, 255, 255, 255, 255);
            }
            else
            {
                Function.Call(Hash.DRAW_RECT, bgXPos + bgWidth / 2, bgYPos + bgHeight / 2, bgWidth, bgHeight, 0, 0, 0, 200, 0);
            }
        }

        if (!showUpcomingWeather)
        {
            // The arrow sprite is rotated by the player character's heading. It is drawn only once
            // the dictionary has loaded, with no fallback.
            float heading = Game.Player.Character.Heading;
            if (showArrow && Function.Call<bool>(Hash.HAS_STREAMED_TEXTURE_DICT_LOADED, TextureDict))
            {
                Function.Call(Hash.DRAW_SPRITE, TextureDict, "arrow", bgXPos + arrowXPos, bgYPos + arrowYPos, 0.015f, 0.02f, heading, 255, 255, 255, 255);
            }

            if (showLocation)
            {
                // GetLocationText returns two lines, so y marks the top of a two-line block.
                string locationText = GetLocationText();
                DrawText(locationText, bgXPos + locationXPos, bgYPos + locationYPos, 0.34f, Color.White);
            }

            if (showWeather && Function.Call<bool>(Hash.HAS_STREAMED_TEXTURE_DICT_LOADED, TextureDict))
            {
                // GetWeatherTexture maps the weather enum name to a sprite name; names it does not
                // list show the clear icon.
                string weather = World.Weather.ToString();
                string weatherTexture = GetWeatherTexture(weather);
                Function.Call(Hash.DRAW_SPRITE, TextureDict, weatherTexture, bgXPos + weatherXPos, bgYPos + weatherYPos, 0.028f, 0.028f, 0f, 255, 255, 255, 255);
            }

            if (showDate)
            {
                DateTime date = World.CurrentDate;
                // Gives a two-digit day and month, then the full year, separated by slashes.
                string dateText = $"{date.Day:00}/{date.Month:00}/{date.Year}";
                DrawText(dateText, bgXPos + dateXPos, bgYPos + dateYPos, 0.28f, Color.LightGray, true);
            }

            if (showTime)
            {
                int hour = World.CurrentDate.Hour;
                int minute = World.CurrentDate.Minute;
                // The newline puts a TIME label above the 24-hour HH:mm clock.
                string timeText = $"TIME\n{hour:00}:{minute:00}";
                DrawText(timeText, bgXPos + timeXPos, bgYPos + timeYPos, 0.28f, Color.White);
            }
        }
        else
        {
            // Forecast mode ignores the per-element offsets and the arrow, location and date
            // switches. It splits the background width into four equal slots at fixed vertical
            // offsets, and only showTime and showWeather apply.
            var upcomingWeathers = GetUpcomingWeathers(4);
            float segmentWidth = bgWidth / 4;

            for (int i = 0; i < 4; i++)
            {
                // With the default width, each slot is 0.142 / 4 = 0.0355 wide, so slot 0 is
                // centred at 0.0145 + 0.5 × 0.0355 = 0.03225. Both the centred text and the
                // centre-based sprite use this x.
                float xOffset = bgXPos + (i + 0.5f) * segmentWidth;
                // Reads indexes 0 to 3, so GetUpcomingWeathers must return at least four entries.
                var (weather, timeStr) = upcomingWeathers[i];
                string weatherTexture = GetWeatherTexture(weather.ToString());

                if (Function.Call<bool>(Hash.HAS_STREAMED_TEXTURE_DICT_LOADED, TextureDict))
                {
                    if (showTime) DrawText(timeStr, xOffset, bgYPos + 0.005f, 0.30f, Color.White, true);
                    if (showWeather) Function.Call(Hash.DRAW_SPRITE, TextureDict, weatherTexture, xOffset, bgYPos + 0.037f, 0.028f, 0.028f, 0f, 255, 255, 255, 255);
                }
                else
                {
                    // Without the dictionary, the icon is replaced by the weather name in yellow,
                    // and the time is drawn at 0.0125 instead of 0.005.
                    if (showTime) DrawText(timeStr, xOffset, bgYPos + 0.0125f, 0.30f, Color.White, true);
                    if (showWeather) DrawText(weather.ToString(), xOffset, bgYPos + 0.027f, 0.30f, Color.Yellow, true);
                }
            }
        }
    }

    /// <summary>
    /// Pairs each upcoming weather with the in-game clock time it is expected to begin. The
    /// manager's list must hold at least count entries, since it is indexed up to count - 1.
    /// </summary>
    private List<(GTA.Weather weather, string timeStr)> GetUpcomingWeathers(int count)
    {
        var weathers = weatherManager.GetUpcomingWeathers(count);
        var result = new List<(GTA.Weather, string)>();

        int timeUntilNext = weatherManager.GetTimeUntilNextWeatherChange();
        int interval = weatherManager.WeatherChangeInterval;
        for (int i = 0; i < count; i++)
        {
            // Entry i lies timeUntilNext plus i whole intervals ahead, with both treated as real
            // milliseconds.
            int millisecondsAhead = timeUntilNext + i * interval;
            // Real seconds are multiplied by 30 to get game seconds, matching the game's default
            // clock of one in-game minute per two real seconds. For example, 60000 ms gives 60 ×
            // 30 = 1800 game seconds, so at 14:10 the first slot reads 14:40.
            double gameSecondsDiff = millisecondsAhead / 1000.0 * 30;
            // The result may pass midnight; only hour and minute are shown, so the day change is
            // not visible.
            DateTime futureTime = World.CurrentDate.AddSeconds(gameSecondsDiff);
            string timeStr = $"{futureTime.Hour:00}:{futureTime.Minute:00}";
            result.Add((weathers[i], timeStr));
        }

        return result;
    }

    /// <summary>
    /// Looks up the street and the zone code at the player's position. It returns the street name
    /// on the first line and the region name from GetRegionFromZone on the second.
    /// </summary>
    private string GetLocationText()
    {
        OutputArgument outStreetName = new OutputArgument();
        OutputArgument outCrossingRoad = new OutputArgument();
        Function.Call(Hash.GET_STREET_NAME_AT_COORD, Game.Player.Character.Position.X, Game.Player.Character.Position.Y, Game.Player.Character.Position.Z, outStreetName, outCrossingRoad);

        // The output argument holds the street's hash, which this native turns back into a
        // readable name.
        string streetName = Function.Call<string>(Hash.GET_STREET_NAME_FROM_HASH_KEY, outStreetName.GetResult<int>());
        // GET_NAME_OF_ZONE returns a short zone code rather than a display name, so
        // GetRegionFromZone translates it.
        string zoneName = Function.Call<string>(Hash.GET_NAME_OF_ZONE, Game.Player.Character.Position.X, Game.Player.Character.Position.Y, Game.Player.Character.Position.Z);
        string region = GetRegionFromZone(zoneName);
        return $"{streetName}\n{region}";
    }

    /// <summary>
    /// Translates a zone code into a region name by case-sensitive substring tests. Any code that
    /// matches none of them gives "Unknown Region".
    /// </summary>
    private string GetRegionFromZone(string zoneName)
    {
        // Tests run in order and the first Contains match wins. A code that contains a shorter
        // code must therefore be tested before it, as MTCHIL before CHIL, NCHU before CHU, WMIRROR
        // before MIRR and WVINE before VINE.
        if (zoneName.Contains("AIRP")) return "Los Santos International Airport";
        else if (zoneName.Contains("ALAMO")) return "Alamo Sea";
        else if (zoneName.Contains("ALTA")) return "Alta";
        else if (zoneName.Contains("ARMYB")) return "Fort Zancudo";
        else if (zoneName.Contains("BANNING")) return "Banning";
        else if (zoneName.Contains("BAYTRE")) return "Baytree Canyon";
        else if (zoneName.Contains("BEACH")) return "Vespucci Beach";
        else if (zoneName.Contains("BHAMCA")) return "Banham Canyon";
        else if (zoneName.Contains("BRADP")) return "Braddock Pass";
        else if (zoneName.Contains("BRADT")) return "Braddock Tunnel";
        else if (zoneName.Contains("BURTON")) return "Burton";
        else if (zoneName.Contains("CALAFB")) return "Calafia Bridge";
        else if (zoneName.Contains("CANNY")) return "Raton Canyon";
        else if (zoneName.Contains("CCREAK")) return "Cassidy Creek";
        else if (zoneName.Contains("CHAMH")) return "Chamberlain Hills";
        else if (zoneName.Contains("MTCHIL")) return "Mount Chiliad";
        else if (zoneName.Contains("CHIL")) return "Vinewood Hills";
        else if (zoneName.Contains("NCHU")) return "North Chumash";
        else if (zoneName.Contains("CHU")) return "Chumash";
        else if (zoneName.Contains("CMSW")) return "Chiliad Mountain State Wilderness";
        else if (zoneName.Contains("COSI")) return "Countryside";
        else if (zoneName.Contains("CYPRE")) return "Cypress Flats";
        else if (zoneName.Contains("DAVIS")) return "Davis";
        else if (zoneName.Contains("DELBE")) return "Del Perro Beach";
        else if (zoneName.Contains("DELPE")) return "Del Perro";
        else if (zoneName.Contains("DELSOL")) return "La Puerta";
        else if (zoneName.Contains("DESRT")) return "Grand Senora Desert";
        else if (zoneName.Contains("DOWNT")) return "Downtown";
        else if (zoneName.Contains("DTVINE")) return "Downtown Vinewood";
        else if (zoneName.Contains("EAST_V")) return "East Vinewood";
        else if (zoneName.Contains("EBURO")) return "El Burro Heights";
        else if (zoneName.Contains("ECLIPS")) return "Eclipse";
        else if (zoneName.Contains("ELGORL")) return "El Gordo Lighthouse";
        else if (zoneName.Contains("ELSANT")) return "East Los Santos";
        else if (zoneName.Contains("ELYSIAN")) return "Elysian Island";
        else if (zoneName.Contains("GALFISH")) return "Galilee";
        else if (zoneName.Contains("GALLI")) return "Galileo Park";
        else if (zoneName.Contains("GOLF")) return "GWC and Golfing Society";
        else if (zoneName.Contains("GRAPES")) return "Grapeseed";
        else if (zoneName.Contains("GREATC")) return "Great Chaparral";
        else if (zoneName.Contains("HARMO")) return "Harmony";
        else if (zoneName.Contains("HAWICK")) return "Hawick";
        else if (zoneName.Contains("HEART")) return "Heart Attacks Beach";
        else if (zoneName.Contains("HORS")) return "Vinewood Racetrack";
        else if (zoneName.Contains("HUMLAB")) return "Humane Labs and Research";
        else if (zoneName.Contains("JAIL")) return "Bolingbroke Penitentiary";
        else if (zoneName.Contains("KOREAT")) return "Little Seoul";
        else if (zoneName.Contains("LACT")) return "Land Act Reservoir";
        else if (zoneName.Contains("LAGO")) return "Lago Zancudo";
        else if (zoneName.Contains("LDAM")) return "Land Act Dam";
        else if (zoneName.Contains("LMESA")) return "La Mesa";
        else if (zoneName.Contains("LOSPUER")) return "La Puerta";
        else if (zoneName.Contains("LOSSF")) return "Los Santos Freeway";
        else if (zoneName.Contains("WMIRROR")) return "West Mirror Drive";
        else if (zoneName.Contains("MIRR")) return "Mirror Park";
        else if (zoneName.Contains("MORN")) return "Morningwood";
        else if (zoneName.Contains("MOVIE")) return "Richards Majestic";
        else if (zoneName.Contains("MTGORDO")) return "Mount Gordo";
        else if (zoneName.Contains("MTJOSE")) return "Mount Josiah";
        else if (zoneName.Contains("MURRI")) return "Murrieta Heights";
        else if (zoneName.Contains("OBSERV")) return "Galileo Observatory";
        else if (zoneName.Contains("OCEANA")) return "Pacific Ocean";
        else if (zoneName.Contains("PALCOV")) return "Paleto Cove";
        else if (zoneName.Contains("PALETO")) return "Paleto Bay";
        else if (zoneName.Contains("PALFOR")) return "Paleto Forest";
        else if (zoneName.Contains("PALHIGH")) return "Palomino Highlands";
        else if (zoneName.Contains("PALMPOW")) return "Palmer-Taylor Power Station";
        else if (zoneName.Contains("PBLUFF")) return "Pacific Bluffs";
        else if (zoneName.Contains("PBOX")) return "Pillbox Hill";
        else if (zoneName.Contains("PROCOB")) return "Procopio Beach";
        else if (zoneName.Contains("PROL")) return "North Yankton";
        else if (zoneName.Contains("RANCHO")) return "Rancho";
        else if (zoneName.Contains("RGLEN")) return "Richman Glen";
        else if (zoneName.Contains("RICHM")) return "Richman";
        else if (zoneName.Contains("ROCKF")) return "Rockford Hills";
        else if (zoneName.Contains("RTRAK")) return "Redwood Lights Track";
        else if (zoneName.Contains("SANAND")) return "San Andreas";
        else if (zoneName.Contains("SANCHIA")) return "San Chianski Mountain Range";
        else if (zoneName.Contains("SANDY")) return "Sandy Shores";
        else if (zoneName.Contains("SKID")) return "Mission Row";
        else if (zoneName.Contains("SLAB")) return "Stab City";
        else if (zoneName.Contains("SLSANT")) return "South Los Santos";
        else if (zoneName.Contains("STAD")) return "Maze Bank Arena";
        else if (zoneName.Contains("STRAW")) return "Strawberry";
        else if (zoneName.Contains("TATAMO")) return "Tataviam Mountains";
        else if (zoneName.Contains("TERMINA")) return "Terminal";
        else if (zoneName.Contains("TEXTI")) return "Textile City";
        else if (zoneName.Contains("TONGVAH")) return "Tongva Hills";
        else if (zoneName.Contains("TONGVAV")) return "Tongva Valley";
        else if (zoneName.Contains("UTOPIAG")) return "Utopia Gardens";
        else if (zoneName.Contains("VCANA")) return "Vespucci Canals";
        else if (zoneName.Contains("VESP")) return "Vespucci";
        else if (zoneName.Contains("WVINE")) return "West Vinewood";
        else if (zoneName.Contains("VINE")) return "Vinewood";
        else if (zoneName.Contains("WINDF")) return "Ron Alternates Wind Farm";
        else if (zoneName.Contains("ZANCUDO")) return "Zancudo River";
        else if (zoneName.Contains("ZENORA")) return "Senora Freeway";
        else return "Unknown Region";
    }

    /// <summary>
    /// Maps a lower-cased weather name to a sprite name in the dictionary. Most names map to
    /// themselves, but raining, thunderstorm, snowing and christmas map to rain, thunder, snow and
    /// xmas. Any other name falls back to clear.
    /// </summary>
    private string GetWeatherTexture(string weather)
    {
        switch (weather.ToLower())
        {
            case "clear": return "clear";
            case "extrasunny": return "extrasunny";
            case "clearing": return "clearing";
            case "clouds": return "clouds";
            case "raining": return "rain";
            case "thunderstorm": return "thunder";
            case "foggy": return "foggy";
            case "snowing": return "snow";
            case "blizzard": return "blizzard";
            case "smog": return "smog";
            case "christmas": return "xmas";
            case "halloween": return "halloween";
            case "neutral": return "neutral";
            case "overcast": return "overcast";
            case "snowlight": return "snowlight";
            default: return "clear";
        }
    }

    /// <summary>
    /// The SET_TEXT_* calls configure only the next text drawn, so they must come before
    /// BEGIN_TEXT_COMMAND_DISPLAY_TEXT and are repeated on every call. With center true, x is the
    /// text's horizontal centre; otherwise it is the left edge. y is the top of the text.
    /// </summary>
    private void DrawText(string text, float x, float y, float scale, Color color, bool center = false)
    {
        Function.Call(Hash.SET_TEXT_FONT, 4);
        Function.Call(Hash.SET_TEXT_SCALE, scale, scale);
        Function.Call(Hash.SET_TEXT_COLOUR, color.R, color.G, color.B, color.A);
        Function.Call(Hash.SET_TEXT_OUTLINE);
        if (center)
        {
            Function.Call(Hash.SET_TEXT_CENTRE, true);
        }
        // The "STRING" format with a player-name substring component prints the given text as is,
        // instead of looking up a text label.
        Function.Call(Hash.BEGIN_TEXT_COMMAND_DISPLAY_TEXT, "STRING");
        Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, text);
        Function.Call(Hash.END_TEXT_COMMAND_DISPLAY_TEXT, x, y);
    }

    /// <summary>
    /// Reacts on key release, so holding a key toggles only once. Because of the else-if, when both
    /// settings name the same key only the menu toggles.
    /// </summary>
    private void OnKeyUp(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == menuKey)
        {
            menu.Visible = !menu.Visible;
            // Saving here writes the current settings; menu visibility itself is not one of the
            // saved values.
            SaveSettings();
        }
        else if (e.KeyCode == showUpcomingWeatherKey)
        {
            showUpcomingWeather = !showUpcomingWeather;
            SaveSettings();
        }
    }
}
