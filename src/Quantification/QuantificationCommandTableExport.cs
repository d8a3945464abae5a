using System;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using CommonDataStructures;

namespace Quantification
{
	/// <summary>
	/// Writes statistics tables as CSV: a column per table, named by its selector values, and a
	/// row per entry name and unit, merged as the table display merges them.
	/// </summary>
	public class QuantificationCommandTableExportExcel
	{
		/// <summary>The results (<see cref="ResultObject"/>) holding the tables.</summary>
		public ArrayList Tables { get; set; }

		/// <summary>The file to write; when empty, <see cref="Do"/> asks <see cref="QuantificationExportFile"/>.</summary>
		public string FileName { get; set; }

		public virtual void Do()
		{
			FileName = QuantificationExportFile.WriteCsv(FileName, CreateText);
		}

		/// <summary>The tables as CSV text.</summary>
		protected string CreateText()
		{
			ArrayList tables = new ArrayList();
			StringBuilder text = new StringBuilder();
			foreach (ResultObject result in Tables)
			{
				ITable table = result.Object as ITable;
				if (table == null)
					continue;
				tables.Add(table);
				text.Append(',').Append(Quote(QuantifySelectionInfo.GetSelectorValues(result.SelectorMap, result.SelectorMap, false, "/")));
			}
			text.AppendLine();

			TableMergeEvaluator evaluator = new TableMergeEvaluator();
			evaluator.Analyse(tables);
			string[,] cells = new string[evaluator.NameUnitList.Count, tables.Count];
			for (int column = 0; column < tables.Count; column++)
			{
				ITable table = (ITable)tables[column];
				int startRow = evaluator.GetStartRow(table);
				for (int i = 0; i < table.Count; i++)
					cells[startRow + i, column] = table[i].ValueAsString;
			}
			for (int row = 0; row < evaluator.NameUnitList.Count; row++)
			{
				text.Append(Quote(evaluator.NameUnitList[row].Name));
				for (int column = 0; column < tables.Count; column++)
					text.Append(',').Append(Quote(cells[row, column] ?? ""));
				text.AppendLine();
			}
			return text.ToString();
		}

		internal static string Quote(string value)
		{
			if (value.IndexOfAny(new char[] { ',', '"', '\n' }) < 0)
				return value;
			return "\"" + value.Replace("\"", "\"\"") + "\"";
		}
	}

	/// <summary>Puts the CSV text of statistics tables on the clipboard.</summary>
	public class QuantificationCommandTableExportExcelToClipboard : QuantificationCommandTableExportExcel
	{
		public override void Do()
		{
			Clipboard.SetText(CreateText());
		}
	}
}
