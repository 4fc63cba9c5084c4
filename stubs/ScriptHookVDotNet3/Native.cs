// A plain stand-in for the script host's native calls (GTA.Native): each call prints one line, its
// name and arguments; the few natives that src/ reads an answer from get one from Host.
using System;
using System.Globalization;
using System.Linq;

namespace GTA.Native
{
    public enum Hash
    {
        ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME,
        BEGIN_TEXT_COMMAND_DISPLAY_TEXT,
        BEGIN_TEXT_COMMAND_THEFEED_POST,
        DRAW_RECT,
        DRAW_SPRITE,
        END_TEXT_COMMAND_DISPLAY_TEXT,
        END_TEXT_COMMAND_THEFEED_POST_MESSAGETEXT,
        END_TEXT_COMMAND_THEFEED_POST_TICKER,
        FORCE_LIGHTNING_FLASH,
        GET_NAME_OF_ZONE,
        GET_STREET_NAME_AT_COORD,
        GET_STREET_NAME_FROM_HASH_KEY,
        HAS_STREAMED_TEXTURE_DICT_LOADED,
        PLAY_SOUND,
        REQUEST_STREAMED_TEXTURE_DICT,
        SET_RAIN_FX_INTENSITY,
        SET_TEXT_CENTRE,
        SET_TEXT_COLOUR,
        SET_TEXT_FONT,
        SET_TEXT_OUTLINE,
        SET_TEXT_SCALE,
        SET_WEATHER_TYPE_TRANSITION,
        SET_WIND_SPEED,
        SHAKE_GAMEPLAY_CAM
    }

    public class InputArgument
    {
        internal object Value;

        internal InputArgument(object value)
        {
            Value = value;
        }

        public static implicit operator InputArgument(string value) => new InputArgument(value);
        public static implicit operator InputArgument(int value) => new InputArgument(value);
        public static implicit operator InputArgument(uint value) => new InputArgument(value);
        public static implicit operator InputArgument(byte value) => new InputArgument(value);
        public static implicit operator InputArgument(float value) => new InputArgument(value);
        public static implicit operator InputArgument(bool value) => new InputArgument(value);

        public override string ToString() => Value is string text
            ? "\"" + text.Replace("\n", "\\n") + "\""
            : Convert.ToString(Value, CultureInfo.InvariantCulture);
    }

    public sealed class OutputArgument : InputArgument
    {
        public OutputArgument() : base(null)
        {
        }

        public T GetResult<T>() => Value is T result ? result : default(T);

        public override string ToString() => "out";
    }

    public static class Function
    {
        public static void Call(Hash hash, params InputArgument[] arguments) => Call<object>(hash, arguments);

        /// <summary>
        /// Nothing reaches a game: the call prints its name and arguments as one line and returns
        /// Host's answer when it has the asked type, else default(T), where the script host would
        /// run the native.
        /// </summary>
        public static T Call<T>(Hash hash, params InputArgument[] arguments)
        {
            Console.WriteLine(string.Join(" ", new[] { hash.ToString() }.Concat(arguments.Select(a => a.ToString()))));
            return Host.Answer(hash, arguments) is T result ? result : default(T);
        }
    }
}
