/*
 * Keeps the list of registered settings with their sections and runs a load or a save over it.
 * ForEachSetting opens the INI file once, hands each setting the parser and its section name in
 * registration order, then closes the file.
 */
using System.Collections.Generic;

namespace StrikeCore
{
    public enum SectionKey
    {
        Settings
    }

    public interface IGameSetting
    {
        void WriteIni(INIParser iniFile, string section);
        bool ReadIni(INIParser iniFile, string section);
    }

    public static class Settings
    {
        static readonly List<KeyValuePair<SectionKey, IGameSetting>> registered = new List<KeyValuePair<SectionKey, IGameSetting>>();

        /// <summary>
        /// ConvertAll copies into a new list on each read, so later registrations do not change a
        /// sequence already taken.
        /// </summary>
        public static IEnumerable<IGameSetting> Registered => registered.ConvertAll(pair => pair.Value);

        public static void RegisterSetting(SectionKey section, IGameSetting setting)
        {
            // Nothing checks for duplicates: a setting registered twice is read and written twice.
            registered.Add(new KeyValuePair<SectionKey, IGameSetting>(section, setting));
        }

        /// <summary>Reads every registered setting from the INI file, writing the keys it lacks.</summary>
        public static void Load(string path)
        {
            ForEachSetting(path, (setting, iniFile, section) => setting.ReadIni(iniFile, section));
        }

        public static void Save(string path)
        {
            ForEachSetting(path, (setting, iniFile, section) => setting.WriteIni(iniFile, section));
        }

        static void ForEachSetting(string path, System.Action<IGameSetting, INIParser, string> action)
        {
            var iniFile = new INIParser();
            iniFile.Open(path);
            foreach (var pair in registered)
                action(pair.Value, iniFile, pair.Key.ToString());
            iniFile.Close();
        }
    }
}
