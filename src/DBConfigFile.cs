/*
 * Holds key/value settings in a dictionary that can be loaded from, or saved to, a UTF-16 text
 * file of key=value lines. ReadFile adds entries from a file, WriteValue sets them in memory,
 * GetValue reads them back with null for an absent key, and WriteFile writes every entry out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace DBOptimization
{
	public class DBConfigFile
	{
		private IDictionary<string, string> m_dictionary = new Dictionary<string, string>();

		public DBConfigFile()
		{
		}

		/// <summary>
		/// Drops the null and empty strings that Split leaves, for example between the '\r' and
		/// '\n' of a line break.
		/// </summary>
		private IList ClearSplit(string[] fileSplit)
		{
			IList clearSplit = new ArrayList();
			for (int i = 0; i < fileSplit.Length; i++)
			{
				if (!string.IsNullOrEmpty(fileSplit[i]))
				{
					clearSplit.Add(fileSplit[i]);
				}
			}
			return clearSplit;
		}

		public void WriteFile(string fileName)
		{
			using (System.IO.StreamWriter writeTo = 
				new StreamWriter(fileName, false, Encoding.Unicode))
			{
				foreach (KeyValuePair<string, string> pair in m_dictionary)
				{
					writeTo.WriteLine(pair.Key + "=" + pair.Value);
				}
			}
		}

		public void ReadFile(string fileName)
		{
			string readFromFile = "";
			using (System.IO.StreamReader readFrom = new StreamReader(fileName, Encoding.Unicode))
			{
				readFromFile = readFrom.ReadToEnd();
			}


			IList lines = ClearSplit(readFromFile.Split('\r', '\n'));

			foreach (string line in lines)
			{
				// Only the first '=' splits the line, so a value may contain '='.
				// "=x" yields key "x" with an empty value.
				IList words = ClearSplit(line.Split(new char[] { '=' }, 2));
				string key = words.Count > 0 ? words[0].ToString() : null;
				string value = words.Count > 1 ? words[1].ToString() : "";

				if (key != null)
				{
					// Add throws if the file repeats a key or if ReadFile runs twice on the same
					// instance.
					m_dictionary.Add(new KeyValuePair<string, string>(key, value));
				}
			}
		}

		public string GetValue(string key)
		{
			if (m_dictionary.ContainsKey(key))
			{
				return m_dictionary[key];
			}
			
			return null;
		}

		public void WriteValue(string key, string sValue)
		{
			// Assigning through the indexer overwrites an existing key instead of throwing.
			m_dictionary[key] = sValue;
		}
	}
}
