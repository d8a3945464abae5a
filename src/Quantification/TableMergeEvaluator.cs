using System;
using System.Collections;
using System.Collections.Generic;
using CommonDataStructures;

namespace Quantification
{
	/// <summary>
	/// Merges the rows of several tables by name and unit: tables with the same entries share
	/// their rows, a table with other entries gets rows of its own below.
	/// </summary>
	public class TableMergeEvaluator
	{
		/// <summary>A row: the name and unit of a table entry.</summary>
		public class CNameUnit
		{
			public CNameUnit(string entryName, string unit)
			{
				EntryName = entryName;
				Unit = unit;
			}

			public string EntryName { get; private set; }
			public string Unit { get; private set; }

			/// <summary>The row's text: the name and, where there is one, the unit in brackets.</summary>
			public string Name
			{
				get { return String.IsNullOrEmpty(Unit) ? EntryName : EntryName + " [" + Unit + "]"; }
			}
		}

		private readonly List<CNameUnit> m_NameUnits = new List<CNameUnit>();
		private readonly Dictionary<ITable, int> m_StartRows = new Dictionary<ITable, int>();

		/// <summary>The rows found by <see cref="Analyse"/>.</summary>
		public List<CNameUnit> NameUnitList
		{
			get { return m_NameUnits; }
		}

		/// <summary>Finds the rows of the tables.</summary>
		public void Analyse(ArrayList tables)
		{
			m_NameUnits.Clear();
			m_StartRows.Clear();
			Dictionary<string, int> blocks = new Dictionary<string, int>();
			foreach (ITable table in tables)
			{
				string key = "";
				for (int i = 0; i < table.Count; i++)
					key += table[i].Name + "\u0001" + table[i].Unit + "\u0002";

				int startRow;
				if (!blocks.TryGetValue(key, out startRow))
				{
					startRow = m_NameUnits.Count;
					blocks.Add(key, startRow);
					for (int i = 0; i < table.Count; i++)
						m_NameUnits.Add(new CNameUnit(table[i].Name, table[i].Unit));
				}
				m_StartRows[table] = startRow;
			}
		}

		/// <summary>The first row of a table's entries.</summary>
		public int GetStartRow(ITable table)
		{
			int startRow;
			return m_StartRows.TryGetValue(table, out startRow) ? startRow : 0;
		}
	}
}
