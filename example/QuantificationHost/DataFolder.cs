using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using CommonDataStructures;
using Quantification;
using LMSDataContainerWrapper;

namespace QuantificationHost
{
	/// <summary>
	/// The host's input: CSV files of graphs, the first column the X axis ("Name [unit]"), each
	/// further column a graph named "ROI/Channel [unit]", and PNG frames of a time series. The
	/// host hands the graphs and their statistics tables to the results of the plug-in, and the
	/// frames as an image to its data container.
	/// </summary>
	public class DataFolder
	{
		/// <summary>One column of a CSV file.</summary>
		public class Column
		{
			public string Name;
			public string Unit;
			public double[] Values;
		}

		/// <summary>One CSV file: its X axis and graphs.</summary>
		public class GraphFile
		{
			public Column XAxis;
			public List<Column> Graphs = new List<Column>();
		}

		private readonly string m_Folder;

		public DataFolder(string folder)
		{
			m_Folder = folder;
		}

		/// <summary>Reads a CSV file of the folder, or null where it is missing.</summary>
		public GraphFile Read(string fileName)
		{
			string path = Path.Combine(m_Folder, fileName);
			if (!File.Exists(path))
				return null;
			string[] lines = File.ReadAllLines(path).Where(l => l.Trim().Length > 0).ToArray();
			string[] header = lines[0].Split(',');
			string[][] rows = lines.Skip(1).Select(l => l.Split(',')).ToArray();
			List<Column> columns = new List<Column>();
			for (int c = 0; c < header.Length; c++)
			{
				Column column = ParseHeader(header[c]);
				column.Values = rows.Select(row => double.Parse(row[c], CultureInfo.InvariantCulture)).ToArray();
				columns.Add(column);
			}
			return new GraphFile { XAxis = columns[0], Graphs = columns.Skip(1).ToList() };
		}

		/// <summary>The PNG files "name_*.png" of the folder, in name order, as the frames of a time series image; null where there are none.</summary>
		public DMImage ReadFrames(string name)
		{
			string[] files = Directory.GetFiles(m_Folder, name + "_*.png").OrderBy(f => f, StringComparer.Ordinal).ToArray();
			if (files.Length == 0)
				return null;
			List<Bitmap> frames = files.Select(f => new Bitmap(f)).ToList();
			ImageDescription description = new ImageDescription(
				new DimDescription(EDimIdentifier.DimensionX, (ulong)frames[0].Width),
				new DimDescription(EDimIdentifier.DimensionY, (ulong)frames[0].Height),
				new DimDescription(EDimIdentifier.DimensionT, (ulong)frames.Count));
			return new DMImage(description, frames);
		}

		/// <summary>The colours of the ROIs and channels, in the order they come in a file.</summary>
		private static readonly Color[] s_Colours = { Color.Red, Color.Green, Color.Blue, Color.DarkOrange, Color.Magenta, Color.Teal };

		/// <summary>Hands a CSV file's graphs, coloured by ROI and channel, then their statistics, to results.</summary>
		public void Load(string fileName, QuantificationResults results)
		{
			results.Clear();
			GraphFile file = Read(fileName);
			if (file == null)
				return;
			foreach (Column graph in file.Graphs)
			{
				Hashtable selectors = Selectors(graph);
				ResultObject result = results.Add(CreateGraph(file.XAxis, graph), selectors);
				result.Name = graph.Name;
				foreach (string selector in new[] { SelectorName.ROIs, SelectorName.Channels })
					result.SelectorColors[selector] = s_Colours[results.GetSelectorPossibilities(selector).IndexOf(selectors[selector]) % s_Colours.Length];
			}
			foreach (Column graph in file.Graphs)
				results.Add(CreateStatistics(file.XAxis, graph), Selectors(graph)).Name = graph.Name;
		}

