/*
 * Tests for the statistics panels: the intensity statistics display over the four intensity tools,
 * the single and motion statistics displays, and the table control with its menu, CSV export and
 * colour scheme. Most tests fill the QuanificationLogic singleton after ResetLogic, because the
 * singleton keeps its results from test to test. They then show the panel in a form, change a
 * subject entry or result, Pump, and read the tables back from top to bottom. GetItemText takes
 * the row first and the column second, and Statistics puts the mean in row 0 and the maximum in
 * row 1.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GUISubject;
using Quantification.Forms;
using SoftwarePatterns;
using Xunit;
using static Quantification.Tests.TestHelpers;

namespace Quantification.Tests
{
	public class StatisticsTests
	{
		/// <summary>
		/// Two ROIs by two channels. Ch 1 has means 10 and 11 and maxima 20 and 21, and Ch 2 has
		/// means 30 and 31 and maxima 40 and 41.
		/// </summary>
		private static void AddLineProfile()
		{
			QuantificationResults results = Main(QuanificationLogic.Instance.LineProfileResults);
			results.Add(Statistics(10, 20), Selectors("ROI 1", "Ch 1"));
			results.Add(Statistics(11, 21), Selectors("ROI 2", "Ch 1"));
			results.Add(Statistics(30, 40), Selectors("ROI 1", "Ch 2"));
			results.Add(Statistics(31, 41), Selectors("ROI 2", "Ch 2"));
		}

		[Fact]
		public void IntensityStatistics_ShowOneTablePerChannel_AndFollowTheTool()
		{
			ResetLogic();
			AddLineProfile();
			// This histogram result stays hidden while the current tool is the line profile.
			Main(QuanificationLogic.Instance.HistogramResults).Add(Statistics(5, 9, "pixels"), Selectors("ROI 1", "Ch 1"));
			var display = new ModuleQuantifyStatisticsDisplay();
			using (Show(display))
			{
				var tables = Tables(display);
				Assert.Equal("Line Profile Statistics", display.Text);
				Assert.Equal(2, tables.Count);
				Assert.Equal(new[] { "Ch 1", "Ch 2" }, tables.Select(t => t.TopLeftText));
				Assert.Equal(new[] { "ROI 1", "ROI 2" }, Columns(tables[0]));
				Assert.Equal(new[] { "Mean [a.u.]", "Maximum [a.u.]" }, Rows(tables[0]));
				// Row 0 is the mean and column 1 is ROI 2 in the Ch 1 table, giving 11.
				Assert.Equal("11", tables[0].GetItemText(0, 1));
				Assert.Equal("41", tables[1].GetItemText(1, 1));

				// Only Ch 1 has histogram results, so one table remains, and its row 1, the
				// maximum, reads 9.
				QuanificationLogic.Instance.QuantifyEntries.CurrentIntensityTool.Set(EQuantifyIntensityToolType.Histogram);
				Pump();
				tables = Tables(display);
				Assert.Equal("Histogram Statistics", display.Text);
				Assert.Single(tables);
				Assert.Equal(new[] { "Mean [pixels]", "Maximum [pixels]" }, Rows(tables[0]));
				Assert.Equal("9", tables[0].GetItemText(1, 0));
			}
			// Closing the display disposes the containers of all four tools, shown or not.
			foreach (string name in new[] { "m_LineProfileStatistics", "m_StackProfileStatistics", "m_HistogramStatistics", "m_PSFStatistics" })
				Assert.True(ChartTests.Field<Control>(display, name).IsDisposed);
		}

		[Fact]
		public void SortOrders_RegroupTheTables()
		{
			ResetLogic();
			AddLineProfile();
			var display = new ModuleQuantifyStatisticsDisplay();
			using (Show(display))
			{
				// the intensity statistics follow the stack profile's sort order
				QuanificationLogic.Instance.QuantifyEntries.StackProfileEntries.Sorting.Set(EQuantifyDisplaySort.ByObjects);
				// Sorted by objects, each ROI gets a table with channels as columns. ROI 1's mean
				// for Ch 2 is 30.
				Pump();
				var tables = Tables(display);
				Assert.Equal(new[] { "ROI 1", "ROI 2" }, tables.Select(t => t.TopLeftText));
				Assert.Equal(new[] { "Ch 1", "Ch 2" }, Columns(tables[0]));
				Assert.Equal("30", tables[0].GetItemText(0, 1));

				// All in one table, the columns run channel by channel within each ROI. Column 3,
				// Ch 2/ROI 2, holds the mean 31.
				QuanificationLogic.Instance.QuantifyEntries.StackProfileEntries.Sorting.Set(EQuantifyDisplaySort.AllInOne);
				Pump();
				tables = Tables(display);
				Assert.Single(tables);
				Assert.Equal(new[] { "Ch 1/ROI 1", "Ch 2/ROI 1", "Ch 1/ROI 2", "Ch 2/ROI 2" }, Columns(tables[0]));
				Assert.Equal("31", tables[0].GetItemText(0, 3));
			}
		}

		[Fact]
		public void SelectionLists_FollowTheResults_AndKeepWhatWasDeselected()
		{
			ResetLogic();
			AddLineProfile();
			var display = new ModuleQuantifyStatisticsDisplay();
			using (Show(display))
			{
				var rois = QuanificationLogic.Instance.QuantifyEntries.LineProfileEntries.ROISelection;
				Assert.Equal(new[] { "ROI 1", "ROI 2" }, rois.Value.Cast<ROIChannelInfo>().Select(r => r.name));
				((ROIChannelInfo)rois.Value[1]).Selected = false;
				// Setting the entry again publishes the deselection, so the table drops ROI 2.
				rois.Set(rois.Value);
				Pump();
				Assert.Equal(new[] { "ROI 1" }, Columns(Tables(display)[0]));

				// A new ROI joins the list and is shown, while ROI 2 stays deselected.
				Main(QuanificationLogic.Instance.LineProfileResults).Add(Statistics(50, 60), Selectors("ROI 3", "Ch 1"));
				Pump();
				Assert.Equal(new[] { "ROI 1", "ROI 3" }, Columns(Tables(display)[0]));
			}
		}

		[Fact]
		public void SingleStatistics_ShowTheirResults_AndFurtherResultsAsOwnTables()
		{
			var collection = new QuantificationResultsCollection("SingleTest");
			Main(collection).Add(Statistics(1, 2), Selectors("ROI 1", "Ch 1"));
			// A collection and entries of its own, so this test does not touch the singleton.
			var entries = new ChartSubjectEntries("SingleTest", collection);
			var display = new ModuleQuantifySingleStatisticsDisplay(entries, collection);
			using (Show(display))
			{
				var tables = Tables(display);
				Assert.Single(tables);
				Assert.Equal("2", tables[0].GetItemText(1, 0));

				// Adding further results with id 1 to the collection should make the display
				// rebuild after the next Pump.
				QuantificationResults further = collection.AddResults(1);
				var colocalization = new CommonDataStructures.Table("Colocalization");
				colocalization.Add("Pearson", 0.5, "");
				further.Add(colocalization, Selectors("ROI 1", "Ch 1"));
				Pump();
				tables = Tables(display);
				// further results come first, each in a table of its own
				Assert.Equal(2, tables.Count);
				Assert.Equal(new[] { "Pearson" }, Rows(tables[0]));
				// Columns of further results join channel and ROI, as in the all-in-one order.
				Assert.Equal("Ch 1/ROI 1", Columns(tables[0])[0]);
				Assert.Equal(new[] { "Mean [a.u.]", "Maximum [a.u.]" }, Rows(tables[1]));
			}
		}

		[Fact]
		public void MotionStatistics_ShowTheFirstTable_AndFollowTheResults()
		{
			var motion = new QuantificationResults(0);
			motion.Add(Statistics(0.5, 0.8, "µm/s"), Selectors("Cell 1", "Speed"));
			motion.Add(Statistics(0.7, 0.9, "µm/s"), Selectors("Cell 2", "Speed"));
			var display = new ModuleQuantifyMotionStatisticsDisplay(motion);
			using (Show(display))
			{
				var tables = Tables(display);
				Assert.Single(tables);
				// Only the Cell 1 column is shown, so Cell 2's result is not part of the displayed
				// table. Its row 1, the maximum, is 0.8.
				Assert.Equal(new[] { "Cell 1" }, Columns(tables[0]));
				Assert.Equal("0.8", tables[0].GetItemText(1, 0));

				// Clearing the results must empty the display rather than keep the old table.
				motion.Clear();
				Pump();
				Assert.Empty(Tables(display));
			}
		}

		[Fact]
		public void TableMenu_CopiesAndExportsTheTablesAsCsv()
		{
			var results = new QuantificationResults(0);
			results.Add(Statistics(10, 20), Selectors("ROI 1", "Ch 1"));
			results.Add(Statistics(11, 21), Selectors("ROI 2", "Ch 1"));
			var table = new QuantificationSingleTableObserver();
			using (Show(table))
			{
				table.Init(results.Select(new Hashtable(), ""), SelectorName.Channels);
				// The header row starts with an empty cell, and each row starts with name and unit
				// in brackets, then one value per column.
				string expected = ",Ch 1/ROI 1,Ch 1/ROI 2" + Environment.NewLine
					+ "Mean [a.u.],10,11" + Environment.NewLine
					+ "Maximum [a.u.],20,21" + Environment.NewLine;

				Assert.Equal(new[] { "Export", "Copy" }, table.LMSContextMenu.MenuCommands.Select(c => c.Text));
				// Index 1 is Copy, in the order asserted just above.
				table.LMSContextMenu.MenuCommands[1].PerformClick();
				Assert.Equal(expected, Clipboard.GetText());

				string file = Path.GetTempFileName();
				// The export command writes the same text that Copy puts on the clipboard.
				new QuantificationCommandTableExportExcel { Tables = results.Select(new Hashtable(), ""), FileName = file }.Do();
				Assert.Equal(expected, File.ReadAllText(file));
				File.Delete(file);
			}
		}

		[Fact]
		public void Table_MadeWithItsTables_RebuildsWhenOneChanges()
		{
			var results = new QuantificationResults(0);
			ResultObject result = results.Add(Statistics(10, 20), Selectors("ROI 1", "Ch 1"));
			// Tables handed in at construction are observed as well, so replacing a result's
			// object rebuilds the table.
			var table = new QuantificationSingleTableObserver(results.Select(new Hashtable(), ""), SelectorName.Channels);
			using (Show(table))
			{
				result.Object = Statistics(12, 22);
				Pump();
				Assert.Equal("12", table.GetItemText(0, 0));
			}
		}

		[Fact]
		public void ColourSchemeChange_RestylesTheTables()
		{
			var table = new QuantificationSingleTableObserver();
			using (Show(table))
			{
				// The cell colour is static and shared by every table, so it is restored in
				// finally for later tests.
				Color old = QuantificationUIElements.TableCellColor;
				try
				{
					QuantificationUIElements.TableCellColor = Color.DarkSlateGray;
					// The entry works as a counter, so adding 1 always differs from the stored
					// value and counts as a change.
					GUISubjectNode.Instance.WinFormColorShemeAltered.Set(GUISubjectNode.Instance.WinFormColorShemeAltered.Value + 1);
					Pump();
					Assert.Equal(Color.DarkSlateGray, table.ColorCells);
				}
				finally
				{
					QuantificationUIElements.TableCellColor = old;
				}
			}
		}
	}
}
