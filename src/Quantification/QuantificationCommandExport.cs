using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using CommonDataStructures;
using ResLibrary.ViewModel;

namespace Quantification
{
	/// <summary>Asks where an export is written.</summary>
	public static class QuantificationExportFile
	{
		/// <summary>Asks for a file of a type filter; null when cancelled. By default a save dialog asks.</summary>
		public static Func<string, string> Ask = AskWithDialog;

		private static string AskWithDialog(string filter)
		{
			using (SaveFileDialog dialog = new SaveFileDialog())
			{
				dialog.Filter = filter;
				return dialog.ShowDialog() == DialogResult.OK ? dialog.FileName : null;
			}
		}

		/// <summary>Writes CSV text, asking for the file when none is given; the file written, or null.</summary>
		internal static string WriteCsv(string fileName, Func<string> text)
		{
			if (String.IsNullOrEmpty(fileName))
				fileName = Ask(LanguageService.Instance.GetLocalizedString("ID_QuantificationCommand_CSVFilter"));
			if (!String.IsNullOrEmpty(fileName))
				File.WriteAllText(fileName, text(), Encoding.UTF8);
			return fileName;
		}
	}

	/// <summary>A command that does something with a picture of a chart.</summary>
	public interface IQuantificationCommandExportImage
	{
		Bitmap Image { get; set; }
		void Do();
	}

	/// <summary>Saves a chart picture to a file in the command's format.</summary>
	public abstract class QuantificationCommandExportImage : IQuantificationCommandExportImage
	{
		public Bitmap Image { get; set; }

		/// <summary>The file to write; when empty, <see cref="Do"/> asks <see cref="QuantificationExportFile"/>.</summary>
		public string FileName { get; set; }

		protected abstract ImageFormat Format { get; }
		protected abstract string Filter { get; }

		public virtual void Do()
		{
			if (String.IsNullOrEmpty(FileName))
				FileName = QuantificationExportFile.Ask(Filter);
			if (!String.IsNullOrEmpty(FileName))
				Image.Save(FileName, Format);
		}
	}

	public class QuantificationCommandExportJpeg : QuantificationCommandExportImage
	{
		protected override ImageFormat Format { get { return ImageFormat.Jpeg; } }
		protected override string Filter { get { return "JPEG (*.jpg)|*.jpg"; } }
	}

	public class QuantificationCommandExportTiff : QuantificationCommandExportImage
	{
		protected override ImageFormat Format { get { return ImageFormat.Tiff; } }
		protected override string Filter { get { return "TIFF (*.tif)|*.tif"; } }
	}

	/// <summary>Puts a chart picture on the clipboard.</summary>
	public class QuantificationCommandExportBitmapToClipboard : QuantificationCommandExportImage
	{
		protected override ImageFormat Format { get { return ImageFormat.Bmp; } }
		protected override string Filter { get { return ""; } }

		public override void Do()
		{
			Clipboard.SetImage(Image);
		}
	}

	/// <summary>
	/// Writes the graphs of a chart as CSV: the X column, then a column per graph named by its
	/// selector values, divided by the largest value of all graphs when normalized.
	/// </summary>
	public class QuantificationCommandExportExcel
	{
		/// <summary>The results (<see cref="ResultObject"/>) holding the graphs.</summary>
		public ArrayList Graphs { get; set; }

		/// <summary>The chart's name.</summary>
		public string Name { get; set; }

		/// <summary>The selector that the chart is split by, left out of the column names.</summary>
		public string DoNotShowSelector { get; set; }

		public bool NormalizeData { get; set; }

		/// <summary>The file to write; when empty, <see cref="Do"/> asks <see cref="QuantificationExportFile"/>.</summary>
		public string FileName { get; set; }

		public virtual void Do()
		{
			FileName = QuantificationExportFile.WriteCsv(FileName, CreateText);
		}

		/// <summary>The graphs as CSV text, a row per axis value.</summary>
		protected string CreateText()
		{
			List<IGraph> graphs = new List<IGraph>();
			StringBuilder header = new StringBuilder();
			List<double> axis = new List<double>();
			Dictionary<double, string[]> rows = new Dictionary<double, string[]>();
			double norm = 0;
			foreach (ResultObject result in Graphs)
			{
				IGraph graph = result.Object as IGraph;
				if (graph == null)
					continue;
				if (graphs.Count == 0)
					header.Append(QuantificationCommandTableExportExcel.Quote(Title(graph.Axis.Label, graph.Axis.Unit)));
				Hashtable shown = (Hashtable)result.SelectorMap.Clone();
				shown.Remove(DoNotShowSelector ?? "");
				header.Append(',').Append(QuantificationCommandTableExportExcel.Quote(Title(QuantifySelectionInfo.GetSelectorValues(shown, shown, false, "/"), NormalizeData ? "" : graph.Unit)));
				graphs.Add(graph);
				for (uint i = 0; i < graph.Count; i++)
					norm = Math.Max(norm, Math.Abs(graph[i].Value));
			}
			for (int column = 0; column < graphs.Count; column++)
			{
				IGraph graph = graphs[column];
				for (uint i = 0; i < graph.Count; i++)
				{
					PhysicalGraphValue value = graph[i];
					if (!rows.ContainsKey(value.AxisValue))
					{
						axis.Add(value.AxisValue);
						rows[value.AxisValue] = new string[graphs.Count];
					}
					double y = NormalizeData && norm != 0 ? value.Value / norm : value.Value;
					rows[value.AxisValue][column] = y.ToString("G6", CultureInfo.InvariantCulture);
				}
			}
			StringBuilder text = new StringBuilder(header.ToString()).AppendLine();
			foreach (double x in axis)
				text.Append(x.ToString("G6", CultureInfo.InvariantCulture)).Append(',').AppendLine(String.Join(",", rows[x]));
			return text.ToString();
		}

		private static string Title(string name, string unit)
		{
			return String.IsNullOrEmpty(unit) ? name : name + " [" + unit + "]";
		}
	}

	/// <summary>Puts the CSV text of a chart's graphs and the chart's picture on the clipboard.</summary>
	public class QuantificationCommandExportExcelToClipboard : QuantificationCommandExportExcel, IQuantificationCommandExportImage
	{
		public Bitmap Image { get; set; }

		public override void Do()
		{
			DataObject data = new DataObject();
			data.SetText(CreateText());
			if (Image != null)
				data.SetImage(Image);
			Clipboard.SetDataObject(data, true);
		}
	}
}