		/// <summary>
		/// Hands the files "tool.ID.csv" to the tool's further results under each ID, each result
		/// named after its column; the further results whose file is gone are emptied.
		/// </summary>
		public void LoadFurther(string tool, QuantificationResultsCollection collection)
		{
			IEnumerable<string> files = Directory.GetFiles(m_Folder, tool + ".*.csv").Select(f => Path.GetFileNameWithoutExtension(f).Substring(tool.Length + 1));
			IEnumerable<uint> ids = collection.GetExistingQuantificationResults().Cast<IQuantificationResults>().Select(r => r.ID).Where(r => r != collection.MainQuantResultID)
				.Union(files.Where(n => n.Length > 0 && n.All(Char.IsDigit)).Select(UInt32.Parse));
			foreach (uint further in ids.ToList())
			{
				QuantificationResults results = (QuantificationResults)(collection.GetResults(further) ?? collection.AddResults(further));
				results.Name = "Further results " + further;
				Load(tool + "." + further + ".csv", results);
			}
		}

		/// <summary>Hands the acquisition events of "events.csv" (header "Time [s],Event", an event a row) to the event markers, in place of those there.</summary>
		public void LoadEvents(EventMarkers markers)
		{
			markers.Events.Clear();
			string path = Path.Combine(m_Folder, "events.csv");
			if (!File.Exists(path))
				return;
			foreach (string line in File.ReadAllLines(path).Skip(1).Where(l => l.Trim().Length > 0))
			{
				int comma = line.IndexOf(',');
				markers.Add(new AcquisitionEvent { RelativeTime = double.Parse(line.Substring(0, comma), CultureInfo.InvariantCulture), Name = line.Substring(comma + 1).Trim() });
			}
		}

		/// <summary>
		/// Hands the graphs of "tracking.csv", in column order, to the object tracker's results 0 to 3
		/// (3 the velocity), which stay the same objects; a result without a column gets none.
		/// Result 4, the object path's picture, is the object path view's.
		/// </summary>
		public void LoadTracking(QuantificationResults tracking)
		{
			GraphFile file = Read("tracking.csv");
			ArrayList results = tracking.GetAllResultObjects();
			for (int i = 0; i < 4; i++)
				((ResultObject)results[i]).Object = file != null && i < file.Graphs.Count ? CreateGraph(file.XAxis, file.Graphs[i]) : null;
		}

		private static Hashtable Selectors(Column graph)
		{
			string[] names = graph.Name.Split('/');
			Hashtable selectors = new Hashtable();
			selectors[SelectorName.ROIs] = names[0];
			selectors[SelectorName.Channels] = names.Length > 1 ? names[1] : "";
			return selectors;
		}

		/// <summary>A column as a graph along the X axis, labelled by its channel; a stack profile where the X axis names a stack dimension.</summary>
		public static Graph CreateGraph(Column xAxis, Column column)
		{
			string[] names = column.Name.Split('/');
			string label = names[names.Length - 1];
			EStackProfileDimIdentifier dimension;
			Graph graph = Enum.TryParse(xAxis.Name, out dimension)
				? new Graph_StackProfile(label, column.Unit, xAxis.Name, xAxis.Unit, dimension)
				: new Graph(label, column.Unit, xAxis.Name, xAxis.Unit);
			for (int i = 0; i < column.Values.Length; i++)
				graph.Add(xAxis.Values[i], column.Values[i]);
			return graph;
		}

		/// <summary>The statistics of a graph: mean, minimum, maximum and the X range it covers.</summary>
		public static Table CreateStatistics(Column xAxis, Column graph)
		{
			Table table = new Table(graph.Name);
			table.Add("Mean", graph.Values.Average(), graph.Unit);
			table.Add("Minimum", graph.Values.Min(), graph.Unit);
			table.Add("Maximum", graph.Values.Max(), graph.Unit);
			table.Add(xAxis.Name + " range", xAxis.Values.Max() - xAxis.Values.Min(), xAxis.Unit);
			return table;
		}

		private static Column ParseHeader(string text)
		{
			text = text.Trim();
			int open = text.LastIndexOf('[');
			if (open < 0 || !text.EndsWith("]"))
				return new Column { Name = text, Unit = "" };
			return new Column { Name = text.Substring(0, open).Trim(), Unit = text.Substring(open + 1, text.Length - open - 2) };
		}
	}
}
