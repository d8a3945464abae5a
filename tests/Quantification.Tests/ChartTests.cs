using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ChartControl;
using CommonDataStructures;
using CommonDataStructures.ClonableGenericCollections;
using GUISubject;
using LASLife.Modules;
using LMSRoutedInterfacesWrapper;
using Quantification.Forms;
using QuantificationHost;
using SoftwarePatterns;
using VelmeTro.SubControls;
using Xunit;
using static Quantification.Tests.TestHelpers;

namespace Quantification.Tests
{
	public class ChartTests
	{
		#region Helpers
		/// <summary>A graph over the time 0..n-1 s.</summary>
		internal static Graph Line(params double[] values)
		{
			// Point i lies at X = i, so n values cover 0..n-1 s.
			Graph graph = new Graph("Intensity", "a.u.", "Time", "s");
			for (int i = 0; i < values.Length; i++)
				graph.Add(i, values[i]);
			return graph;
		}

		private static QuantificationResults Results(params IGraph[] graphs)
		{
			QuantificationResults results = new QuantificationResults(0);
			// Graph i is filed as "ROI i+1" in "Ch 1", so the names in menus and exports follow
			// the order of the arguments.
			for (int i = 0; i < graphs.Length; i++)
				results.Add(graphs[i], Selectors("ROI " + (i + 1), "Ch 1"));
			return results;
		}

		/// <summary>A chart of results over their whole X range, as the chart container makes it.</summary>
		private static QuantificationSingleChartObserver Chart(ChartSubjectEntries entries, QuantificationResults results, EventMarkers markers = null, ITSubjectEntry<ClonableList<PositionMarker>> positions = null)
		{
			// The subject node is shared by every test, so a range marker or data picker left on
			// by an earlier test would change the new chart's menus and description.
			QuantificationSubjectNode.Instance.RangeMarkerActiveState.Set(false);
			QuantificationSubjectNode.Instance.DataPickerActiveState.Set(false);
			// The first graph's X maximum sets the whole and the shown X range. For example,
			// Line(1, 2, 3) lies over 0..2, so both become 2.
			IGraph first = (IGraph)results.Select(new Hashtable(), "").Cast<ResultObject>().First().Object;
			entries.GlobalChartDimensionEntry.Set(new GlobalChartDimensions { GlobalXMax = first.Axis.Max, ViewXMax = first.Axis.Max });
			// Markers and positions may be null; the chart is then made without them.
			QuantificationSingleChartObserver chart = new QuantificationSingleChartObserver(entries, results.SystemOfUnits, markers, positions);
			chart.Init(results.Select(new Hashtable(), SelectorName.ROIs), SelectorName.ROIs);
			return chart;
		}

		internal static MenuCommand Command(QuantificationSingleChartObserver chart, params string[] path)
		{
			// Each text is looked up among the entries of the one found before it, starting at the
			// chart's context menu. The result is null when the last text has no entry.
			MenuCommand command = null;
			foreach (string text in path)
				command = (command == null ? chart.LMSContextMenu.MenuCommands : command.MenuCommands).FirstOrDefault(c => c.Text == text);
			return command;
		}

		internal static void Click(QuantificationSingleChartObserver chart, params string[] path)
		{
			// Pump lets the subject updates that the click sets off run before the test asserts on
			// them.
			Command(chart, path).PerformClick();
			Pump();
		}

		internal static void Mouse(Control control, string method, MouseButtons button, double worldX, float y, int delta = 0)
		{
			// Positions are given in world X and turned into screen pixels through the chart's own
			// transform. The result is rounded to a whole pixel, so asserts on X allow one
			// decimal.
			int x = (int)Math.Round(((LMSChartControl)control).ChartDisplay.TheTransform.TransWorldToScreen_X(worldX));
			// The On... handlers of Control are protected, so they are reached by reflection.
			MethodInfo handler = typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance);
			handler.Invoke(control, new object[] { new MouseEventArgs(button, 1, x, (int)y, delta) });
		}

