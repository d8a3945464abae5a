/*
 * Tests that drive the example host end to end. Each test writes CSV files, and in one test PNG
 * frames, into a new temporary folder, opens HostForm on that folder, and then works through the
 * host's combo box, numeric box and menus as a user would. It then reads back the chart names,
 * event markers and statistics tables that the panels show. WithHost owns the folder and the form,
 * and Pump has to follow every change so that subject updates and timers reach the panels before
 * an assertion reads them.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ChartControl;
using Quantification.Forms;
using QuantificationHost;
using Xunit;
using static Quantification.Tests.ContainerTests;
using static Quantification.Tests.TestHelpers;

namespace Quantification.Tests
{
	/// <summary>What the example host hands the panels from its data folder, settings and menus.</summary>
	public class HostTests
	{
		#region Helpers
		/// <summary>
		/// Starts the example host on a new data folder that <paramref name="fill"/> writes, runs a
		/// test on it, then closes it.
		/// </summary>
		private static void WithHost(Action<string> fill, Action<HostForm, string> test)
		{
			WithFolder(folder =>
			{
				// The files are written before HostForm is built on the folder, so they already
				// exist when the host first reads it.
				fill(folder);
				HostForm host = new HostForm(folder);
				try
				{
					host.Show();
					// Pumping after Show lets the panels finish their first load before the test
					// looks at them.
					Pump();
					test(host, folder);
				}
				finally
				{
					// Disposing in finally closes the form even after a failed assertion, and
					// WithFolder deletes the folder only after that.
					host.Dispose();
				}
			});
		}

		private static void Write(string folder, string file, params string[] lines)
		{
			File.WriteAllLines(Path.Combine(folder, file), lines);
		}

		/// <summary>A stack profile of two channels along the given axis, at 0, 3 and 6.</summary>
		private static void WriteStackProfile(string folder, string axis)
		{
			// The first column is the axis and each further header is ROI/channel with a unit. The
			// first row, for example, is x = 0 with Ch 1 = 1 and Ch 2 = 5.
			Write(folder, "stackprofile.csv", axis + ",ROI 1/Ch 1 [a.u.],ROI 1/Ch 2 [a.u.]", "0,1,5", "3,2,6", "6,3,7");
		}

		private static void SelectTool(HostForm host, string tool)
		{
			// Single throws unless exactly one combo box in the host lists the tool name.
			Find<ComboBox>(host).Single(c => c.Items.Contains(tool)).SelectedItem = tool;
			Pump();
		}

		private static ToolStripMenuItem MenuItem(HostForm host, string menu, string item)
		{
			ToolStripMenuItem parent = host.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == menu);
			// The drop-down is opened before its items are read and is closed again once the item
			// is found.
			parent.ShowDropDown();
			ToolStripMenuItem found = parent.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == item);
			parent.HideDropDown();
			return found;
		}

		private static void Click(HostForm host, string menu, string item)
		{
			MenuItem(host, menu, item).PerformClick();
			Pump();
		}

		private static string[] ChartNames(HostForm host)
		{
			return Charts(Find<ModuleQuantifyIntensityChartDisplay>(host).Single()).Select(c => c.ChartName).ToArray();
		}

		private static EventMarker[] Markers(HostForm host)
		{
			// Markers come from the first chart only, so every marker assertion looks at that
			// chart.
			return Charts(Find<ModuleQuantifyIntensityChartDisplay>(host).Single()).First().ChartDisplay.Objects.OfType<EventMarker>().ToArray();
		}
		#endregion

		[Fact]
		public void EventsOfTheDataFolder_AreShownOnTheStackProfileCharts_OnlyAlongTime()
		{
			WithHost(folder =>
			{
				WriteStackProfile(folder, "Time [s]");
				// The event at time 4 falls between the profile points 3 and 6. Its marker sits at
				// 4 itself, not at a profile point.
				Write(folder, "events.csv", "Time [s],Event", "4,drug added");
			}, (host, folder) =>
			{
				SelectTool(host, "StackProfile");
				EventMarker marker = Markers(host).Single(m => m.Text.StartsWith("Event"));
				Assert.Equal(4, marker.XPos);
				Assert.Equal("Event: drug added", marker.Text);

				// The same events.csv stays in place, but the profile now runs along Z. After the
				// reload no event marker may remain, because events belong on the time axis only.
				WriteStackProfile(folder, "Z [µm]");
				Click(host, "File", "Reload data");
				Assert.DoesNotContain(Markers(host), m => m.Text.StartsWith("Event"));
			});
		}

		[Fact]
		public void ViewerFrame_MarksItsPositionOnTheStackProfileCharts()
		{
			WithHost(folder =>
			{
				WriteStackProfile(folder, "Time [s]");
				// Three frames, stackprofile_0 to stackprofile_2, give the viewer one picture for
				// each profile point.
				for (int frame = 0; frame < 3; frame++)
				{
					using (Bitmap picture = new Bitmap(4, 4))
						picture.Save(Path.Combine(folder, "stackprofile_" + frame + ".png"), ImageFormat.Png);
				}
			}, (host, folder) =>
			{
				SelectTool(host, "StackProfile");
				// Setting the only numeric box to 2 selects the third frame, whose x value in the
				// profile is 6. No events.csv exists here, so the viewer marker is the only
				// marker.
				Find<NumericUpDown>(host).Single().Value = 2;
				Pump();
				EventMarker marker = Markers(host).Single();
				Assert.Equal(6, marker.XPos);
				Assert.Equal("Viewer position 1", marker.Text);
			});
		}

		[Fact]
		public void SelectionMenu_HidesAChannelFromTheChartsAndTables_AndShowsItAgain()
		{
			WithHost(folder => Write(folder, "lineprofile.csv", "Distance [µm],ROI 1/Ch 1 [a.u.],ROI 1/Ch 2 [a.u.]", "0,1,5", "1,2,6"), (host, folder) =>
			{
				ModuleQuantifyStatisticsDisplay statistics = Find<ModuleQuantifyStatisticsDisplay>(host).Single();
				TabControl tabs = Find<TabControl>(host).Single();
				// The statistics tab is brought to the front because Tables collects only visible
				// table controls.
				tabs.SelectedTab = (TabPage)statistics.Parent;
				Pump();

				// Each click on "Ch 2" toggles that channel. The second click brings it back in
				// its old place after Ch 1.
				Click(host, "Selection", "Ch 2");
				Assert.Equal(new[] { "Ch 1" }, ChartNames(host));
				Assert.Equal(new[] { "Ch 1" }, Tables(statistics).Select(t => t.TopLeftText));

				Click(host, "Selection", "Ch 2");
				Assert.Equal(new[] { "Ch 1", "Ch 2" }, ChartNames(host));
				Assert.Equal(new[] { "Ch 1", "Ch 2" }, Tables(statistics).Select(t => t.TopLeftText));
			});
		}

		[Fact]
		public void FurtherResultsFiles_AreShownJoinedOrSplit_AndEmptiedWhenTheFileIsGone()
		{
			WithHost(folder =>
			{
				WriteStackProfile(folder, "Time [s]");
				// A further results file with two Fit columns. Joined, it becomes a single chart
				// named "Further results 1".
				Write(folder, "stackprofile.1.csv", "Time [s],ROI 1/Fit [a.u.],ROI 2/Fit [a.u.]", "0,1,2", "3,2,3", "6,3,4");
			}, (host, folder) =>
			{
				SelectTool(host, "StackProfile");
				Assert.Equal(new[] { "Ch 1", "Ch 2", "Further results 1" }, ChartNames(host));

				Click(host, "View", "Split further results");
				Assert.Equal(new[] { "Ch 1", "Ch 2", "ROI 1/Fit", "ROI 2/Fit" }, ChartNames(host));
				// Toggling split back off means the reload below checks the joined view.
				Click(host, "View", "Split further results");

				File.Delete(Path.Combine(folder, "stackprofile.1.csv"));
				Click(host, "File", "Reload data");
				Assert.Equal(new[] { "Ch 1", "Ch 2" }, ChartNames(host));
			});
		}
	}
}
