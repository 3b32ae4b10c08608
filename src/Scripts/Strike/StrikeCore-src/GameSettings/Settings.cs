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

        public static void RegisterSetting(SectionKey section, IGameSetting setting)
        {
            registered.Add(new KeyValuePair<SectionKey, IGameSetting>(section, setting));
        }

        public static void Load(string path)
        {
            var iniFile = new INIParser();
            iniFile.Open(path);
            foreach (var pair in registered)
                pair.Value.ReadIni(iniFile, pair.Key.ToString());
            iniFile.Close();
        }

        public static void Save(string path)
        {
            var iniFile = new INIParser();
            iniFile.Open(path);
            foreach (var pair in registered)
                pair.Value.WriteIni(iniFile, pair.Key.ToString());
            iniFile.Close();
        }
    }
}
