/*
 * Reads and writes key=value pairs in Setting.ini, matching trimmed section and key names
 * case-insensitively. Nothing is cached: each call reads the UTF-8 file again, and edits rewrite
 * it whole. ReadInt and ReadBool parse Read's text, falling back to their default. File errors are
 * caught and dropped, so reads give the default and edits return silently.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Serialization;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace DeviceConfigTool.CommonUtilityTool
{
	/// <summary>
	/// INI 配置文件读取、写入
	/// </summary>
	internal class IniHelper
	{
		/// <summary>
		/// Tracks the current [section] and skips blank lines and those starting with ; or #. It
		/// returns the text after the first = of the first matching key, so "a = b=c" gives "b=c".
		/// </summary>
		public static string Read(string section, string key, string defaultValue = "")
		{
			try
			{
				if (!File.Exists(IniPath))
				{
					return defaultValue;
				}

				string currentSection = "";

				foreach (string line in File.ReadAllLines(IniPath, Encoding.UTF8))
				{
					string trimLine = line.Trim();

					if (string.IsNullOrWhiteSpace(trimLine) ||
						trimLine.StartsWith(";") ||
						trimLine.StartsWith("#"))
					{
						continue;
					}

					if (trimLine.StartsWith("[") && trimLine.EndsWith("]"))
					{
						currentSection = trimLine.Substring(1, trimLine.Length - 2).Trim();
						continue;
					}

					if (!string.Equals(currentSection, section, StringComparison.OrdinalIgnoreCase))
					{
						continue;
					}

					int index = trimLine.IndexOf('=');
					// Index 0 is an empty key such as "=x".
					if (index <= 0)
					{
						continue;
					}

					string currentKey = trimLine.Substring(0, index).Trim();
					string currentValue = trimLine.Substring(index + 1).Trim();

					if (string.Equals(currentKey, key, StringComparison.OrdinalIgnoreCase))
					{
						return currentValue;
					}
				}
			}
			catch
			{
			}

			return defaultValue;
		}

		/// <summary>
		/// An absent key parses back to the default; text like "abc", or a number past int range,
		/// also returns it.
		/// </summary>
		public static int ReadInt(string section, string key, int defaultValue = 0)
		{
			string value = Read(section, key, defaultValue.ToString());

			if (!int.TryParse(value, out int result))
			{
				return defaultValue;
			}

			return result;
		}

		/// <summary>
		/// Only "true" or "false", in any case, parse; "1" or "yes" give defaultValue.
		/// </summary>
		public static bool ReadBool(string section, string key, bool defaultValue = false)
		{
			string value = Read(section, key, defaultValue.ToString());

			if (!bool.TryParse(value, out bool result))
			{
				return defaultValue;
			}

			return result;
		}

		/// <summary>
		/// A new file gets only the section and the pair. Otherwise the first matching key line in
		/// that section is replaced. Failing that, the pair goes before the next header or at the
		/// end. A missing section is appended, with a blank line before it.
		/// </summary>
		public static void Write(string section, string key, string value)
		{
			try
			{
				if (!File.Exists(IniPath))
				{
					File.WriteAllText(
						IniPath,
						"[" + section + "]" + Environment.NewLine +
						key + "=" + value,
						Encoding.UTF8);

					return;
				}

				List<string> lines = File.ReadAllLines(IniPath, Encoding.UTF8).ToList();

				bool inSection = false;
				bool updated = false;

				for (int i = 0; i < lines.Count; i++)
				{
					string trimLine = lines[i].Trim();

					if (trimLine.StartsWith("[") && trimLine.EndsWith("]"))
					{
						string currentSection = trimLine.Substring(1, trimLine.Length - 2).Trim();

						if (string.Equals(currentSection, section, StringComparison.OrdinalIgnoreCase))
						{
							inSection = true;
							continue;
						}

						if (inSection)
						{
							// Inserting at i keeps the pair inside the section, ahead of the next
							// header.
							lines.Insert(i, key + "=" + value);
							updated = true;
							break;
						}
					}

					if (inSection)
					{
						int index = trimLine.IndexOf('=');

						if (index > 0)
						{
							string currentKey = trimLine.Substring(0, index).Trim();

							if (string.Equals(currentKey, key, StringComparison.OrdinalIgnoreCase))
							{
								lines[i] = key + "=" + value;
								updated = true;
								break;
							}
						}
					}
				}

				if (inSection && !updated)
				{
					lines.Add(key + "=" + value);
					updated = true;
				}

				if (!inSection)
				{
					lines.Add("");
					lines.Add("[" + section + "]");
					lines.Add(key + "=" + value);
				}

				File.WriteAllLines(IniPath, lines, Encoding.UTF8);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Removes only the first matching key line, in any section of that name, since inSection
		/// is recomputed at each header.
		/// </summary>
		public static void DeleteKey(string section, string key)
		{
			if (!File.Exists(IniPath))
			{
				return;
			}

			try
			{
				List<string> lines = File.ReadAllLines(IniPath, Encoding.UTF8).ToList();

				bool inSection = false;

				for (int i = 0; i < lines.Count; i++)
				{
					string trimLine = lines[i].Trim();

					if (trimLine.StartsWith("[") && trimLine.EndsWith("]"))
					{
						string currentSection = trimLine.Substring(1, trimLine.Length - 2).Trim();
						inSection = string.Equals(currentSection, section, StringComparison.OrdinalIgnoreCase);
						continue;
					}

					if (!inSection)
					{
						continue;
					}

					int index = trimLine.IndexOf('=');

					if (index <= 0)
					{
						continue;
					}

					string currentKey = trimLine.Substring(0, index).Trim();

					if (string.Equals(currentKey, key, StringComparison.OrdinalIgnoreCase))
					{
						lines.RemoveAt(i);
						break;
					}
				}

				// Rewritten even when nothing was removed.
				File.WriteAllLines(IniPath, lines, Encoding.UTF8);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Resolved against the application's base directory, not the working directory.
		/// </summary>
		private static readonly string IniPath = System.IO.Path.Combine(
			System.AppDomain.CurrentDomain.BaseDirectory,
			"Setting.ini");
	}
}
