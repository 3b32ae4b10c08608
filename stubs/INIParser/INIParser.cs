// Stand-in for INIParser (the INI file reader and writer asset): sections of key=value lines,
// read from a file by Open and written back by Close.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

public class INIParser
{
	readonly Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>(System.StringComparer.OrdinalIgnoreCase);
	readonly List<string> order = new List<string>();
	string path;

	public void Open(string path)
	{
		this.path = path;
		sections.Clear();
		order.Clear();
		if (!File.Exists(path)) return;
		string section = "";
		foreach (var raw in File.ReadAllLines(path))
		{
			string line = raw.Trim();
			if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2).Trim();
			else if (line.Contains("=") && !line.StartsWith(";"))
			{
				int eq = line.IndexOf('=');
				Section(section)[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
			}
		}
	}

	public void Close()
	{
		var text = new StringBuilder();
		foreach (var name in order)
		{
			text.Append('[').Append(name).Append("]\n");
			foreach (var pair in sections[name]) text.Append(pair.Key).Append(" = ").Append(pair.Value).Append('\n');
		}
		File.WriteAllText(path, text.ToString());
	}

	Dictionary<string, string> Section(string name)
	{
		if (!sections.TryGetValue(name, out var keys))
		{
			sections[name] = keys = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);
			order.Add(name);
		}
		return keys;
	}

	public bool IsKeyExists(string section, string key) => sections.TryGetValue(section, out var keys) && keys.ContainsKey(key);

	public string ReadValue(string section, string key, string defaultValue) =>
		sections.TryGetValue(section, out var keys) && keys.TryGetValue(key, out var v) ? v : defaultValue;
	public double ReadValue(string section, string key, double defaultValue) =>
		double.TryParse(ReadValue(section, key, ""), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;
	public int ReadValue(string section, string key, int defaultValue) =>
		int.TryParse(ReadValue(section, key, ""), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;

	public void WriteValue(string section, string key, string value) => Section(section)[key] = value;
	public void WriteValue(string section, string key, double value) => WriteValue(section, key, value.ToString(CultureInfo.InvariantCulture));
}
