// Stand-in for the host's ResLibrary language service: the English texts, read from the
// "LanguageTexts.txt" resources (lines "ID=Text") of the loaded assemblies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace ResLibrary.ViewModel
{
	/// <summary>Returns the text of a text id.</summary>
	public class LanguageService
	{
		public static readonly LanguageService Instance = new LanguageService();

		private readonly Dictionary<string, string> m_Texts = new Dictionary<string, string>();
		private readonly HashSet<Assembly> m_Read = new HashSet<Assembly>();

		/// <summary>The text of the id, or the id itself where no text is known.</summary>
		public string GetLocalizedString(string id)
		{
			string text;
			if (!m_Texts.TryGetValue(id, out text))
			{
				ReadNewAssemblies();
				if (!m_Texts.TryGetValue(id, out text))
					text = id;
			}
			return text;
		}

		private void ReadNewAssemblies()
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (!m_Read.Add(assembly) || assembly.IsDynamic)
					continue;
				Stream stream = assembly.GetManifestResourceStream("LanguageTexts.txt");
				if (stream == null)
					continue;
				using (StreamReader reader = new StreamReader(stream))
				{
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						int index = line.IndexOf('=');
						if (index > 0)
							m_Texts[line.Substring(0, index).Trim()] = line.Substring(index + 1).Trim();
					}
				}
			}
		}
	}
}
