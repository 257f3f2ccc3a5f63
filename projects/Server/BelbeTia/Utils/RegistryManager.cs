/*
 * Keeps string values in named sections, as a dictionary of dictionaries read from registry.json
 * in the folder when the instance is built. Setters add a missing section through Section, and
 * every change stays in memory until SaveSession replaces the whole file with all sections.
 * GetLocalProperties hands out a copy, so editing its result changes nothing here.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SimpleJSON;

namespace BelbeTia.Utils
{
	/// <summary>
	/// Local registry: named sections of string keys and values, kept in memory and written to one
	/// file under the folder by SaveSession. A new instance on the same folder reads them back.
	/// </summary>
	public class RegistryManager
	{
		private const string FileName = "registry.json";
		private readonly string _folder;
		private readonly Dictionary<string, Dictionary<string, string>> _sections = new Dictionary<string, Dictionary<string, string>>();

		public RegistryManager(string serverURL, string userName, string password, string folder)
		{
			_folder = folder;
			string path = Path.Combine(_folder, FileName);
			if (!File.Exists(path))
				return;
			JSONNode root = JSON.Parse(File.ReadAllText(path));
			// A file whose root is not a JSON object leaves the registry empty instead of failing.
			if (root == null || root.AsObject == null)
				return;
			foreach (KeyValuePair<string, JSONNode> section in root.AsObject)
			{
				var values = new Dictionary<string, string>();
				foreach (KeyValuePair<string, JSONNode> item in section.Value.AsObject)
					values[item.Key] = item.Value.Value;
				_sections[section.Key] = values;
			}
		}

		public string GetLocalProperty(string section, string key)
		{
			Dictionary<string, string> values;
			string value;
			// Gives null both for a missing section and for a missing key, so the caller cannot
			// tell these cases apart.
			if (_sections.TryGetValue(section, out values) && values.TryGetValue(key, out value))
				return value;
			return null;
		}

		public void SetLocalProperty(string section, string key, string value)
		{
			Section(section)[key] = value;
		}

		public void SetLocalProperties(string section, Dictionary<string, string> properties)
		{
			Dictionary<string, string> values = Section(section);
			// Merges into the section: keys that are not in properties keep their old values.
			foreach (var item in properties)
				values[item.Key] = item.Value;
		}

		/// <summary>A copy of the section's values; the defaults (or an empty map) when it is missing.</summary>
		public Dictionary<string, string> GetLocalProperties(string section, Dictionary<string, string> defaults)
		{
			Dictionary<string, string> values;
			if (_sections.TryGetValue(section, out values))
				return new Dictionary<string, string>(values);
			// The caller's defaults object is returned itself, not a copy.
			return defaults ?? new Dictionary<string, string>();
		}

		public string[] GetLocalPropertyKeys(string section)
		{
			Dictionary<string, string> values;
			return _sections.TryGetValue(section, out values) ? values.Keys.ToArray() : new string[0];
		}

		public void DeleteLocalSection(string section)
		{
			// Removes the section only in memory; the file still holds it until the next
			// SaveSession.
			_sections.Remove(section);
		}

		public void SaveSession()
		{
			var root = new JSONClass();
			foreach (var section in _sections)
			{
				var values = new JSONClass();
				foreach (var item in section.Value)
					values[item.Key] = item.Value;
				root[section.Key] = values;
			}
			// Makes a missing folder first; it does nothing when the folder already exists.
			Directory.CreateDirectory(_folder);
			File.WriteAllText(Path.Combine(_folder, FileName), root.ToString());
		}

		private Dictionary<string, string> Section(string section)
		{
			Dictionary<string, string> values;
			if (!_sections.TryGetValue(section, out values))
			{
				values = new Dictionary<string, string>();
				_sections[section] = values;
			}
			return values;
		}
	}
}
