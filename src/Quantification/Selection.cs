using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Quantification
{
	/// <summary>The names of the selectors that a result is filed under.</summary>
	public static class SelectorName
	{
		public const string ROIs = "ROIs";
		public const string Channels = "Channels";
		public const string Data = "Data";
	}

	/// <summary>A region of interest or a channel in a tool's selection list.</summary>
	public class ROIChannelInfo
	{
		/// <summary>The selector value.</summary>
		public string name;

		/// <summary>The selector the value belongs to (<see cref="Quantification.SelectorName"/>).</summary>
		public string SelectorName;

		/// <summary>Whether the results of this value are shown.</summary>
		public bool Selected;

		/// <summary>The text shown for the value.</summary>
		public string Text;

		public ROIChannelInfo(string name, string selectorName, bool selected)
		{
			this.name = name;
			Text = name;
			SelectorName = selectorName;
			Selected = selected;
		}
	}

	/// <summary>Reads the selector values of results.</summary>
	public static class QuantifySelectionInfo
	{
		/// <summary>
		/// The value of a selector in a result's map, where the header map holds that selector too; else "".
		/// </summary>
		public static string GetSelectorValue(Hashtable headerMap, Hashtable selectorMap, string selector)
		{
			if (headerMap == null || selectorMap == null || !headerMap.ContainsKey(selector) || !selectorMap.ContainsKey(selector))
				return "";
			return Convert.ToString(selectorMap[selector]);
		}

		/// <summary>
		/// The values of all selectors of the header map in a result's map, in the order of the
		/// selector names, each as "name=value" when asked, joined by the separator.
		/// </summary>
		public static string GetSelectorValues(Hashtable headerMap, Hashtable selectorMap, bool withSelectorNames, string separator)
		{
			if (headerMap == null || selectorMap == null)
				return "";
			List<string> selectors = new List<string>();
			foreach (object key in headerMap.Keys)
				selectors.Add(Convert.ToString(key));
			selectors.Sort(StringComparer.Ordinal);

			StringBuilder values = new StringBuilder();
			foreach (string selector in selectors)
			{
				if (!selectorMap.ContainsKey(selector))
					continue;
				if (values.Length > 0)
					values.Append(separator);
				if (withSelectorNames)
					values.Append(selector).Append('=');
				values.Append(Convert.ToString(selectorMap[selector]));
			}
			return values.ToString();
		}
	}
}
