/*
 * Lays out a vertical stack of quantification charts inside a scrolling panel. When charts are
 * coupled, one shared x-axis, one horizontal scroll bar and an optional multi-range selection bar
 * sit below the stack. An observer registered on the chart subject entries and on the results
 * collection calls OnUpdateObserver. That handler either rebuilds the y-scaling, redraws only the
 * common axis, or rebuilds the chart set through UpdateGraphs. UpdateGraphs reuses or creates the
 * main-result charts (CreateGraphs) and the charts for the remaining results (CreateOtherCharts),
 * then places them in __CreateDisplayArea; resize and visibility changes reach the same layout
 * through a 100 ms debounce timer. Y-scaling survives chart re-creation through m_ScalingMap,
 * keyed by chart name, and the user can drag the gap under a chart to resize it or export every
 * chart into one image.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Collections.Generic;
using CommonDataStructures;
using CommonDataStructures.SISystem;
using VelmeTro.GUI;
using SoftwarePatterns;
using ChartControl;
namespace Quantification.Forms
{
    #region QuantificationChartContainer

    /// <summary>
    /// Keeps two chart sets as children of m_SizeableChartsLayouter, next to the optional gallery.
    /// m_ChartList holds the charts of the main result, arranged by the current sort.
    /// m_OtherResultsChartsMap holds the charts of every other result, keyed by OtherChartID.
    /// </summary>
    public class QuantificationChartContainer : LMSPanel
	{
        /// <summary>
        /// Signature of __CreateDisplayArea, so the timer handler can marshal the layout call
        /// through Invoke.
        /// </summary>
        private delegate void CreateDisplayAreaDelegate(bool resetChartSize);

        //UI Elements
        protected Color m_BackColor = QuantificationUIElements.ChartBackColor;
        /// <summary>
        /// Transform given to the common x-axis in __CreateDisplayArea; RedrawXAxis then sets its
        /// origin, end point and world range on every redraw.
        /// </summary>
        protected ScaleTransform m_ScaleTransformXAxis = new ScaleTransform();
        protected ToolTip m_ToolTip = new ToolTip();
        /// <summary>
        /// Lower bound for each chart's height when sizes are reset. With many charts the stack
        /// becomes taller than the view and the scroll panel scrolls instead of shrinking the
        /// charts.
        /// </summary>
        protected int m_DefChartHeight = 170;
        /// <summary>
        /// Gallery height on reset, including its gap: __CreateDisplayArea subtracts m_nChartYDist
        /// from it, so with the defaults the gallery gets 57 pixels plus a 3 pixel gap.
        /// </summary>
        protected int m_DefGalleryHeight = 60;
        /// <summary>
        /// Smallest height that a drag in ResizeChart may give a chart or the gallery.
        /// </summary>
        protected int m_MinChartHeight = 20;
        /// <summary>
        /// Lower bound for the width of every stacked control, even when the container is narrower.
        /// </summary>
        protected int m_MinChartWidth = 200;
        /// <summary>
        /// Vertical gap in pixels between stacked controls. It is also the band below each
        /// control's bottom edge in which the mouse shows the resize cursor.
        /// </summary>
        protected int m_nChartYDist = 3;

        protected ChartSubjectEntries m_QEntries;
        /// <summary>
        /// Int entry on the subject created in the constructor, which starts at 0.
        /// </summary>
        protected ITSubjectEntry<int> m_EntryCommonScrollPos;
        protected ISubjectEntry m_XAutoScalingEntry;
        /// <summary>
        /// This entry and the next are set only when range selection is enabled on coupled charts.
        /// They stay null otherwise, so every use checks for null first.
        /// </summary>
        protected ISubjectEntry m_RangeSelectionEntry;
        protected ISubjectEntry m_RangeMaxSelectionsEntry;

        protected IObserver m_Observer;

        /// <summary>
        /// The result whose ID is MainQuantResultID. It feeds the main charts and the y-range
        /// comparison in OnUpdateObserver.
        /// </summary>
        protected IQuantificationResults m_Results;
        /// <summary>
        /// Chart name to ChartScalingParams. Because it is keyed by name, a chart that is disposed
        /// and later re-created under the same name gets its earlier y-scaling back from
        /// SetScaling.
        /// </summary>
        protected Hashtable m_ScalingMap = new Hashtable();
        /// <summary>
        /// Result ID to result, for every existing result except the main one. UpdateResultsMap
        /// rebuilds it on each CreateOtherCharts call.
        /// </summary>
        protected Hashtable m_ResultsMap = new Hashtable();
        /// <summary>
        /// OtherChartID to chart. Being a SortedList, it iterates in ID order, and because the
        /// result ID forms the high 32 bits, charts end up grouped by result.
        /// </summary>
        protected SortedList m_OtherResultsChartsMap = new SortedList();
        /// <summary>
        /// OtherChartID to the MinMaxValue last applied to that chart, so a reused chart is
        /// rescaled only when its value range actually moved.
        /// </summary>
        protected SortedList m_OtherResultsChartsScalingMap = new SortedList();

        /// <summary>
        /// Scroll panel filling the area above the common axis; its single content is
        /// m_SizeableChartsLayouter.
        /// </summary>
        protected LMSScrollPanel m_MainChartContainer;

        /// <summary>
        /// True builds the shared axis, scroll bar and optional range bar, and turns off each
        /// chart's own x-axis; false leaves all three fields null and every chart draws its own
        /// axis.
        /// </summary>
        protected bool m_CoupleCharts;
        protected LMSHScrollBar m_CommonHScroll;
        protected LMSMultipleRangeBar m_CommonRangeSelectionBar;

        protected QuantificationChartScrollManager m_CommonScrollManager;
        protected XAxis m_CommonXAxis;
        /// <summary>
        /// Pixel height of the common axis drawing area, measured in __CreateDisplayArea. It places
        /// the scroll bar and sizes the invalidation rectangle in RedrawXAxis.
        /// </summary>
        protected int m_nHeightXAxis;

        /// <summary>
        /// Panel inside the scroll panel that holds the charts and the gallery. Its size is set to
        /// the full stacked height, so the scroll panel can scroll over it.
        /// </summary>
        protected LMSBufferedDrawPanel m_SizeableChartsLayouter;

        /// <summary>
        /// Main-result charts in creation order; element 0 becomes m_ReferenceChart.
        /// </summary>
        protected ArrayList m_ChartList;
        /// <summary>
        /// First chart of m_ChartList, or null. RedrawXAxis copies its x-range, its tick settings
        /// and its range marker positions onto the common axis.
        /// </summary>
        protected QuantificationSingleChartObserver m_ReferenceChart;

        protected ISubject m_Subject;

        //QuantificationCustomPositions
        private Control m_ChartResize;
        
        /// <summary>
        /// The layouter cursor doubles as the resize-mode flag. ResizeChart and the mouse handlers
        /// compare the cursor against this instance to know whether a drag is in progress.
        /// </summary>
        private Cursor m_CursorResize = Cursors.HSplit;

        /// <summary>
        /// This field and the next hold the main result's y range from the last full scaling
        /// rebuild. OnUpdateObserver compares them with the current range to decide whether to
        /// rescale.
        /// </summary>
        private double m_CurYMax;
        private double m_CurYMin;

        protected QuantificationResultsCollection m_ResultsCollection;

        protected QuantificationGalleryObserver m_PanelGallery;

        /// <summary>
        /// This dialog is used if on this QuantificationChartContainer the scale of a 
        /// Chart can be changed.
        /// </summary>
        private IChartScalingDialogInterface _ChartScalingDialogInterface;
        /// <summary>
        /// When true, CreateDisplayArea defers the layout to the timer; when false, it lays out at
        /// once.
        /// </summary>
        private bool m_bUseCreateDisplayTimer = true;
        /// <summary>
        /// Debounce timer. Every CreateDisplayArea call restarts it, so a burst of resize events
        /// gives one layout 100 ms after the last event.
        /// </summary>
        private Timer m_CreateDisplayAreaTimer;

        /// <summary>
        /// Uncoupled charts with no scaling dialog: no shared axis, scroll bar or range bar is
        /// built.
        /// </summary>
        public QuantificationChartContainer(ChartSubjectEntries QEntries, QuantificationResultsCollection ResultsCollection)
            : this(QEntries, ResultsCollection, false, null)
        {
        }

        /// <summary>
        /// Order matters here. The panels must exist before SetUIElements sets their colors, and
        /// m_Results and the entries must be set before CreateObserver registers on them. The first
        /// chart build comes at the end.
        /// </summary>
        public QuantificationChartContainer(ChartSubjectEntries QEntries, QuantificationResultsCollection ResultsCollection, bool CoupleCharts, IChartScalingDialogInterface chartScalingDialogInterface = null)
            : base(true)
        {
            _ChartScalingDialogInterface = chartScalingDialogInterface;
            // The timer is set up before anything can resize the control, because OnResize calls
            // CreateDisplayArea, which uses it.
            m_CreateDisplayAreaTimer = new Timer();
            m_CreateDisplayAreaTimer.Interval = 100;
            m_CreateDisplayAreaTimer.Tick += OnCreateDisplayAreaTimer;
            m_ResultsCollection = ResultsCollection;            

            // Creates a subject named ChartCommonScroll; Dispose releases it.
            m_Subject = SubjectManager.CreateSubject("ChartCommonScroll");
            m_EntryCommonScrollPos = m_Subject.CreateEntry<int>("CommonScrollPos", 0);

            m_QEntries = QEntries;

            // Fetched once; the observer registers on this object's SubjectEntry, and all later
            // main-chart builds use this same result.
            m_Results = m_ResultsCollection.GetResults( m_ResultsCollection.MainQuantResultID );
            m_XAutoScalingEntry = QEntries.XAutoScalingTypeEntry;

            m_ChartList = new ArrayList();

            //Main Area for Containing Created Graph
            m_CoupleCharts = CoupleCharts;
            // The scroll panel is parented to this control; __CreateDisplayArea later sizes it to
            // the height left after reserving the bottom bars.
            m_MainChartContainer = new LMSScrollPanel();
            m_MainChartContainer.AutoScroll = true;
            m_MainChartContainer.Visible = true;
            m_MainChartContainer.Parent = this;
            m_MainChartContainer.Padding = new Padding(0);
            this.Controls.Add(m_MainChartContainer);

            // By default a resize keeps the chart heights the user has set.
            ResetChartSizeOnResize = false;

            if (m_CoupleCharts)
            {
                // The shared scroll manager is passed to every chart constructor, so all charts
                // and this scroll bar scroll together.
                m_CommonHScroll = new LMSHScrollBar();
                this.Controls.Add(m_CommonHScroll);
                m_CommonScrollManager = new QuantificationChartScrollManager(m_CommonHScroll, m_QEntries.GlobalChartDimensionEntry);

                // 14 pixels unless the WPF-style rendering flag is set; SetUIElements can override
                // this again.
                m_CommonHScroll.Height = VelmeTro.GUI.RenderWPFStyle.Apply ? m_CommonHScroll.Height : 14;
                m_CommonHScroll.Visible = false;

                m_CommonXAxis = new XAxis();
                m_CommonXAxis.DescText = ResLibrary.ViewModel.LanguageService.Instance.GetLocalizedString("ID_ChartControl_XDescription");
                // Range selection is built only when the entries allow it, and only on coupled
                // charts, because the bar is placed under the common axis.
                bool bRangeSelection = m_QEntries == null ? false : m_QEntries.CanDoRangeSelectionEntry.Value;
                if (bRangeSelection)
                {
                    m_CommonRangeSelectionBar = new LMSMultipleRangeBar();
                    this.Controls.Add(m_CommonRangeSelectionBar);
                    // The bar starts hidden at its minimum height. AddRangeSelectionControl shows
                    // it, and RemoveRangeSelection hides it again once the last marker is removed.
                    m_CommonRangeSelectionBar.Height = m_CommonRangeSelectionBar.MinHeight;
                    m_CommonRangeSelectionBar.AllowMouseWheel = false;
                    m_CommonRangeSelectionBar.Visible = false;
                    // Every change of the bar's ranges is written to m_RangeSelectionEntry by
                    // OnCommonRangeSelectionEventDataChanged.
                    m_CommonRangeSelectionBar.EventDataChanged += new EventHandler(OnCommonRangeSelectionEventDataChanged);
                    m_RangeSelectionEntry = QEntries.ChartRangeSelection;
                    m_RangeMaxSelectionsEntry = QEntries.ChartMaxRangeSelections;
                }
            }

            // The layouter starts with zero size at the origin; __CreateDisplayArea gives it its
            // real size once there are charts.
            m_SizeableChartsLayouter = new LMSBufferedDrawPanel();
            m_SizeableChartsLayouter.Name = "m_SizeableChartsLayouter";
            m_SizeableChartsLayouter.Text = "Test";
            m_SizeableChartsLayouter.Parent = m_MainChartContainer;
            m_SizeableChartsLayouter.Size = new Size(0,0);
            m_SizeableChartsLayouter.Location = new Point(0,0);
            // These three mouse handlers carry out drag-resizing of the chart heights and the
            // double-click size reset.
            m_SizeableChartsLayouter.MouseMove += new MouseEventHandler(OnSizeableChartsLayouterMouseMove);
            m_SizeableChartsLayouter.MouseUp += new MouseEventHandler(OnSizeableChartsLayouterMouseUp);
            m_SizeableChartsLayouter.MouseDoubleClick += new MouseEventHandler(OnSizeableChartsLayouterMouseDblClick);

            //Gallery
            bool bPanelGallery = QEntries.SubjectName.Contains("Stack");
            // The gallery is created only when the subject name contains "Stack". Otherwise
            // m_PanelGallery stays null and every gallery branch below is skipped.
            if (bPanelGallery)
            {
                m_PanelGallery = new QuantificationGalleryObserver(QEntries, m_Results);
                m_PanelGallery.Name = "Gallery";
                m_PanelGallery.Size = new Size(0, 0);
                m_PanelGallery.Visible = true;
                // Forces the default cursor over the gallery, so the resize cursor set on the
                // layouter does not show inside it.
                m_PanelGallery.MouseMove += new MouseEventHandler(m_PanelGallery_MouseMove);
                m_SizeableChartsLayouter.Controls.Add(m_PanelGallery);
            }
            // The layouter becomes the scroll panel's content.
            m_MainChartContainer.AddControl( m_SizeableChartsLayouter );

            m_ToolTip.SetToolTip(m_SizeableChartsLayouter, "Double-Click to reset size of charts");

            // Fonts and colors are applied before the first chart build, so the common axis is
            // measured with its final fonts.
            SetUIElements();
            CreateObserver();
            UpdateGraphs(false);
        }

        /// <summary>
        /// Registers every entry whose change must rebuild or redraw the charts; OnUpdateObserver
        /// tells them apart through HasEntryChanged. Coupled mode adds the entries for the axis
        /// range, the viewer image, the range markers and range selection. The method ends with a
        /// first UpdateGraphs.
        /// </summary>
        private void CreateObserver()
        {
            m_Observer = SubjectManager.CreateObserver("QuantificationChartContainer");
            m_Observer.UpdateEvent += new ObserverUpdateHandler(OnUpdateObserver);

            m_Observer.Register(m_QEntries.Sorting);
            m_Observer.Register(m_QEntries.Sorting_SplitOtherCharts);
            m_Observer.Register(m_QEntries.Sorting_ShowImageGallery);
            m_Observer.Register(m_QEntries.ROISelection);
            m_Observer.Register(m_QEntries.ChannelSelection);
            m_Observer.Register(m_QEntries.OtherGraphSelection);
            m_Observer.Register(m_QEntries.DataAppearanceEntry);

            if (m_CoupleCharts)
            {
                m_Observer.Register(m_QEntries.GlobalChartDimensionEntry);
                m_Observer.Register(m_XAutoScalingEntry);

                // Registered only when the logic instance exists; OnUpdateObserver tests the same
                // condition before asking about this entry.
                if (QuanificationLogic.Instance != null)
                {
                    m_Observer.Register(QuanificationLogic.Instance.SourceData.ViewerCurrentImage);
                }

                m_Observer.Register(QuantificationSubjectNode.Instance.RangeMarkerActiveState);
                m_Observer.Register(m_QEntries.ChartCommonRangeData);
                //To Update Selection Bar, if the Scaling type changes
                m_Observer.Register(m_QEntries.XAutoScalingTypeEntry);

                // The range entries are null unless range selection was enabled in the
                // constructor, so they are registered only when present.
                if (m_RangeSelectionEntry != null)
                {
                    m_Observer.Register(m_RangeSelectionEntry);
                }
                if (m_RangeMaxSelectionsEntry != null)
                {
                    m_Observer.Register(m_RangeMaxSelectionsEntry);
                }
            }
            // The main result's entry: a change there can alter its y range and trigger
            // RecreateScaling.
            m_Observer.Register(m_Results.SubjectEntry);
            m_Observer.Register(m_ResultsCollection.SubjectEntry);
            m_Observer.Register(m_ResultsCollection.SystemOfUnits);
            m_Observer.Register(m_QEntries.CalculatorSelection);
            m_Observer.Register( QuantificationUIElements.QuantifyUISubject.AlteredSheme);
            m_Observer.Update();
            UpdateGraphs(false);
        }

        /// <summary>
        /// This is usefull at creating a Tag from ImageSnap with different pages.
        /// This two images could have different marker counts (eg: Channel graphs).
        /// Without deleting old markers, there will be an Exception. This is because
        /// of the observer system of incrementing the ref Counter for each entry we are 
        /// interested in, but never deleting them.
        /// </summary>
        private void UpdateResultsMap()
        {
            //Keep the old map, which possibly contains QuantificationResults which are
            //deleted from the QuantificationResultCollection
            Hashtable OldResultsMap = m_ResultsMap;
            //Store the latest Dictionary
            m_ResultsMap = new Hashtable();
            //Load the Updated Results
            ArrayList ExistingResults = m_ResultsCollection.GetExistingQuantificationResults();
            // Compares the old map with the collection. IDs found in the old map are taken out of
            // it, since they are already registered; new IDs are registered. Whatever is left in
            // the old map afterwards is unregistered. Example: old map {2,3}, existing results {1
            // (main), 3, 4}: ID 1 is skipped, 3 is kept, 4 is registered and 2 is unregistered.
            foreach (IQuantificationResults ResEntry in ExistingResults)
            {
                //Add Results
                if (ResEntry.ID != m_ResultsCollection.MainQuantResultID)
                {
                    //Register/Remove Entries
                    if (OldResultsMap.Contains(ResEntry.ID))
                    {
                        OldResultsMap.Remove(ResEntry.ID);
                    }
                    else
                    {
                        m_Observer.Register(ResEntry.SubjectEntry);
                    }
                    // Hashtable.Add throws ArgumentException if the collection lists the same ID
                    // twice.
                    m_ResultsMap.Add(ResEntry.ID, ResEntry);
                }
            }

            //Remove all left dictionary Entries, which are no longer present in the QuantificationResultsCollection
            foreach (QuantificationResults Obsolate in OldResultsMap.Values)
            {
                // Each result that left the collection loses its registration, so its observer
                // reference is released.
                m_Observer.UnRegister(Obsolate.SubjectEntry);
            }

        }

        /// <summary>
        /// Detaches and disposes the observer first, so no update notification reaches this control
        /// while it is being torn down. Then the subject, the base control, the timer, the tooltip
        /// and the scroll manager are released.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (m_Observer != null)
            {
                m_Observer.UpdateEvent -= new ObserverUpdateHandler(OnUpdateObserver);
                m_Observer.Dispose();
            }
            if (m_Subject != null)
                m_Subject.Dispose();
            base.Dispose(disposing);   // Zerstörung der Basisklasse auslösen!
            m_CreateDisplayAreaTimer.Dispose();
            m_ToolTip.Dispose();

            if (m_CommonScrollManager != null)
            {
                m_CommonScrollManager.Dispose();
            }
        }

        /// <summary>
        /// Every notification ends in a full rebuild (SaveScaling, then UpdateGraphs), except when
        /// the main result's y range has moved. In that case RecreateScaling rebuilds with fresh
        /// scaling, and the common axis is redrawn as well if an axis-related entry changed in the
        /// same notification.
        /// </summary>
        protected void OnUpdateObserver(object sender, EventArgs e)
        {
            // Starts as true, so any notification other than a y-range change takes the full
            // rebuild path.
            bool bUpdateGraphs = true;
            bool xAxisChanged = false;
            if (m_Observer.HasEntryChanged(QuantificationUIElements.QuantifyUISubject.AlteredSheme))
            {
                xAxisChanged = true;
                // A scheme change reapplies fonts and colors before the axis is measured again.
                SetUIElements();
            }
            if (m_Observer.HasEntryChanged(m_ResultsCollection.SystemOfUnits))
            {
                xAxisChanged = true;
            }

            if (m_Observer.HasEntryChanged(m_Results.SubjectEntry))
            {
                // Example: if the main result's range widens from 0..100 to 0..150, the cached
                // m_CurYMax no longer matches, and every chart's scaling entry is rebuilt from the
                // new range.
                double YMax = m_Results.GetMaximalPossibleValue();
                double YMin = m_Results.GetMinimalPossibleValue();
                if (m_CurYMax != YMax || m_CurYMin != YMin)
                {
                    RecreateScaling();
                    // RecreateScaling has already run UpdateGraphs, so the second rebuild below is
                    // suppressed.
                    bUpdateGraphs = false;
                }
            }

            if (m_CoupleCharts)
            {
                // The global dimension, the auto-scaling type or the viewer image only affect the
                // shared x-axis, so they are checked in coupled mode only.
                if (m_Observer.HasEntryChanged(m_QEntries.GlobalChartDimensionEntry) || 
                    m_Observer.HasEntryChanged(m_XAutoScalingEntry) ||
                    (QuanificationLogic.Instance != null ? m_Observer.HasEntryChanged(QuanificationLogic.Instance.SourceData.ViewerCurrentImage) : false))
                {
                    xAxisChanged = true;
                }
                if (m_Observer.HasEntryChanged(QuantificationSubjectNode.Instance.RangeMarkerActiveState) ||
                    m_Observer.HasEntryChanged(m_QEntries.ChartCommonRangeData))
                {
                    xAxisChanged = true;
                }
            }
            // On the full rebuild path __CreateDisplayArea already ends in RedrawXAxis, so an
            // explicit redraw is needed only after a rescale.
            if (xAxisChanged && !bUpdateGraphs)
            {
                RedrawXAxis();
            }
            if (bUpdateGraphs)
            {
                // Saves each chart's current y-limits into m_ScalingMap first. Otherwise the
                // SetScaling calls inside UpdateGraphs would overwrite the user's y-range edits
                // with stale map values.
                SaveScaling();
                UpdateGraphs(false);
            }
        }

        #region ExportMenu

        /// <summary>
        /// Makes two passes over the layouter's children. Pass 0 measures: the widest child and the
        /// summed heights, each plus a gap, plus the common axis height. A bitmap of that size is
        /// then created and filled. Pass 1 draws each chart or gallery bitmap at a running y
        /// offset, then the common axis. Export colors are swapped in for the drawing and the
        /// display colors are restored afterwards; exceptions are traced, and the cursor is
        /// restored in finally.
        /// </summary>
        private void ExportToImage(QuantificationCommandExportImage Exporter)
        {
            Cursor oldCursor = this.Cursor;
            try
            {
                this.Cursor = Cursors.WaitCursor;
                // Number of children, used to recognize the last child in the measuring pass.
                int nChartCount = 0;
                foreach (Control ctrl in m_SizeableChartsLayouter.Controls)
                {
                    nChartCount++;
                }

                int nWidthYAxis = 0;
                int nChartWidth = 0;
                // The total height and the running y both start with one gap above the first
                // chart.
                int nTotalHeight = m_nChartYDist;
                int nMaximalX = 0;
                int nCurrentY = nTotalHeight;
                int nMaximalY = 0 + m_nChartYDist;
                // Scratch graphics, used in pass 0 only to measure the axis text heights; it is
                // replaced once the real size is known.
                Bitmap bmpTemp = new Bitmap(640, 480);
                Graphics grfxTemp = Graphics.FromImage(bmpTemp);

                int nNumCharts = m_ChartList.Count + m_OtherResultsChartsMap.Count;
                // The common axis is drawn only in coupled mode and only when at least one chart
                // exists.
                bool bDrawXAxis = m_CommonXAxis != null && nNumCharts > 0;

                SetExportColors();

                // Two passes: i == 0 measures, i == 1 draws.
                for (int i = 0; i < 2; i++)
                {
                    int nSizeHeight = 0;
                    int nSizeWidth = 0;
                    int nc = 0;
                    foreach (Control ctrl2 in m_SizeableChartsLayouter.Controls)
                    {
                        
                        nc++;
                        // Non-chart children (the gallery) get null here and take the gallery
                        // branch below.
                        QuantificationSingleChartObserver chart = ctrl2 is QuantificationSingleChartObserver ? (QuantificationSingleChartObserver)ctrl2 : null;
                        nSizeHeight = ctrl2.ClientSize.Height;
                        nSizeWidth = ctrl2.ClientSize.Width;
                        if (chart != null)
                        {
                            // The plot area's left edge and width are carried across children and
                            // passes. They place the gallery and the common axis.
                            nWidthYAxis = chart.ChartArea.Left;
                            nChartWidth = chart.ChartArea.Width;

                            // A chart that draws its own axis needs that axis's height added below
                            // its client area.
                            if (chart.DrawXAxis)
                            {
                                nSizeHeight += (int)chart.XAxisCtrl.CalculateXAxisDrawRectHeight(grfxTemp);
                            }
                        }

                        // Example: two charts 170 pixels high without own axes, gap 3: total = 3 +
                        // 173 + 173 = 349. The bitmap height is 349 plus the common axis height,
                        // and its width is the widest child.
                        if (i == 0)
                        {
                            nMaximalX = Math.Max(nMaximalX, nSizeWidth);
                            nTotalHeight += nSizeHeight;
                            // Zero-height children, such as a hidden gallery, add no gap.
                            nTotalHeight += nSizeHeight > 0 ? m_nChartYDist : 0;

                            // After the last child, the common axis height is added to give the
                            // final bitmap height.
                            if (nc == nChartCount)
                            {
                                nMaximalY = nTotalHeight + (bDrawXAxis ? (int)m_CommonXAxis.CalculateXAxisDrawRectHeight(grfxTemp) : 0);
                            }
                        }
                        else
                        {
                            Bitmap bmpChart = null;
                            if (chart != null)
                            {
                                // Each chart switches to export colors only for its own bitmap and
                                // returns to display colors right after.
                                chart.SetChartExportColors();
                                // Every chart is rendered at the full bitmap width, so narrower
                                // charts are stretched to the widest one.
                                bmpChart = chart.DrawChartBitmap(BackColor, new Size(nMaximalX, nSizeHeight));
                                chart.SetChartDisplayColors();
                            }
                            else if (ctrl2 is QuantificationGalleryObserver && nSizeHeight > 0)
                            {
                                QuantificationGalleryObserver GalleryChart = (QuantificationGalleryObserver)ctrl2;
                                bmpChart = new Bitmap(nMaximalX, nSizeHeight);
                                Graphics gfxGalleryExport = Graphics.FromImage(bmpChart);
                                GalleryChart.DrawGallery(ref gfxGalleryExport, nWidthYAxis, 0);
                                gfxGalleryExport.Dispose();
                            }
                            if (bmpChart != null)
                            {
                                grfxTemp.DrawImageUnscaled(bmpChart, new Point(0, nCurrentY));
                                bmpChart.Dispose();
                            }
                            // The running y advances exactly as the totals did in pass 0, so the
                            // drawn positions match the measured size.
                            nCurrentY += nSizeHeight;
                            nCurrentY += nSizeHeight > 0 ? m_nChartYDist : 0;
                        }
                    }
                    // Once measuring is done, the scratch bitmap is replaced by one of the
                    // measured size, filled with the export background.
                    if (i == 0)
                    {
                        //Create Bitmap of right size and create Graphics for this bitmap
                        grfxTemp.Dispose();
                        bmpTemp.Dispose();
                        bmpTemp = new Bitmap(nMaximalX, nMaximalY);
                        grfxTemp = Graphics.FromImage(bmpTemp);

                        //Fill Bitmap with current Background color
                        using (SolidBrush backgroundColorBrush = new SolidBrush(QuantificationSingleChartObserver.ExportChartBackColor))
                        {
                            grfxTemp.FillRectangle(backgroundColorBrush, 0, 0, bmpTemp.Width, bmpTemp.Height);
                        }
                    }
                    else
                    {
                        // The axis is drawn with its chart area temporarily set to span the
                        // stacked charts from the top. The previous area is put back afterwards,
                        // so the on-screen axis is unaffected.
                        if (bDrawXAxis)
                        {
                            RectangleF chartArea = m_CommonXAxis.ChartArea;
                            RectangleF newChartArea = new RectangleF(nWidthYAxis, 0, nChartWidth, nTotalHeight);
                            m_CommonXAxis.ChartArea = newChartArea;
                            m_CommonXAxis.Draw(grfxTemp);
                            m_CommonXAxis.ChartArea = chartArea;
                        }
                    }
                }
                grfxTemp.Dispose();
                // Returns this container's colors from export to display colors.
                SetDisplayColors();

                if (bmpTemp != null)
                {
                    // The exporter receives the composed bitmap and carries out the JPEG, TIFF or
                    // clipboard step.
                    Exporter.Image = bmpTemp;
                    Exporter.Do();
                }
            }
            catch (Exception ec)
            {
                DebugTracer tr = new DebugTracer();
                tr.Write(ec);
                tr.Trace();
            }
            finally
            {
                this.Cursor = oldCursor;
            }
        }

        /// <summary>
        /// This handler and the two below are attached by AddContextEvents, which runs for coupled
        /// charts only; each exports all charts in a different format.
        /// </summary>
        private void Context_EventExportJpegCommand(object sender, EventArgs e)
        {
            ExportToImage(new QuantificationCommandExportJpeg());
        }

        private void Context_EventExportTiffCommand(object sender, EventArgs e)
        {
            ExportToImage(new QuantificationCommandExportTiff());
        }

        private void Context_EventCopyAllClipboardCommand(object sender, EventArgs e)
        {
            ExportToImage(new QuantificationCommandExportBitmapToClipboard());
        }




#endregion

        #region RangeSelection


        /// <summary>
        /// Adds a range only while the bar holds fewer markers than the configured maximum.
        /// Example: with 2 markers and a maximum of 2, the command is ignored. When the maximum
        /// entry is null, the maximum counts as 0, so no range is added.
        /// </summary>
        private void Context_EventRangeSelectionAdd(object sender, EventArgs e)
        {
           
           bool bAddRange = true;
           if ( m_CommonRangeSelectionBar != null )
           {
              int nNumRanges = m_CommonRangeSelectionBar.NumberOfRangeMarkers;
              uint nMaxNumRanges = m_RangeMaxSelectionsEntry != null ? (uint)m_RangeMaxSelectionsEntry.Get() : 0;

              if (nNumRanges >= (int)nMaxNumRanges)
              {
                 bAddRange = false;
              }
           }

           if ( bAddRange )
           {
              AddRangeSelection(true);
           }
        }


        #region EventHandling-RangeList
        /// <summary>
        /// Removes the active range marker, or the last one, and publishes the new selection.
        /// </summary>
        private void Context_EventRangeSelectionRemove(object sender, EventArgs e)
        {
            RemoveRangeSelection(true);
        }

        #endregion

        #endregion


        #region PrintMethods
        /// <summary>
        /// With charts present, the common axis is drawn; with none, its area is filled with
        /// BackColor so that no stale axis remains.
        /// </summary>
        private void PaintXAxis( Graphics grfx )
        {
            int nNumCharts = m_ChartList.Count + m_OtherResultsChartsMap.Count;
            if (m_CommonXAxis != null && nNumCharts > 0)
            {
                m_CommonXAxis.Draw(grfx);
            }
            else if (m_CommonXAxis != null)
            {
                using (SolidBrush brush = new SolidBrush(BackColor))
                {
                    grfx.FillRectangle(brush, m_CommonXAxis.DrawAxisRect);
                }
            }
        }
#endregion

        #region Paint On Controls

        /// <summary>
        /// Stops the debounce timer, so a pending tick does not lay out a control that no longer
        /// has a handle.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            base.OnHandleDestroyed(e);
            m_CreateDisplayAreaTimer.Stop();
        }

        /// <summary>
        /// The layout is deferred through the timer, so a continuous drag-resize triggers one
        /// layout at the end.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            CreateDisplayArea(ResetChartSizeOnResize);
        }

        /// <summary>
        /// The first time the control becomes visible, chart sizes are reset to fill the view.
        /// Later visibility changes keep the user's sizes.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            bool bResetChart = false;
            if (m_WasNeverVisible)
            {
                m_WasNeverVisible = false;
                bResetChart = true;
            }
            CreateDisplayArea(bResetChart);
        }

        /// <summary>
        /// The common axis is painted directly on this control, below the scroll panel, after the
        /// base paint.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            PaintXAxis(e.Graphics);
        }

        bool m_WasNeverVisible = true;

        /// <summary>
        /// Returning false keeps Windows Forms auto-scaling from rescaling the child controls,
        /// whose sizes this class sets itself.
        /// </summary>
        protected override bool ScaleChildren
        {
            get
            {
                return false;
            }
        }

        #endregion
        #region Properties

        /// <summary>
        /// Auto-implemented override: the value is stored in this property only and is not passed
        /// to the base Control. PaintXAxis and ExportToImage read it from here.
        /// </summary>
        public override Color BackColor
        {
            get;
            set;
        }

        /// <summary>
        /// If this property is set to true a resize operation of this Control will reset the 
        /// Chart sizes to their default values. Just as done at the first creation.
        /// </summary>
        public bool ResetChartSizeOnResize
        {
            get;
            set;
        }

        #endregion

        

        #region UpdateFunctions
        

        /// <summary>
        /// Collects reset requests across debounced CreateDisplayArea calls. The timer handler
        /// reads it and clears it.
        /// </summary>
        private bool m_ResizeDisplayArea = true;

        /// <summary>
        /// Clears all saved y-scaling, then rebuilds with bUpdateScaling set. CreateScalingMap then
        /// fills every entry from the main result's current range and records it in m_CurYMin and
        /// m_CurYMax.
        /// </summary>
        private void RecreateScaling()
        {
            m_ScalingMap.Clear();
            UpdateGraphs(true);
        }

        /// <summary>
        /// These fields are a snapshot of the common axis, taken at the start of RedrawXAxis.
        /// CurrentXAxisStateChanged compares against it so the axis area is repainted only when
        /// something visible changed.
        /// </summary>
        private CommonDataStructures.SISystem.LMSQuantityConfiguration _LastXAxisSytemOfUnits = new CommonDataStructures.SISystem.LMSQuantityConfiguration();
        private PointF _LastXAxisOrigin = new PointF();
        private PointF _LastXAxisEndPointX = new PointF();
        private string _LastXAxisUnit = "";
        private string _LastXAxisDescText = "";
        private RectangleF _LastXAxisChartArea = new RectangleF();
        private bool _LastXAxisDrawMinorTick = false;
        private bool _LastXAxisShowNiceTicks = false;
        private double _LastXAxisXAxisMin = 0;
        private double _LastXAxisXAxisMax = 0;

        /// <summary>
        /// Copies every axis value that RedrawXAxis may change, cloning the unit configuration,
        /// before the redraw starts.
        /// </summary>
        private void GetCurrentXAxisState()
        {
            _LastXAxisSytemOfUnits = (LMSQuantityConfiguration)m_CommonXAxis.SystemOfUnits.Clone();
            _LastXAxisDrawMinorTick = m_CommonXAxis.DrawMinorTicks;
            _LastXAxisShowNiceTicks = m_CommonXAxis.ShowNiceTicks;
            _LastXAxisOrigin = m_CommonXAxis.TheTransform.Origin;
            _LastXAxisEndPointX = m_CommonXAxis.TheTransform.EndPoint_X;
            _LastXAxisXAxisMin = m_CommonXAxis.TheTransform.m_xmin;
            _LastXAxisXAxisMax = m_CommonXAxis.TheTransform.m_xmax;
            _LastXAxisUnit = m_CommonXAxis.Unit;
            _LastXAxisDescText = m_CommonXAxis.DescText;
            _LastXAxisChartArea = m_CommonXAxis.ChartArea;
        }

        /// <summary>
        /// True when any single snapshot field differs from the axis's current value.
        /// </summary>
        private bool CurrentXAxisStateChanged
        {
            get
            {
                bool changed = false;
                changed |= _LastXAxisSytemOfUnits != m_CommonXAxis.SystemOfUnits;
                changed |= _LastXAxisDrawMinorTick != m_CommonXAxis.DrawMinorTicks;
                changed |= _LastXAxisShowNiceTicks != m_CommonXAxis.ShowNiceTicks;
                changed |= _LastXAxisOrigin != m_CommonXAxis.TheTransform.Origin;
                changed |= _LastXAxisEndPointX != m_CommonXAxis.TheTransform.EndPoint_X;
                changed |= _LastXAxisXAxisMin != m_CommonXAxis.TheTransform.m_xmin;
                changed |= _LastXAxisXAxisMax != m_CommonXAxis.TheTransform.m_xmax;
                changed |= _LastXAxisUnit != m_CommonXAxis.Unit;
                changed |= _LastXAxisDescText != m_CommonXAxis.DescText;
                changed |= _LastXAxisChartArea != m_CommonXAxis.ChartArea;
                return changed;
            }
        }

        /// <summary>
        /// Rebuilds the common axis from the global chart dimensions. The reference chart's x-range
        /// and tick settings override the global range when that chart exists. In zoomed views the
        /// transform is stretched beyond the plot width and shifted left, so only the viewed part
        /// falls inside the plot area. The description line is filled with range marker readouts,
        /// and the range bar follows the new world range.
        /// </summary>
        private void RedrawXAxis()
        {
            GlobalChartDimensions chartDim = m_QEntries.GlobalChartDimensionEntry.Value;
            EAutoScalingType autoScale = (EAutoScalingType)m_XAutoScalingEntry.Get();

            if (m_CommonXAxis != null && m_CommonXAxis.TheTransform != null)
            {
                GetCurrentXAxisState();

                // Falls back to a new, default unit configuration when the collection holds none.
                LMSQuantityConfiguration combinedSOU = m_ResultsCollection.SystemOfUnits.Reference;
                m_CommonXAxis.SystemOfUnits = combinedSOU != null ? combinedSOU : new LMSQuantityConfiguration();
                double xmin = chartDim.GlobalXMin;
                double xmax = chartDim.GlobalXMax;

                

                // The first main chart decides the axis range, so the shared axis matches the
                // charts drawn above it.
                if (m_ReferenceChart != null)
                {
                    xmin = m_ReferenceChart.XAxisMin;
                    xmax = m_ReferenceChart.XAxisMax;
                    m_CommonXAxis.DrawMinorTicks = m_ReferenceChart.XAxisCtrl.DrawMinorTicks;
                    m_CommonXAxis.ShowNiceTicks = m_ReferenceChart.XAxisCtrl.ShowNiceTicks;
                }

                float Translate = 0;

                double newWidth = m_CommonXAxis.ChartArea.Width;
                // Zoom stretching applies only when the auto-scaling type lacks the
                // AutoSingleGraph flag.
                if ((autoScale & EAutoScalingType.AutoSingleGraph) == 0)
                {
                    bool bConditionsMet = true;
                    // Stretching is needed only when the view is narrower than the global range.
                    if (chartDim.ViewXMax - chartDim.ViewXMin < chartDim.GlobalXMax - chartDim.GlobalXMin)
                    {
                        // These two checks keep the division below from dividing by zero when the
                        // view, the plot width or the global range is empty.
                        bConditionsMet &= ((chartDim.ViewXMax - chartDim.ViewXMin) * m_CommonXAxis.ChartArea.Width) != 0d;
                        bConditionsMet &= (chartDim.GlobalXMax - chartDim.GlobalXMin) != 0d;
                        if (bConditionsMet)
                        {
                            // Example: global range 0..100, view 20..40, plot width 400: newWidth
                            // = 100 / 20 × 400 = 2000 and Translate = 20 / 100 × 2000 = 400. With
                            // world 0..100 the origin sits at Left−400, so world 20 maps to Left
                            // and world 40 to Left+400.
                            newWidth = (chartDim.GlobalXMax - chartDim.GlobalXMin) / (chartDim.ViewXMax - chartDim.ViewXMin) * m_CommonXAxis.ChartArea.Width;
                            Translate = (float)((chartDim.ViewXMin - chartDim.GlobalXMin) / (chartDim.GlobalXMax - chartDim.GlobalXMin) * newWidth);
                        }
                    }
                }

                // The origin and end point share the origin's y, so the transform stays
                // horizontal.
                m_CommonXAxis.TheTransform.Origin = new PointF(m_CommonXAxis.ChartArea.Left - Translate, m_CommonXAxis.TheTransform.Origin.Y);
                m_CommonXAxis.TheTransform.EndPoint_X = new PointF(m_CommonXAxis.ChartArea.Left - Translate + (float)newWidth, m_CommonXAxis.TheTransform.Origin.Y);

                m_CommonXAxis.TheTransform.SetWorldCoordinates(xmin, xmax, 0, 0, 0, 0);
                m_CommonXAxis.Unit = chartDim.XUnit;

                // The range bar's limits follow the new world range, and the selection is
                // published again.
                if (m_CommonRangeSelectionBar != null)
                {
                    UpdateSelectionControl(true);
                }

                // While range markers are active, the axis description shows x1, x2 and their
                // distance in the axis unit.
                if (QuantificationSubjectNode.Instance.RangeMarkerActiveState.Value)
                {
                    int nDigits = 3;
                    TwoValues tempRange = m_QEntries.ChartCommonRangeData.Value;
                    double x1 = tempRange.val1;
                    double x2 = tempRange.val2;
                    // Swaps the values so that x1 ≤ x2 and the readout is in order.
                    if (x1 > x2)
                    {
                        x1 = tempRange.val2;
                        x2 = tempRange.val1;
                    }

                    //Draw discrete values for single channel charts
                    if (m_ReferenceChart != null && m_ReferenceChart.DrawDiscreteValues)
                    {
                        x1 = m_ReferenceChart.LeftRangeMarkerPos;
                        x2 = m_ReferenceChart.RightRangeMarkerPos;
                        nDigits = 0;
                    }

                    LMSQuantity TextQuantity = new LMSQuantity();
                    TextQuantity.BaseUnit = m_CommonXAxis.Unit;
                    TextQuantity.Format = EnumDataFormat.Automatic;
                    // Imperial units follow the results collection's unit configuration.
                    TextQuantity.UseImperialUnits = TextQuantity.GetUseImperial(m_ResultsCollection.SystemOfUnits.Reference);

                    TextQuantity.Value = x1;
                    string x1Text = TextQuantity.ToStringPrecision(nDigits);
                    TextQuantity.Value = x2;
                    string x2Text = TextQuantity.ToStringPrecision(nDigits);
                    TextQuantity.Value = Math.Abs(x1 - x2);
                    string dxText = TextQuantity.ToStringPrecision(nDigits);

                    m_CommonXAxis.DescText = String.Format("x1 = {0}    x2 = {1}    dx = {2}", x1Text, x2Text, dxText);

                }
                else
                {
                    m_CommonXAxis.DescText = "";
                }

                // Repaints only when the snapshot differs, starting 20 pixels left of the plot
                // area at its bottom edge. Update paints at once instead of waiting for the next
                // paint cycle.
                if (CurrentXAxisStateChanged)
                {
                    Rectangle rect = Rectangle.Round(m_CommonXAxis.ChartArea);
                    Rectangle rect2 = new Rectangle(rect.Left - 20, rect.Bottom, rect.Right, rect.Bottom + m_nHeightXAxis);
                    this.Invalidate(rect2, false);
                    this.Update();
                }
            }
        }

        /// <summary>
        /// Observer was notified and so the graphs have to be updated for new drawing
        /// </summary>
        private void UpdateGraphs(bool bUpdateScaling)
        {
            //Abfragen was ist los
            ArrayList ROIChanList = m_QEntries.ROISelection.Value;
            ArrayList ChannelChanList = m_QEntries.ChannelSelection.Value;
            ArrayList OtherGraphList = m_QEntries.OtherGraphSelection.Value;
            EQuantifyDisplaySort Sort = m_QEntries.Sorting.Value;

            // Snapshot of the current children, used after the rebuild to decide whether the
            // existing layout can be kept.
            ArrayList oldChartsList = new ArrayList();
            foreach ( Control obj in m_SizeableChartsLayouter.Controls )
            {
                oldChartsList.Add(obj);
            }

            // The sort chooses the outer list, which gives one chart per selected item.
            // PerAreaOfInterest makes one chart per channel showing the selected ROIs; PerChannel
            // makes one per ROI showing the selected channels; AllInOneChart merges everything
            // into one chart. Any other sort value leaves the main charts untouched.
            switch (Sort)
            {
                case EQuantifyDisplaySort.PerAreaOfInterest: 
                        CreateScalingMap(ChannelChanList, m_Results.GetSelectorPossibilities(SelectorName.Channels), bUpdateScaling);
                        CreateGraphs(ChannelChanList, ROIChanList, false);
                        break;

                case EQuantifyDisplaySort.PerChannel: 
                        CreateScalingMap(ROIChanList, m_Results.GetSelectorPossibilities(SelectorName.ROIs), bUpdateScaling);
                        CreateGraphs(ROIChanList, ChannelChanList, false);
                        break;

                case EQuantifyDisplaySort.AllInOneChart: 
                        CreateScalingMap(ROIChanList, m_Results.GetSelectorPossibilities(SelectorName.ROIs), bUpdateScaling);
                        CreateGraphs(ROIChanList, ChannelChanList, true);
                        break;
            }

            // The other-result charts are rebuilt on every update, whatever the sort.
            CreateOtherCharts(OtherGraphList);

#region DisplayAreaCreation
            //Test Layout of Charts
            bool bRecreateDisplayArea = true;
            // The layout is kept only if the child count is unchanged and every new chart matches
            // an old one, by instance or by ChartName; matched charts take over the old size and
            // location. Example: switching the selection from channel A to channel B keeps the
            // count but changes the name, so the sizes are reset.
            if (m_SizeableChartsLayouter.Controls.Count == oldChartsList.Count && m_SizeableChartsLayouter.Controls.Count > 0)
            {
                bRecreateDisplayArea = false;
                foreach (Control c in m_SizeableChartsLayouter.Controls)
                {
                    bool bFound = true;
                    if (c is QuantificationSingleChartObserver)
                    {
                        bFound = false;
                        foreach (Control c2 in oldChartsList)
                        {
                            if (c2 is QuantificationSingleChartObserver)
                            {
                                if ( c2 == c || ((QuantificationSingleChartObserver)c2).ChartName == ((QuantificationSingleChartObserver)c).ChartName )
                                {
                                    c.Size = c2.Size;
                                    c.Location = c2.Location;
                                    bFound = true;
                                    break;
                                }
                            }
                        }
                    }

                    if(!bFound)
                    {
                        bRecreateDisplayArea = true;
                        break;
                    }
                }
            }

            // Runs the layout directly, not through the debounce timer, so the new charts are
            // placed before the next paint.
            __CreateDisplayArea(bRecreateDisplayArea);
#endregion
        }

        /// <summary>
        /// With bUpdateScaling set, the map is rebuilt for every possibility. Otherwise it is
        /// reconciled: possibilities missing from the map are added with default scaling, and keys
        /// that are no longer possible are removed. Example: map {A,B}, possibilities {B,C}: C is
        /// added, A removed and B kept unchanged. The default is ManualFixed on the main result's
        /// min/max when the max is nonzero, otherwise AutoAllGraphs from 0.
        /// </summary>
        private void CreateScalingMap(ArrayList ROIChanList, ArrayList Posibilities, bool bUpdateScaling)
        {
            ArrayList RemoveScaleObject = new ArrayList();

            if (bUpdateScaling)
            {
                m_ScalingMap.Clear();
                foreach (string sName in Posibilities)
                {
                    ChartScalingParams Params = new ChartScalingParams();
                    Params.ymin = 0;
                    if (m_Results.GetMaximalPossibleValue() != 0)
                    {
                        Params.ymin = m_Results.GetMinimalPossibleValue();
                        Params.ymax = m_Results.GetMaximalPossibleValue();
                        // The cached range is updated only on a full rebuild, which is what
                        // OnUpdateObserver compares against.
                        m_CurYMax = Params.ymax;
                        m_CurYMin = Params.ymin;
                        Params.YAutoScalingType = EAutoScalingType.ManualFixed;
                    }
                    else
                    {
                        Params.YAutoScalingType = EAutoScalingType.AutoAllGraphs;
                    }
                    // Hashtable.Add throws if Posibilities lists the same name twice.
                    m_ScalingMap.Add(sName, Params);
                }
            }
            // Starts by marking every existing key for removal; each key that is still possible is
            // unmarked in the next loop.
            foreach(string sName in m_ScalingMap.Keys)
            {
                RemoveScaleObject.Add(sName);
            }

            foreach( string sCurrentKey in Posibilities ) 
            {
                ChartScalingParams Params = new ChartScalingParams();
                if (RemoveScaleObject.Contains(sCurrentKey))
                {
                    RemoveScaleObject.Remove(sCurrentKey);
                }
                else
                {
                    Params.ymin = 0;
                    if (m_Results.GetMaximalPossibleValue() != 0)
                    {
                        Params.ymax = m_Results.GetMaximalPossibleValue();
                        Params.ymin = m_Results.GetMinimalPossibleValue();
                        Params.YAutoScalingType = EAutoScalingType.ManualFixed;
                    }
                    else
                    {
                        Params.YAutoScalingType = EAutoScalingType.AutoAllGraphs;
                    }
                    m_ScalingMap.Add(sCurrentKey, Params);
                }
            }

            // What remains marked belongs to selections that no longer exist, and is dropped.
            foreach (string sRemoveKey in RemoveScaleObject)
            {
                m_ScalingMap.Remove(sRemoveKey);
            }
        }

        #region Scaling

        /// <summary>
        /// Copies the chart's y-limits, y-scaling and auto mode onto the entry stored under
        /// chart.Name; a chart without an entry is ignored. Any AutoAllGraphs bit is saved as
        /// AutoAllGraphs, anything else as ManualFixed.
        /// </summary>
        protected void SaveScaling(QuantificationSingleChartObserver chart)
        {
            if (m_ScalingMap.Contains(chart.Name))
            {
                ChartScalingParams Params = (ChartScalingParams)m_ScalingMap[chart.Name];
                Params.ymin = chart.YAxisMin;
                Params.ymax = chart.YAxisMax;
                Params.YScalingType = chart.YScaling;
                if ((chart.AutoScalingType & EAutoScalingType.AutoAllGraphs) != 0)
                {
                    Params.YAutoScalingType = EAutoScalingType.AutoAllGraphs;
                }
                else
                {
                    Params.YAutoScalingType = EAutoScalingType.ManualFixed;
                }
            }
        }

        /// <summary>
        /// The same copy for every main chart. Other-result charts have no entry in m_ScalingMap
        /// and keep their own scaling.
        /// </summary>
        protected void SaveScaling()
        {
            foreach (QuantificationSingleChartObserver chart in m_ChartList)
            {
                if (m_ScalingMap.Contains(chart.Name))
                {
                    ChartScalingParams Params = (ChartScalingParams)m_ScalingMap[chart.Name];
                    Params.ymin = chart.YAxisMin;
                    Params.ymax = chart.YAxisMax;
                    Params.YScalingType = chart.YScaling;
                    if ((chart.AutoScalingType & EAutoScalingType.AutoAllGraphs) != 0)
                    {
                        Params.YAutoScalingType = EAutoScalingType.AutoAllGraphs;
                    }
                    else
                    {
                        Params.YAutoScalingType = EAutoScalingType.ManualFixed;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the saved y-scaling to a chart by name. The auto-scaling mode is left alone when
        /// the user has changed it on the chart.
        /// </summary>
        protected void SetScaling(QuantificationSingleChartObserver chart)
        {
            if (!m_ScalingMap.Contains(chart.Name))
            {
                return;
            }
            ChartScalingParams Params = (ChartScalingParams)m_ScalingMap[chart.Name];
            chart.YAxisMin = Params.ymin;
            chart.YAxisMax = Params.ymax;
            chart.YScaling = Params.YScalingType;
            if(!chart.AutoScalingChangedByUser)
            {
                chart.AutoScalingType = Params.YAutoScalingType;
            }
        }
        #endregion

        /// <summary>
        /// Packs the result ID into the high 32 bits and the object ID into the low 32 bits.
        /// Example: result 2, object 5 gives 2 × 2^32 + 5 = 8589934597, so each pair is unique and
        /// sorted keys group by result.
        /// </summary>
        private ulong OtherChartID(uint ResultID, uint ObjectID)
        {
            ulong ret = (ulong)ResultID << 32 | (ulong)ObjectID;
            return ret;
        }

        #endregion

        
        #region QuantificationUIElements


        /// <summary>
        /// With WPF-style rendering, the scroll panel's bar and the common scroll bar use the
        /// smaller style size. Axis fonts and display colors are applied afterwards.
        /// </summary>
        private void SetUIElements()
        {
            m_MainChartContainer.ScrollBarWidth = VelmeTro.GUI.RenderWPFStyle.Apply ? VelmeTro.GUI.RenderWPFStyle.ScrollBarSmallerDimSize : m_MainChartContainer.ScrollBarWidth;
            if (m_CommonHScroll != null)
            {
                m_CommonHScroll.Height = VelmeTro.GUI.RenderWPFStyle.Apply ? VelmeTro.GUI.RenderWPFStyle.ScrollBarSmallerDimSize : m_CommonHScroll.Height;
            }
            if (m_CommonXAxis != null)
            {
                m_CommonXAxis.FontDescText = new Font(QuantificationUIElements.StandardFontName, QuantificationUIElements.ChartAxisDescFontSize, FontStyle.Regular);
                m_CommonXAxis.FontLabelText = new Font(QuantificationUIElements.SmallFontName, QuantificationUIElements.ChartAxisUnitFontSize, FontStyle.Regular);
            }
            




            SetDisplayColors();
        }

        /// <summary>
        /// Display colors for this container, the scroll panel, the layouter, the gallery and the
        /// common axis. ExportToImage calls this again to undo SetExportColors.
        /// </summary>
        private void SetDisplayColors()
        {
            BackColor = QuantificationUIElements.ChartBackColor;//Color.White;
            m_MainChartContainer.BackColor = QuantificationUIElements.ChartBackColor;//Color.White;
            m_SizeableChartsLayouter.BackColor = QuantificationUIElements.ChartBackColor;//Color.White;
            if (m_PanelGallery != null)
            {
                m_PanelGallery.BackColor = QuantificationUIElements.ChartBackColor;//Color.White;
            }

            //Set Colors of X-Axis also as long as all Charts have to have the same
            //axiscolors
            if (m_CommonXAxis != null)
            {
                m_CommonXAxis.LabelTextColor = QuantificationUIElements.ChartAxisValuesColor;//Color.Gray;
                m_CommonXAxis.DescTextColor = QuantificationUIElements.ChartAxisDescColor;//Color.Black;
                m_CommonXAxis.LineColor = QuantificationUIElements.ChartAxisColor;//Color.Gray;
                m_CommonXAxis.TickColor = QuantificationUIElements.ChartAxisColor;//Color.Gray;
            }
        }

        /// <summary>
        /// The counterpart of SetDisplayColors, used only for the duration of an image export.
        /// </summary>
        private void SetExportColors()
        {
            BackColor = QuantificationSingleChartObserver.ExportChartBackColor;//Color.White;
            m_MainChartContainer.BackColor = QuantificationSingleChartObserver.ExportChartBackColor;//Color.White;
            m_SizeableChartsLayouter.BackColor = QuantificationSingleChartObserver.ExportChartBackColor;//Color.White;
            if (m_PanelGallery != null)
            {
                m_PanelGallery.BackColor = QuantificationSingleChartObserver.ExportChartBackColor;//Color.White;
            }

            //Set Colors of X-Axis also as long as all Charts have to have the same
            //axiscolors
            m_CommonXAxis.LabelTextColor = QuantificationSingleChartObserver.ExportLabelTextColor;//Color.Gray;
            m_CommonXAxis.DescTextColor = QuantificationSingleChartObserver.ExportDescTextColor;//Color.Black;
            m_CommonXAxis.LineColor = QuantificationSingleChartObserver.ExportLineColor;//Color.Gray;
            m_CommonXAxis.TickColor = QuantificationSingleChartObserver.ExportTickColor;//Color.Gray;
        }

        #endregion

        #region Create Charts

        //Chart with for one result
        protected void CreateSingleOtherChart(SortedList TestList_ExistingCharts, ulong ChartID, IQuantificationResults Res, ArrayList DataGraphs, string sChartName)
        {
            // Scaling starts as the result-wide range. A chart holding exactly one graph uses that
            // object's own range for the first selector instead.
            QuantificationSingleChartObserver chart = null;
            string sSelectorNameUsed = Res.Selectors[0] as string;
            MinMaxValue Scaling = new MinMaxValue( Res.GetMinimalPossibleValue(), Res.GetMaximalPossibleValue() );
            if (DataGraphs.Count == 1)
            {
                foreach( ResultObject Obj in DataGraphs )
                {
                    Scaling.Min = Obj.GetSelectorMinPossVal( sSelectorNameUsed );
                    Scaling.Max = Obj.GetSelectorMaxPossVal( sSelectorNameUsed );
                    break;
                }
            }

			//Selected Chart already existed ?
            bool bModify = true;
            // An existing chart is moved to the new map and taken out of the leftover list, so it
            // is not disposed. It is then moved to the last child index, and it is rescaled only
            // when its value range changed, which keeps the user's y-scaling otherwise.
            if (TestList_ExistingCharts.Contains(ChartID))
            {
                chart = (QuantificationSingleChartObserver)TestList_ExistingCharts[ChartID];
                m_OtherResultsChartsMap.Add(ChartID, chart);

                //Remove Context-Menu events for Export
                QuantificationChartContextMenu Context = ((QuantificationChartContextMenu)chart.LMSContextMenu);
                // Its context events are detached here; CreateOtherCharts attaches them again for
                // coupled charts, so each handler stays subscribed once.
                RemoveContextEvents( ref Context );

                TestList_ExistingCharts.Remove(ChartID);
                m_SizeableChartsLayouter.Controls.SetChildIndex(chart, m_SizeableChartsLayouter.Controls.Count - 1);

                MinMaxValue OldScaling = (MinMaxValue)m_OtherResultsChartsScalingMap[ChartID];
                bModify = OldScaling.Min != Scaling.Min || OldScaling.Max != Scaling.Max;
            }
            else
            {
                // A new chart gets this result's own position markers, unlike main charts, which
                // use the collection's.
                chart = new QuantificationSingleChartObserver(m_QEntries, m_ResultsCollection.SystemOfUnits, m_ResultsCollection.EventMarkers, Res.PositionMarkers, m_CommonScrollManager);
                if (_ChartScalingDialogInterface != null)
                    chart.ChartScalingDialogInterface = _ChartScalingDialogInterface;
                m_SizeableChartsLayouter.Controls.Add(chart);
                m_OtherResultsChartsMap.Add(ChartID, chart);
                m_OtherResultsChartsScalingMap.Add(ChartID, Scaling);
                bModify = true;
            }

            // Records the applied range. A nonzero result maximum fixes the y-axis to it; a zero
            // maximum switches to AutoAllGraphs.
            if (bModify)
            {
				m_OtherResultsChartsScalingMap[ChartID] = Scaling;
 				//Set min max to min and max of result
                if (Res.GetMaximalPossibleValue() != 0)
                {
                    chart.YAxisMin = Scaling.Min;
                    chart.YAxisMax = Scaling.Max;
                    chart.AutoScalingType = EAutoScalingType.ManualFixed;
                }
                else
                {
                    chart.AutoScalingType = EAutoScalingType.AutoAllGraphs;
                }
            }
            // Init runs on every pass, reused chart or not, so the data follows the current graph
            // list.
            chart.Init(DataGraphs, sSelectorNameUsed);
            chart.ChartName = sChartName;
            chart.DoNotShowSelectorName = "";

        }

        //Update the m_plistOtherResults[ with the info of OtherGraphList
        protected virtual void CreateOtherCharts(ArrayList OtherGraphList)
        {
            string Calculator = m_QEntries.CalculatorSelection.Value;

            //Update the information of which results we consider
            UpdateResultsMap();

            // take old charts
            SortedList TestList_ExistingCharts = m_OtherResultsChartsMap;
            // The previous map becomes the leftover list: CreateSingleOtherChart takes out every
            // chart it reuses, and what remains is disposed below.
            m_OtherResultsChartsMap = new SortedList();

            // iterate over all graphs
            foreach (IQuantificationResults Res in m_ResultsMap.Values)
            {
                // DataGraphs and ROINames run in parallel: index i of each describes the same
                // graph.
                ArrayList DataGraphs = new ArrayList();
                ArrayList ROINames = new ArrayList();
                ArrayList AllResults = Res.GetAllResultObjects();

                // A graph is identified by the result's first selector value plus "_" plus the
                // object name, for example "S_G" for value "S" and object "G". A graph absent from
                // OtherGraphList is shown under the selector value; a listed one follows its
                // Selected flag and Text.
                foreach (ResultObject Obj in AllResults)
                {
                    // Check whether this graph is to be hidden
                    bool bHideGraph = false;
                    string sMainSelectorValue = (string)Res.Selectors[0];
                    string sUniqueChartID = sMainSelectorValue + "_" + Obj.Name;
                    //Results are ROI-based
                    string sGraphName = sMainSelectorValue;
                    foreach (ROIChannelInfo Data in OtherGraphList)
                    {
                        if (Data.name == sUniqueChartID)
                        {
                            bHideGraph = !Data.Selected;
                            sGraphName = Data.Text;
                            break;
                        }
                    }
                    if (!bHideGraph)
                    {
                        if (Obj.Object is IGraph)
                        {
                            DataGraphs.Add(Obj);
                            ROINames.Add(sGraphName);
                        }
                    }
                }
                // Results with no visible graph get no chart, and their old chart is disposed as a
                // leftover.
                if (DataGraphs.Count > 0)
                {
                    //Value Results
                    if ( !m_QEntries.Sorting_SplitOtherCharts.Value)
                    {
                        // Graphs with the same unit are collected into one chart
                        Dictionary<string, System.Tuple<List<string>, ArrayList>> resultsForUnits
                            = new Dictionary<string, System.Tuple<List<string>, ArrayList>>();
                        // Groups the graphs by unit. Example: units mm, mm and s give two charts:
                        // one named after the result with both mm graphs, and one named after the
                        // single s graph.
                        for ( int nResultsIndex = 0 ; nResultsIndex < DataGraphs.Count ; nResultsIndex++ )
                        {
                            IGraph graph = (DataGraphs[nResultsIndex] as ResultObject).Object as IGraph;
                            if (graph != null)
                            {
                                string unit = graph.Unit;
                                Tuple<List<string>, ArrayList> units = null;
                                bool containsUnits = resultsForUnits.TryGetValue(unit, out units);
                                // TryGetValue leaves units null for a new unit, so a fresh pair is
                                // created and then stored under that unit.
                                if (units == null)
                                {
                                    List<string> listOfNames = new List<string>();
                                    ArrayList graphs = new ArrayList();
                                    units = new Tuple<List<string>, ArrayList>(listOfNames, graphs); 
                                }
                                units.Item1.Add((string)ROINames[nResultsIndex]);
                                units.Item2.Add(DataGraphs[nResultsIndex]);
                                if (!containsUnits)
                                {
                                    resultsForUnits[unit] = units;
                                }
                            }
                        }
                        foreach (var dictEntry in resultsForUnits.Values)
                        {
                            List<string> names = dictEntry.Item1;
                            ArrayList results = dictEntry.Item2;
                            string chartName = Res.Name;
                            if (results.Count == 1)
                            {
                                chartName = names[0];
                            }
                            // The chart ID comes from the group's first graph, so regrouping can
                            // change a chart's identity and recreate it.
                            uint uniqueChartID = (results[0] as ResultObject).SubjectEntry.ID;
                            CreateSingleOtherChart(TestList_ExistingCharts, OtherChartID(Res.ID, uniqueChartID), Res, results, chartName);
                        }
                    }
                    else
                    {
                        //One Charts created per one result Object
                        for (int nResultsIndex = 0; nResultsIndex < DataGraphs.Count; nResultsIndex++)
                        {
                            ArrayList oneResultData = new ArrayList();
                            oneResultData.Add(DataGraphs[nResultsIndex]);
                            string chartName = (string)ROINames[nResultsIndex];
                            CreateSingleOtherChart(TestList_ExistingCharts, OtherChartID(Res.ID, (DataGraphs[nResultsIndex] as ResultObject).SubjectEntry.ID), Res, oneResultData, chartName);
                        }
                    }
                }
            }

            // remove the unused charts 
            foreach (DictionaryEntry remChart in TestList_ExistingCharts)
            {
                // Charts not reused lose their scaling record, context events and menu, then are
                // removed from the layouter and disposed.
                m_OtherResultsChartsScalingMap.Remove(remChart.Key);

                QuantificationSingleChartObserver Chart = (QuantificationSingleChartObserver)remChart.Value;
                QuantificationChartContextMenu Context = ((QuantificationChartContextMenu)Chart.LMSContextMenu);
                RemoveContextEvents( ref Context );

                Chart.LMSContextMenu.Dispose();
                m_SizeableChartsLayouter.Controls.Remove(Chart);
                Chart.Dispose();
            }

            //Make Difference between Charts with a common xAxis
            //and Chart with an own xAxis
            foreach (DictionaryEntry addChart in m_OtherResultsChartsMap)
            {
                // Coupled charts hide their own x-axis and get the shared export and range context
                // events.
                QuantificationSingleChartObserver Chart = (QuantificationSingleChartObserver)addChart.Value;
                Chart.DrawXAxis = !m_CoupleCharts;
                if (m_CoupleCharts)
                {
                    QuantificationChartContextMenu Context = ((QuantificationChartContextMenu)Chart.LMSContextMenu);
                    AddContextEvents( ref Context );
                }
            }
        }

        protected virtual void CreateGraphs(ArrayList OuterList, ArrayList InnerList, bool bAllInOne)
        {
            // These two hold the last parsed name and selector, and carry over between outer
            // elements when a later one sets neither.
            string sActiveOuterSelector = "";
            string sActiveInnerSelector = "";

            //New SortedList with Charts
            SortedList TestList_ExistingCharts = new SortedList();

            // Per-chart mode: existing charts are indexed by Name and their events detached. A
            // selected outer item reuses its chart or gets a new one; charts for deselected items
            // are disposed.
            if (!bAllInOne)
            {
                //Create List again
                foreach (QuantificationSingleChartObserver Chart in m_ChartList)
                {
                    TestList_ExistingCharts.Add(Chart.Name, Chart);

                    //Remove Context-Menu events for Export
                    QuantificationChartContextMenu Context = ((QuantificationChartContextMenu)Chart.LMSContextMenu);
                    RemoveContextEvents(ref Context);
                }

                // The reference chart is reset here and set again at the end of the method.
                m_ChartList.Clear();
                m_ReferenceChart = null;

                //Check List for contents of SelectorList
                foreach (ROIChannelInfo OuterListElem in OuterList)
                {
                    if (OuterListElem.Selected)
                    {
                        //Selected Chart already existed ?
                        if (TestList_ExistingCharts.Contains(OuterListElem.name))
                        {
                            m_ChartList.Add(TestList_ExistingCharts[OuterListElem.name]);
                            TestList_ExistingCharts.Remove(OuterListElem.name);
                        }
                        else
                        {
                            // Main charts share the collection's position markers and the common
                            // scroll manager.
                            QuantificationSingleChartObserver newChart = new QuantificationSingleChartObserver(m_QEntries, m_ResultsCollection.SystemOfUnits, m_ResultsCollection.EventMarkers, m_ResultsCollection.PositionMarkers, m_CommonScrollManager);
                            if (_ChartScalingDialogInterface != null)
                                newChart.ChartScalingDialogInterface = _ChartScalingDialogInterface;
                            newChart.Name = OuterListElem.name;
                            // A new chart takes any scaling stored under its name from an earlier
                            // existence.
                            SetScaling(newChart);
                            m_ChartList.Add(newChart);
                            m_SizeableChartsLayouter.Controls.Add(newChart);
                        }
                    }
                    
                }

                foreach (DictionaryEntry item in TestList_ExistingCharts)
                {
                    QuantificationSingleChartObserver Chart = (QuantificationSingleChartObserver)item.Value;
                    Chart.LMSContextMenu.Dispose();
                    m_SizeableChartsLayouter.Controls.Remove(Chart);
                    Chart.Dispose();
                }

                TestList_ExistingCharts.Clear();
            }
            else
            {
                
                
                //Remove all charts from Container here
                foreach (QuantificationSingleChartObserver Chart in m_ChartList)
                {
                    TestList_ExistingCharts.Add(Chart.Name, Chart);
                    QuantificationChartContextMenu Context = ((QuantificationChartContextMenu)Chart.LMSContextMenu);
                    RemoveContextEvents(ref Context);
                }
                // Switching into all-in-one mode disposes every per-chart chart. An existing
                // AllInOne chart stays in m_ChartList.
                if (!TestList_ExistingCharts.Contains("AllInOne"))
                {
                    m_ChartList.Clear();
                    
                    m_ReferenceChart = null;
                    foreach (DictionaryEntry ChartEntry in TestList_ExistingCharts)
                    {
                        QuantificationSingleChartObserver Chart = (QuantificationSingleChartObserver)ChartEntry.Value;
                        Chart.LMSContextMenu.Dispose();
                        m_SizeableChartsLayouter.Controls.Remove(Chart);
                        Chart.Dispose();
                    }
                }
                TestList_ExistingCharts.Clear();
            }

            // Rebuilds the name index over the surviving charts. Since every chart's events were
            // detached above, this reattachment leaves each handler subscribed once.
            foreach (QuantificationSingleChartObserver Chart in m_ChartList)
            {
                TestList_ExistingCharts.Add(Chart.Name, Chart);
                Chart.DrawXAxis = !m_CoupleCharts;
                if (m_CoupleCharts)
                {
                    QuantificationChartContextMenu Context = ((QuantificationChartContextMenu)Chart.LMSContextMenu);
                    AddContextEvents( ref Context );
                }
            }

            ArrayList ResultsInChart = new ArrayList();

            foreach (ROIChannelInfo OuterListElem in OuterList)
            {
                if (OuterListElem.Selected)
                {
                    //Get Graph name for display at y-Axis
                    string[] Names = OuterListElem.name.Split('\\');
                    if ( OuterListElem.SelectorName.Equals( SelectorName.Channels ) && Names.GetLength(0) > 0 )
                    {
                        sActiveOuterSelector = Names[0];
                    }
                    if (OuterListElem.SelectorName.Equals(SelectorName.ROIs))
                    {
                        // Split returns at least one element, so this index is 0 or 1.
                        int Index = Math.Min( 1, Names.GetLength(0)-1);
                        if ( Index >= 0 )
                        {
                            sActiveOuterSelector = Names[Index];
                        }
                    }
                    
                    foreach (ROIChannelInfo InnerListElem in InnerList)
                    {
                        if (InnerListElem.Selected)
                        {
                            sActiveInnerSelector = InnerListElem.SelectorName;
                            // Each query pairs one outer and one inner selection, and only results
                            // holding an IGraph are kept.
                            Hashtable SearchKeys = new Hashtable();
                            SearchKeys.Add(OuterListElem.SelectorName, OuterListElem.name);
                            SearchKeys.Add(InnerListElem.SelectorName, InnerListElem.name);

                            System.Collections.ArrayList AllResults = m_Results.Select(SearchKeys, "");
                            foreach( ResultObject Obj in AllResults )
                            {
                                if (Obj.Object is IGraph)
                                {
                                    ResultsInChart.Add(Obj);
                                }
                            }
                        }
                    }


                    // In per-chart mode each chart is initialized with its own graphs right away.
                    // The list is then cleared for the next outer element; in all-in-one mode it
                    // keeps growing.
                    if (!bAllInOne)
                    {
                        if (TestList_ExistingCharts.Contains(OuterListElem.name))
                        {
                            QuantificationSingleChartObserver chart = (QuantificationSingleChartObserver)TestList_ExistingCharts[OuterListElem.name];
                            chart.Init( ResultsInChart, sActiveInnerSelector);
                            chart.ChartName = sActiveOuterSelector;
                            chart.DoNotShowSelectorName = OuterListElem.SelectorName;
                            SetScaling(chart);
                        }
                        ResultsInChart.Clear();
                    }
                }
            }
            
            if (bAllInOne)
            {
                QuantificationSingleChartObserver chart = null;
                // The AllInOne chart is created only when there is data, so an empty selection
                // leaves no main chart.
                if (!TestList_ExistingCharts.Contains("AllInOne") && ResultsInChart.Count > 0)
                {
                    chart = new QuantificationSingleChartObserver(m_QEntries, m_ResultsCollection.SystemOfUnits, m_ResultsCollection.EventMarkers, m_ResultsCollection.PositionMarkers, m_CommonScrollManager);
                    if (_ChartScalingDialogInterface != null)
                        chart.ChartScalingDialogInterface = _ChartScalingDialogInterface;
                    chart.Name = "AllInOne";
                    m_ChartList.Add(chart);
                    m_SizeableChartsLayouter.Controls.Add(chart);
                    TestList_ExistingCharts.Add("AllInOne", chart);
                }

                if ( TestList_ExistingCharts.Contains( "AllInOne" ) )
                {
                    QuantificationSingleChartObserver allAtOnceChart = (QuantificationSingleChartObserver)TestList_ExistingCharts["AllInOne"];
                    allAtOnceChart.Init(ResultsInChart, SelectorName.ROIs);
                    allAtOnceChart.DoNotShowSelectorName = "";
                    allAtOnceChart.ChartName = ResLibrary.ViewModel.LanguageService.Instance.GetLocalizedString("ChartName_AllInOne");
                    SetScaling(allAtOnceChart);
                    // The main result's range overrides the scaling applied by SetScaling just
                    // above. A zero maximum switches to full auto-scaling instead.
                    if (m_Results.GetMaximalPossibleValue() != 0)
                    {
                        allAtOnceChart.YAxisMin = m_Results.GetMinimalPossibleValue();
                        allAtOnceChart.YAxisMax = m_Results.GetMaximalPossibleValue();
                    }
                    else
                    {
                        allAtOnceChart.AutoScalingType = EAutoScalingType.AutoAll;
                    }
                    allAtOnceChart.DrawXAxis = !m_CoupleCharts;
                }
            }
            // The first main chart, or null, becomes the x-axis reference for RedrawXAxis.
            m_ReferenceChart = m_ChartList != null && m_ChartList.Count > 0 ? m_ChartList[0] as QuantificationSingleChartObserver : null;
        }

#endregion

        #region Create Display Area


        //this is just called for fast update
        //if full update is necessary call create display area (with true)
        protected void CreateDisplayArea(bool bResetChartSize)
        {
            // Deferred path: the call only records the reset request and restarts the timer.
            if (m_bUseCreateDisplayTimer)
            {
                // ORed so that a reset request survives later non-reset calls. Example:
                // resize(false), visible(true), resize(false) within 100 ms gives one layout with
                // reset.
                m_ResizeDisplayArea = m_ResizeDisplayArea || bResetChartSize;

                m_CreateDisplayAreaTimer.Stop();
                m_CreateDisplayAreaTimer.Start();
            }
            else
            {
                __CreateDisplayArea(bResetChartSize);
            }
        }

        /// <summary>
        /// Fires once per burst: the timer is stopped and the collected reset flag is consumed
        /// before the layout runs. Invoke moves the call to the control's thread when needed.
        /// </summary>
        private void OnCreateDisplayAreaTimer(object sender, EventArgs e)
        {
            m_CreateDisplayAreaTimer.Stop();
            bool resizeDisplayArea = m_ResizeDisplayArea;
            m_ResizeDisplayArea = false;
            if (this.InvokeRequired)
            {
                this.Invoke(new CreateDisplayAreaDelegate(__CreateDisplayArea), resizeDisplayArea);
            }
            else
            {
                __CreateDisplayArea(resizeDisplayArea);
            }
        }

        /// <summary>
        /// Full layout. It sets gallery visibility, reserves space at the bottom for the axis and
        /// bars, and computes an even chart height. It then stacks the controls top to bottom,
        /// either keeping their heights or resetting them, and aligns the axis, range bar, scroll
        /// bar and gallery with the first chart's plot area. The layouter is sized to the stack and
        /// the axis redrawn.
        /// </summary>
        private void __CreateDisplayArea(bool bResetChartSize)
        {
            //Update the Layout of charts
            int nChartTotalCount = m_ChartList.Count + m_OtherResultsChartsMap.Count;
            bool bShowGallery = false;
            bool bGalleryChanged = bResetChartSize;
            bool bOldVisible = m_PanelGallery != null ? m_PanelGallery.Visible : false;

            // The gallery is shown only when it exists, both gallery flags are on, and at least
            // one main chart exists. A change in its visibility forces a size reset.
            if (m_PanelGallery != null && m_QEntries.Show_ShowImageGallery.Value && m_QEntries.Sorting_ShowImageGallery.Value && m_ChartList.Count != 0)
            {
                bShowGallery = true;
                m_PanelGallery.m_bActive = true;
                m_PanelGallery.Show();
                bGalleryChanged |= !bOldVisible;
            }
            else if (m_PanelGallery != null)
            {
                bShowGallery = false;
                m_PanelGallery.m_bActive = false;
                m_PanelGallery.Hide();
                bGalleryChanged |= bOldVisible;
            }

            bResetChartSize |= bGalleryChanged;

            int nScrollBarHeight = 0;
            // The bottom strip holds the axis height, the scroll bar height (reserved even while
            // the bar is hidden) and the range bar when visible.
            Graphics grfxCommonXAxis = CreateGraphics();
            m_nHeightXAxis = m_CommonXAxis != null ? (int)m_CommonXAxis.CalculateXAxisDrawRectHeight(grfxCommonXAxis) : 0;
            grfxCommonXAxis.Dispose();
            nScrollBarHeight = nScrollBarHeight + m_nHeightXAxis;
            nScrollBarHeight = nScrollBarHeight + ( m_CommonHScroll != null ? m_CommonHScroll.Height : 0);
            nScrollBarHeight = nScrollBarHeight + ( m_CommonRangeSelectionBar != null && m_CommonRangeSelectionBar.Visible ? m_CommonRangeSelectionBar.Height : 0);

            Size NewSize = new Size( this.Width , this.Height - nScrollBarHeight );
            m_MainChartContainer.Size = NewSize;
            m_MainChartContainer.Location = new Point( 0, 0 );

            // With no charts, the layouter collapses and the axis is redrawn; PaintXAxis then
            // clears the axis area.
            if (nChartTotalCount == 0)
            {
                m_SizeableChartsLayouter.Size = new Size( 0,0 );
                RedrawXAxis();
                return;
            }

            int SizeY = 0;

            int defGalleryHeight = m_DefGalleryHeight - m_nChartYDist; //Zwischenraum anpassen

            Size newSize = new Size( );
            int newWidthCharts = 0;

            // Example: view height 600 with the gallery: 600 − (57 + 3) = 540; for 2 charts, 540 /
            // 2 − 3 = 267, above the minimum of 170. With 5 charts, 108 − 3 = 105 is raised to
            // 170, and the stack scrolls.
            int TotalRequired = m_MainChartContainer.Height - (bShowGallery ? (defGalleryHeight + m_nChartYDist) : 0);
            SizeY = TotalRequired/nChartTotalCount;
            SizeY = SizeY - m_nChartYDist;
            SizeY = Math.Max(m_DefChartHeight, SizeY);

            // Charts are 16 pixels narrower than the scroll panel, but at least 200 wide.
            newWidthCharts = Math.Max( m_MinChartWidth, m_MainChartContainer.Width-16);

            // The gallery is moved to the last child index, below the charts; then the main charts
            // are sorted by name.
            if (m_PanelGallery != null) m_SizeableChartsLayouter.Controls.SetChildIndex(m_PanelGallery, m_SizeableChartsLayouter.Controls.Count - 1);
            SortLayouter();

            int xPos = 0;
            int defWidth = newWidthCharts;

            // When keeping sizes would leave blank space under the stack, a reset is forced.
            // Example: view 600, two charts 100 high: 206 < 598, so the charts are stretched to
            // fill the view.
            if ( !bResetChartSize )
            {
                int YSizeMax = 0;
                int nControlCount = 0;

                foreach (Control c in m_SizeableChartsLayouter.Controls)
                {
                    YSizeMax += c.Height + m_nChartYDist;
                    nControlCount++;
                }

                int nSubSpace = nControlCount;
                if (YSizeMax < (m_MainChartContainer.Height - nSubSpace))
                {
                    bResetChartSize = bGalleryChanged = true;
                }
            }

            //Change Size of Charts
            int newStartY = 0;
            // Stacks the children in collection order. Charts get the reset height or keep theirs.
            // The gallery advances the offset by its height plus a gap, and by nothing when
            // hidden.
            foreach (Control CurrControl in m_SizeableChartsLayouter.Controls)
            {
                CurrControl.Location = new Point(xPos, newStartY);
                int deltaY = 0;
                if (CurrControl is QuantificationGalleryObserver)
                {
                    newSize = new Size(defWidth, bShowGallery ? ( bGalleryChanged ? defGalleryHeight : CurrControl.Height) : 0);
                    deltaY = newSize.Height > 0 ? newSize.Height + m_nChartYDist : 0;
                }
                else
                {
                    newSize = new Size(defWidth, bResetChartSize ? SizeY : CurrControl.Height);
                    if (CurrControl.Size != newSize)
                    {
                        CurrControl.Size = newSize;
                    }
                    deltaY = CurrControl.Height + m_nChartYDist;
                }
                newStartY += deltaY;
            }


            // Only the first single chart in coupled mode matters: its plot area positions the
            // common axis, the range bar and the scroll bar, and sets the x and width used for the
            // gallery.
            foreach (Control CurrControl in m_SizeableChartsLayouter.Controls)
            {
                if (m_CoupleCharts && CurrControl is QuantificationSingleChartObserver)
                {
                    QuantificationSingleChartObserver singleChart = (QuantificationSingleChartObserver)CurrControl;
                    xPos = singleChart.ChartArea.Left;
                    defWidth = singleChart.ChartArea.Width;

                    // The axis area spans the scroll panel's full height at the plot's left and
                    // width, extended by the range bar when it is shown.
                    RectangleF tempRect = new RectangleF(singleChart.ChartArea.Left, m_MainChartContainer.Top, singleChart.ChartArea.Width, m_MainChartContainer.Height);

                    int nRangeSelectionHeight = 0;
                    if (m_CommonRangeSelectionBar != null && m_CommonRangeSelectionBar.Visible)
                    {
                        m_CommonRangeSelectionBar.Location = new Point(singleChart.ChartArea.Left, m_MainChartContainer.Bottom);
                        m_CommonRangeSelectionBar.Width = singleChart.ChartArea.Width;
                        tempRect.Height += m_CommonRangeSelectionBar.Height;
                        nRangeSelectionHeight = m_CommonRangeSelectionBar.Height;
                    }

                    m_CommonXAxis.ChartArea = tempRect;
                    m_CommonXAxis.TheTransform = m_ScaleTransformXAxis;

                    // The scroll bar sits under the axis, and under the range bar when it is
                    // shown.
                    m_CommonHScroll.Location = new Point(singleChart.ChartArea.Left, m_MainChartContainer.Bottom + m_nHeightXAxis + nRangeSelectionHeight);
                    m_CommonHScroll.Width = singleChart.ChartArea.Width;
                    break;
                }
            }

            // The gallery gets the plot area's left and width in coupled mode, so its images align
            // with the charts above.
            foreach (Control CurrControl in m_SizeableChartsLayouter.Controls)
            {
                if (CurrControl is QuantificationGalleryObserver)
                {
                    CurrControl.Location = new Point(xPos, CurrControl.Location.Y);
                    newSize = new Size(defWidth, newSize.Height);
                    if (CurrControl.Size != newSize)
                    {
                        CurrControl.Size = newSize;
                    }
                }
            }

            m_SizeableChartsLayouter.Location = new Point(0,0);
            // The layouter takes the chart width and the full stacked height, which is what makes
            // the scroll panel scroll.
            m_SizeableChartsLayouter.Size = new Size(newWidthCharts, newStartY);

            RedrawXAxis();
        }

        /// <summary>
        /// Sorts the first m_ChartList.Count child positions by ChartName. Position x is compared
        /// with each later position y, and when the chart at x has the greater name (culture-aware
        /// CompareTo), the two are moved to each other's index. Pairs involving a non-chart child
        /// are skipped.
        /// </summary>
        private void SortLayouter()
        {
            int nChartCount = m_ChartList.Count;
            //Bubble sort Charts by Name
            for (int x = 0; x < nChartCount - 1; x++)
            {
                //TopDown
                for (int y = nChartCount - 1; x < y; y--)
                {
                    if (m_SizeableChartsLayouter.Controls[x] is QuantificationSingleChartObserver && m_SizeableChartsLayouter.Controls[y] is QuantificationSingleChartObserver)
                    {
                        QuantificationSingleChartObserver x1 = (QuantificationSingleChartObserver)m_SizeableChartsLayouter.Controls[x];
                        QuantificationSingleChartObserver y1 = (QuantificationSingleChartObserver)m_SizeableChartsLayouter.Controls[y];

                        if (x1.ChartName.CompareTo(y1.ChartName) > 0)
                        {
                            m_SizeableChartsLayouter.Controls.SetChildIndex(x1, y);
                            m_SizeableChartsLayouter.Controls.SetChildIndex(y1, x);
                        }
                    }
                }
            }
        }
#endregion

        #region QuantificationCustomPositions

        /// <summary>
        /// Acts only in resize mode. The new height is the pointer's y minus the chart's top, at
        /// least 20. When a shrink would leave empty space under the stack, that space goes to the
        /// controls below; if there are none, the resized chart takes it back. Every control is
        /// then restacked and the layouter height follows.
        /// </summary>
        private void ResizeChart(int nBottomPos)
        {
            if (m_ChartResize != null && m_SizeableChartsLayouter.Cursor == m_CursorResize)
            {
                //Max Bottom Reached ?
                bool ReachedMaxBottom = nBottomPos > m_SizeableChartsLayouter.Height;
                
                int nHeightComplete = 0;
                foreach (Control obj in m_SizeableChartsLayouter.Controls)
                {
                    nHeightComplete += obj.Height + m_nChartYDist;
                }

                int newHeight = nBottomPos - m_ChartResize.Top;

                //See that it stays within min boarders
                newHeight = Math.Max(newHeight, m_MinChartHeight);

                int maxRes = 0;

                if (newHeight < m_ChartResize.Height)
                {
                   // Example: view 600, three controls 197 high with 3 gaps, middle chart dragged
                   // to 300 (top 200): new height 100, List_Height = 600 − 403 = 197, maxRes = 197
                   // − 100 − 3 = 94, and the last chart grows by 94.
                   int List_Height = Math.Max(0, m_MainChartContainer.Height - (nHeightComplete - m_ChartResize.Height));
                    maxRes = Math.Max(0, List_Height - newHeight - m_nChartYDist);
                }
                

                // No change in height means no restacking.
                if (newHeight == m_ChartResize.Height)
                {
                    return;
                }

                
                int cAfterControls = 0;
                if (maxRes > 0)
                {
                    foreach( Control ctrl in m_SizeableChartsLayouter.Controls )
                    {
                        // Counts the controls below the resized one, measured against its bottom
                        // edge before the change.
                        cAfterControls += ctrl.Top > m_ChartResize.Bottom ? 1 : 0;
                    }

                    if ( cAfterControls == 0 )
                    {
                        newHeight = newHeight + maxRes;
                    }
                }
                m_ChartResize.Height = newHeight ;

                int newStartY = 0;
                int cCtrlNum = 0;
                int nStretched = 0;
                foreach (Control CurrControl in m_SizeableChartsLayouter.Controls)
                {
                    cCtrlNum++;
                    CurrControl.Top = newStartY;
                    if (maxRes > 0 && CurrControl.Top > m_ChartResize.Bottom)
                    {
                        int nStretch = maxRes / cAfterControls;
                        // The last control gets the remainder, so no pixel is lost to integer
                        // division. Example: 95 over two controls gives 47 and 48.
                        if ( cCtrlNum == m_SizeableChartsLayouter.Controls.Count )
                        {
                            nStretch = maxRes - nStretched;
                        }

                        if ( nStretch > 0 )
                        {
                            CurrControl.Height = CurrControl.Height + nStretch;
                        }
                        nStretched += nStretch;
                    }
                    newStartY = CurrControl.Top + CurrControl.Height + m_nChartYDist;
                }

                //Resize And Relocate Layouter
                m_SizeableChartsLayouter.Height = newStartY;
            }
        }
        #endregion

#region ContextEventHandling

        /// <summary>
        /// Attaches the export and range commands of a chart's context menu to this container. A
        /// null menu is ignored.
        /// </summary>
        private void AddContextEvents(ref QuantificationChartContextMenu Context)
        {
            if (Context != null)
            {
                Context.EventExportAllJpegCommand += new EventHandler(Context_EventExportJpegCommand);
                Context.EventExportAllTiffCommand += new EventHandler(Context_EventExportTiffCommand);
                Context.EventCopyAllClipboardCommand += new EventHandler(Context_EventCopyAllClipboardCommand);
                Context.EventRangeSelectionAdd += new EventHandler(Context_EventRangeSelectionAdd);
                Context.EventRangeSelectionRemove += new EventHandler(Context_EventRangeSelectionRemove);
            }
        }

        /// <summary>
        /// Detaching works with new delegate instances because delegates compare equal by target
        /// and method.
        /// </summary>
        private void RemoveContextEvents(ref QuantificationChartContextMenu Context)
        {
            if (Context != null)
            {
                Context.EventExportAllJpegCommand -= new EventHandler(Context_EventExportJpegCommand);
                Context.EventExportAllTiffCommand -= new EventHandler(Context_EventExportTiffCommand);
                Context.EventCopyAllClipboardCommand -= new EventHandler(Context_EventCopyAllClipboardCommand);
                Context.EventRangeSelectionAdd -= new EventHandler(Context_EventRangeSelectionAdd);
                Context.EventRangeSelectionRemove -= new EventHandler(Context_EventRangeSelectionRemove);
            }
        }

#endregion

#region ControlChanges
        /// <summary>
        /// Applies the final drag position, then leaves resize mode.
        /// </summary>
        private void OnSizeableChartsLayouterMouseUp(object sender, MouseEventArgs e)
        {
            ResizeChart(e.Location.Y);
            m_SizeableChartsLayouter.Cursor = Cursors.Default;
            m_ChartResize = null;
        }

        /// <summary>
        /// While the left button is held in resize mode, the resize cursor stays. Otherwise the
        /// pointer is tested against the gap band below each chart or gallery within its horizontal
        /// extent, and a hit arms that control for resizing. Any left-button move then calls
        /// ResizeChart, which checks the mode itself.
        /// </summary>
        private void OnSizeableChartsLayouterMouseMove(object sender, MouseEventArgs e)
        {
            Point tempPoint = e.Location;
            Cursor NewCursor = Cursors.Default;
            //Currently in resizing mode
            if (m_SizeableChartsLayouter.Cursor == m_CursorResize && e.Button == MouseButtons.Left)
            {
                NewCursor = m_CursorResize;
            }
            else
            {
                foreach (Control tempControl in m_SizeableChartsLayouter.Controls)
                {
                    if ((tempControl is QuantificationSingleChartObserver || tempControl is QuantificationGalleryObserver) && tempPoint.X >= tempControl.Left && tempPoint.X <= tempControl.Right)
                    {
                        if( tempPoint.Y >= tempControl.Bottom && tempPoint.Y <= tempControl.Bottom+m_nChartYDist )
                        {
                            NewCursor = m_CursorResize;
                            m_ChartResize = tempControl;
                            break; //You don't need any further info...
                        }
                    }
                }
            }

            //Set new Cursor if necessary
            if (m_SizeableChartsLayouter.Cursor != NewCursor)
            {
                m_SizeableChartsLayouter.Cursor = NewCursor;
            }

            if (e.Button == MouseButtons.Left)
            {
                ResizeChart( tempPoint.Y );
            }
        }

        /// <summary>
        /// A double-click in the resize band resets every chart to the default even height at once.
        /// </summary>
        private void OnSizeableChartsLayouterMouseDblClick(object sender, MouseEventArgs e)
        {
            if (m_ChartResize != null && m_SizeableChartsLayouter.Cursor == m_CursorResize)
            {
                __CreateDisplayArea(true);
                m_SizeableChartsLayouter.Cursor = Cursors.Default;
                m_ChartResize = null;
            }
        }

        /// <summary>
        /// Resets the cursor of the gallery to the default cursor
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_PanelGallery_MouseMove(object sender, MouseEventArgs e)
        {
            Control myControlSender = (Control)sender;
            myControlSender.Cursor = Cursors.Default;
        }


        #endregion

#region RangeSelection
        #region EventHandling
        /// <summary>
        /// Reads all ranges from the bar, whatever the event args hold, and publishes them as a
        /// list of TwoValues on m_RangeSelectionEntry before updating the observer.
        /// </summary>
        protected void OnCommonRangeSelectionEventDataChanged(object sender, EventArgs e)
        {
            if (m_CommonRangeSelectionBar != null)
            {
                int NumRanges = m_CommonRangeSelectionBar.NumberOfRangeMarkers;
                ArrayList RangeSelection = new ArrayList();
                Trace.WriteLine("New Range Selection:");
                for (int i = 0; i < NumRanges; i++)
                {
                    double x1 = 0;
                    double x2 = 0;
                    m_CommonRangeSelectionBar.GetXWorldDataRange(i, ref x1, ref x2);
                    Trace.WriteLine("    Range Selection " + i + ": x1 = " + x1.ToString("F5") + ", x2 = " + x2.ToString("F5"));
                    TwoValues vals = new TwoValues(x1, x2);
                    RangeSelection.Add(vals);
                }

                if (m_RangeSelectionEntry != null)
                {
                    m_RangeSelectionEntry.Set(RangeSelection);
                    m_Observer.Update();
                }
            }
        }
#endregion

        /// <summary>
        /// The bar's full range follows the axis world range, and its visible window follows the
        /// global view range. With bGenerateEvent set, the current selection is published again.
        /// </summary>
        public void UpdateSelectionControl(bool bGenerateEvent)
        {
            if (m_CommonRangeSelectionBar != null && m_CommonXAxis.TheTransform != null)
            {
                double xmin = m_CommonXAxis.TheTransform.m_xmin;
                double xmax = m_CommonXAxis.TheTransform.m_xmax;
                m_CommonRangeSelectionBar.MinimumWorldRange = 0;
                m_CommonRangeSelectionBar.Minimum = xmin;
                m_CommonRangeSelectionBar.Maximum = xmax;
                GlobalChartDimensions chartDim = m_QEntries.GlobalChartDimensionEntry.Value;
                m_CommonRangeSelectionBar.MinimumVisible = chartDim.ViewXMin;
                m_CommonRangeSelectionBar.MaximumVisible = chartDim.ViewXMax;
                if (bGenerateEvent)
                {
                    GenerateSelectionBarEvent(0, 0, 0);
                }
            }
        }

        /// <summary>
        /// Shows the bar and runs a layout with reset, because the bar takes space at the bottom.
        /// The explicit repaint draws it correctly.
        /// </summary>
        private void AddRangeSelectionControl()
        {
            if (m_CommonRangeSelectionBar != null && m_CommonXAxis.TheTransform != null)
            {
                UpdateSelectionControl(false);
                m_CommonRangeSelectionBar.Visible = true;
                
                __CreateDisplayArea(true);
                this.Invalidate();   //No event leads to no correct paint of range selection
                this.Update();
            }
        }

        /// <summary>
        /// Sends a ResetControl event through the normal data-changed handler, so the entry is
        /// refreshed from the bar.
        /// </summary>
        private void GenerateSelectionBarEvent(double x1, double x2, int index)
        {
            LMSMultipleRangeBar.RangeDataArgs args = new LMSMultipleRangeBar.RangeDataArgs();
            args.X1 = x1;
            args.X2 = x2;
            args.index = index;
            args.Action = VelmeTro.SubControls.ERangeBarAction.ResetControl;
            OnCommonRangeSelectionEventDataChanged(m_CommonRangeSelectionBar, args);
        }

        /// <summary>
        /// Works only when the bar exists and is a child of this control. x1 = x2 = 0 requests
        /// automatic placement: the first range covers the full bar, and each later one takes the
        /// upper half of the previous range. Example: previous 0..10 on a bar to 100 becomes 0..5,
        /// and the new range is 5..100.
        /// </summary>
        private void AddRangeSelection(double x1, double x2, bool bGenerateEvent)
        {
            if (m_CommonRangeSelectionBar != null && this.Controls.Contains(m_CommonRangeSelectionBar))
            {
                if (!m_CommonRangeSelectionBar.Visible)
                {
                    AddRangeSelectionControl();
                }
                int index = m_CommonRangeSelectionBar.NumberOfRangeMarkers;
                if (0 == x1 && 0 == x2)
                {
                    if (index == 0)
                    {
                        x1 = m_CommonRangeSelectionBar.Minimum;
                        x2 = m_CommonRangeSelectionBar.Maximum;
                    }
                    else
                    {
                        m_CommonRangeSelectionBar.GetXWorldDataRange(index - 1, ref x1, ref x2);
                        x2 = x1 + (x2 - x1) / 2;
                        m_CommonRangeSelectionBar.SetWorldXDataRangeWithoutEvent(index - 1, x1, x2);
                        x1 = x2;
                        x2 = m_CommonRangeSelectionBar.Maximum;
                    }
                }
                m_CommonRangeSelectionBar.AddControl(x1, x2);
                if (bGenerateEvent)
                {
                    GenerateSelectionBarEvent(x1, x2, index);
                }
            }
        }

        /// <summary>
        /// Adds an automatically placed range.
        /// </summary>
        public void AddRangeSelection(bool bGenerateEvent)
        {
            AddRangeSelection(0, 0, bGenerateEvent);
        }

        /// <summary>
        /// Removes the active marker, or the last one when none is active. When the bar is empty,
        /// it is hidden and the layout gives its space back to the charts.
        /// </summary>
        public void RemoveRangeSelection(bool bGenerateEvent)
        {
            if (m_CommonRangeSelectionBar != null)
            {
                int index = m_CommonRangeSelectionBar.ActiveControl();
                if (index == -1)
                {
                    index = m_CommonRangeSelectionBar.NumberOfRangeMarkers - 1;
                }
                m_CommonRangeSelectionBar.RemoveControl(index);
                if (bGenerateEvent)
                {
                    GenerateSelectionBarEvent(0, 0, 0);
                }
                if (0 == m_CommonRangeSelectionBar.NumberOfRangeMarkers)
                {
                    m_CommonRangeSelectionBar.Visible = false;
                    __CreateDisplayArea(false); //Resize graphics for status bar
                }
            }
        }

        /// <summary>
        /// Syncs the bar to the two lists. Existing markers are moved without events, missing ones
        /// are added, and surplus ones removed from the end; listVal2 needs at least as many items
        /// as listVal1. Example: 3 markers and 1 pair: marker 0 is moved, then markers 2 and 1 are
        /// removed. With empty lists every marker goes through RemoveRangeSelection, which hides
        /// the bar.
        /// </summary>
        public void PositionRangeSelections(List<double> listVal1, List<double> listVal2)
        {
            if ( m_CommonRangeSelectionBar != null )
            {
                if (!m_CommonRangeSelectionBar.Visible)
                {
                    AddRangeSelectionControl();
                }

                int nNewSelCount = listVal1.Count;
                int i = 0;
                for(i = 0; i < nNewSelCount; ++i)
                {
                    int nCount = m_CommonRangeSelectionBar.NumberOfRangeMarkers;
                    if ( i == nCount )
                    {
                        AddRangeSelection(listVal1[i], listVal2[i], false);
                    }
                    else
                    {
                        m_CommonRangeSelectionBar.SetWorldXDataRangeWithoutEvent(i, listVal1[i], listVal2[i]);
                    }
                }
                //delete the unused sliders
                for(int j = m_CommonRangeSelectionBar.NumberOfRangeMarkers; j > i; j-- )
                {
                    if (i > 0)
                        m_CommonRangeSelectionBar.RemoveControl(j - 1);
                    else
                        RemoveRangeSelection(false);
                }
            }
        }
        #endregion

        /// <summary>
        /// A value type: storing it in m_OtherResultsChartsScalingMap boxes a copy, and reading it
        /// back unboxes a copy. That is why the map entry is reassigned rather than changed in
        /// place.
        /// </summary>
        protected struct MinMaxValue
        {
            public double Min;
            public double Max;
            public MinMaxValue(double Min, double Max)
            {
                this.Min = Min;
                this.Max = Max;
            }
        }
	}
#endregion
}
