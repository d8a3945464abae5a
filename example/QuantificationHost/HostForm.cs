/*
 * Builds the example host's window around the shared quantification logic. It loads the data
 * folder's CSV results into the intensity tools, the motion results, the events and the tracker,
 * opens the stack profile's PNG frames as the viewer's image, and docks the module panels as tabs.
 * Menu and toolbar choices write into shared subject entries and end with SubjectManager.Update,
 * which passes the changes on to the panels. The viewer frame drives ShowFrame, which moves the
 * viewer, sets the stack profile's position marker and rebuilds the motion image from that frame
 * to the next. LoadData has to run before OpenSourceImage so that ShowFrame finds the loaded stack
 * profile.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using CommonDataStructures;
using CommonDataStructures.ClonableGenericCollections;
using GUISubject;
using GUISubject.ViewerSubjectNodes;
using LASLife.Modules;
using Quantification;
using Quantification.Forms;
using LMSDataContainerWrapper;
using SoftwarePatterns;

namespace QuantificationHost
{
	/// <summary>
	/// The host's main window: a tab per module panel, the quantification settings (the current
	/// intensity tool, the sort order, the gallery and split switches, the ROI and channel
	/// selection), the frame the host viewer is at, and the help page the panels ask for. At the
	/// viewer's frame it hands in the stack profile's position marker and the motion from there.
	/// </summary>
	public class HostForm : Form
	{
		private readonly DataFolder m_Data;
		/// <summary>
		/// Result set with ID 0 shared by the motion statistics and motion chart tabs; LoadData
		/// fills it from motion.csv.
		/// </summary>
		private readonly QuantificationResults m_MotionResults = new QuantificationResults(0);
		/// <summary>
		/// Created before the constructor body runs, so its observer already watches the line
		/// profile results when LoadData loads them. SetAllTools sets it beside the four tools'
		/// entries.
		/// </summary>
		private readonly ChartSubjectEntries m_LineProfileChartEntries = new ChartSubjectEntries("LineProfileChart", QuanificationLogic.Instance.LineProfileResults);
		private readonly ComboBox m_ToolSelector = new ComboBox();
		private readonly ComboBox m_SortSelector = new ComboBox();
		private readonly NumericUpDown m_FrameSelector = new NumericUpDown { Width = 50 };
		/// <summary>
		/// The stack profile's frames, or null when the folder has none; ShowFrame builds the
		/// motion image from its frames.
		/// </summary>
		private DMImage m_SourceImage;
		private readonly ToolStripStatusLabel m_HelpLabel = new ToolStripStatusLabel();
		private readonly IObserver m_Observer;
		/// <summary>
		/// The scheme SwitchColourScheme last set; false, the light scheme, at start.
		/// </summary>
		private bool m_DarkScheme;

		public HostForm(string dataFolder)
		{
			Text = "Quantification host - " + dataFolder;
			Size = new Size(1000, 720);
			m_Data = new DataFolder(dataFolder);
			// Data is loaded before the panels are built, and the image is opened only at the end,
			// once the frame selector exists.
			LoadData();
			GUISubjectNode.Instance.QuantifyActive.Set(true);

			TabControl tabs = new TabControl { Dock = DockStyle.Fill };
			AddTab(tabs, "Intensity charts", new ModuleQuantifyIntensityChartDisplay());
			AddTab(tabs, "Line profile charts", new ModuleQuantifySingleChartDisplay(m_LineProfileChartEntries, QuanificationLogic.Instance.LineProfileResults));
			AddTab(tabs, "Intensity statistics", new ModuleQuantifyStatisticsDisplay());
			AddTab(tabs, "Line profile statistics", new ModuleQuantifySingleStatisticsDisplay(QuanificationLogic.Instance.QuantifyEntries.LineProfileEntries, QuanificationLogic.Instance.LineProfileResults));
			AddTab(tabs, "Motion statistics", new ModuleQuantifyMotionStatisticsDisplay(m_MotionResults));
			AddTab(tabs, "Motion chart", new ModuleQuantifyMotionChartDisplay(m_MotionResults, new ChartSubjectEntries("MotionChart"), "OVW/Quantify/OVW_quantify_motion_speed.html"));
			AddTab(tabs, "Object velocity", new ModuleQuantifyObjectTrackChart());
			AddTab(tabs, "Motion field", new ModuleQuantifyMotionFieldViewer());
			AddTab(tabs, "Object path", new ModuleQuantifyObjectTrackView());
			// The tabs are added first. Docking runs in reverse order of the control collection,
			// so the status strip, menu and settings bar added later take their edges and the tabs
			// fill what remains.
			Controls.Add(tabs);

			FlowLayoutPanel settings = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 32 };
			m_ToolSelector.DropDownStyle = m_SortSelector.DropDownStyle = ComboBoxStyle.DropDownList;
			// By name: StackProfile shares its value with Roi.
			m_ToolSelector.DataSource = new[] { "LineProfile", "StackProfile", "Histogram", "PSF" };
			m_SortSelector.DataSource = new[] { EQuantifyDisplaySort.ByChannels, EQuantifyDisplaySort.ByObjects, EQuantifyDisplaySort.AllInOne };
			m_ToolSelector.SelectedIndexChanged += OnToolSelected;
			m_SortSelector.SelectedIndexChanged += OnSortSelected;
			// Every frame change goes through ShowFrame, including the clamp that can happen when
			// OpenSourceImage lowers Maximum.
			m_FrameSelector.ValueChanged += delegate { ShowFrame((int)m_FrameSelector.Value); };
			settings.Controls.Add(new Label { Text = "Intensity tool", AutoSize = true, Margin = new Padding(3, 8, 3, 3) });
			settings.Controls.Add(m_ToolSelector);
			settings.Controls.Add(new Label { Text = "Sort", AutoSize = true, Margin = new Padding(3, 8, 3, 3) });
			settings.Controls.Add(m_SortSelector);
			settings.Controls.Add(new Label { Text = "Viewer frame", AutoSize = true, Margin = new Padding(3, 8, 3, 3) });
			settings.Controls.Add(m_FrameSelector);
			Controls.Add(settings);

			MenuStrip menu = new MenuStrip();
			ToolStripMenuItem file = new ToolStripMenuItem("File");
			// The frames are read again too, since the position marker and the motion image depend
			// on both the results and the frames.
			file.DropDownItems.Add("Reload data", null, delegate { LoadData(); OpenSourceImage(); });
			file.DropDownItems.Add("Save chart picture...", null, delegate { SaveChartPicture(); });
			file.DropDownItems.Add("Exit", null, delegate { Close(); });
			ToolStripMenuItem view = new ToolStripMenuItem("View");
			view.DropDownItems.Add("Switch colour scheme", null, delegate { SwitchColourScheme(); });
			// Checked from the start to match the default of Sorting_ShowImageGallery; the split
			// item starts unchecked like Sorting_SplitOtherCharts.
			ToolStripMenuItem gallery = new ToolStripMenuItem("Show image gallery") { Checked = true, CheckOnClick = true };
			gallery.CheckedChanged += delegate { SetAllTools(tool => tool.Sorting_ShowImageGallery, gallery.Checked); };
			ToolStripMenuItem split = new ToolStripMenuItem("Split further results") { CheckOnClick = true };
			split.CheckedChanged += delegate { SetAllTools(tool => tool.Sorting_SplitOtherCharts, split.Checked); };
			view.DropDownItems.AddRange(new ToolStripItem[] { gallery, split });
			ToolStripMenuItem selection = new ToolStripMenuItem("Selection");
			// Disabled heading that FillSelection keeps as item 0; the ROIs and channels are
			// listed after it.
			selection.DropDownItems.Add(new ToolStripMenuItem("ROIs and channels of the current tool") { Enabled = false });
			// Refilled at each opening, so the list follows the current tool and its latest
			// results.
			selection.DropDownOpening += delegate { FillSelection(selection.DropDownItems); };
			ToolStripMenuItem tracking = new ToolStripMenuItem("Tracking");
			tracking.DropDownItems.Add("Snapshot of the object path (tracking result 4 changed)", null, delegate { MarkObjectPathChanged(); });
			menu.Items.Add(file);
			menu.Items.Add(view);
			menu.Items.Add(selection);
			menu.Items.Add(tracking);
			MainMenuStrip = menu;
			Controls.Add(menu);

			StatusStrip status = new StatusStrip();
			status.Items.Add(m_HelpLabel);
			Controls.Add(status);

			m_Observer = SubjectManager.CreateObserver("HostForm");
			// Shows the help page ID the panels set, each time the HelpID entry changes.
			m_Observer.UpdateEvent += delegate { m_HelpLabel.Text = "Help: " + GUISubjectNode.Instance.HelpID.Value; };
			m_Observer.Register(GUISubjectNode.Instance.HelpID);
			OpenSourceImage();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				m_Observer.Dispose();
				// ChartSubjectEntries.Dispose unhooks its observer from the line profile results.
				m_LineProfileChartEntries.Dispose();
			}
			base.Dispose(disposing);
		}

		private static void AddTab(TabControl tabs, string text, Control panel)
		{
			TabPage page = new TabPage(text);
			panel.Dock = DockStyle.Fill;
			page.Controls.Add(panel);
			tabs.TabPages.Add(page);
		}

		/// <summary>The intensity tools' results, in the order of <see cref="EQuantifyIntensityToolType"/>.</summary>
		private static QuantificationResultsCollection[] Tools
		{
			get
			{
				QuanificationLogic logic = QuanificationLogic.Instance;
				// Indexed by the current tool's value cast to int in CreateReportPicture, and by
				// position in LoadData, so this order must match both.
				return new[] { logic.LineProfileResults, logic.StackProfileResults, logic.HistogramResults, logic.PSFResults };
			}
		}

		/// <summary>The intensity tools' settings, in the order of <see cref="EQuantifyIntensityToolType"/>.</summary>
		private static ChartSubjectEntries[] ToolEntries
		{
			get
			{
				QuantifyEntries entries = QuanificationLogic.Instance.QuantifyEntries;
				// FillSelection indexes this array the same way, so its order must match Tools.
				return new[] { entries.LineProfileEntries, entries.StackProfileEntries, entries.HistogramEntries, entries.PSFEntries };
			}
		}

		private static QuantificationResults MainResults(QuantificationResultsCollection tool)
		{
			// The main result set is taken to be a QuantificationResults; the cast throws for any
			// other IQuantificationResults.
			return (QuantificationResults)tool.GetResults(tool.MainQuantResultID);
		}

		/// <summary>The first graph of the stack profile, or null.</summary>
		private static IGraph StackProfile()
		{
			// Takes the first object holding a graph, so the statistics tables that
			// DataFolder.Load adds after the graphs are passed over; null when no graph was
			// loaded.
			return MainResults(QuanificationLogic.Instance.StackProfileResults).GetAllResultObjects().Cast<ResultObject>().Select(r => r.Object).OfType<IGraph>().FirstOrDefault();
		}

		/// <summary>Hands the results read from the data folder to the quantification logic.</summary>
		private void LoadData()
		{
			QuanificationLogic logic = QuanificationLogic.Instance;
			// Same order as Tools, so file i, such as lineprofile.csv with its lineprofile.N.csv
			// further files, goes to tool i.
			string[] files = { "lineprofile", "stackprofile", "histogram", "psf" };
			QuantificationResultsCollection[] tools = Tools;
			for (int i = 0; i < files.Length; i++)
			{
				m_Data.Load(files[i] + ".csv", MainResults(tools[i]));
				m_Data.LoadFurther(files[i], tools[i]);
			}
			// Measured on the 8-bit frames of the source image.
			MainResults(logic.StackProfileResults).SetPossibleValueRange(0, 255);
			// Only a graph whose X axis name parses as an EStackProfileDimIdentifier is a
			// Graph_StackProfile. Its dimension then becomes the working stack dimension;
			// otherwise that entry keeps its value.
			Graph_StackProfile profile = StackProfile() as Graph_StackProfile;
			if (profile != null)
				logic.QuantifyEntries.WorkingStackDimension.Set(profile.SrcDimension);
			m_Data.LoadEvents(logic.StackProfileResults.EventMarkers);
			m_Data.Load("motion.csv", m_MotionResults);
			m_Data.LoadTracking(logic.TrackingResults);
			// One update after all loads, so observers are told of every load together.
			SubjectManager.Update();
		}

		/// <summary>Adds the stack profile's source image to the data container and shows it in the viewer.</summary>
		private void OpenSourceImage()
		{
			m_SourceImage = m_Data.ReadFrames("stackprofile");
			// Element ID 0 is handed in when there are no frames, in place of an added element.
			QuanificationLogic.Instance.SourceData.ViewerInputElementID.Set(m_SourceImage != null ? DataContainerClient.Instance().GetFactory().AddElement(m_SourceImage) : 0);
			// Five frames give a Maximum of 4. Lowering Maximum below the current Value makes the
			// NumericUpDown clamp Value, which already calls ShowFrame through ValueChanged.
			m_FrameSelector.Maximum = m_SourceImage != null ? m_SourceImage.Frames.Count - 1 : 0;
			ShowFrame((int)m_FrameSelector.Value);
		}

		/// <summary>
		/// Moves the viewer to a frame of the time series and hands in the marker of that position
		/// on the stack profile (its X value there) and the motion from that frame to the next.
		/// </summary>
		private void ShowFrame(int frame)
		{
			// Positions follow the X, Y, T order in which DataFolder.ReadFrames describes the
			// image; only T moves.
			ViewerSubjectNode.Instance.CurrentDimPositions.Set(new ulong[] { 0, 0, (ulong)frame });
			IGraph profile = StackProfile();
			ClonableList<PositionMarker> position = new ClonableList<PositionMarker>();
			// A frame past the end of the profile gets an empty list, which clears the marker from
			// the stack profile results.
			if (profile != null && frame < profile.Count)
				position.Add(new PositionMarker { AxisIndex = (uint)frame, AxisValue = profile[(uint)frame].AxisValue });
			// The main and the further stack profile results all get the same marker.
			foreach (IQuantificationResults results in QuanificationLogic.Instance.StackProfileResults.GetExistingQuantificationResults())
				results.PositionMarkers.Set(position);
			QuantificationResults motionField = QuanificationLogic.Instance.MotionVectorFieldResults;
			motionField.Clear();
			// The last frame has no next one: with 5 frames, frame 4 leaves the motion field
			// empty.
			if (m_SourceImage != null && frame + 1 < m_SourceImage.Frames.Count)
				motionField.Add(MotionImage(m_SourceImage.Frames[frame], m_SourceImage.Frames[frame + 1]), new Hashtable());
			SubjectManager.Update();
		}

		/// <summary>
		/// The motion from one frame to the next as an image, standing for the host's motion-vector
		/// field: green where the first channel grows, red where it falls, clear where it stays.
		/// </summary>
		private static DMImage MotionImage(Bitmap from, Bitmap to)
		{
			// Both frames are read at the first frame's size, so they are expected to match.
			Bitmap motion = new Bitmap(from.Width, from.Height);
			for (int y = 0; y < from.Height; y++)
			{
				for (int x = 0; x < from.Width; x++)
				{
					int change = to.GetPixel(x, y).R - from.GetPixel(x, y).R;
					// The red channel's change sets the alpha at four times its size, capped at
					// 255: +10 gives lime at alpha 40, -70 gives red at 255 (280 capped), and 0
					// gives alpha 0.
					motion.SetPixel(x, y, Color.FromArgb(Math.Min(255, 4 * Math.Abs(change)), change > 0 ? Color.Lime : Color.Red));
				}
			}
			return DMImage.CreateNewImage("Motion", "Motion", motion, false);
		}

		/// <summary>Marks tracking result 4 changed, as the object tracker does when it asks the object path view for a snapshot.</summary>
		private static void MarkObjectPathChanged()
		{
			// Index 4 is the object path picture; LoadTracking only sets results 0 to 3, so this
			// one stays the view's.
			ResultObject objectPath = (ResultObject)QuanificationLogic.Instance.TrackingResults.GetAllResultObjects()[4];
			// Assigning the object to itself keeps the same value but passes through the Object
			// setter, which the summary relies on to mark the result changed.
			objectPath.Object = objectPath.Object;
			SubjectManager.Update();
		}

		/// <summary>A picture of the current tool's graphs over their whole X range, as a report takes it.</summary>
		public static Bitmap CreateReportPicture()
		{
			QuanificationLogic logic = QuanificationLogic.Instance;
			// Reads the result set with ID 0 of the current tool's collection.
			IQuantificationResults results = Tools[(int)logic.QuantifyEntries.CurrentIntensityTool.Value].GetResults(0);
			ArrayList graphs = new ArrayList();
			ChartSubjectEntries entries = new ChartSubjectEntries("Report");
			GlobalChartDimensions dimensions = new GlobalChartDimensions();
			foreach (ResultObject result in results.Select(new Hashtable(), SelectorName.ROIs))
			{
				IGraph graph = result.Object as IGraph;
				// Statistics tables and other objects that are not graphs are skipped.
				if (graph == null)
					continue;
				// The first graph seeds the range and later ones widen it, so axes 0-10 and 2-15
				// give 0-15; the view is set to the whole range.
				dimensions.GlobalXMin = dimensions.ViewXMin = graphs.Count == 0 ? graph.Axis.Min : Math.Min(dimensions.GlobalXMin, graph.Axis.Min);
				dimensions.GlobalXMax = dimensions.ViewXMax = graphs.Count == 0 ? graph.Axis.Max : Math.Max(dimensions.GlobalXMax, graph.Axis.Max);
				graphs.Add(result);
			}
			entries.GlobalChartDimensionEntry.Set(dimensions);
			QuantificationSingleChartObserverCreator creator = new QuantificationSingleChartObserverCreator();
			creator.Construct(entries, results.SystemOfUnits, null, null);
			creator.ChartName = logic.QuantifyEntries.CurrentIntensityTool.Value.ToString();
			creator.Initialize(graphs, SelectorName.ROIs);
			// The caller owns the returned bitmap and disposes it, as SaveChartPicture does.
			return creator.CreateChartBitmap();
		}

		private void SaveChartPicture()
		{
			using (SaveFileDialog dialog = new SaveFileDialog { Filter = "PNG (*.png)|*.png", DefaultExt = "png" })
			using (Bitmap picture = CreateReportPicture())
			{
				if (dialog.ShowDialog(this) == DialogResult.OK)
					picture.Save(dialog.FileName, ImageFormat.Png);
			}
		}

		private void OnToolSelected(object sender, EventArgs e)
		{
			// Enum.Parse goes by the item's name and throws for a name the enum lacks.
			QuanificationLogic.Instance.QuantifyEntries.CurrentIntensityTool.Set((EQuantifyIntensityToolType)Enum.Parse(typeof(EQuantifyIntensityToolType), (string)m_ToolSelector.SelectedItem));
			SubjectManager.Update();
		}

		private void OnSortSelected(object sender, EventArgs e)
		{
			// The sort order goes to every tool at once, not only to the current one.
			SetAllTools(tool => tool.Sorting, (EQuantifyDisplaySort)m_SortSelector.SelectedItem);
		}

		/// <summary>Sets a quantification setting of all intensity tools.</summary>
		private void SetAllTools<T>(Func<ChartSubjectEntries, ITSubjectEntry<T>> setting, T value)
		{
			// The line profile chart tab has its own entries, so they are set beside the four
			// tools' entries; one update follows all the sets.
			foreach (ChartSubjectEntries tool in ToolEntries.Concat(new[] { m_LineProfileChartEntries }))
				setting(tool).Set(value);
			SubjectManager.Update();
		}

		/// <summary>Lists the current tool's ROIs and channels after the menu's first item, checked where they are shown; a click shows or hides one.</summary>
		private static void FillSelection(ToolStripItemCollection items)
		{
			// Drops the items of the last opening and keeps the disabled heading.
			while (items.Count > 1)
				items.RemoveAt(1);
			ChartSubjectEntries tool = ToolEntries[(int)QuanificationLogic.Instance.QuantifyEntries.CurrentIntensityTool.Value];
			foreach (ITSubjectEntry<ArrayList> list in new[] { tool.ROISelection, tool.ChannelSelection })
			{
				foreach (ROIChannelInfo info in list.Value)
				{
					ToolStripMenuItem item = new ToolStripMenuItem(info.Text) { Checked = info.Selected, CheckOnClick = true };
					// Copied per item, so each handler matches its own ROI or channel by name.
					string name = info.name;
					item.CheckedChanged += delegate
					{
						// Reads the list afresh at click time and sets every entry with that name.
						// ChartSubjectEntries.UpdateSelection carries Selected over by name when
						// it rebuilds the list, so the choice survives later reloads.
						ArrayList values = list.Value;
						foreach (ROIChannelInfo value in values)
						{
							if (value.name == name)
								value.Selected = item.Checked;
						}
						list.Set(values);
						SubjectManager.Update();
					};
					items.Add(item);
				}
			}
		}

		/// <summary>Switches the tables and charts between a light and a dark scheme.</summary>
		private void SwitchColourScheme()
		{
			m_DarkScheme = !m_DarkScheme;
			// The chart colours below are taken from the table colours, so the table colours are
			// set first.
			QuantificationUIElements.TableCellColor = m_DarkScheme ? Color.FromArgb(48, 48, 48) : Color.White;
			QuantificationUIElements.TableTextColor = m_DarkScheme ? Color.WhiteSmoke : Color.Black;
			QuantificationUIElements.TableBackColor = m_DarkScheme ? Color.DimGray : VelmeTro.General.LMSColor.GrayWhite;
			QuantificationUIElements.TableHeaderColor = m_DarkScheme ? Color.Gray : VelmeTro.General.LMSColor.GrayWhite;
			QuantificationUIElements.ChartBackColor = QuantificationUIElements.TableBackColor;
			QuantificationUIElements.ChartViewBackColor = QuantificationUIElements.TableCellColor;
			QuantificationUIElements.ChartAxisColor = QuantificationUIElements.ChartAxisValuesColor = QuantificationUIElements.ChartAxisDescColor = QuantificationUIElements.ChartMarkerColor = QuantificationUIElements.TableTextColor;
			// Raised by one on each switch, so the entry gets a new value every time and the
			// panels see the scheme as changed.
			GUISubjectNode.Instance.WinFormColorShemeAltered.Set(GUISubjectNode.Instance.WinFormColorShemeAltered.Value + 1);
			SubjectManager.Update();
		}
	}
}