		internal static float MiddleY(LMSChartControl chart)
		{
			// The vertical middle of the chart area keeps the cursor inside the plot, clear of the
			// axes.
			RectangleF area = chart.ChartDisplay.TheTransform.ChartArea;
			return area.Top + area.Height / 2;
		}

		internal static T Field<T>(object obj, string name)
		{
			Type type = obj.GetType();
			// GetField with NonPublic does not return private fields declared in a base class, so
			// the base types are searched in turn. If no class declares the name, type becomes
			// null and the call throws.
			while (type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance) == null)
				type = type.BaseType;
			return (T)type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(obj);
		}

		/// <summary>Pixels of a bitmap darker than its background and grid: axes, texts and curves.</summary>
		private static int DarkPixels(Bitmap bitmap)
		{
			int count = 0;
			for (int x = 0; x < bitmap.Width; x++)
				for (int y = 0; y < bitmap.Height; y++)
				{
					Color c = bitmap.GetPixel(x, y);
					// Brightness under 0.3 counts as dark, which leaves out the light background
					// and grid.
					if (c.GetBrightness() < 0.3f)
						count++;
				}
			return count;
		}

		/// <summary>A scaling dialog that answers as a user would.</summary>
		private class ScalingDialog : IChartScalingDialog, IChartScalingDialogInterface
		{
			public DialogResult Result;
			public Action<ScalingDialog> WhileOpen;
			public event EventHandler EventAutoScalingState;
			public event EventHandler EventMinMaxSettingsChanged;
			public double Xmin { get; set; }
			public double Xmax { get; set; }
			public double Ymin { get; set; }
			public double Ymax { get; set; }
			public EAutoScalingType XAutoScaling { get; set; }
			public EAutoScalingType YAutoScaling { get; set; }
			public Point Location { get; set; }
			public int Width { get { return 200; } }
			public int Height { get { return 100; } }

			public IChartScalingDialog GetInstance() { return this; }

			public bool Init(double xmin, double xmax, double ymin, double ymax, EAutoScalingType x, EAutoScalingType y)
			{
				Xmin = xmin; Xmax = xmax; Ymin = ymin; Ymax = ymax; XAutoScaling = x; YAutoScaling = y;
				return true;
			}

			public void SetMaximalXRange(double min, double max) { }
			public void SetMaximalYRange(double min, double max) { }
			public void BringToFront() { }
			public void Dispose() { }
			/// <summary>
			/// These raise the events the chart listens to while the dialog is open, as the real
			/// dialog does when the user changes a value. The chart must have subscribed before
			/// they are raised.
			/// </summary>
			public void ChangeRange() { EventMinMaxSettingsChanged(this, EventArgs.Empty); }
			public void ChangeAutoScaling() { EventAutoScalingState(this, EventArgs.Empty); }

			public DialogResult ShowDialog()
			{
				// The answers are set by the test in WhileOpen before the dialog returns, so the
				// chart reads them as if the user had typed them.
				WhileOpen(this);
				return Result;
			}
		}
		#endregion

		#region Charts and their menus
		[Fact]
		public void MotionChart_ShowsTheFirstGraph_AndItsXRangeFollowsTheData()
		{
			QuantificationResults results = Results(Line(1, 2, 3), Line(5, 6, 7));
			ChartSubjectEntries entries = new ChartSubjectEntries("MotionTest");
			var display = new ModuleQuantifyMotionChartDisplay(results, entries, "motion.html");
			using (Show(display))
			{
				var chart = (QuantificationSingleChartObserver)display.Controls[0];
				Assert.Single(chart.ChartDisplay.Objects.OfType<LineGraph>());
				Assert.Equal(3, chart.YAxisMax);
				// Three points lie over 0..2 s, so the global X maximum is 2.
				Assert.Equal(2, entries.GlobalChartDimensionEntry.Value.GlobalXMax);
				Assert.False(entries.CanDoRangeMarkerEntry.Value);
				// The motion chart has no range marker, so the menu has no entry for it.
				Assert.Null(Command(chart, "Range marker"));

				results.Add(Line(1, 2, 3, 4, 9), Selectors("ROI 3", "Ch 1"));
				Pump();
				// A longer graph widens the X range to 0..4 and resets the view to all of it.
				Assert.Equal(4, entries.GlobalChartDimensionEntry.Value.GlobalXMax);
				Assert.Equal(4, entries.GlobalChartDimensionEntry.Value.ViewXMax);
				Assert.Equal(0, entries.GlobalChartDimensionEntry.Value.ViewXMin);

				display.OnHelpIconClicked();
				Assert.Equal("motion.html", GUISubjectNode.Instance.HelpID.Value);
			}
		}

		[Fact]
		public void TrackingPanels_AreMadeOnEmptyTrackingResults_AndShowTheVelocityOnceItComesIn()
		{
			WithFolder(folder =>
			{
				DataFolder data = new DataFolder(folder);
				QuantificationResults tracking = QuanificationLogic.Instance.TrackingResults;
				data.LoadTracking(tracking);
				SubjectManager.Update();
				var display = new ModuleQuantifyObjectTrackChart();
				using (Show(new ModuleQuantifyObjectTrackView()))
				using (Show(display))
				{
					var chart = (QuantificationSingleChartObserver)display.Controls[0];
					Assert.Equal("Object Velocity", display.Text);
					// Before the file exists the tracking results are empty, and the chart is
					// still made, without curves.
					Assert.Empty(chart.ChartDisplay.Objects.OfType<LineGraph>());

					string file = Path.Combine(folder, "tracking.csv");
					File.WriteAllLines(file, new[] { "Time [s],Object 1/X [µm],Object 1/Y [µm],Object 1/Distance [µm],Object 1/Velocity [µm/s]", "0,0,0,0,0", "1,1,1,1,2", "2,2,2,2,4", "3,3,3,3,3" });
					data.LoadTracking(tracking);
					Pump();
					Assert.Single(chart.ChartDisplay.Objects.OfType<LineGraph>());
					// The Y maximum is the largest velocity, 4, and the X maximum is the last
					// time, 3 s.
					Assert.Equal(4, chart.YAxisMax);
					Assert.Equal(3, chart.ChartDisplay.TheTransform.m_xmax);

					// Fewer columns: no velocity.
					File.WriteAllLines(file, new[] { "Time [s],Object 1/X [µm]", "0,0", "1,1" });
					data.LoadTracking(tracking);
					Pump();
					Assert.Empty(chart.ChartDisplay.Objects.OfType<LineGraph>());
				}
			});
		}

		[Fact]
		public void ChartBitmap_OfTheCreator_DrawsTheCurves()
		{
			ChartSubjectEntries entries = new ChartSubjectEntries("BitmapTest");
			entries.GlobalChartDimensionEntry.Set(new GlobalChartDimensions { GlobalXMax = 9, ViewXMax = 9 });
			QuantificationResults results = Results(Line(0, 9, 1, 8, 2, 7, 3, 6, 4, 5));
			QuantificationResults empty = new QuantificationResults(0);

			var creator = new QuantificationSingleChartObserverCreator();
			creator.Construct(entries, results.SystemOfUnits, null, null);
			creator.Initialize(empty.Select(new Hashtable(), ""), SelectorName.ROIs);
			// The dark pixels of a chart without curves are the baseline. The zigzag curve must
			// add well over that.
			int axesOnly = DarkPixels(creator.CreateChartBitmap());
			creator.Initialize(results.Select(new Hashtable(), ""), SelectorName.ROIs);
			Bitmap picture = creator.CreateChartBitmap();

			// A chart bitmap is 600 by 400 pixels.
			Assert.Equal(new Size(600, 400), picture.Size);
			Assert.True(DarkPixels(picture) > axesOnly + 1000);

			// Without a colour selector, the curve takes the colour filed under the empty name.
			((ResultObject)results.GetAllResultObjects()[0]).SelectorColors[""] = Color.Navy;
			// A null colour selector makes the curve use the colour filed under the empty name.
			creator.Initialize(results.Select(new Hashtable(), ""), null);
			Assert.True(DarkPixels(creator.CreateChartBitmap()) > axesOnly + 1000);
		}

		[Fact]
		public void ChartExports_WriteJpegTiffAndCsv_AndCopyTheData()
		{
			ChartSubjectEntries entries = new ChartSubjectEntries("ExportTest");
			var chart = Chart(entries, Results(Line(1, 2), Line(3, 4)));
			WithExportFolder(folder =>
			{
				using (Show(chart))
				{
					Click(chart, "Export", "Jpeg");
					Click(chart, "Export", "Tif");
					Click(chart, "Export", "CSV");
					// The export folder gets one file per format, named JPEG, TIFF and CSV.
					using (Image jpeg = Image.FromFile(Path.Combine(folder, "JPEG")))
						Assert.Equal(ImageFormat.Jpeg, jpeg.RawFormat);
					using (Image tiff = Image.FromFile(Path.Combine(folder, "TIFF")))
						Assert.Equal(ImageFormat.Tiff, tiff.RawFormat);
					string csv = File.ReadAllText(Path.Combine(folder, "CSV"));
					// Each graph gets a column named channel/ROI with its unit.
					Assert.StartsWith("Time [s],Ch 1/ROI 1 [a.u.],Ch 1/ROI 2 [a.u.]", csv);

					Click(chart, "Copy");
					Assert.Equal(csv, Clipboard.GetText());
					// "Export all" is only offered for charts in a container.
					Assert.Null(Command(chart, "Export all"));
				}
			});
		}

		[Fact]
		public void ScalingDialog_AppliesTheRangeOnOk_AndUndoesItsPreviewOnCancel()
		{
			ChartSubjectEntries entries = new ChartSubjectEntries("ScalingTest");
			var chart = Chart(entries, Results(Line(0, 10, 20, 30, 40, 50, 60, 70, 80, 90)));
			var dialog = new ScalingDialog { Result = DialogResult.OK };
			chart.ChartScalingDialogInterface = dialog;
			using (Show(chart))
			{
				// On OK, X goes to the shared view entry and Y to the chart itself. Y autoscaling
				// must be off, or the Y range would follow the data again.
				dialog.WhileOpen = d => { d.Xmin = 2; d.Xmax = 5; d.Ymin = -10; d.Ymax = 200; d.YAutoScaling = EAutoScalingType.False; };
				Click(chart, "Scaling...");
				Assert.Equal(2, entries.GlobalChartDimensionEntry.Value.ViewXMin);
				Assert.Equal(5, entries.GlobalChartDimensionEntry.Value.ViewXMax);
				Assert.Equal(-10, chart.YAxisMin);
				Assert.Equal(200, chart.YAxisMax);

				dialog.Result = DialogResult.Cancel;
				// While the dialog is open, a range change is shown at once as a preview (500).
				// Cancel must bring back the range from before.
				dialog.WhileOpen = d => { d.Xmin = 0; d.Xmax = 9; d.Ymax = 500; d.ChangeRange(); Assert.Equal(500, chart.YAxisMax); };
				Click(chart, "Scaling...");
				Assert.Equal(2, entries.GlobalChartDimensionEntry.Value.ViewXMin);
				Assert.Equal(200, chart.YAxisMax);

				// FixedToDefault shows the whole X range, 0..9. FixedToData fits Y to the largest
				// value, 90.
				dialog.WhileOpen = d => { d.XAutoScaling = EAutoScalingType.FixedToDefault; d.YAutoScaling = EAutoScalingType.FixedToData; d.ChangeAutoScaling(); };
				dialog.Result = DialogResult.OK;
				Click(chart, "Scaling...");
				Assert.Equal(9, entries.GlobalChartDimensionEntry.Value.ViewXMax);
				Assert.Equal(90, chart.YAxisMax);
			}
		}

		[Fact]
		public void ChartTools_RangeMarker_DataPicker_RangeSelections_AndDyeDatabase()
		{
			ChartSubjectEntries entries = new ChartSubjectEntries("ToolsTest");
			var chart = Chart(entries, Results(Line(0, 10, 20, 30, 40, 50, 60, 70, 80, 90)));
			using (Show(chart))
			{
				float y = MiddleY(chart);
				// A left drag from X 2 to X 6 draws a range marker over that span.
				Mouse(chart, "OnMouseDown", MouseButtons.Left, 2, y);
				Mouse(chart, "OnMouseMove", MouseButtons.Left, 6, y);
				Mouse(chart, "OnMouseUp", MouseButtons.Left, 6, y);
				Pump();
				Assert.Single(chart.ChartDisplay.Objects.OfType<RangeControl>());
				Assert.True(QuantificationSubjectNode.Instance.RangeMarkerActiveState.Value);
				Assert.Equal(2, entries.ChartCommonRangeData.Value.val1, 1);
				Assert.Equal(6, entries.ChartCommonRangeData.Value.val2, 1);
				Assert.StartsWith("y1 = f(x1=", chart.XDescriptionText);
				Assert.True(Command(chart, "Range marker", "Zoom").Enabled);

				// Zooming to the marker removes it, shows only its span and clears the
				// description.
				Click(chart, "Range marker", "Zoom");
				Assert.Empty(chart.ChartDisplay.Objects.OfType<RangeControl>());
				Assert.Equal(2, entries.GlobalChartDimensionEntry.Value.ViewXMin, 1);
				Assert.Equal(6, entries.GlobalChartDimensionEntry.Value.ViewXMax, 1);
				Assert.Equal("", chart.XDescriptionText);

				// The first click shows a cross marker and turns the picker on. A second click
				// removes the marker.
				Click(chart, "Data picker", "Delete");
				Assert.Single(chart.ChartDisplay.Objects.OfType<CrossMarker>());
				Assert.True(QuantificationSubjectNode.Instance.DataPickerActiveState.Value);
				Click(chart, "Data picker", "Delete");
				Assert.Empty(chart.ChartDisplay.Objects.OfType<CrossMarker>());

				// With no range selection there is nothing to delete, so the entry is disabled.
				Assert.False(Command(chart, "Range selection", "Delete").Enabled);
				Click(chart, "Range selection", "Add");
				Assert.Single(entries.ChartRangeSelection.Value);
				Assert.True(Command(chart, "Range selection", "Delete").Enabled);
				Click(chart, "Range selection", "Delete");
				Assert.Empty(entries.ChartRangeSelection.Value);
				// Only a spectrum can be put in the dye database, so a time graph has no entry.
				Assert.Null(Command(chart, "Export to dye database"));
			}

			// An Em axis makes the added spectrum an emission spectrum with these wavelengths and
			// intensities.
			Graph_StackProfile spectrum = new Graph_StackProfile("Intensity", "a.u.", "Em", "nm", EStackProfileDimIdentifier.Em);
			spectrum.Add(500, 1);
			spectrum.Add(510, 3);
			using (Show(chart = Chart(new ChartSubjectEntries("DyeTest"), Results(spectrum))))
			{
				Click(chart, "Export to dye database");
				DyeDBSpectrum added = DyeDatabase.Instance.Spectra.Last();
				Assert.Equal(DyeDBSpectrumType.Emission, added.Type);
				Assert.Equal(new[] { 500.0, 510 }, added.Wavelengths);
				Assert.Equal(new[] { 1.0, 3 }, added.Intensities);
			}
		}

		[Fact]
		public void ChartMouse_WheelZoomsAroundTheCursor_ScrollBarPans_HoverShowsValues_DoubleClickResets()
		{
			ChartSubjectEntries entries = new ChartSubjectEntries("MouseTest");
			var chart = Chart(entries, Results(Line(0, 10, 20, 30, 40, 50, 60, 70, 80, 90)));
			MethodInfo onScroll = typeof(ScrollBar).GetMethod("OnScroll", BindingFlags.NonPublic | BindingFlags.Instance);
			using (Show(chart))
			{
				float y = MiddleY(chart);
				Mouse(chart, "OnMouseMove", MouseButtons.None, 3.4, y);
				// Values are 10 times X, so the hovered Y is 10 times the hovered X. For example,
				// X 3.4 gives Y 34.
				double x = Field<double>(chart, "m_CurrX");
				Assert.Equal(3.4, x, 1);
				Assert.Equal(10 * x, Field<double>(chart, "m_CurrY"), 6);

				Mouse(chart, "OnMouseMove", MouseButtons.None, 6, y);
				// One wheel notch (120) narrows the view to 90% around the cursor. At X 6 this
				// gives a start of 6 - 6*0.9 = 0.6 and a width of 9*0.9 = 8.1. Zooming also turns
				// X autoscaling off.
				Mouse(chart, "OnMouseWheel", MouseButtons.None, 6, y, 120);
				Pump();
				GlobalChartDimensions view = entries.GlobalChartDimensionEntry.Value;
				Assert.Equal(6 - 6 * 0.9, view.ViewXMin, 1);
				Assert.Equal(view.ViewXMin + 9 * 0.9, view.ViewXMax, 6);
				Assert.Equal(EAutoScalingType.False, entries.XAutoScalingTypeEntry.Value);
				Assert.True(chart.HScroll.Visible);

				HScrollBar bar = chart.HScroll;
				// Maximum - LargeChange + 1 is the furthest a user can scroll, so the view ends at
				// 9 and starts at 9 - 8.1 = 0.9.
				onScroll.Invoke(bar, new object[] { new ScrollEventArgs(ScrollEventType.ThumbPosition, bar.Maximum - bar.LargeChange + 1) });
				Pump();
				view = entries.GlobalChartDimensionEntry.Value;
				Assert.Equal(9, view.ViewXMax, 1);
				Assert.Equal(9 - 9 * 0.9, view.ViewXMin, 1);

				System.Threading.Thread.Sleep(1000);
				// A double click shows the whole range again, restores default X scaling and hides
				// the scroll bar.
				typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(chart, new object[] { EventArgs.Empty });
				Pump();
				view = entries.GlobalChartDimensionEntry.Value;
				Assert.Equal(0, view.ViewXMin);
				Assert.Equal(9, view.ViewXMax);
				Assert.Equal(EAutoScalingType.FixedToDefault, entries.XAutoScalingTypeEntry.Value);
				Assert.False(chart.HScroll.Visible);
			}
			// Once the chart is disposed, scrolling no longer changes the shared view.
			onScroll.Invoke(chart.HScroll, new object[] { new ScrollEventArgs(ScrollEventType.ThumbPosition, 5000) });
			Assert.Equal(0, entries.GlobalChartDimensionEntry.Value.ViewXMin);
		}

		[Fact]
		public void EventAndPositionMarkers_AreDrawnAtTheirX()
		{
			EventMarkers markers = new EventMarkers();
			markers.Add(new AcquisitionEvent { Type = EventMarkerType.UserComment, Name = "drug added", RelativeTime = 4 });
			// An event with bShowInGraph false is not drawn.
			markers.Add(new AcquisitionEvent { Type = EventMarkerType.StartScan, Name = "hidden", RelativeTime = 5, bShowInGraph = false });
			var positions = SubjectManager.CreateSubject("PositionTest").CreateEntry("Positions", new ClonableList<PositionMarker> { new PositionMarker { AxisValue = 7 } });
			QuanificationLogic.Instance.QuantifyEntries.CurrentIntensityTool.Set(EQuantifyIntensityToolType.LineProfile);
			var chart = Chart(new ChartSubjectEntries("MarkerTest"), Results(Line(0, 1, 2, 3, 4, 5, 6, 7, 8, 9)), markers, positions);
			using (Show(chart))
			{
				var shown = chart.ChartDisplay.Objects.OfType<EventMarker>().ToList();
				// Event markers come first, in order, then the position markers.
				Assert.Equal(new[] { 4.0, 7 }, shown.Select(m => m.XPos));
				// A user comment gets the "Comment: " prefix, and position markers are numbered
				// "Viewer position n".
				Assert.Equal(new[] { "Comment: drug added", "Viewer position 1" }, shown.Select(m => m.Text));

				var again = new AcquisitionEvent.TimeInfo { RelativeTime = 9 };
				markers.Add(new AcquisitionEvent { Name = "later", RelativeTime = 8, ExtraTimeStamps = { again, again } });
				Pump();
				// Each extra time stamp gets a marker after its event's own one. Here the repeated
				// time 9 is drawn once, so the order is 4, 8, 9, 7.
				Assert.Equal(new[] { 4.0, 8, 9, 7 }, chart.ChartDisplay.Objects.OfType<EventMarker>().Select(m => m.XPos));
			}
		}

		[Fact]
		public void ColourScheme_RestylesTheCharts()
		{
			var chart = Chart(new ChartSubjectEntries("SchemeTest"), Results(Line(1, 2)));
			Color before = QuantificationUIElements.ChartViewBackColor;
			using (Show(chart))
			{
				QuantificationUIElements.ChartViewBackColor = Color.DarkSlateGray;
				// Increasing the counter tells the charts the colour scheme changed, so they take
				// up the new colours.
				GUISubjectNode.Instance.WinFormColorShemeAltered.Set(GUISubjectNode.Instance.WinFormColorShemeAltered.Value + 1);
				Pump();
				Assert.Equal(Color.DarkSlateGray, chart.ChartBackColor);
				// The colour is static and shared by all charts, so it is put back for later
				// tests.
				QuantificationUIElements.ChartViewBackColor = before;
			}
		}
		#endregion

		#region Rules
		[Fact]
		public void AutoScaling_FollowsTheData_UnlessFixed()
		{
			ChartSubjectEntries entries = new ChartSubjectEntries("AutoTest");
			QuantificationResults results = Results(Line(2, 5, 3));
			var chart = Chart(entries, results);
			using (Show(chart))
			{
				// By default the Y range follows the data, here 2..5.
				Assert.Equal(2, chart.YAxisMin);
				Assert.Equal(5, chart.YAxisMax);
				ResultObject result = (ResultObject)results.Select(new Hashtable(), "")[0];
				result.Object = Line(-1, 12, 3);
				Pump();
				Assert.Equal(-1, chart.YAxisMin);
				Assert.Equal(12, chart.YAxisMax);

				// With autoscaling off, new data leaves the manual range alone.
				chart.AutoScalingType = EAutoScalingType.False;
				chart.YAxisMin = 0;
				chart.YAxisMax = 100;
				result.Object = Line(1, 2, 3);
				Pump();
				Assert.Equal(100, chart.YAxisMax);
			}
		}

		[Fact]
		public void Normalize_ScalesToTheData_AndRestoresTheScalingAfterwards()
		{
			ChartSubjectEntries entries = new ChartSubjectEntries("NormalizeTest");
			var chart = Chart(entries, Results(Line(10, 40, 20)));
			using (Show(chart))
			{
				chart.AutoScalingType = EAutoScalingType.False;
				chart.YAxisMin = 0;
				chart.YAxisMax = 100;
				// Normalizing fits Y to the data (40) and brings back the earlier scaling and
				// range when it is switched off.
				Click(chart, "Normalize");
				Assert.True(entries.NormalizeEntry.Value);
				Assert.True(Command(chart, "Normalize").Checked);
				Assert.Equal(EAutoScalingType.FixedToData, chart.AutoScalingType);
				Assert.Equal(40, chart.YAxisMax);

				Click(chart, "Normalize");
				Assert.False(entries.NormalizeEntry.Value);
				Assert.Equal(EAutoScalingType.False, chart.AutoScalingType);
				Assert.Equal(100, chart.YAxisMax);
			}
		}

		[Fact]
		public void RangeMarkerDescription_GivesYValuesForOneGraph_AndXOnlyForSeveral()
		{
			ChartSubjectEntries entries = new ChartSubjectEntries("DescriptionTest");
			QuantificationResults results = Results(Line(0, 10, 20, 30, 40, 50));
			var chart = Chart(entries, results);
			using (Show(chart))
			{
				// The values are given in reverse order; the description names the smaller one x1.
				// With Y = 10X this gives 15 and 40, dx = 2.5 and dy = 25.
				entries.ChartCommonRangeData.Set(new TwoValues(4, 1.5));
				QuantificationSubjectNode.Instance.RangeMarkerActiveState.Set(true);
				Pump();
				Assert.Equal("y1 = f(x1=1.5) = 15 a.u.    y2 = f(x2=4) = 40 a.u.    dx = 2.5  dy = 25 a.u.", chart.XDescriptionText);

				results.Add(Line(5, 5, 5, 5, 5, 5), Selectors("ROI 2", "Ch 1"));
				chart.Init(results.Select(new Hashtable(), SelectorName.ROIs), SelectorName.ROIs);
				// With more than one graph, Y values are no longer shown, only X.
				Assert.Equal("x1 = 1.5    x2 = 4    dx = 2.5", chart.XDescriptionText);
				// The marker state is shared by all tests, so it is switched off again here.
				QuantificationSubjectNode.Instance.RangeMarkerActiveState.Set(false);
				Pump();
			}
		}

		[Fact]
		public void CsvExport_HasAnXColumnAndAColumnPerGraph_NormalizedToTheLargestValue()
		{
			QuantificationResults results = Results(Line(1, 2), Line(4, 8, 6));
			string file = Path.GetTempFileName();
			// Leaving out the channel selector drops the "Ch 1/" prefix from the headers.
			var command = new QuantificationCommandExportExcel { Graphs = results.Select(new Hashtable(), ""), DoNotShowSelector = SelectorName.Channels, FileName = file };
			command.Do();
			// A shorter graph leaves its cell empty where it has no point.
			Assert.Equal(new[] { "Time [s],ROI 1 [a.u.],ROI 2 [a.u.]", "0,1,4", "1,2,8", "2,,6" }, File.ReadAllLines(file));

			command.NormalizeData = true;
			command.Do();
			// Normalizing divides by the largest value of all graphs, 8, and drops the units. For
			// example, 1/8 = 0.125 and 6/8 = 0.75.
			Assert.Equal(new[] { "Time [s],ROI 1,ROI 2", "0,0.125,0.5", "1,0.25,1", "2,,0.75" }, File.ReadAllLines(file));
			File.Delete(file);
		}

		[Fact]
		public void GraphView_BarsWidenTheXAxis_LinesDoNot()
		{
			ChartSubjectEntries entries = new ChartSubjectEntries("BarTest");
			var chart = Chart(entries, Results(Line(3, 1, 2)));
			using (Show(chart))
			{
				Click(chart, "Graph view", "Bar graph");
				Assert.Equal(EGraphAppearance.Bar, entries.DataAppearanceEntry.Value);
				Assert.Single(chart.ChartDisplay.Objects.OfType<BarGraph>());
				Assert.Empty(chart.ChartDisplay.Objects.OfType<LineGraph>());
				// Bars widen the X range by one on each side, so 0..2 becomes -1..3, and the Y
				// range starts at 0.
				Assert.Equal(-1, chart.ChartDisplay.TheTransform.m_xmin);
				Assert.Equal(3, chart.ChartDisplay.TheTransform.m_xmax);
				Assert.Equal(0, chart.YAxisMin);

				// The menu that normalizing makes anew keeps the view checked.
				Click(chart, "Normalize");
				Assert.True(Command(chart, "Graph view", "Bar graph").Checked);
				Assert.False(Command(chart, "Graph view", "Line graph").Checked);
				Click(chart, "Normalize");

				Click(chart, "Graph view", "Line graph");
				Assert.Single(chart.ChartDisplay.Objects.OfType<LineGraph>());
				Assert.Empty(chart.ChartDisplay.Objects.OfType<BarGraph>());
				Assert.Equal(0, chart.ChartDisplay.TheTransform.m_xmin);
				// Lines start Y at the data minimum, here 1.
				Assert.Equal(1, chart.YAxisMin);

				// Discrete values: the curve without a colour of its own in the half transparent contrast colour.
				chart.ChartBackColor = Color.Navy;
				entries.DiscreteValues.Set(true);
				Pump();
				// Alpha 127 is half transparent; the colour is the contrast colour against the
				// navy background.
				Assert.Equal(Color.FromArgb(127, 255, 255, 127), chart.ChartDisplay.Objects.OfType<LineGraph>().Single().LineColor);
			}
		}
		#endregion
	}
}
