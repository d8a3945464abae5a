using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CommonDataStructures;
using Quantification;
using Quantification.Forms;
using SoftwarePatterns;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quantification.Tests
{
	/// <summary>What the tests share: results as the host hands them in, and a message pump.</summary>
	public static class TestHelpers
	{
		/// <summary>A statistics table with a mean and a maximum.</summary>
		public static Table Statistics(double mean, double max, string unit = "a.u.")
		{
			Table table = new Table("Statistics");
			table.Add("Mean", mean, unit);
			table.Add("Maximum", max, unit);
			return table;
		}

		public static Hashtable Selectors(string roi, string channel)
		{
			return new Hashtable { { SelectorName.ROIs, roi }, { SelectorName.Channels, channel } };
		}

		/// <summary>Clears the results of the intensity tools and resets their settings.</summary>
		public static void ResetLogic()
		{
			// Tests run one at a time because they share this singleton, SubjectManager, the
			// clipboard and the export hook.
			QuanificationLogic logic = QuanificationLogic.Instance;
			foreach (QuantificationResultsCollection collection in new[] { logic.LineProfileResults, logic.StackProfileResults, logic.HistogramResults, logic.PSFResults })
				((QuantificationResults)collection.GetResults(collection.MainQuantResultID)).Clear();
			QuantifyEntries entries = logic.QuantifyEntries;
			foreach (ChartSubjectEntries tool in new[] { entries.LineProfileEntries, entries.StackProfileEntries, entries.HistogramEntries, entries.PSFEntries })
				tool.Sorting.Set(EQuantifyDisplaySort.ByChannels);
			entries.CurrentIntensityTool.Set(EQuantifyIntensityToolType.LineProfile);
			// The resets are delivered now, before the next test builds its displays.
			SubjectManager.Update();
		}

		public static QuantificationResults Main(QuantificationResultsCollection collection)
		{
			return (QuantificationResults)collection.GetResults(collection.MainQuantResultID);
		}

		/// <summary>Delivers the subject changes and runs the Windows Forms timers.</summary>
		public static void Pump()
		{
			SubjectManager.Update();
			// Four rounds of 60 ms give the Windows Forms timers about 240 ms to tick; the last
			// DoEvents handles what their final ticks posted.
			for (int i = 0; i < 4; i++)
			{
				Application.DoEvents();
				Thread.Sleep(60);
			}
			Application.DoEvents();
		}

		/// <summary>
		/// Runs a test with the exports' file question answered by a file in a new folder, named
		/// after the first word of the file filter (JPEG, TIFF, CSV); the folder is removed afterwards.
		/// </summary>
		public static void WithExportFolder(Action<string> test)
		{
			WithFolder(folder =>
			{
				Func<string, string> ask = QuantificationExportFile.Ask;
				// A filter such as "CSV files|*.csv" gives the path folder/CSV.
				QuantificationExportFile.Ask = filter => Path.Combine(folder, filter.Split('|')[0].Split(' ')[0]);
				try
				{
					test(folder);
				}
				finally
				{
					// The static hook is restored even if the test throws.
					QuantificationExportFile.Ask = ask;
				}
			});
		}

		/// <summary>Runs a test with a new folder, which is removed afterwards.</summary>
		public static void WithFolder(Action<string> test)
		{
			// A new Guid per run keeps the folder apart from leftovers of earlier runs.
			string folder = Path.Combine(Path.GetTempPath(), "test-" + Guid.NewGuid());
			Directory.CreateDirectory(folder);
			try
			{
				test(folder);
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		/// <summary>Shows a panel in a form, as the host does.</summary>
		public static Form Show(Control panel)
		{
			Form form = new Form { Width = 900, Height = 700 };
			// Docking fills the 900 by 700 form, so the panel lays out its tables at a real size.
			panel.Dock = DockStyle.Fill;
			form.Controls.Add(panel);
			form.Show();
			Pump();
			return form;
		}

		/// <summary>The tables shown in a control, top to bottom.</summary>
		public static List<QuantificationSingleTableObserver> Tables(Control root)
		{
			List<QuantificationSingleTableObserver> tables = new List<QuantificationSingleTableObserver>();
			Collect(root, tables);
			// Tables can sit in different parents, so their screen Y is compared, not their
			// Location, which is relative to the parent.
			return tables.OrderBy(t => t.Parent.PointToScreen(t.Location).Y).ToList();
		}

		private static void Collect(Control control, List<QuantificationSingleTableObserver> tables)
		{
			foreach (Control child in control.Controls)
			{
				// A hidden table is left out, but the search still goes on into its children.
				if (child is QuantificationSingleTableObserver && child.Visible)
					tables.Add((QuantificationSingleTableObserver)child);
				Collect(child, tables);
			}
		}

		/// <summary>The column headers of a table.</summary>
		public static string[] Columns(TableControl.TableView table)
		{
			return Enumerable.Range(0, table.ColumnCount).Select(table.GetHeaderText_X).ToArray();
		}

		/// <summary>The row headers of a table.</summary>
		public static string[] Rows(TableControl.TableView table)
		{
			return Enumerable.Range(0, table.RowCount).Select(table.GetHeaderText_Y).ToArray();
		}
	}
}
