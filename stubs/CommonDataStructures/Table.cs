// Stand-in for the maker's CommonDataStructures tables: a named list of entries, each a
// name, a value and a unit, as the statistics results hold them.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace CommonDataStructures
{
	/// <summary>One line of a table.</summary>
	public interface ITableEntry
	{
		string Name { get; }
		string Unit { get; }
		string ValueAsString { get; }
	}

	/// <summary>A list of table entries.</summary>
	public interface ITable
	{
		string Name { get; }
		int Count { get; }
		ITableEntry this[int index] { get; }
	}

	/// <summary>A table entry holding a number.</summary>
	public class TableEntry : ITableEntry
	{
		public TableEntry(string name, double value, string unit)
		{
			Name = name;
			Value = value;
			Unit = unit ?? "";
		}

		public string Name { get; private set; }
		public string Unit { get; private set; }
		public double Value { get; private set; }

		public string ValueAsString
		{
			get { return double.IsNaN(Value) ? "" : Value.ToString("G5", CultureInfo.InvariantCulture); }
		}
	}

	/// <summary>A named list of entries.</summary>
	public class Table : ITable
	{
		private readonly List<ITableEntry> m_Entries = new List<ITableEntry>();

		public Table(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
		public int Count { get { return m_Entries.Count; } }
		public ITableEntry this[int index] { get { return m_Entries[index]; } }

		public void Add(ITableEntry entry)
		{
			m_Entries.Add(entry);
		}

		public void Add(string name, double value, string unit)
		{
			Add(new TableEntry(name, value, unit));
		}
	}
}

namespace CommonDataStructures.ROIs
{
	/// <summary>Names of regions of interest, which may carry an ID after '#'.</summary>
	public static class ROI
	{
		/// <summary>Returns the name without its trailing "#ID".</summary>
		public static string RemoveID(string name)
		{
			if (String.IsNullOrEmpty(name))
				return name;
			int index = name.LastIndexOf('#');
			return index > 0 ? name.Substring(0, index).TrimEnd() : name;
		}
	}
}
