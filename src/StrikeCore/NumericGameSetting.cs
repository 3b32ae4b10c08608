/*
 * Implements settings that keep a default and a current value and read and write themselves in an
 * INI file through INIParser. The constructors that take a SectionKey also register the setting
 * with Settings, so that Load and Save reach it; ColorSetting has only the other constructor.
 * Numbers pass through the file as doubles, colours as "#" plus hex digits, and strings as they
 * are. Each ReadIni writes its key back when the file lacks it, so a load fills in missing keys
 * with the values it used.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace StrikeCore
{
    public class NumericGameSetting<T> : IGameSetting where T : struct, IConvertible
    {
        protected readonly string name;

        public string Name => name;
        public T DefaultValue { get; }
        public T CurrentValue { get; set; }

        public NumericGameSetting(string name, T defaultValue)
        {
            this.name = name;
            DefaultValue = CurrentValue = defaultValue;
        }

        /// <summary>
        /// Registration happens in the constructor, and Settings offers no way to remove an entry,
        /// so every instance made this way stays in its list.
        /// </summary>
        public NumericGameSetting(SectionKey section, string name, T defaultValue) : this(name, defaultValue)
        {
            Settings.RegisterSetting(section, this);
        }

        public bool IsPresetValue => CurrentValue.Equals(DefaultValue);
        /// <summary>
        /// A value of 70 gives 0.7f here, and a value of 20 gives 0.02f from GetFloatSecond.
        /// </summary>
        public float GetFloatPercent => Convert.ToSingle(CurrentValue, CultureInfo.InvariantCulture) / 100f;
        public float GetFloatSecond => Convert.ToSingle(CurrentValue, CultureInfo.InvariantCulture) / 1000f;
        public bool GetBoolValue => Convert.ToDouble(CurrentValue, CultureInfo.InvariantCulture) != 0;

        public virtual void WriteIni(INIParser iniFile, string section)
        {
            iniFile.WriteValue(section, name, Convert.ToDouble(CurrentValue, CultureInfo.InvariantCulture));
        }

        public virtual bool ReadIni(INIParser iniFile, string section)
        {
            double value = iniFile.ReadValue(section, name, Convert.ToDouble(DefaultValue, CultureInfo.InvariantCulture));
            try
            {
                // For int, the double is rounded to the nearest whole number with ties to even, so
                // 2.5 reads as 2 and 3.7 as 4. Values outside the type's range throw
                // OverflowException.
                CurrentValue = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (OverflowException)
            {
                CurrentValue = DefaultValue; // a value that doesn't fit is malformed
            }
            // The key is written only when it is missing, so an existing entry stays as it was,
            // even one that overflowed.
            if (!iniFile.IsKeyExists(section, name)) WriteIni(iniFile, section);
            return true;
        }
    }

    public class IntSetting : NumericGameSetting<int>
    {
        public IntSetting(string name, int defaultValue) : base(name, defaultValue) { }
        public IntSetting(SectionKey section, string name, int defaultValue) : base(section, name, defaultValue) { }

        public static implicit operator int(IntSetting setting) => setting.CurrentValue;
        public static implicit operator bool(IntSetting setting) => setting.CurrentValue != 0;
    }

    public class ColorSetting : IntSetting
    {
        public ColorSetting(string name, int defaultValue) : base(name, defaultValue) { }

        public override void WriteIni(INIParser iniFile, string section)
        {
            // X6 pads to at least six hex digits, so 0xFF8800 is written as "#FF8800"; a negative
            // value gives all eight digits.
            iniFile.WriteValue(section, name, "#" + CurrentValue.ToString("X6"));
        }

        public override bool ReadIni(INIParser iniFile, string section)
        {
            string value = iniFile.ReadValue(section, name, "").TrimStart('#');
            // Leading '#' signs are stripped first, so "#FF8800" reads back as 0xFF8800. A missing
            // key or text that is not hex keeps the default.
            CurrentValue = int.TryParse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int rgb) ? rgb : DefaultValue;
            if (!iniFile.IsKeyExists(section, name)) WriteIni(iniFile, section);
            return true;
        }
    }

    public class StringSetting : IGameSetting
    {
        readonly string name;

        public string DefaultValue { get; }
        public string CurrentValue { get; set; }

        public StringSetting(string name, string defaultValue)
        {
            this.name = name;
            DefaultValue = CurrentValue = defaultValue;
        }

        public StringSetting(SectionKey section, string name, string defaultValue) : this(name, defaultValue)
        {
            Settings.RegisterSetting(section, this);
        }

        /// <summary>
        /// Removes everything from a '&lt;' to the next '&gt;', so "&lt;b&gt;Name&lt;/b&gt;"
        /// becomes "Name".
        /// </summary>
        public string CurrentValueNoTags => Regex.Replace(CurrentValue, "<[^>]*>", "");

        public static implicit operator string(StringSetting setting) => setting.CurrentValue;

        public void WriteIni(INIParser iniFile, string section)
        {
            iniFile.WriteValue(section, name, CurrentValue);
        }

        public bool ReadIni(INIParser iniFile, string section)
        {
            CurrentValue = iniFile.ReadValue(section, name, DefaultValue);
            if (!iniFile.IsKeyExists(section, name)) WriteIni(iniFile, section);
            return true;
        }
    }
}
