/*
 * Tests the coupled quantification charts by loading graphs into the shared logic singleton,
 * showing an intensity or single chart display, and checking what the display shows after a
 * subject entry changes. The checked parts are the charts, the gallery, the common x-axis, the
 * scroll bar, the range bar and the exports. All tests read and write the same QuanificationLogic
 * instance, so each one begins by loading or resetting it, and the last test restores the settings
 * it changed in a finally block. Find and Charts walk the control tree to reach the charts, and
 * MouseAt drives protected mouse handlers through reflection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ChartControl;
using CommonDataStructures;
using GUISubject;
using Quantification.Forms;
using LMSDataContainerWrapper;
using SoftwarePatterns;
using VelmeTro.GUI;
using Xunit;
using static Quantification.Tests.ChartTests;
using static Quantification.Tests.TestHelpers;

namespace Quantification.Tests
{
	/// <summary>Coupled charts: the chart container, its gallery, the intensity and the single chart displays.</summary>
	public class ContainerTests
	{
		#region Helpers
		/// <summary>
		/// Each access returns the process-wide singleton, so results and entries set by one test
		/// stay visible to the next.
		/// </summary>
		internal static QuanificationLogic Logic
		{
			get { return QuanificationLogic.Instance; }
		}

		/// <summary>Line profile results of two ROIs in two channels, over 0..4 s.</summary>
		private static void LoadLineProfile()
		{
			// Reset comes first, so the counts asserted later (two charts, two or four curves)
			// rest on these four graphs alone.
			ResetLogic();
			QuantificationResults results = Main(Logic.LineProfileResults);
			// Five values per line give x from 0 to 4. The maxima are 5 and 5 in Ch 1 and 2 and 3
			// in Ch 2, which the auto-scaling test expects as 5.0 and 3.0.
			results.Add(Line(1, 2, 3, 4, 5), Selectors("ROI 1", "Ch 1"));
			results.Add(Line(5, 4, 3, 2, 1), Selectors("ROI 2", "Ch 1"));
			results.Add(Line(2, 2, 2, 2, 2), Selectors("ROI 1", "Ch 2"));
			results.Add(Line(3, 1, 3, 1, 3), Selectors("ROI 2", "Ch 2"));
			SubjectManager.Update();
		}

		/// <summary>
		/// Depth-first search of the whole subtree, excluding root itself; a match is added before
		/// its own descendants, and nested matches are kept too. Returns an empty list when nothing
		/// matches.
		/// </summary>
		internal static List<T> Find<T>(Control root) where T : Control
		{
			List<T> found = new List<T>();
			foreach (Control child in root.Controls)
			{
				if (child is T)
					found.Add((T)child);
				found.AddRange(Find<T>(child));
			}
			return found;
		}

		/// <summary>The charts shown in a control, top to bottom.</summary>
		internal static List<QuantificationSingleChartObserver> Charts(Control root)
		{
			// Ordering by Top puts the upper chart at index 0, which the resize test relies on
			// when it drags the gap under charts[0].
			return Find<QuantificationSingleChartObserver>(root).OrderBy(c => c.Top).ToList();
		}

		private static int Curves(QuantificationSingleChartObserver chart)
		{
			// One LineGraph object is counted per curve drawn in the chart, so this equals the
			// number of graphs the chart shows.
			return chart.ChartDisplay.Objects.OfType<LineGraph>().Count();
		}

		/// <summary>Runs a test on the intensity charts shown in a form.</summary>
		private static void WithIntensityCharts(Action<ModuleQuantifyIntensityChartDisplay> test)
		{
			// A fresh display is built for each call and lives only for the duration of the test
			// action; the value returned by Show is disposed when the action ends.
			ModuleQuantifyIntensityChartDisplay display = new ModuleQuantifyIntensityChartDisplay();
			using (Show(display))
				test(display);
		}

		/// <summary>A mouse event at a pixel of a control.</summary>
		private static void MouseAt(Control control, string method, MouseButtons button, int x, int y, int clicks = 1)
		{
			// OnMouseMove and the other handlers are protected on Control, so they are looked up
			// as non-public instance methods and invoked on the given control, which dispatches to
			// that control's override. Wheel delta is always 0 here, and clicks is 2 only for
			// double clicks.
			MethodInfo handler = typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance);
			handler.Invoke(control, new object[] { new MouseEventArgs(button, clicks, x, y, 0) });
		}
		#endregion

		[Fact]
		public void IntensityCharts_ShowAChartPerChannel_OverACommonXAxis_AndFollowTheTool()
		{
			LoadLineProfile();
			// The display is captured outside the lambda so its tool containers can be checked
			// after the using block has ended.
			ModuleQuantifyIntensityChartDisplay shown = null;
			WithIntensityCharts(display =>
			{
				shown = display;
				var charts = Charts(display);
				Assert.Equal(new[] { "Ch 1", "Ch 2" }, charts.Select(c => c.ChartName));
				Assert.All(charts, c => Assert.Equal(2, Curves(c)));
				// The per-channel charts draw no x-axis of their own; the container's common axis
				// stands in for them and must line up with the first chart's area.
				Assert.All(charts, c => Assert.False(c.DrawXAxis));
				QuantificationChartContainer container = Find<QuantificationChartContainer>(display).Single();
				XAxis axis = Field<XAxis>(container, "m_CommonXAxis");
				Assert.Equal("s", axis.Unit);
				// The axis area's Left is cast to int for comparison with the chart area's Left.
				Assert.Equal(charts[0].ChartArea.Left, (int)axis.ChartArea.Left);
				Assert.Equal("Line Profile Charts", display.Text);

				// Switching the tool replaces the shown container and renames the form, so the
				// container found earlier must no longer be the one found now.
				Logic.QuantifyEntries.CurrentIntensityTool.Set(EQuantifyIntensityToolType.Histogram);
				Pump();
				Assert.Equal("Histogram Charts", display.Text);
				Assert.NotSame(container, Find<QuantificationChartContainer>(display).Single());
				display.OnHelpIconClicked();
				Assert.Equal("HistogramCharts", GUISubjectNode.Instance.HelpID.Value);
			});
			// Closing the display disposes the containers of all four tools, shown or not.
			foreach (string name in new[] { "m_LineProfileCharts", "m_StackProfileCharts", "m_HistogramCharts", "m_PSFCharts" })
				Assert.True(Field<Control>(shown, name).IsDisposed);
		}

		/// <summary>
		/// ByObjects yields one chart per ROI with one curve per channel, and AllInOne yields a
		/// single chart with all four curves.
		/// </summary>
		[Fact]
		public void SortOrders_MakeAChartPerChannel_PerRoi_OrOneForAll()
		{
			LoadLineProfile();
			WithIntensityCharts(display =>
			{
				ChartSubjectEntries entries = Logic.QuantifyEntries.LineProfileEntries;
				entries.Sorting.Set(EQuantifyDisplaySort.ByObjects);
				Pump();
				var charts = Charts(display);
				Assert.Equal(new[] { "ROI 1", "ROI 2" }, charts.Select(c => c.ChartName));
				Assert.All(charts, c => Assert.Equal(2, Curves(c)));

				entries.Sorting.Set(EQuantifyDisplaySort.AllInOne);
				Pump();
				charts = Charts(display);
				Assert.Equal("All in one", charts.Single().ChartName);
				Assert.Equal(4, Curves(charts.Single()));

				// A deselected ROI loses its curves, and per ROI its chart.
				ArrayList rois = entries.ROISelection.Value;
				((ROIChannelInfo)rois[1]).Selected = false;
				// The selection list is changed in place and then handed back to Set, so the entry
				// receives the list with ROI 2 deselected.
				entries.ROISelection.Set(rois);
				Pump();
				Assert.Equal(2, Curves(Charts(display).Single()));
				entries.Sorting.Set(EQuantifyDisplaySort.ByObjects);
				Pump();
				Assert.Equal("ROI 1", Charts(display).Single().ChartName);
			});
		}

		[Fact]
		public void SingleChartDisplay_ShowsTheChartsOfItsResults_EachWithItsOwnXAxis()
		{
			// This collection is built apart from the logic singleton, so the display depends only
			// on the entries and collection passed to it.
			QuantificationResultsCollection collection = new QuantificationResultsCollection("SingleChartTest");
			Main(collection).Add(Line(1, 2, 3), Selectors("ROI 1", "Ch 1"));
			Main(collection).Add(Line(3, 2, 1), Selectors("ROI 1", "Ch 2"));
			ChartSubjectEntries entries = new ChartSubjectEntries("SingleChartTest", collection);
			SubjectManager.Update();
			ModuleQuantifySingleChartDisplay display = new ModuleQuantifySingleChartDisplay(entries, collection);
			using (Show(display))
			{
				var charts = Charts(display);
				Assert.Equal(new[] { "Ch 1", "Ch 2" }, charts.Select(c => c.ChartName));
				Assert.All(charts, c => Assert.True(c.DrawXAxis));
				// Three values give x from 0 to 2, so the global maximum is 2.0.
				Assert.Equal(2.0, entries.GlobalChartDimensionEntry.Value.GlobalXMax);
				// The single chart display offers no "Export all" command, unlike the intensity
				// charts.
				Assert.Null(Command(charts[0], "Export all"));
			}
		}

		[Fact]
		public void FurtherResults_GetChartsOfTheirOwn_JoinedByUnit_OrSplit()
		{
			QuantificationResultsCollection collection = new QuantificationResultsCollection("FurtherResultsTest");
			Main(collection).Add(Line(1, 2, 3), Selectors("ROI 1", "Ch 1"));
			// Index 1 adds a second results set after the main one. Its three graphs share one ROI
			// and channel but differ in unit: Rise and Fall share the unit that Line gives, while
			// Distance is in µm.
			QuantificationResults further = collection.AddResults(1);
			further.Name = "Fit";
			Graph speed = Line(4, 5, 6), distance = new Graph("Distance", "µm", "Time", "s");
			distance.Add(0, 1);
			distance.Add(2, 3);
			further.Add(speed, Selectors("ROI 1", "Ch 1")).Name = "Rise";
			further.Add(Line(6, 5, 4), Selectors("ROI 1", "Ch 1")).Name = "Fall";
			further.Add(distance, Selectors("ROI 1", "Ch 1")).Name = "Distance";
			ChartSubjectEntries entries = new ChartSubjectEntries("FurtherResultsTest", collection);
			SubjectManager.Update();
			ModuleQuantifySingleChartDisplay display = new ModuleQuantifySingleChartDisplay(entries, collection, true);
			using (Show(display))
			{
				// Joined: one chart per unit, named after the results, or after its only graph.
				var charts = Charts(display);
				// The names are sorted as Ch 1, then Fit, then the rest, so the check does not
				// depend on the order in which the charts are laid out. Rise and Fall share a unit
				// and join under the results name "Fit", while Distance stands alone and takes its
				// graph's name.
				Assert.Equal(new[] { "Ch 1", "Fit", "Distance" }, charts.Select(c => c.ChartName).OrderBy(n => n == "Ch 1" ? 0 : 1).ThenBy(n => n == "Fit" ? 0 : 1));
				Assert.Equal(2, Curves(charts.Single(c => c.ChartName == "Fit")));

				entries.Sorting_SplitOtherCharts.Set(true);
				Pump();
				// Split mode gives each further graph its own chart, named after the graph; the
				// names are compared in alphabetical order.
				Assert.Equal(new[] { "Ch 1", "Distance", "Fall", "Rise" }, Charts(display).Select(c => c.ChartName).OrderBy(n => n));

				// A graph deselected in the further graph selection is not shown.
				ArrayList others = entries.OtherGraphSelection.Value;
				((ROIChannelInfo)others.Cast<ROIChannelInfo>().Single(o => o.Text == "Fall")).Selected = false;
				entries.OtherGraphSelection.Set(others);
				Pump();
				Assert.DoesNotContain("Fall", Charts(display).Select(c => c.ChartName));
			}
		}

		[Fact]
		public void Gallery_UnderTheStackProfile_ShowsTheViewersFramesAlongTheTimeAxis()
		{
			ResetLogic();
			// The stack profile runs along time with one point per frame, giving 0 to 4 s for the
			// five frames below.
			Graph_StackProfile profile = new Graph_StackProfile("Ch 1", "a.u.", "Time", "s", EStackProfileDimIdentifier.Time);
			for (int t = 0; t < 5; t++)
				profile.Add(t, t);
			Main(Logic.StackProfileResults).Add(profile, Selectors("ROI 1", "Ch 1"));
			Logic.QuantifyEntries.CurrentIntensityTool.Set(EQuantifyIntensityToolType.StackProfile);
			SubjectManager.Update();
			// Each frame gets a distinct solid colour, so a single pixel tells which frame the
			// gallery drew there.
			Color[] colours = { Color.Red, Color.Lime, Color.Blue, Color.Yellow, Color.Cyan };
			List<Bitmap> frames = new List<Bitmap>();
			foreach (Color colour in colours)
			{
				Bitmap frame = new Bitmap(20, 20);
				using (Graphics g = Graphics.FromImage(frame))
					g.Clear(colour);
				frames.Add(frame);
			}
			// A 20×20 image with five time points, built from the five coloured frames.
			DMImage image = new DMImage(new ImageDescription(new DimDescription(EDimIdentifier.DimensionX, 20), new DimDescription(EDimIdentifier.DimensionY, 20), new DimDescription(EDimIdentifier.DimensionT, 5)), frames);
			WithIntensityCharts(display =>
			{
				Logic.SourceData.ViewerInputElementID.Set(DataContainerClient.Instance().GetFactory().AddElement(image));
				Pump();
				QuantificationGalleryObserver gallery = Find<QuantificationGalleryObserver>(display).Single();
				var chart = Charts(display).Single();
				Assert.True(gallery.Visible);
				Assert.True(gallery.Top > chart.Bottom);
				Assert.Equal(chart.ChartArea.Left, gallery.Left);
				Assert.Equal(chart.ChartArea.Width, gallery.Width);

				// Frame n at time n s, over 0..4 s.
				Bitmap picture = new Bitmap(gallery.Width, gallery.Height);
				// The same Graphics object draws into picture both here and after the source
				// changes, so the second check reads the redrawn bitmap.
				Graphics grfx = Graphics.FromImage(picture);
				gallery.DrawGallery(ref grfx, 0, 0);
				// Frame t starts at t/4 of the gallery width; 3 pixels in from that edge and 10
				// down lies inside frame t. Only the inner frames 1 to 3 are checked.
				for (int t = 1; t < 4; t++)
					Assert.Equal(colours[t].ToArgb(), picture.GetPixel(gallery.Width * t / 4 + 3, 10).ToArgb());

				// A collection of single frames shows them one after the other.
				DMCollection collection = new DMCollection();
				// The frames are added in reverse, so position t now shows colours[4 - t]; for
				// example, position 1 shows Yellow.
				foreach (Bitmap frame in frames.AsEnumerable().Reverse())
				{
					DMImage single = new DMImage(new ImageDescription(new DimDescription(EDimIdentifier.DimensionX, 20), new DimDescription(EDimIdentifier.DimensionY, 20)), new[] { frame });
					DataContainerClient.Instance().GetFactory().AddElement(single);
					collection.Elements.Add(single);
				}
				Logic.SourceData.ViewerInputElementID.Set(DataContainerClient.Instance().GetFactory().AddElement(collection));
				Pump();
				gallery.DrawGallery(ref grfx, 0, 0);
				for (int t = 1; t < 4; t++)
					Assert.Equal(colours[4 - t].ToArgb(), picture.GetPixel(gallery.Width * t / 4 + 3, 10).ToArgb());

				// The picture of all charts has the gallery under the chart.
				WithExportFolder(folder =>
				{
					// In the exported picture the gallery sits 3 pixels below the chart and starts
					// at the chart area's left. At position 1 it shows colours[3], because the
					// reversed collection is still the source.
					Click(chart, "Export all", "Tif");
					using (Bitmap all = new Bitmap(Path.Combine(folder, "TIFF")))
						Assert.Equal(colours[3].ToArgb(), all.GetPixel(chart.ChartArea.Left + gallery.Width / 4 + 3, chart.Height + 3 + 10).ToArgb());
				});

				Logic.QuantifyEntries.StackProfileEntries.Sorting_ShowImageGallery.Set(false);
				Pump();
				Assert.False(gallery.Visible);
				// Switched on again, it shows the frames again.
				Logic.QuantifyEntries.StackProfileEntries.Sorting_ShowImageGallery.Set(true);
				Pump();
				// Position 2 maps to colours[2] in both frame orders, so this check holds
				// whichever source is shown.
				gallery.DrawToBitmap(picture, new Rectangle(0, 0, gallery.Width, gallery.Height));
				Assert.Equal(colours[2].ToArgb(), picture.GetPixel(gallery.Width * 2 / 4 + 3, 10).ToArgb());
			});
		}

		[Fact]
		public void CoupledCharts_ZoomTogether_WithTheCommonScrollBar_AndShowTheRangeMarkerUnderTheAxis()
		{
			LoadLineProfile();
			WithIntensityCharts(display =>
			{
				var charts = Charts(display);
				QuantificationChartContainer container = Find<QuantificationChartContainer>(display).Single();
				// The cursor is placed at x pixel 2 before the wheel event, so the zoom is applied
				// around that point.
				Mouse(charts[0], "OnMouseMove", MouseButtons.None, 2, MiddleY(charts[0]));
				Mouse(charts[0], "OnMouseWheel", MouseButtons.None, 2, MiddleY(charts[0]), 120);
				Pump();
				GlobalChartDimensions dim = Logic.QuantifyEntries.LineProfileEntries.GlobalChartDimensionEntry.Value;
				// The full range is 0 to 4, so a view narrower than 4 shows the zoom took effect.
				// All charts must map their left edge to the same ViewXMin, to 2 decimals.
				Assert.True(dim.ViewXMax - dim.ViewXMin < 4);
				foreach (var chart in charts)
					Assert.Equal(dim.ViewXMin, chart.ChartDisplay.TheTransform.TransScreenToWorld_X(chart.ChartArea.Left), 2);
				Assert.True(Field<LMSHScrollBar>(container, "m_CommonHScroll").Visible);

				QuantificationSubjectNode.Instance.RangeMarkerActiveState.Set(true);
				// The range is given as (3, 1), yet the axis text shows x1 = 1 and x2 = 3 with dx
				// = 2, so the marker text lists the ends in ascending order.
				Logic.QuantifyEntries.LineProfileEntries.ChartCommonRangeData.Set(new TwoValues(3, 1));
				Pump();
				Assert.Equal("x1 = 1.000 s    x2 = 3.000 s    dx = 2.000 s", Field<XAxis>(container, "m_CommonXAxis").DescText);
				QuantificationSubjectNode.Instance.RangeMarkerActiveState.Set(false);
				Pump();
				Assert.Equal("", Field<XAxis>(container, "m_CommonXAxis").DescText);
			});
		}

		[Fact]
		public void BarView_OfCoupledCharts_PutsAValueAtTheSameXInTheChartsAndOnTheCommonAxis()
		{
			LoadLineProfile();
			WithIntensityCharts(display =>
			{
				var charts = Charts(display);
				XAxis axis = Field<XAxis>(Find<QuantificationChartContainer>(display).Single(), "m_CommonXAxis");
				foreach (string view in new[] { "Bar graph", "Line graph" })
				{
					Click(charts[0], "Graph view", view);
					foreach (var chart in charts)
						Assert.Equal(axis.TheTransform.TransWorldToScreen_X(3), chart.ChartDisplay.TheTransform.TransWorldToScreen_X(3), 1);
				}
				Assert.Equal(0, axis.TheTransform.m_xmin);
			});
		}

		[Fact]
		public void DraggingTheGapBetweenCharts_ResizesThem_ADoubleClickThereResetsThem()
		{
			LoadLineProfile();
			WithIntensityCharts(display =>
			{
				var charts = Charts(display);
				Control layouter = charts[0].Parent;
				// The gap starts one pixel under chart 0. Dragging it 40 pixels down moves chart
				// 0's bottom to the mouse y, so the chart grows by 41, and chart 1 then starts 3
				// pixels below it.
				int height = charts[0].Height, x = charts[0].Left + 20, gap = charts[0].Bottom + 1;
				Assert.Equal(height, charts[1].Height);

				MouseAt(layouter, "OnMouseMove", MouseButtons.None, x, gap);
				Assert.Equal(Cursors.HSplit, layouter.Cursor);
				MouseAt(layouter, "OnMouseMove", MouseButtons.Left, x, gap + 40);
				MouseAt(layouter, "OnMouseUp", MouseButtons.Left, x, gap + 40);
				Assert.Equal(height + 41, charts[0].Height);
				Assert.Equal(charts[0].Bottom + 3, charts[1].Top);

				MouseAt(layouter, "OnMouseMove", MouseButtons.None, x, charts[0].Bottom + 1);
				// A double click in the gap restores the original height and clears the split
				// cursor.
				MouseAt(layouter, "OnMouseDoubleClick", MouseButtons.Left, x, charts[0].Bottom + 1, 2);
				Assert.Equal(height, charts[0].Height);
				Assert.Equal(Cursors.Default, layouter.Cursor);

				// The chart below takes the freed space, and no more than is shown.
				MouseAt(layouter, "OnMouseMove", MouseButtons.None, x, gap);
				MouseAt(layouter, "OnMouseMove", MouseButtons.Left, x, gap - 40);
				MouseAt(layouter, "OnMouseUp", MouseButtons.Left, x, gap - 40);
				// Dragging 40 pixels up from the gap puts the bottom at the old bottom minus 39.
				// Chart 1 grows into the freed space but must end within the parent's client area.
				Assert.Equal(height - 39, charts[0].Height);
				Assert.True(charts[1].Height > height);
				Assert.True(charts[1].Bottom <= layouter.Parent.ClientSize.Height);
			});
		}

		[Fact]
		public void RangeSelections_AreAddedBySplittingTheLast_RemovedFromTheEnd_UpToTheMaximum()
		{
			LoadLineProfile();
			WithIntensityCharts(display =>
			{
				var chart = Charts(display)[0];
				ChartSubjectEntries entries = Logic.QuantifyEntries.LineProfileEntries;
				LMSMultipleRangeBar bar = Field<LMSMultipleRangeBar>(Find<QuantificationChartContainer>(display).Single(), "m_CommonRangeSelectionBar");
				// The first Add covers the whole range 0 to 4, and the next Add splits the last
				// range in half, giving (0, 2) and (2, 4).
				Click(chart, "Range selection", "Add");
				Assert.True(bar.Visible);
				Assert.Equal(new[] { new TwoValues(0, 4) }, entries.ChartRangeSelection.Value.Cast<TwoValues>());
				Click(chart, "Range selection", "Add");
				Assert.Equal(new[] { new TwoValues(0, 2), new TwoValues(2, 4) }, entries.ChartRangeSelection.Value.Cast<TwoValues>());

				for (int i = 0; i < 5; i++)
					Click(chart, "Range selection", "Add");
				// Seven Add clicks leave five ranges, so five is the maximum count.
				Assert.Equal(5, entries.ChartRangeSelection.Value.Count);

				for (int i = 0; i < 4; i++)
					Click(chart, "Range selection", "Delete");
				// Each Delete removes the last range; four deletes leave (0, 2), and a fifth
				// empties the list and hides the common range bar.
				Assert.Equal(new[] { new TwoValues(0, 2) }, entries.ChartRangeSelection.Value.Cast<TwoValues>());
				Click(chart, "Range selection", "Delete");
				Assert.Empty(entries.ChartRangeSelection.Value);
				Assert.False(bar.Visible);
			});
		}

		[Fact]
		public void ExportAll_WritesOnePictureOfAllCharts_CopyAllPutsItOnTheClipboard()
		{
			LoadLineProfile();
			WithExportFolder(folder => WithIntensityCharts(display =>
			{
				var charts = Charts(display);
				Click(charts[1], "Export all", "Jpeg");
				Click(charts[1], "Export all", "Tif");
				// Each format is written to a file named after it in the export folder. The TIFF
				// stacks all charts, so it is taller than the two charts together and as wide as
				// the widest.
				using (Image tiff = Image.FromFile(Path.Combine(folder, "TIFF")))
				{
					Assert.Equal(ImageFormat.Tiff, tiff.RawFormat);
					Assert.True(tiff.Height > charts[0].Height + charts[1].Height);
					Assert.Equal(charts.Max(c => c.Width), tiff.Width);
				}
				using (Image jpeg = Image.FromFile(Path.Combine(folder, "JPEG")))
					Assert.Equal(ImageFormat.Jpeg, jpeg.RawFormat);

				Clipboard.Clear();
				Click(charts[1], "Copy all");
				Assert.True(Clipboard.ContainsImage());
			}));
		}

		[Fact]
		public void YScaling_IsFixedToThePossibleValues_KeptPerChart_AndRenewedWithThem()
		{
			LoadLineProfile();
			QuantificationResults results = Main(Logic.LineProfileResults);
			// A possible value range of 0 to 255 fixes each chart's y maximum at 255 with manual
			// fixed scaling.
			results.SetPossibleValueRange(0, 255);
			try
			{
				WithIntensityCharts(display =>
				{
					var charts = Charts(display);
					Assert.All(charts, c => Assert.Equal(255, c.YAxisMax));
					Assert.All(charts, c => Assert.Equal(EAutoScalingType.ManualFixed, c.AutoScalingType));

					// The user's range of one chart outlives a new layout of the charts.
					charts[0].YAxisMax = 100;
					// Toggling the gallery only triggers a new layout of the charts. Chart 0 keeps
					// the user's 100, while chart 1 keeps 255.
					Logic.QuantifyEntries.LineProfileEntries.Sorting_ShowImageGallery.Set(false);
					Pump();
					Assert.Equal(100, Charts(display)[0].YAxisMax);
					Assert.Equal(255, Charts(display)[1].YAxisMax);

					// A new possible range replaces the y maximum of every chart, including the
					// one the user changed.
					results.SetPossibleValueRange(0, 4095);
					Pump();
					Assert.All(Charts(display), c => Assert.Equal(4095, c.YAxisMax));

					// A 0 to 0 range switches the charts back to auto scaling over all graphs,
					// giving the maxima 5 for Ch 1 and 3 for Ch 2.
					results.SetPossibleValueRange(0, 0);
					Pump();
					Assert.All(Charts(display), c => Assert.Equal(EAutoScalingType.AutoAllGraphs, c.AutoScalingType));
					Assert.Equal(new[] { 5.0, 3.0 }, Charts(display).Select(c => Math.Round(c.YAxisMax, 1)));
				});
			}
			finally
			{
				// The singleton is shared, so the range and gallery setting are restored even when
				// an assertion fails, keeping them from leaking into later tests.
				results.SetPossibleValueRange(0, 0);
				Logic.QuantifyEntries.LineProfileEntries.Sorting_ShowImageGallery.Set(true);
				SubjectManager.Update();
			}
		}
	}
}
