/*
 * Keeps a three-part vector setting, registered under a section when constructed, and stores it in
 * an INI file as three float keys named by the setting's name plus "_x", "_y" and "_z". ReadIni
 * loads each part, using that part's default when its key is missing. WriteIni saves the parts.
 * Both record the stored value, so IsChanged reports edits made since the last load or save.
 */
using System;
using UnityEngine;
using StrikeCore;

public class VectorSetting : IGameSetting
{
    string name;
    Vector3 defaultValue;
    public VectorSetting(SectionKey section, string name, Vector3 defaultValue)
    {
        this.name = name;
        this.defaultValue = defaultValue;
        this.Value = defaultValue;
        Settings.RegisterSetting(section, this);
    }

    public bool IsChanged => !savedValue.Equals(_value);
    Vector3 savedValue;

    Vector3 _value;
    public Vector3 Value { get => _value; set => _value = value; }
    public bool IsDefault => Value == defaultValue;

    public void Reset()
    {
        Value = defaultValue;
    }

    public void WriteIni(INIParser iniFile, string section)
    {
        iniFile.WriteValue(section, name + "_x", Value.x);
        iniFile.WriteValue(section, name + "_y", Value.y);
        iniFile.WriteValue(section, name + "_z", Value.z);
        savedValue = Value;
    }

    public bool ReadIni(INIParser iniFile, string section)
    {
        var x = (float)iniFile.ReadValue(section, name + "_x", defaultValue.x);
        var y = (float)iniFile.ReadValue(section, name + "_y", defaultValue.y);
        var z = (float)iniFile.ReadValue(section, name + "_z", defaultValue.z);
        Value = new Vector3(x, y, z);
        savedValue = Value;
        // A key missing from the file gets its default written back, so the file ends up holding
        // all three keys.
        if (!iniFile.IsKeyExists(section, name + "_x")) iniFile.WriteValue(section, name + "_x", defaultValue.x);
        if (!iniFile.IsKeyExists(section, name + "_y")) iniFile.WriteValue(section, name + "_y", defaultValue.y);
        if (!iniFile.IsKeyExists(section, name + "_z")) iniFile.WriteValue(section, name + "_z", defaultValue.z);
        return true;
    }
}
