/*
 * Shows one quantity selector's result graphs as line or bar plots in a WinForms chart, keeps that
 * chart in step with shared observable entries, and turns mouse and context-menu actions back into
 * writes to those same entries. A single observer is registered on every relevant entry, and
 * OnUpdateObserver sorts each notification into rebuilding graphs, rebuilding event and position
 * markers, recomputing the x-transform or refreshing range-marker text. Zooming, scrolling, the
 * scaling dialog and the range markers change the visible range only by writing
 * GlobalChartDimensions and the x auto-scaling entry and then pushing an update, so that handler
 * re-applies them. Painting adds cursor and range read-outs on top of the base chart. Init must be
 * called with the graphs after construction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using VelmeTro.GUI;
using ChartControl;
using SoftwarePatterns;
using CommonDataStructures;
using Quantification;
using CommonDataStructures.SISystem;
using ClonableGenericCollections = CommonDataStructures.ClonableGenericCollections;

namespace Quantification.Forms
{
    /// <summary>
    /// Chart control that displays the graphs of a quantity selector.
    /// </summary>
    public class QuantificationSingleChartObserver : LMSChartControl
    {
        #region debug Objects

        private static bool DOTest = false;

        #endregion

        #region simple colors for save export to png bitmap

        /// <summary>Simple white</summary>
        public static Color ExportChartBackColor = Color.White;
        /// <summary>Simple black</summary>
        public static Color ExportLabelTextColor = Color.Black;
        /// <summary>Simple black</summary>
        public static Color ExportDescTextColor = Color.Black;
        /// <summary>Simple black</summary>
        public static Color ExportLineColor = Color.Black;
        /// <summary>Simple black</summary>
        public static Color ExportTickColor = Color.Black;

        #endregion
            
        #region Protected Datas

        /// <summary>The data graphs</summary>
        protected ArrayList m_DataGraphs = new ArrayList();
        /// <summary>The existing graphs</summary>
        protected ArrayList m_ExistingGraphs = new ArrayList();
        /// <summary>The existing events</summary>
        protected ArrayList m_ExistingEvents = new ArrayList();
        /// <summary>The observer</summary>
        protected IObserver m_Observer;
        /// <summary>The type of graph display</summary>
        protected EGraphAppearance m_eGraphType;
        /// <summary>The scroll manager</summary>
        protected QuantificationChartScrollManager m_ScrollManager;
        /// <summary>true, if ScrollManager is made outside</summary>
        protected bool m_bUseExtScrollManager;
        /// <summary>Name of QuantitySelector</summary>
        protected string m_SelectorName = "";
        /// <summary>true if range markers are in use</summary>
        protected bool m_bDisplayRangeValsInChart;
        /// <summary>true while the mouse is over the control</summary>
        protected bool _IsMouseOver;

        #endregion

        #region Private Data

        /// <summary>Normalization Factor</summary>
        private double m_dNorm = 1.0;
        /// <summary>Name of a graph the user may not see unless he sets a debug flag</summary>
        public string DoNotShowSelectorName = "";
        /// <summary>Last y-min value</summary>
        private double m_oldYmin;
        /// <summary>Last y-max value</summary>
        private double m_oldYmax;
        /// <summary>Last y scaling type</summary>
        private EAutoScalingType m_eOldAutoScalingType;
        /// <summary>Was Y scaling type set externally?</summary>
        private bool m_bOldAutoScalingChangedByUser;
        /// <summary>Auto-Scaling eventually used last time</summary>
        private bool m_LastAutoScale = true;
        /// <summary>Event marker objects designed for binary search</summary>
        private List<AcquisitionEvent> m_Events = null;
        /// <summary>Used to detect a double click on the mouse wheel</summary>
        private HiResTimer m_LastMouseWheelTimer = null;
        /// <summary>System-of-units configuration</summary>
        private ITSubjectEntryReadOnly<LMSQuantityConfiguration> _SystemOfUnits;
        /// <summary>Lazy live calculation while the scaling dialog is open</summary>
        private ITSubjectEntry<bool> _LazyLiveCalculationEntry;
        /// <summary>Position markers</summary>
        private ITSubjectEntry<ClonableGenericCollections.ClonableList<PositionMarker>> _PositionMarkers;
        /// <summary>Observes the entries that require a rebuild of the graphs</summary>
        private SubjectEntryListHelper m_RebuildGraphListHelper;
        #endregion

        #region Tor SubjectEntry Observations
        /// <summary>Common range data</summary>
        protected ISubjectEntry m_CommonRangeData = null;
        /// <summary>lock/unlock Position markers</summary>
        protected ISubjectEntry m_RangeMarkersLockState = null;
        /// <summary>RangeMarker active state</summary>
        protected ISubjectEntry m_RangeMarkerActiveState = null;
        /// <summary>Range Selection Entry</summary>
        protected ISubjectEntry m_RangeSelectionEntry = null;
        /// <summary>Maximal Range Selection Entry</summary>
        protected ISubjectEntry m_RangeMaxSelectionsEntry = null;
        /// <summary>Data Picker Marker active state</summary>
        protected ISubjectEntry m_DataPickerActiveState = null;
        /// <summary>The Global Chart Dimension</summary>
        protected ITSubjectEntry<GlobalChartDimensions> m_GlobalChartDimensionEntry = null;
        /// <summary>The X-Scaling entry</summary>
        protected ISubjectEntry m_XAutoScalingEntry = null;
        /// <summary>The Y-Scaling entry</summary>
        protected ISubjectEntry m_YAutoScalingEntry = null;
        /// <summary>The EScalingType entry for X</summary>
        protected ISubjectEntry m_XScalingType = null;
        /// <summary>The EScalingType entry for Y</summary>
        protected ISubjectEntry m_YScalingType = null;
        /// <summary>Let the Display show Line or Bar graphs</summary>
        protected ISubjectEntry m_GraphAppearance = null;
        /// <summary>Range markers support</summary>
        protected ISubjectEntry m_CanDoRangeMarker = null;
        /// <summary>Normalize curves, used to find the effect of kinetics</summary>
        protected ITSubjectEntry<bool> m_NormalizeEntry = null;
        /// <summary>Oversampling used to emulate discrete sampling effect</summary>
        protected ITSubjectEntry<uint> m_OversamplingEntry = null;
        /// <summary>Used to process previous results as discrete values</summary>
        protected ITSubjectEntry<bool> m_DiscreteValuesEntry = null;
        /// <summary>Event markers</summary>
        protected ISubjectEntry m_EventMarkersEntry = null;
        /// <summary>Event marker objects designed for binary search</summary>
        protected EventMarkers m_EventMarkers = null;
        /// <summary>ChannelROI element sorting</summary>
        protected ISubjectEntry m_ChannelROISortEntry = null;
        /// <summary>Export to DyeDB is only available for EM or Ex stack profile plots</summary>
        protected ITSubjectEntry<bool> m_CanDoExportToDyeDBEntry = null;

        #endregion

        #region observer methods

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ChartSubject">The chart subject structure</param>
        /// <param name="systemOfUnits">The system-of-units configuration</param>
        /// <param name="EventMarkers">The Event marker object, used for binary search</param>
        /// <param name="positionMarkers">Position marker (stigmation, alignment etc)</param>
        public QuantificationSingleChartObserver(ChartSubjectEntries            ChartSubject,
                                                 ITSubjectEntryReadOnly<LMSQuantityConfiguration> systemOfUnits,
                                                 EventMarkers                EventMarkers,
                                                 ITSubjectEntry<ClonableGenericCollections.ClonableList<PositionMarker>> positionMarkers) : this(ChartSubject, systemOfUnits, EventMarkers, positionMarkers, null)
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ChartSubject">The chart subject structure</param>
        /// <param name="systemOfUnits">The system-of-units configuration</param>
        /// <param name="EventMarkers">The Event marker object, used for binary search</param>
        /// <param name="positionMarkers">Position marker (stigmation, alignment etc)</param>
        /// <param name="ScrollManager">In WPF the ScrollManager is outside, Else the Manager will turn it out</param>
        public QuantificationSingleChartObserver(ChartSubjectEntries            ChartSubject,
                                                 ITSubjectEntryReadOnly<LMSQuantityConfiguration> systemOfUnits,
                                                 EventMarkers                EventMarkers,
                                                 ITSubjectEntry<ClonableGenericCollections.ClonableList<PositionMarker>> positionMarkers,
                                                 QuantificationChartScrollManager ScrollManager)
        {
            m_bPreventDeterminateAutoScaleValues = true;

            // The observer is created and wired before any entry is registered or any entry is
            // read, so every later notification goes through OnUpdateObserver. The list helper
            // shares this observer so that it can report whether one of its own subset of entries
            // changed.
            m_Observer = SubjectManager.CreateObserver("QuantificationSingleChartObserver");
            m_Observer.UpdateEvent += new ObserverUpdateHandler(OnUpdateObserver);
            m_RebuildGraphListHelper = new SubjectEntryListHelper(m_Observer);

            // event markers
            m_EventMarkers = EventMarkers;

            // Positions markers entry
            _PositionMarkers = positionMarkers;
            
            // Only references to the shared entries are stored here. Their values are read again
            // on each use, so a change made by another chart that holds the same
            // ChartSubjectEntries shows up here at the next notification.
            m_GlobalChartDimensionEntry = ChartSubject.GlobalChartDimensionEntry;
            m_XAutoScalingEntry  = ChartSubject.XAutoScalingTypeEntry;
            m_YAutoScalingEntry  = ChartSubject.YAutoScalingTypeEntry;
            m_XScalingType = ChartSubject.XScalingTypeEntry;
            m_YScalingType = ChartSubject.YScalingTypeEntry;
            m_GraphAppearance = ChartSubject.DataAppearanceEntry;
            m_CanDoRangeMarker = ChartSubject.CanDoRangeMarkerEntry;
            m_NormalizeEntry = ChartSubject.NormalizeEntry;
            m_OversamplingEntry = ChartSubject.Oversampling;
            m_DiscreteValuesEntry = ChartSubject.DiscreteValues;
            m_ChannelROISortEntry = ChartSubject.Sorting;

            m_CanDoExportToDyeDBEntry = ChartSubject.CanDoExportTODyeDB;
            _LazyLiveCalculationEntry = ChartSubject.LazyLiveCalculationEntry;

            // Normalization always starts switched off for a new chart, so the Y range saved by
            // the normalize branch of OnUpdateObserver is always taken from a non-normalized
            // state.
            m_NormalizeEntry.Set(false);
            
            // This must be set before the context menu is assigned just below, because the
            // LMSContextMenu setter reads it to decide whether to hook the range-selection add and
            // remove events. Export of all charts is offered only when a scroll manager is handed
            // in.
            m_bManagedByContainer = ScrollManager != null; // in WPF ScrllManager aways exists from outside
            ChartSubject.CanDoExportAllChartsEntry.Set(m_bManagedByContainer);


            //
            // LMSContextMenu
            //
            this.LMSContextMenu = new QuantificationChartContextMenu(ChartSubject);

            //
            // Make the scrollmanager
            //
            if (!m_bManagedByContainer)
            {
                // Without an external manager the control owns its horizontal scroll bar and its
                // scroll manager, which is built on the shared chart-dimension entry. Dispose
                // releases this manager only in that case.
                m_HScroll = new LMSHScrollBar();
                this.Controls.Add(m_HScroll);
                m_ScrollManager = new QuantificationChartScrollManager(m_HScroll, m_GlobalChartDimensionEntry);
            }
            else
            {
                // An external scroll manager also switches on the in-chart y1, y2 and dy labels
                // that DrawYRange draws beside the range markers. In the other case that flag
                // stays false and only the dotted guide lines are drawn.
                m_ScrollManager = ScrollManager;
                m_bUseExtScrollManager = true;
                m_bDisplayRangeValsInChart = true;
            }

            //
            // misc
            //
            m_CommonRangeData = ChartSubject.ChartCommonRangeData;
            // The range tool flag is read once here. The CanDoRangeMarker entry is registered, but
            // OnUpdateObserver does not assign ActivRanger again.
            base.ActivRanger = ChartSubject.CanDoRangeMarkerEntry.Value;
            m_RangeMarkerActiveState = QuantificationSubjectNode.Instance.RangeMarkerActiveState;
		    m_RangeMarkersLockState  = QuantificationSubjectNode.Instance.LockRangeMarkersState;
            m_DataPickerActiveState = QuantificationSubjectNode.Instance.DataPickerActiveState;
            m_RangeSelectionEntry = ChartSubject.ChartRangeSelection;
            m_RangeMaxSelectionsEntry = ChartSubject.ChartMaxRangeSelections;

            // System-of-units configuration entry
            _SystemOfUnits = systemOfUnits;

            //
            // do all
            //
            RegisterEntries();
            // The steps run in this order on purpose. Entries are registered first so that later
            // changes are seen. SetUIElements must create FontChartValuesText before
            // RebuildEventMarkers passes it to each new EventMarker. The x-transform is set before
            // the markers are placed.
            SetUIElements();

            this.UpdateChartViewDimensions();
            this.SetRangeMarkerActiveState();
            this.RebuildEventMarkers();
        }

        /// <summary>
        /// Set the UIElement styles like Font, Color, position etc.
        /// </summary>
        public void SetUIElements()
        {
            // adapt WPF style to physical dimensions
            if (null != this.HScroll)
            {
                // Under the WPF render style both scroll bars shrink to the shared smaller size.
                // Otherwise each keeps its current size, so calling this method again is harmless.
                this.HScroll.Height = VelmeTro.GUI.RenderWPFStyle.Apply ? VelmeTro.GUI.RenderWPFStyle.ScrollBarSmallerDimSize : this.HScroll.Height;
            }
            if (null != this.m_VScroll)
            {
                this.VScroll.Width = VelmeTro.GUI.RenderWPFStyle.Apply ? VelmeTro.GUI.RenderWPFStyle.ScrollBarSmallerDimSize : this.VScroll.Width ;
            }

            // UIElement
            this.FontDescText = new Font(
                QuantificationUIElements.StandardFontName,
                QuantificationUIElements.ChartAxisDescFontSize, FontStyle.Regular);
            this.FontLabelText = new Font(
                QuantificationUIElements.SmallFontName,
                QuantificationUIElements.ChartAxisUnitFontSize, FontStyle.Regular);
            this.FontChartNameText = new Font(
                QuantificationUIElements.StandardFontName,
                QuantificationUIElements.ChartNameFontSize, FontStyle.Regular);
            this.FontChartValuesText = new Font(
                QuantificationUIElements.SmallFontName,
                QuantificationUIElements.ChartValuesFontSize , FontStyle.Regular);

            // UI Color settings
            this.SetChartDisplayColors();
        }

        /// <summary>
        /// Change AxisColor between ChartLine and a ColorScheme based Color.
        /// </summary>
        public void SetChartDisplayColors()
        {
            // The normal on-screen palette is read from QuantificationUIElements.
            // SetChartExportColors replaces it for bitmap export, and this method is called again
            // afterwards to put it back.
            this.BackColor = QuantificationUIElements.ChartBackColor;
            this.ChartBackColor = QuantificationUIElements.ChartViewBackColor;
            this.GridColor = QuantificationUIElements.ChartGridColor;
            this.ChartNameTextColor = QuantificationUIElements.ChartNameColor;
            this.LabelTextColor = QuantificationUIElements.ChartAxisValuesColor;
            this.DescTextColor = QuantificationUIElements.ChartAxisDescColor;
            this.AxisLineColor = QuantificationUIElements.ChartAxisColor;
            this.TickColor = QuantificationUIElements.ChartAxisColor;
            this.MarkerColor = QuantificationUIElements.ChartMarkerColor;
            this.DiffMarkerColor = QuantificationUIElements.ChartDiffMarkerColor;
            this.DataPointMarkerColor = QuantificationUIElements.ChartGraphDataPointColor;
        }

        /// <summary>
        /// Simplifies image colors for better print or textual export.
        /// </summary>
        public void SetChartExportColors()
        {
            // The export palette uses fixed colors and the public static Export fields, so a
            // caller can change those fields before exporting to change the exported look for
            // every chart.
            this.BackColor = System.Drawing.Color.White;
            this.ChartBackColor = ExportChartBackColor;
            this.GridColor = VelmeTro.General.LMSColor.GrayWhite;
            this.ChartNameTextColor = SystemColors.Control;
            this.LabelTextColor = ExportLabelTextColor;
            this.DescTextColor = ExportDescTextColor;
            this.AxisLineColor = ExportLineColor;
            this.TickColor = ExportTickColor;
            this.MarkerColor = System.Drawing.Color.Black;
            this.DiffMarkerColor = System.Drawing.Color.DarkRed;
            this.DataPointMarkerColor = System.Drawing.Color.Green;
        }

        /// <summary>
        /// Gets the first selected position X value (x1)
        /// </summary>
        public double LeftRangeMarkerPos
        {
            // This is the range marker with the smaller world x. SetRangeMarkerDescription swaps
            // the two control positions so that it is always at most RightRangeMarkerPos, and it
            // snaps both to sample positions when discrete drawing is on.
            get { return m_XLeft; }
        }

        /// <summary>
        /// Gets the second selected position X value (x2)
        /// </summary>
        public double RightRangeMarkerPos
        {
            get { return m_XRight; }
        }
        #endregion

        #region range marker and cursor values

        /// <summary>
        /// These are the world x positions of the range markers, kept in value order, and the graph
        /// intensities at them. All four are filled by SetRangeMarkerDescription and read by
        /// DrawYRange.
        /// </summary>
        protected double m_XLeft;
        protected double m_XRight;

        protected double m_YLeft;
        protected double m_YRight;

        /// <summary>
        /// This is the cursor point snapped onto the graph nearest to the mouse, in world units,
        /// plus the text of any event marker under the mouse. SetCurrMousePosDesc fills them and
        /// DrawYRange draws them.
        /// </summary>
        protected double m_CurrX;
        protected double m_CurrY;
        protected string m_CurrEventMarkerTxt;

        /// <summary>
        /// These are ready-made label strings of the form "y1 = …", "y2 = …" and "dy = …". They are
        /// built together with the x-axis description and drawn beside the markers.
        /// </summary>
        protected string m_strYLeft;
        protected string m_strYRight;
        protected string m_strDY;

        /// <summary>
        /// This flag holds the result of the last call to GetAutoScaleParameters. While it is
        /// false, every RebuildGraphs call asks for full auto-scale values again, not only an
        /// update.
        /// </summary>
        private bool m_NewAutoValsSet = false;	    // auto-scaling values need to be calculated?

        /// <summary>
        /// This is the last mouse position in client pixels. It is also used by the double-click
        /// test against the range-marker pixel positions.
        /// </summary>
        protected Point m_CurrMousePos;
        #endregion

        #region Drawing

        /// <summary>
        /// The dialog factory is created lazily on first read, so a caller may inject another
        /// factory through the setter before the first scaling command. The getter is private.
        /// </summary>
        private IChartScalingDialogInterface _ChartScalingDialogInterface = null;

        /// <summary>
        /// Gets and internal created a default IChartScalingDialogInterface object, that uses ChartScalingDialog from the ChartControl Namespace.
        /// </summary>
        /// <value>An IChartScalingDialogInterface.</value>
        public IChartScalingDialogInterface ChartScalingDialogInterface
        {private get
            {
                if ( _ChartScalingDialogInterface == null )
                    _ChartScalingDialogInterface = new ChartControl.ChartScalingDialog.ChartScalingInterfaceWinForm();
                
                return _ChartScalingDialogInterface;
            }set
            {
                _ChartScalingDialogInterface = value;
            }
        }

        /// <summary>
        /// Draw to all or some members of a predefined graphics compatible rectangle area
        /// </summary>
        /// <param name="grfx">Graphics object</param>
        /// <param name="ChartRect">Chart Environment</param>
        /// <param name="bDrawToImage">This is true, when the routine is to used for image exporting</param>
        public override void DrawChart(Graphics grfx, Rectangle ChartRect, bool bDrawToImage)
        {
            // The base chart is drawn first, so the cursor and range read-outs are painted on top
            // of the graphs and axes.
            base.DrawChart(grfx, ChartRect, bDrawToImage);
            DrawYRange(grfx);
        }

        /// <summary>
        /// Use cases
        /// 1. Cursor displays y values below graph
        /// 2. Cursor displays y values above graph
        /// 3. Cursor displays y values besides graph
        /// 4. One range marker displays ys below graph
        /// 5. Two range marker display ys below graph
        /// </summary>
        /// <param name="g">Graphics</param>
        protected void DrawYRange(Graphics g)
        {
            // Graphs from the "Fit" calculator are left out, so fit curves neither count toward
            // the single-graph rule for range labels nor supply the cursor's y value.
            ArrayList list = ExtractNonFittedGraphs();

            try
            {
                // Range read-outs appear only while the mouse is over the control, the range
                // control is in the chart and exactly one non-fitted graph is shown. With two or
                // more graphs there is no single y to label, so nothing is drawn in this case.
                if (_IsMouseOver && this.ChartDisplay.IsContained(m_RangeControl) && list.Count == 1)
                {
                    // 5.) two range markers --------------------------------------------------------------------

                    PointF pointLeft  = this.ChartDisplay.TheTransform.TransWorldToScreen(new PointF((float)m_XLeft,  (float)(m_YLeft / m_dNorm)));
                    // Each marker point is the world position (x, y/m_dNorm) turned into screen
                    // pixels and clamped only horizontally to the chart area. The companion point
                    // lies on the left edge at the same height, ready for the dotted line to the y
                    // axis.
                    if (pointLeft.X < m_ChartArea.Left) pointLeft.X = m_ChartArea.Left;
                    if (pointLeft.X > m_ChartArea.Right) pointLeft.X = m_ChartArea.Right;
                    PointF pointLeft2 = new PointF(m_ChartArea.Left, pointLeft.Y);
                    PointF pointRight = this.ChartDisplay.TheTransform.TransWorldToScreen(new PointF((float)m_XRight, (float)(m_YRight / m_dNorm)));
                    if (pointRight.X < m_ChartArea.Left) pointRight.X = m_ChartArea.Left;
                    if (pointRight.X > m_ChartArea.Right) pointRight.X = m_ChartArea.Right;
                    PointF pointRight2 = new PointF(m_ChartArea.Left, pointRight.Y);

                    if (m_bDisplayRangeValsInChart)
                    {
                        // DrawString "y1" and "y2" close to the values
                        int Dx = 12;                // Abstand vom Punkt
                        // Dx is the horizontal gap in pixels between a marker point and its label.
                        // Gx is the margin kept from the chart border and between stacked labels.
                        // The two numDelta values size the tick strokes on the dy bar.
                        int Gx = 2;                 // Abstand des Textes vom Gitter
                        int numDeltaX = 4;          // Tick marks used by diff lines
                        int numDeltaY = 4;          // Tick marks used by  diff lines
                        SizeF sizeLeft  = g.MeasureString(m_strYLeft, this.FontChartValuesText);
                        SizeF sizeRight = g.MeasureString(m_strYRight, this.FontChartValuesText);
                        SizeF sizeDiff  = g.MeasureString(m_strDY, this.FontChartValuesText);
                        float fHeightLeft  = sizeLeft.Height / 2;
                        float fHeightRight = sizeRight.Height / 2;
                        // Each label starts Dx pixels to the right of its marker and is centred on
                        // it vertically. For example, a 14-pixel-high label at point (200, 80)
                        // starts at (212, 73).
                        PointF aXY1 = new PointF(pointLeft.X + Dx,  pointLeft.Y  - fHeightLeft);
                        PointF aXY2 = new PointF(pointRight.X + Dx, pointRight.Y - fHeightRight);

                        // check indicators below marker lines
                        if (aXY2.X + sizeRight.Width > m_ChartArea.Right)
                        {
                            // If the right label would run past the right edge, it flips to the
                            // left of its own marker. If that puts it left of the left marker, it
                            // moves to the left of the left marker instead, so it never sits
                            // between the two markers.
                            aXY2.X = pointRight.X - Dx - sizeRight.Width;
                            if (aXY2.X < pointLeft.X)
                            {
                                aXY2.X = pointLeft.X - Dx - sizeRight.Width;
                            }
                        }
                        // The label is pulled back inside vertically. Above the top it is placed
                        // Gx below the top, and below the bottom it is aligned with the bottom.
                        if (aXY2.Y < m_ChartArea.Top)
                        {
                            aXY2.Y = m_ChartArea.Top + Gx;
                        }
                        else if (aXY2.Y + sizeRight.Height > m_ChartArea.Bottom)
                        {
                            aXY2.Y = m_ChartArea.Bottom - sizeRight.Height;
                        }
                        // If the left label would reach the right marker, it moves past the right
                        // marker. If it then overflows the right edge, it goes to the left of the
                        // left marker instead.
                        if (aXY1.X + sizeLeft.Width > pointRight.X)
                        {
                            aXY1.X = pointRight.X + Dx;
                            if (aXY1.X + sizeLeft.Width > m_ChartArea.Right)
                            {
                                aXY1.X = pointLeft.X - Dx - sizeLeft.Width;
                            }
                        }
                        if (aXY1.Y < m_ChartArea.Top)
                        {
                            aXY1.Y = m_ChartArea.Top + Gx;
                        }
                        else if (aXY1.Y + sizeLeft.Height > m_ChartArea.Bottom)
                        {
                            aXY1.Y = m_ChartArea.Bottom - sizeLeft.Height;
                        }
                        // The dy label starts Dx to the right of the right marker and halfway
                        // between the two label tops. For example, with tops at 40 and 100 it
                        // starts at y = 70. It then gets the same horizontal flip and vertical
                        // clamp as the y2 label.
                        PointF aDXY = new PointF(pointRight.X + Dx,  (aXY1.Y > aXY2.Y) ? (aXY2.Y + (aXY1.Y - aXY2.Y)/2) : (aXY1.Y + (aXY2.Y - aXY1.Y)/2));
                        // diff marker rule
                        if (aDXY.X + sizeDiff.Width > m_ChartArea.Right)
                        {
                            aDXY.X = pointRight.X - Dx - sizeDiff.Width;
                            if (aDXY.X < pointLeft.X)
                            {
                                aDXY.X = pointLeft.X - Dx - sizeDiff.Width;
                            }
                        }
                        if (aDXY.Y < m_ChartArea.Top)
                        {
                            aDXY.Y = m_ChartArea.Top + Gx;
                        }
                        else if (aDXY.Y + sizeDiff.Height > m_ChartArea.Bottom)
                        {
                            aDXY.Y = m_ChartArea.Bottom - sizeDiff.Height;
                        }

                        // check overlapping indicators
                        RectangleF rectX1 = new RectangleF(aXY1, sizeLeft);
                        // The two Equals checks also count two identical rectangles as
                        // overlapping, on top of what IntersectsWith reports. Only the y1 or y2
                        // label that overlaps the dy label is moved.
                        RectangleF rectX2 = new RectangleF(aXY2, sizeRight);
                        RectangleF rectXY = new RectangleF(aDXY, sizeDiff);

                        // is old method RectangleF::IntersectsWith(rectX1)==true, does not work
                        // reason: rand berührungspunkte gelten als überlappung
                        bool bOverlapX1 = rectX1.IntersectsWith(rectXY) || rectX1.Equals(rectXY);
                        bool bOverlapX2 = rectX2.IntersectsWith(rectXY) || rectX2.Equals(rectXY);

                        // A label that overlaps the dy label is moved just above it if its top was
                        // above the dy top. Otherwise it is moved just below it, with a gap of Gx.
                        // For y2 an equal top counts as above.
                        float fOffsetY;
                        if (bOverlapX1)
                        {
                            if (aXY1.Y < aDXY.Y)
                            {
                                aXY1.Y = aDXY.Y - sizeLeft.Height - Gx;
                            }
                            else
                            {
                                aXY1.Y = aDXY.Y + sizeDiff.Height + Gx;
                            }
                        }
                        if (bOverlapX2)
                        {
                            if (aXY2.Y <= aDXY.Y)
                            {
                                aXY2.Y = aDXY.Y - sizeRight.Height - Gx;
                            }
                            else
                            {
                                aXY2.Y = aDXY.Y + sizeDiff.Height + Gx;
                            }
                        }

                        // keep the indicators inside the chart area
                        fOffsetY = 0;
                        // After the moves, one offset is worked out from the upper and lower of
                        // the two value labels, so the whole stack fits inside the chart area. For
                        // example, an upper label at y = -6 with the top at 0 gives an offset of
                        // +6.
                        if (aXY2.Y < aXY1.Y)
                        {
                            if (aXY2.Y < m_ChartArea.Top)
                            {
                                fOffsetY = m_ChartArea.Top - aXY2.Y;
                            }
                            else if (aXY1.Y + sizeLeft.Height > m_ChartArea.Bottom)
                            {
                                fOffsetY = m_ChartArea.Bottom - (aXY1.Y + sizeLeft.Height);
                            }
                        }
                        else
                        {
                            if (aXY1.Y < m_ChartArea.Top)
                            {
                                fOffsetY = m_ChartArea.Top - aXY1.Y;
                            }
                            else if (aXY2.Y + sizeRight.Height > m_ChartArea.Bottom)
                            {
                                fOffsetY = m_ChartArea.Bottom - (aXY2.Y + sizeRight.Height);
                            }
                        }

                        // The offset moves only the labels that were moved for overlap, plus the
                        // dy label, so a label that was never moved keeps its place next to its
                        // marker.
                        aXY2.Y += (bOverlapX2 ? fOffsetY : 0);
                        aXY1.Y += (bOverlapX1 ? fOffsetY : 0);
                        aDXY.Y += fOffsetY;

                        // The dotted lines run from the right marker's x at the left point's
                        // height, and from the right point, to the y axis. Both y levels can then
                        // be read off the axis.
                        using (Pen myPen = new Pen(this.MarkerColor))
                        {
                            myPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                            g.DrawLine(myPen, pointRight.X, pointLeft.Y, pointLeft2.X, pointLeft2.Y);
                            g.DrawLine(myPen, pointRight, pointRight2);
                        }

                        using (Pen myPen2 = new Pen(this.DiffMarkerColor))
                        {
                            PointF pointD1 = new PointF(aDXY.X - numDeltaX, ((pointLeft.Y < pointRight.Y) ? pointLeft.Y : pointRight.Y));
                            PointF pointD2 = new PointF(aDXY.X - numDeltaX, ((pointLeft.Y < pointRight.Y) ? pointRight.Y : pointLeft.Y));
                            g.DrawLine(myPen2, pointD1, pointD2);
                            // Ticks
                            g.DrawLine(myPen2, new PointF(pointD1.X - (numDeltaY / 2), pointD1.Y + numDeltaY), pointD1);
                            g.DrawLine(myPen2, new PointF(pointD1.X + (numDeltaY / 2), pointD1.Y + numDeltaY), pointD1);
                            g.DrawLine(myPen2, new PointF(pointD2.X - (numDeltaY / 2), pointD2.Y - numDeltaY), pointD2);
                            g.DrawLine(myPen2, new PointF(pointD2.X + (numDeltaY / 2), pointD2.Y - numDeltaY), pointD2);
                        }

                        // Ylefts
                        using (SolidBrush myBrushBack = new SolidBrush(Color.FromArgb(190 /* kindof transparancy */, this.ChartBackColor)))
                        using (SolidBrush myBrushFont = new SolidBrush(this.MarkerColor))
                        using (SolidBrush myBrushDiff = new SolidBrush(this.DiffMarkerColor))
                        {
                            // draw transparant background
                            g.FillRectangle(myBrushBack, new RectangleF(aXY1, sizeLeft));
                            // Each label is drawn over a rectangle filled with the chart
                            // background at alpha 190, so the text stays readable over the grid
                            // and the graph lines.
                            g.FillRectangle(myBrushBack, new RectangleF(aXY2, sizeRight));
                            g.FillRectangle(myBrushBack, new RectangleF(aDXY, sizeDiff));

                            g.DrawString(m_strYLeft, this.FontChartValuesText, myBrushFont, aXY1);
                            g.DrawString(m_strYRight, this.FontChartValuesText, myBrushFont, aXY2);
                            g.DrawString(m_strDY, this.FontChartValuesText, myBrushDiff, aDXY);
                        }
                    }
                    else
                    {
                        // Without in-chart value labels, only a dotted line from each marker point
                        // to the y axis is drawn.
                        using (System.Drawing.Pen myPen = new Pen(this.MarkerColor))
                        {
                            myPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                            g.DrawLine(myPen, pointLeft,  pointLeft2);
                            g.DrawLine(myPen, pointRight, pointRight2);
                        }
                    }
                }
                else if (_IsMouseOver && !this.ChartDisplay.IsContained(m_RangeControl))
                {
                    // 1.) cursor display at graph --------------------------------------------------------------
                    bool bCursorDisplayAtGraph = true;  // the currDisplay string including x and ys is
                                                        // drawn near the cursor at graph
                    // Display near graph
                    PointF pointMouse = bCursorDisplayAtGraph
                        ? this.ChartDisplay.TheTransform.TransWorldToScreen(new PointF((float)m_CurrX, (float)(m_CurrY/m_dNorm)))
                        : m_CurrMousePos;
                    // project into cahrt area bounds ...
                    if (pointMouse.X < m_ChartArea.Left) pointMouse.X = m_ChartArea.Left;
                    // Because bCursorDisplayAtGraph is true, the cursor point is the snapped graph
                    // point from SetCurrMousePosDesc, not the raw mouse position. Its y is divided
                    // by the same normalization factor as the graphs.
                    if (pointMouse.X > m_ChartArea.Right) pointMouse.X = m_ChartArea.Right;
                    PointF pointMouse2 = new PointF(pointMouse.X, m_ChartArea.Bottom);
                    PointF pointMouse3 = bCursorDisplayAtGraph
                        ? new PointF(m_ChartArea.Left, pointMouse.Y)
                        : new PointF(pointMouse.X, m_ChartArea.Top);
                    // The x value is formatted in exponent notation with the x axis unit and the
                    // imperial or metric choice from the system-of-units entry. The y value below
                    // reuses the same quantity with the first non-fitted graph's unit.
                    LMSQuantity lmsquant = new LMSQuantity();
                    lmsquant.BaseUnit = this.XAxisCtrl.Unit;
                    lmsquant.Value = m_CurrX;
                    lmsquant.Format = EnumDataFormat.Exponent;
                    lmsquant.UseImperialUnits = lmsquant.GetUseImperial(_SystemOfUnits.Reference);
                    string currDisplay = "x = " + lmsquant.ToString(); 

                    // The y line comes from the first non-fitted graph's unit, while m_CurrY may
                    // come from whichever graph was nearest the mouse. Any event marker text under
                    // the mouse is added as a third line.
                    if (bCursorDisplayAtGraph && list.Count > 0)
                    {
                        ResultObject resultObj = (ResultObject)list[0];
                        CommonDataStructures.IGraph graph = resultObj.Object as CommonDataStructures.IGraph;
                        if (graph != null)
                        {
                            lmsquant.BaseUnit = graph.Unit;
                            lmsquant.Value = m_CurrY;
                            currDisplay += "\ny = " + lmsquant.ToString();
                        }
                    }

                    if (!String.IsNullOrEmpty(m_CurrEventMarkerTxt))
                    {
                        currDisplay += "\n" + m_CurrEventMarkerTxt;
                    }

                    SizeF sizeCurrDisplay = g.MeasureString(currDisplay, this.FontChartValuesText);
                    int Dx = 2; int Gx = 2;

                    // put display on chart dimensions
                    PointF pointCurDisplay = new PointF(pointMouse.X + Dx, pointMouse.Y - sizeCurrDisplay.Height - Gx);
                    // The text box sits up and to the right of the point. It flips to the left
                    // when it would pass the right edge and drops below the top edge when it would
                    // rise above it. The bottom edge is not checked.
                    if (pointCurDisplay.X + sizeCurrDisplay.Width > m_ChartArea.Right)
                        pointCurDisplay.X = pointMouse.X - Dx - sizeCurrDisplay.Width;
                    if (pointCurDisplay.Y < m_ChartArea.Top)
                        pointCurDisplay.Y = m_ChartArea.Top + Gx;

                    // Drawing
                    using (SolidBrush myBrushBack = new SolidBrush(Color.FromArgb(190 /* kindof transparancy */, this.ChartBackColor)))
                    {
                        g.FillRectangle(myBrushBack, new RectangleF(pointCurDisplay, sizeCurrDisplay));
                    }

                    using (SolidBrush myBrushFont = new SolidBrush(this.MarkerColor))
                    {
                        g.DrawString(currDisplay, this.FontChartValuesText, myBrushFont, pointCurDisplay);
                    }

                    // Three dotted lines are drawn: a horizontal one from the y axis to the point,
                    // and two vertical ones from the top edge and from the bottom edge that meet
                    // at the point.
                    using (Pen myPen = new Pen(this.MarkerColor))
                    {
                        myPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                        g.DrawLine(myPen, pointMouse3, pointMouse);
                        g.DrawLine(myPen, new PointF(pointMouse2.X, m_ChartArea.Top), new PointF(pointMouse.X, pointMouse.Y));
                        g.DrawLine(myPen, pointMouse2, pointMouse);
                    }
                }

                // to protect data not present
            }
            catch {}
        }

        #endregion

        #region Event Handlers

        /// <summary>OnDoubleClick left mouse button starts pick data event</summary>
        /// <param name="e">System.EventArgs</param>
        protected override void OnDoubleClick(EventArgs e)
        {
            // A wheel event restarts m_LastMouseWheelTimer. A double click that arrives while that
            // timer reads less than 1.0 is dropped here, so pressing the wheel as a button does
            // not reset the zoom.
            base.OnDoubleClick(e);
            if (null != m_LastMouseWheelTimer && 
                1.0 > m_LastMouseWheelTimer.CurrentTime())
            {
                System.Diagnostics.Trace.WriteLine("Prevent double click on Mouse Wheel");
                return;
            }
            // The two branches cover both orders of the range-marker pixel positions. For example,
            // with Pos1.X = 300 and Pos2.X = 100, a click at x = 150 takes the second branch. A
            // double click between the markers zooms to them.
            if (m_CurrMousePos.X >= m_RangeControl.Pos1.X &&
                m_CurrMousePos.X <= m_RangeControl.Pos2.X &&
                m_RangeControl.Pos2.X > m_RangeControl.Pos1.X )
            {
                ZoomRangeMarker();
            }
            else if (m_CurrMousePos.X >= m_RangeControl.Pos2.X &&
                     m_CurrMousePos.X <= m_RangeControl.Pos1.X &&
                     m_RangeControl.Pos1.X > m_RangeControl.Pos2.X)
            {
                ZoomRangeMarker();
            }
            else
            {
                // A double click anywhere else resets the view to the full global x range and
                // marks x scaling as FixedToDefault. It publishes the change through
                // SubjectManager.Update and removes the range control.
                GlobalChartDimensions globalxDims;
                globalxDims = m_GlobalChartDimensionEntry.Value;
                globalxDims.ViewXMin = globalxDims.GlobalXMin;
                globalxDims.ViewXMax = globalxDims.GlobalXMax;
                EAutoScalingType scaling = (EAutoScalingType)m_XAutoScalingEntry.Get();
                scaling = EAutoScalingType.FixedToDefault;
                m_XAutoScalingEntry.Set(scaling);
                m_GlobalChartDimensionEntry.Set(globalxDims);
                SubjectManager.Update();
                this.RemoveRangeControl();
            }
        }

        /// <summary>
        /// Start mouse move timer
        /// </summary>
        private void OnMouseMoveTimerTick(object sender, EventArgs e)
        {
            SetCurrMousePosDesc();
        }

        /// <summary>
        /// Stop mouse move timer
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseLeave(System.EventArgs e)
        {
            base.OnMouseLeave(e);
            // Clearing the flag makes the next repaint skip every cursor and range read-out in
            // DrawYRange.
            _IsMouseOver = false;
            this.TriggerRepaint();
        }

        /// <summary>
        /// Start mouse move timer
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // The mouse position is stored before SetCurrMousePosDesc runs, because that method
            // clamps and converts this stored value rather than the event arguments.
            m_CurrMousePos = new Point(e.X, e.Y);
            _IsMouseOver = true;
            SetCurrMousePosDesc();
        }

        /// <summary>
        /// Mouse wheel event
        /// </summary>
        /// <param name="e">MouseEventArgs</param>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            // The timer is created on the first wheel event and restarted on each one.
            // OnDoubleClick reads it to ignore a double click that comes just after wheel use.
            if ( null == m_LastMouseWheelTimer )
                m_LastMouseWheelTimer = new HiResTimer();
            m_LastMouseWheelTimer.Start();
            GlobalChartDimensions dim = m_GlobalChartDimensionEntry.Value;
            // A view length of zero cannot be scaled, so it falls through to resetting the view to
            // the global range.
            double dLenView = dim.ViewXMax - dim.ViewXMin;
            if (dLenView != 0)
            {
                PointF mouseWorldPos = GetMouseWorldCoordinates();
                // Wheeling forward (positive Delta) zooms in by 0.9, and wheeling back zooms out
                // by 1.1, about the mouse's world x. For example, view 0..100 with the mouse at 40
                // and Delta > 0 gives length 90 and offset 36, so the new view is 4..94.
                double factor = 1.1;
                if (e.Delta > 0)
                {
                    factor = 0.9;
                }
                    
                double newViewLength = dLenView * factor;
                double mouseOffset = mouseWorldPos.X - dim.ViewXMin;
                mouseOffset *= factor;
                dim.ViewXMin = mouseWorldPos.X - mouseOffset;
                // The new minimum is clamped into the global range first. The maximum is then
                // derived from the clamped minimum and clamped as well, so zooming out near an
                // edge can shorten the view instead of shifting it.
                if ( dim.ViewXMin > dim.GlobalXMax )
                    dim.ViewXMin = dim.GlobalXMax;
                if ( dim.ViewXMin < dim.GlobalXMin )
                    dim.ViewXMin = dim.GlobalXMin;
                dim.ViewXMax = dim.ViewXMin + newViewLength;
                if ( dim.ViewXMax > dim.GlobalXMax )
                    dim.ViewXMax = dim.GlobalXMax;
                if ( dim.ViewXMax < dim.GlobalXMin )
                    dim.ViewXMax = dim.GlobalXMin;
            }
            else
            {
                dim.ViewXMin = dim.GlobalXMin;
                dim.ViewXMax = dim.GlobalXMax;
            }
            // A view that exactly covers the global range is marked FixedToDefault, and any other
            // view is marked False. This keeps scroll-bar hiding in UpdateChartViewDimensions
            // consistent with the zoom state.
            EAutoScalingType scale = ( EAutoScalingType ) m_XAutoScalingEntry.Get();
            if ( dim.ViewXMin == dim.GlobalXMin  &&
                 dim.ViewXMax == dim.GlobalXMax )
            {
                scale = EAutoScalingType.FixedToDefault;
            }
            else
            {
                scale = EAutoScalingType.False;
            }
            m_XAutoScalingEntry.Set(scale);
            m_GlobalChartDimensionEntry.Set(dim);
            SubjectManager.Update();              
        }

        #endregion

        #region Graphs

        /// <summary>
        /// Calculate graph and event mark repaint.
        /// <para>Note: </para>
        /// <para> 1. "Init" is used in conjunction with Clone...</para>
        /// <para> 2. ... to show several histogra, channels or ROIs objects within one chart.</para>
        /// </summary>
        /// <param name="DataGraphs"></param>
        /// <param name="SelectorName"></param>
        public void Init(ArrayList DataGraphs, string SelectorName)
        {
            // The selector name must be stored before SetGraphs, because GetLineColor and the line
            // style lookup in RebuildGraphs read it for every graph.
            m_SelectorName = SelectorName;
            SetGraphs(DataGraphs);
        }
  
        /// <summary>Release resources and observer</summary>
        /// <param name="disposing">true, if explicitley disposed</param>        
        protected override void Dispose(bool disposing)
        {
            // Normalization is cleared on the shared entry. When disposing explicitly, the
            // observer is updated so the change is pushed out before the observer is detached.
            m_NormalizeEntry.Set(false);
            if (disposing)
            {
                m_Observer.Update();
            }
			ReleaseContextMenu();
            base.Dispose(disposing);
            // The scroll manager is disposed only when this control created it. An external
            // manager belongs to its container.
            if (!m_bUseExtScrollManager && null != m_ScrollManager)
            {
                m_ScrollManager.Dispose();                
            }
            if (null != m_Observer)
            {
                m_Observer.UpdateEvent -= new ObserverUpdateHandler(OnUpdateObserver);
                m_Observer.Dispose();
            }
            // The graph and marker lists are cleared after base disposal, so this chart holds no
            // references to the result objects afterwards.
            m_DataGraphs.Clear();
            m_ExistingGraphs.Clear();
            m_ExistingEvents.Clear();
            this.m_Events = null;
        }

        private void ReleaseContextMenu()
        {
            // The handlers are removed from the menu that is current at the time of the call. The
            // LMSContextMenu setter calls this before it assigns a new menu, so the old menu stops
            // calling into this control. The range-selection pair is removed under the same
            // condition under which it was added.
            if (null != LMSContextMenu)
            {
                QuantificationChartContextMenu aQuantificationChartContextMenu = (QuantificationChartContextMenu)LMSContextMenu;
                aQuantificationChartContextMenu.EventLineGraphSelect -= new EventHandler(QuantificationSingleChartObserver_EventLineGraphSelect);
                aQuantificationChartContextMenu.EventRangeMarkerSelect -= new EventHandler(QuantificationSingleChartObserver_EventRangeMarkerSelect);
				aQuantificationChartContextMenu.EventRangeMarkerZoomSelect -= new EventHandler(QuantificationSingleChartObserver_EventRangeMarkerZoomSelect);
				aQuantificationChartContextMenu.EventScalingCommand -= new EventHandler(QuantificationSingleChartObserver_EventScalingCommand);
				aQuantificationChartContextMenu.EventExportExcelCommand -= new EventHandler(QuantificationSingleChartObserver_EventExportExcelCommand);
				aQuantificationChartContextMenu.EventExportJpegCommand -= new EventHandler(QuantificationSingleChartObserver_EventExportJpegCommand);
				aQuantificationChartContextMenu.EventExportTiffCommand -= new EventHandler(QuantificationSingleChartObserver_EventExportTiffCommand);
				aQuantificationChartContextMenu.EventCopyClipboardCommand -= new EventHandler(QuantificationSingleChartObserver_EventCopyClipboardCommand);
                aQuantificationChartContextMenu.EventNormalizeCommand -= new EventHandler(QuantificationSingleChartObserver_EventNormalizeCommand);
                aQuantificationChartContextMenu.EventShowDataPointsCommand -= new EventHandler(QuantificationSingleChartObserver_EventShowDataPointsCommand);
                aQuantificationChartContextMenu.EventExportToDyeDBCommand -= new EventHandler(QuantificationSingleChartObserver_EventExportToDyeDBCommand);
                aQuantificationChartContextMenu.EventCrossMarkerSelect -= new EventHandler(QuantificationSingleChartObserver_EventCrossMarkerSelect);
                if (!m_bManagedByContainer)
				{
                    aQuantificationChartContextMenu.EventRangeSelectionAdd -= new EventHandler(QuantificationSingleChartObserver_EventRangeSelectionAdd);
                    aQuantificationChartContextMenu.EventRangeSelectionRemove -= new EventHandler(QuantificationSingleChartObserver_EventRangeSelectionRemove);
                }
            }
        }

        /// <summary>
        /// Register elements of interest in ElementList
        /// </summary>
        private void RegisterEntries()
        {
            // Each entry is registered once, here. Which entries lead to which action is decided
            // in OnUpdateObserver by calling HasEntryChanged on each.
            this.m_Observer.Register(this.m_CommonRangeData);
            this.m_Observer.Register(this.m_RangeMarkerActiveState);
            this.m_Observer.Register(this.m_RangeMarkersLockState);
            this.m_Observer.Register(this.m_DataPickerActiveState);
            this.m_Observer.Register(this.m_GlobalChartDimensionEntry);
            this.m_Observer.Register(this.m_XAutoScalingEntry);
            this.m_Observer.Register(this.m_YAutoScalingEntry);
            this.m_Observer.Register(this.m_XScalingType);
            this.m_Observer.Register(this.m_YScalingType);
            // The viewer's current image is observed so that switching images deactivates the
            // range marker and recomputes the x layout.
            this.m_Observer.Register(Quantification.QuanificationLogic.Instance.SourceData.ViewerCurrentImage);
            this.m_Observer.Register(this.m_GraphAppearance);
            this.m_Observer.Register(this.m_CanDoRangeMarker);
            this.m_Observer.Register(this.m_ChannelROISortEntry);
            this.m_Observer.Register(this.m_NormalizeEntry);
            this.m_Observer.Register(this.m_OversamplingEntry);
            this.m_Observer.Register(this.m_DiscreteValuesEntry);
            this.m_Observer.Register(this.m_RangeSelectionEntry);
            // Position markers and event markers are optional inputs and are registered only when
            // they are given. m_EventMarkersEntry stays null when no event markers were supplied.
            if (null != _PositionMarkers)
            {
                this.m_Observer.Register(_PositionMarkers);
            }
    
            if (m_EventMarkers != null)
            {
                m_EventMarkersEntry = m_EventMarkers.SubjectEntry;
                m_Observer.Register(m_EventMarkersEntry);
            }
            // A change of colour scheme is observed so that fonts and colours are applied again by
            // SetUIElements.
            this.m_Observer.Register(QuantificationUIElements.QuantifyUISubject.AlteredSheme);
            this.m_Observer.Register(_SystemOfUnits);
        }

        /// <summary>
        /// OnCreateControl override to dock the control.
        /// </summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            this.CreateGraphics();
            // The x-transform depends on m_ChartArea, so it is recomputed once the control exists.
            this.UpdateChartViewDimensions();
        }

        /// <summary>Set graph and register observation</summary>
        /// <param name="GraphsList">ArrayList of graph objects</param>
        private void SetGraphs(System.Collections.ArrayList GraphsList)
        {
            // The entry list is rebuilt completely on every call. A change of any shown result, or
            // of x/y scaling type, appearance, normalize, oversampling or discrete-values, then
            // causes a full RebuildGraphs in OnUpdateObserver.
            ArrayList entryList = new ArrayList();
            m_DataGraphs.Clear();
            foreach (ResultObject aResult in GraphsList)
            {
                m_DataGraphs.Add(aResult);
                entryList.Add(aResult.SubjectEntry);
            }

            entryList.Add(this.m_XScalingType);
            entryList.Add(this.m_YScalingType);
            entryList.Add(this.m_GraphAppearance);
            entryList.Add(this.m_NormalizeEntry);
            entryList.Add(this.m_OversamplingEntry);
            entryList.Add(this.m_DiscreteValuesEntry);
            
            m_RebuildGraphListHelper.UpdateEntryList(entryList);
            // Event markers are rebuilt before the graphs, because ShowEventMarker and
            // GetColorAndNameForEvent look up result names in the m_DataGraphs list that was just
            // filled.
            this.RebuildEventMarkers();
            this.RebuildGraphs(GraphsList, true);
            this.SetRangeMarkerDescription(); 
        }

        /// <summary>
        /// Create Colors for event markers
        /// </summary>
        /// <param name="aqEvent">Acquisition event</param>
        /// <param name="Text">out: text shpwn with the event</param>
        private Color GetColorAndNameForEvent(AcquisitionEvent aqEvent, out string Text)
        {
            // Each known event type gets a fixed colour and a localized label, with MarkerColor as
            // the fallback. Any other type value gets the fallback colour and an empty label
            // unless it is one of the two numeric cases below.
            Color    color = this.MarkerColor;
            Text = "";

            switch(aqEvent.Type)
            {
                case EventMarkerType.Unspecific : 
                    color = this.MarkerColor;
                    Text = ResLibrary.ViewModel.LanguageService.Instance.GetLocalizedString("ID_QuantificationSingleChartObserver_Unspecific");
                    break;
                case EventMarkerType.UserComment : 
                    color = Color.Blue;
                    Text = ResLibrary.ViewModel.LanguageService.Instance.GetLocalizedString("ID_QuantificationSingleChartObserver_UserComment");
                    break;
                case EventMarkerType.ChangeRequest : 
                    color = Color.Blue;
                    Text = ResLibrary.ViewModel.LanguageService.Instance.GetLocalizedString("ID_QuantificationSingleChartObserver_ChangeRequest");
                    break;
                case EventMarkerType.SwitchJob : 
                    color = this.MarkerColor;
                    Text = ResLibrary.ViewModel.LanguageService.Instance.GetLocalizedString("ID_QuantificationSingleChartObserver_SwitchJob");
                    break;
                case EventMarkerType.SwitchJobEnd : 
                    color = Color.Red;
                    Text = ResLibrary.ViewModel.LanguageService.Instance.GetLocalizedString("ID_QuantificationSingleChartObserver_SwitchJobEnd");
                    break;
                case EventMarkerType.PrepareScan : 
                    color = Color.Red;
                    Text = ResLibrary.ViewModel.LanguageService.Instance.GetLocalizedString("ID_QuantificationSingleChartObserver_PrepareScan");
                    break;
                case EventMarkerType.StartScan : 
                    color = this.MarkerColor;
                    Text = ResLibrary.ViewModel.LanguageService.Instance.GetLocalizedString("ID_QuantificationSingleChartObserver_StartScan");
                    break;
                case EventMarkerType.StartPause : 
                    color = Color.Blue;
                    Text = ResLibrary.ViewModel.LanguageService.Instance.GetLocalizedString("ID_QuantificationSingleChartObserver_StartPause");
                    break;
                case EventMarkerType.FinishPause : 
                    color = Color.Blue;
                    Text = ResLibrary.ViewModel.LanguageService.Instance.GetLocalizedString("ID_QuantificationSingleChartObserver_FinishPause");
                    break;
                case EventMarkerType.TriggerIn : 
                    color = this.MarkerColor;
                    Text = ResLibrary.ViewModel.LanguageService.Instance.GetLocalizedString("ID_QuantificationSingleChartObserver_TriggerIn");
                    break;
                case EventMarkerType.WaitTriggerIn : 
                    color = this.MarkerColor;
                    Text = ResLibrary.ViewModel.LanguageService.Instance.GetLocalizedString("ID_QuantificationSingleChartObserver_WaitTriggerIn");
                    break;
                case EventMarkerType.BleachPointLightOn : 
                    color = this.MarkerColor;
                    Text = ResLibrary.ViewModel.LanguageService.Instance.GetLocalizedString("ID_QuantificationSingleChartObserver_BleachPointLightOn");
                    break;
                case EventMarkerType.BleachPointLightOff : 
                    color = this.MarkerColor;
                    Text = ResLibrary.ViewModel.LanguageService.Instance.GetLocalizedString("ID_QuantificationSingleChartObserver_BleachPointLightOff");
                    break;
                case EventMarkerType.TriggerOutOnStart : 
                    color = this.MarkerColor;
                    Text = ResLibrary.ViewModel.LanguageService.Instance.GetLocalizedString("ID_QuantificationSingleChartObserver_TriggerOutOnStart");
                    break;
                case EventMarkerType.TriggerOutOnEnd : 
                    color = this.MarkerColor;
                    Text = ResLibrary.ViewModel.LanguageService.Instance.GetLocalizedString("ID_QuantificationSingleChartObserver_TriggerOutOnEnd");
                    break;
                case EventMarkerType.TriggerOutOnFrame : 
                    color = this.MarkerColor;
                    Text = ResLibrary.ViewModel.LanguageService.Instance.GetLocalizedString("ID_QuantificationSingleChartObserver_TriggerOutOnFrame");
                    break;
                default :           
                    // convert to Addin specific simple values
                    switch((int)aqEvent.Type) 
                    {

                        case 99 : // default of Trigger Marker
                            color = this.MarkerColor;
                            Text = ResLibrary.ViewModel.LanguageService.Instance.GetLocalizedString("ID_QuantificationSingleChartObserver_TriggerOut");
                            break;

                        case 100 : // default of Position Marker
                            color = this.MarkerColor;
                            Text = ResLibrary.ViewModel.LanguageService.Instance.GetLocalizedString("ID_QuantificationSingleChartObserver_PSFPeakFinder");
                            break;

                    }  // end switch (int)
                    break;

            }  // end switch

            // An event tied to one result name takes that graph's line colour when a graph of that
            // name is shown. The localized label is kept.
            if ( aqEvent.ShowForResultName != AcquisitionEvent.ShowForAllResults)
            {
                ResultObject obj=null;
                foreach(ResultObject aObj in this.m_DataGraphs)
                {
                    if ( aObj.Name == aqEvent.ShowForResultName)
                    {
                        obj = aObj;
                        break;
                    }
                }
                if (obj != null)
                {
                    color = GetLineColor(obj);
                }
            }

            return color;
        }

        /// <summary>
        /// Check if this event should be shown on current graphs
        /// </summary>
        /// <param name="aqEvent">Event to check</param>
        /// <returns>True will show the marker</returns>
        private bool ShowEventMarker(AcquisitionEvent aqEvent)
        {
            // Set by user
            bool result = aqEvent.bShowInGraph;

            // The user flag bShowInGraph decides first. An event limited to one result name is
            // also hidden unless at least one shown graph has exactly that name.
            if ( aqEvent.ShowForResultName != AcquisitionEvent.ShowForAllResults)
            {
                int resultCount=0;
                foreach(ResultObject aObj in this.m_DataGraphs)
                {
                    resultCount += ( aObj.Name == aqEvent.ShowForResultName)?1:0;
                }
                result &= resultCount>0;
            }

            return result;
        }

        /// <summary>
        /// Rebuilds the event and position markers of the chart
        /// </summary>
        public void RebuildEventMarkers()
        {
            // remove event markers
            foreach (ChartControl.ChartGraphicsObjectBase anObj in this.m_ExistingEvents)
            {
                // Position markers are stored in m_ExistingEvents as well, so this loop removes
                // both kinds before anything is rebuilt.
                m_Chart.RemoveObject(anObj);
            }
            m_ExistingEvents.Clear();

            // build
            bool show = false;

            // Event markers are drawn only when marker data was supplied. With the ROI tool they
            // are drawn only when the working stack dimension is Time or has the raw value 10001.
            // With any other tool they are always drawn.
            if ( null != m_EventMarkers )
            {
                if ( Quantification.QuanificationLogic.Instance.QuantifyEntries.CurrentIntensityTool.Value == EQuantifyIntensityToolType.Roi )
                {
                    EStackProfileDimIdentifier profileDim = Quantification.QuanificationLogic.Instance.QuantifyEntries.WorkingStackDimension.Value;
                    if (   profileDim == EStackProfileDimIdentifier.Time 
                        || (int)profileDim == 10001)
                    {
                        show = true;
                    }
                }
                else
                {
                    show = true;
                }    
            }

            if ( show )
            {
                string colorToolTip = "";

                m_Events = m_EventMarkers.Events;

                // accPos holds the time of the last marker added. A time equal to the one just
                // placed is skipped. For example, times 5, 5, 7 give markers at 5 and 7, while 5,
                // 7, 5 gives three markers.
                double accPos = -1;

                foreach(AcquisitionEvent aEvent in this.m_Events)
	            {
                    if (ShowEventMarker(aEvent))
                    {
                        Color markColor = GetColorAndNameForEvent(aEvent, out colorToolTip);
                        if (aEvent.RelativeTime != accPos)
                        {
                            EventMarker anObj = new EventMarker(aEvent.RelativeTime, colorToolTip + ": " + aEvent.Name, markColor, FontChartValuesText);
                            m_Chart.AddObject(anObj);
                            m_ExistingEvents.Add(anObj);
                            accPos = aEvent.RelativeTime;
                        }
                        // Extra time stamps of an event get their own markers with the same colour
                        // and label. They share the duplicate check with the main times.
                        foreach (AcquisitionEvent.TimeInfo info in aEvent.ExtraTimeStamps)
                        {
                            if (info.RelativeTime != accPos)
                            {
                                EventMarker anObj = new EventMarker(info.RelativeTime, colorToolTip + ": " + aEvent.Name, markColor, FontChartValuesText);
                                m_Chart.AddObject(anObj);
                                m_ExistingEvents.Add(anObj);
                                accPos = info.RelativeTime;
                            }
                        }
                    }
	            }
            }

            // Position markers are appended after the event markers into the same list, and one
            // repaint covers both.
            RebuildPositionMarkers();
            this.TriggerRepaint();
        }

        /// <summary>Calculate graph and set repaint.</summary>
        /// <param name="Graphs">Graphs the list of graphs for an QuantitySelector  </param>
        /// <param name="bResetMinMax">reset Auto-Scale values?</param>
        public void RebuildGraphs(ArrayList Graphs, bool bResetMinMax)
        {
            // The discrete-values flag is copied into the base chart on every rebuild. The line
            // colours from GetLineColor also depend on it.
            base.DrawDiscreteValues = m_DiscreteValuesEntry.Value;

            // normalization ?
            m_dNorm = 1.0;
            // min and max collect the y range over all bar graphs, and bFirst seeds them from the
            // first value seen. Only bar mode sets m_dNorm, to that max when normalizing. In line
            // mode it stays 1.0.
            double min = 0.0, max = 0.0;
            bool    bFirst = true;
            bool    bNormalize = m_NormalizeEntry.Value;
            CommonDataStructures.IGraph graph1 = null;
            int numGraphs = 0;

            try
            {
                // The appearance is taken from the shared entry on every rebuild, which replaces
                // any value set through GraphDataViewStyle. Old graph objects are removed from the
                // chart first.
                m_eGraphType = (EGraphAppearance)m_GraphAppearance.Get();
                // remove all graphs
                foreach (ChartControl.ChartGraphicsObjectBase anObj in m_ExistingGraphs)
                {
                    m_Chart.RemoveObject(anObj);
                }
                // In Invisible mode the method returns right after the graphs are removed, so
                // m_ExistingGraphs is not cleared and the auto-scale step at the end is skipped.
                if (m_eGraphType == EGraphAppearance.Invisible)
                {
                    return;
                }
                m_ExistingGraphs.Clear();

                if (DOTest)
                {
                    ArrayList myLinesArr = new ArrayList();
                    for (int i = 0; i < 110; i++)
                    {
                        ChartControl.XYZLineGraph myLines = new ChartControl.XYZLineGraph(101);
                        myLines.ZValue = i;
                        myLines.PrivateCalcGraph();
                        myLinesArr.Add(myLines);
                        m_ExistingGraphs.Add(myLines);
                    }

                    foreach (ChartControl.XYZLineGraph aLine in myLinesArr)
                    {
                        m_Chart.AddObject(aLine);
                    }

                    this.AutoScalingType = EAutoScalingType.ManuallyDataBased;
                    this.DrawZAxis = true;
                    this.YAxisMax = +10.0;
                    this.YAxisMin = -2.0;
                    return;
                }

                // The x axis always starts at the global range. Bar mode widens it by one unit on
                // each side further down.
                GlobalChartDimensions globalxDims = m_GlobalChartDimensionEntry.Value;
                m_XAxisMin = globalxDims.GlobalXMin;
                m_XAxisMax = globalxDims.GlobalXMax;
                this.DrawZAxis = false;

                foreach (ResultObject aGraph in Graphs)
                {
                    // Results whose object is not an IGraph are skipped. graph1 ends as the last
                    // usable graph, and numGraphs counts them for the DyeDB export check.
                    CommonDataStructures.IGraph graphobj = aGraph.Object as CommonDataStructures.IGraph;
                    if (graphobj != null)
                    {
                        graph1 = graphobj;
                        numGraphs++;
                        // Both a line graph and a bar graph are built for each result, and only
                        // the one that matches m_eGraphType is added to the chart.
                        QuantifyLineGraph lineGraph = new QuantifyLineGraph();
                        lineGraph.LineColor  = GetLineColor(aGraph);
                        lineGraph.MarkerBoundsColor = DataPointMarkerColor;
                        lineGraph.LineStyle = aGraph.GetSelectorLineStyle(m_SelectorName);
                        ChartControl.BarGraph barGraph = new BarGraph();

                        // The axis units follow each graph in turn, so with several graphs the
                        // last one's units are shown. The y description is replaced only when the
                        // graph has a label.
                        this.XUnit = graphobj.Axis.Unit;
                        this.YUnit = graphobj.Unit;
                        if (graphobj.Label.Length > 0)
                        {
                            this.YDescriptionText = graphobj.Label;
                        }
                        PointF[] pointf = null;
                        ArrayList pauses = new ArrayList();
                        CommonDataStructures.DataContainerGraph dataContainer = graphobj as CommonDataStructures.DataContainerGraph;
                        if (dataContainer == null)
                        {
                            if (m_eGraphType == EGraphAppearance.Bar)
                            {
                                // Plain graphs in bar mode are copied point by point. Indices
                                // flagged PauseAfter are collected, and the running y range is
                                // updated per point.
                                pointf = new PointF[graphobj.Count];
                                uint points = graphobj.Count;
                                for (int j = 0; j < points; j++)
                                {
                                    CommonDataStructures.PhysicalGraphValue pgv = graphobj.GetPhysValAt((uint)j);
                                    pointf[j] = pgv.ToPointF();
                                    if (pgv.PauseAfter)
                                    {
                                        pauses.Add((uint)j);
                                    }

                                    if (bFirst)
                                    {
                                        min = max = pointf[j].Y;
                                        bFirst = false;
                                    }
                                    else
                                    {
                                        min = Math.Min(min, pointf[j].Y);
                                        max = Math.Max(max, pointf[j].Y);
                                    }
                                }
                                if (bNormalize)
                                {
                                    m_dNorm = max;
                                }
                            }
                            // else line graph, use bar for plot background

                        }
                        else
                        {
                            if (m_eGraphType == EGraphAppearance.Bar)
                            {
                                // Data containers are plotted at AxisIndex + 1, so the first entry
                                // lands at x = 1. Their y range comes from GetBounds rather than
                                // from a scan of the points.
                                pointf = new PointF[dataContainer.Count];

                                for (uint i = 0; i < graphobj.Count; i++)
                                {
                                    pointf[i].X = (float)(dataContainer[i].AxisIndex + 1);
                                    pointf[i].Y = (float)dataContainer[i].Value;
                                }
                                double xmin;
                                double xmax;
                                double ymin;
                                double ymax;
                                dataContainer.GetBounds(out xmin, out ymin, out xmax, out ymax);
                                if (bFirst)
                                {
                                    min = ymin;
                                    max = ymax;
                                    bFirst = false;
                                }
                                else
                                {
                                    min = Math.Min(min, ymin);
                                    max = Math.Max(max, ymax);
                                }

                                if (bNormalize)
                                {
                                    m_dNorm = max;
                                }
                            }
                        }

                        // The bar graph gets world data only when points were built, which happens
                        // in bar mode.
                        if (pointf != null)
                        {
                            barGraph.XYWorldData = pointf;
                        }

                        lineGraph.Graph = graphobj;

                        // Line graphs get the pause indices and minor ticks, and the x axis is set
                        // again from the global range for each graph added.
                        if (m_eGraphType == EGraphAppearance.Line)
                        {
                            lineGraph.Pauses = (uint[])pauses.ToArray(typeof(uint));
                            m_Chart.AddObject(lineGraph);
                            // due to multi channel lines, the setting get lost when removing only one channel
                            GlobalChartDimensions globalxDimsL = m_GlobalChartDimensionEntry.Value;
                            m_XAxisMin = globalxDimsL.GlobalXMin;
                            m_XAxisMax = globalxDimsL.GlobalXMax;
                            // end  
                            this.XAxisCtrl.DrawMinorTicks = true;
                            m_ExistingGraphs.Add(lineGraph);
                        }
                        else if (m_eGraphType == EGraphAppearance.Bar)
                        {
                            m_Chart.AddObject(barGraph);
                            // essentially the same for bar graph, but 
                            // give additional space axis for the bar to the left and to the right
                            GlobalChartDimensions globalxDimsB = m_GlobalChartDimensionEntry.Value;
                            // Bars get one extra unit of room at each end. For example, global
                            // 1..10 gives an axis of 0..11, which matches the widening in
                            // UpdateChartViewDimensions.
                            m_XAxisMin = globalxDimsB.GlobalXMin - 1;
                            m_XAxisMax = globalxDimsB.GlobalXMax + 1;
                            // --
                            this.XAxisCtrl.ShowNiceTicks = true;
                            m_ExistingGraphs.Add(barGraph);
                        }

                    }
                }
                // DyeDB export is offered only when exactly one graph is shown and it is a stack
                // profile over the emission or excitation dimension. In every other case the entry
                // is set to false.
                bool bShowExport = false;
                Graph_StackProfile spg = graph1 as Graph_StackProfile;
                if (spg != null && numGraphs == 1)
                {
                    bShowExport = spg.SrcDimension == EStackProfileDimIdentifier.Em || spg.SrcDimension == EStackProfileDimIdentifier.Exc;
                }
                m_CanDoExportToDyeDBEntry.Value = bShowExport;
            }
            catch (System.Exception ex)
            {
                DebugTracer dbTrace = new DebugTracer();
                dbTrace.Write(ex);
                dbTrace.Trace();
            }

            // get optimal scaling values only when switched to auto-scaling, or anew data loaded
            bool bAutoScale = m_Chart.HasAutoScaleProperties();
            // Full auto-scale values are computed again when the caller asks for a reset, when
            // auto-scaling was switched on or off since the last rebuild, or when the previous
            // computation did not succeed. Otherwise the existing values are only updated.
            if ( bResetMinMax || m_LastAutoScale != bAutoScale || m_NewAutoValsSet == false )
            {
                m_NewAutoValsSet = m_Chart.GetAutoScaleParameters(
                    ref m_AutoXMin, ref m_AutoXMax, ref m_AutoYMin, ref m_AutoYMax, ref m_AutoZMin, ref m_AutoZMax);
            }
            // else just set the display possibly new dimension -> ViewXMin, ViewXMax
			else
			{
		        m_Chart.UpdateAutoScaleMinMaxParameters(ref m_AutoXMin, ref m_AutoXMax,ref m_AutoYMin, ref m_AutoYMax, ref m_AutoZMin, ref m_AutoZMax);
			}
			m_LastAutoScale = bAutoScale;
        }

        /// <summary>Determines a color for the plot line. Default colors are used,<para>
        /// unless the unless the color is not (QuantificationColor.Default) </para></summary>
        /// <param name="obj">The result object performed by this QuantificationSelectorChart</param>
        /// <returns>The color for the plot line</returns>
        private Color GetLineColor(ResultObject obj)
        {
            // A colour stored as QuantificationColor.Default is replaced by the inverse of the
            // chart background, with the alpha kept. For example, background (30, 30, 30) gives
            // (225, 225, 225). Discrete display then halves the alpha, so 255 becomes 127.
            Color lineColor = obj.GetSelectorColor(m_SelectorName);
            if (lineColor == QuantificationColor.Default)
            {
                lineColor = Color.FromArgb((int)lineColor.A, (255 - this.ChartBackColor.R), (255 - this.ChartBackColor.G), (255 - this.ChartBackColor.B));
            }
            if (this.m_DiscreteValuesEntry.Value)
            {
                lineColor = Color.FromArgb(lineColor.A / 2, lineColor);
            }
            return lineColor;
        }

        #endregion

        #region Observer

        /// <summary>
        /// Split notifications and handle
        /// </summary>
        protected void OnUpdateObserver(object sender, EventArgs e)
        {
            // dirty collects changes that need new range-marker text and a repaint. Those two
            // steps are done once at the end rather than in each branch.
            bool dirty = false;

            // The y axis normalize flag is copied on every notification, whichever entry changed.
            m_YAxis.Normalize = this.m_NormalizeEntry.Value;

            if ( this.m_Observer.HasEntryChanged(QuantificationUIElements.QuantifyUISubject.AlteredSheme) )
            {
                this.SetUIElements();
                this.TriggerRepaint();
            }
            if (this.m_Observer.HasEntryChanged(this.m_NormalizeEntry))
            {
                // Switching normalization on saves the y limits, the auto-scaling type and the
                // user flag, then forces FixedToData. Switching it off restores the saved values,
                // so on then off returns to the earlier y scaling.
                if (m_NormalizeEntry.Value)
                {
                    m_oldYmin = YAxisMin;
                    m_oldYmax = YAxisMax;
                    m_eOldAutoScalingType = m_eAutoScalingType;
                    m_bOldAutoScalingChangedByUser = AutoScalingChangedByUser;
                    AutoScalingType = EAutoScalingType.FixedToData;
                    AutoScalingChangedByUser = false;
                }
                else
                {
                    YAxisMin = m_oldYmin;
                    YAxisMax = m_oldYmax;
                    m_eAutoScalingType = m_eOldAutoScalingType;
                    AutoScalingChangedByUser = m_bOldAutoScalingChangedByUser;
                }
                dirty = true;
            }

            // A missing system-of-units configuration is replaced by a new default
            // LMSQuantityConfiguration, so formatting never gets null.
            if (this.m_Observer.HasEntryChanged(_SystemOfUnits))
            {
                LMSQuantityConfiguration systemOfUnits = _SystemOfUnits.Reference;
                SystemOfUnits = !ReferenceEquals(systemOfUnits, null) ? systemOfUnits : new LMSQuantityConfiguration();
                dirty = true;
            }

            // Graphs are rebuilt without resetting auto-scale values, so a change of appearance or
            // scaling type keeps the current scale unless auto-scaling itself was toggled.
            if ( this.m_RebuildGraphListHelper.HasOneEntryChanged() )
            {
                this.RebuildGraphs(this.m_DataGraphs, false);
                this.UpdateChartViewDimensions();
                dirty = true;
            }

            // Event markers and position markers share one rebuild, because both are stored in
            // m_ExistingEvents.
            if (this.m_Observer.HasEntryChanged(this.m_EventMarkersEntry) || this.m_Observer.HasEntryChanged(_PositionMarkers))
            {
                this.RebuildEventMarkers();
            }

            if (this.m_Observer.HasEntryChanged(this.m_RangeMarkerActiveState))
            {
                this.SetRangeMarkerActiveState();
            }

            // A new viewer image deactivates the range marker and recomputes the layout. The
            // observer is then updated to push the active-state change.
            if ( this.m_Observer.HasEntryChanged(Quantification.QuanificationLogic.Instance.SourceData.ViewerCurrentImage) )
            {
                this.m_RangeMarkerActiveState.Set(false);
                this.SetRangeMarkerActiveState();
                this.UpdateChartViewDimensions();
                this.m_Observer.Update();
            }

            if(	this.m_Observer.HasEntryChanged(this.m_GlobalChartDimensionEntry) || this.m_Observer.HasEntryChanged(this.m_ChannelROISortEntry))
			{
				this.UpdateChartViewDimensions();
			}

            if(this.m_Observer.HasEntryChanged(this.m_XAutoScalingEntry))
            {
                EAutoScalingType aScale = (EAutoScalingType)m_XAutoScalingEntry.Get();
                GlobalChartDimensions dim = m_GlobalChartDimensionEntry.Value;
 		        // Only the FixedToDefault bit is tested. When it is set, the view is reset to the
 		        // global range and published before the transform and chart area are recomputed.
 		        if ( ( aScale & EAutoScalingType.FixedToDefault ) != 0 )
                {
                    dim.ViewXMin = dim.GlobalXMin;
                    dim.ViewXMax = dim.GlobalXMax;
                    m_GlobalChartDimensionEntry.Set(dim);
                    this.m_Observer.Update();
                }
                this.UpdateChartViewDimensions();
                using (Graphics g = this.CreateGraphics())
                    m_ChartArea = CalculateOptimalChartArea(g, this.ClientRectangle);
                this.TriggerRepaint();
            }

            if (this.m_Observer.HasEntryChanged(this.m_YAutoScalingEntry))
            {
                // nothing to do, DoScaling controls the scaling type by itself
            }

            // Range values shared from elsewhere are applied to this chart's range control at y =
            // 0, so all charts on the same entry show the same x range.
            if ( this.m_Observer.HasEntryChanged(m_CommonRangeData) )
            {
                TwoValues rangeValues = (TwoValues)m_CommonRangeData.Get();
                this.PositionRangeControl(new PointF( (float)rangeValues.val1, 0), new PointF((float)rangeValues.val2, 0));
				dirty = true;
            }

            if ( this.m_Observer.HasEntryChanged(this.m_RangeSelectionEntry) )
            {
                ArrayList rangeSelections = (ArrayList)m_RangeSelectionEntry.Get();
                // The container-managed case does not position range selections here. In both
                // cases the list is stored for drawing and replaces the previous one.
                if ( this.m_bManagedByContainer == false ) 
                {
                    // within WPF we only fill the selections list to draw 
                    // within this user control. None of them management code
                    // (removing, add, drawing line only ) myst be evaluated here.
                    List<double> rt1 = new List<double>();
                    List<double> rt2 = new List<double>();
					for (int i=0; i<rangeSelections.Count; i++)
					{
						TwoValues theValues = (TwoValues) rangeSelections[i];
						rt1.Add(theValues.val1);
						rt2.Add(theValues.val2);
					}
					this.PositionRangeSelections(rt1, rt2);
                }
                m_ListSelections.Clear();
                m_ListSelections = rangeSelections;
                this.TriggerRepaint();
            }
            // Text and a repaint follow only the changes that can alter marker positions, units or
            // scaling.
            if (dirty)
            {
                this.SetRangeMarkerDescription(); 
                this.TriggerRepaint();
            }
        }

        /// <summary>
        /// Set range marker active state
        /// </summary>
        private void SetRangeMarkerActiveState()
        {
            // m_RangeMarkersLockState -> lock
            // m_RangeMarkerActiveState -> visual
            bool locked = (bool) m_RangeMarkersLockState.Get();
            // The method acts only while the lock entry is true. It then adds the range control at
            // the shared positions if it is missing and active, or removes it when inactive. While
            // unlocked nothing changes.
            TwoValues pair = (TwoValues) this.m_CommonRangeData.Get();

            bool active = (bool) m_RangeMarkerActiveState.Get();

            if ( locked )
            {
                if ( active )
                {
                    if ( !m_Chart.IsContained(m_RangeControl) )
                    {
                        m_RangeControl.TheTransform = m_Chart.TheTransform;
                        m_RangeControl.SetWorldPos1(new PointF((float)pair.val1, 0));
                        m_RangeControl.SetWorldPos2(new PointF((float)pair.val2, 0));
                        m_Chart.AddObject(m_RangeControl);
                    }
                }
                else
                {
                    m_Chart.RemoveObject(m_RangeControl);
                }
                
                SetRangeMarkerDescription();
                Refresh();
            }
        }

        private void SetDataPickerActiveState()
        {
            // m_RangeMarkersLockState -> lock
            // m_RangeMarkerActiveState -> visual
            bool locked = (bool) m_RangeMarkersLockState.Get();


            bool active = (bool) m_DataPickerActiveState.Get();

            if ( locked )
            {
                if ( active )
                {
                    if ( !m_Chart.IsContained(m_CrossMark) )
                    {
                        m_CrossMark.TheTransform = m_Chart.TheTransform;
                        m_Chart.AddObject(m_CrossMark);
                    }
                }
                else
                {
                    m_Chart.RemoveObject(m_CrossMark);
                }
              
                Refresh();
            }
        }



        /// <summary>
        /// Fine non-fitted graphs, e.g. for range marker treatment
        /// </summary>
        /// <returns>List of ResultObject</returns>
        private ArrayList ExtractNonFittedGraphs()
        {
            // Results are compared with the calculator name "Fit" exactly, so every other
            // calculator counts as non-fitted. The order of m_DataGraphs is kept.
            ArrayList outList = new ArrayList();
            foreach(ResultObject aResult in this.m_DataGraphs)
            {
                if (aResult.CalculatorName != "Fit")
                    outList.Add(aResult);
            }
            return outList;
        }


        #endregion

        #region RangeMarker

        /// <summary>
        /// sets the description of x1,y1, dx and dy of a range marker
        /// </summary>
        private void SetRangeMarkerDescription()
        {
            try
            {
                // nDecimals is the number of decimal places used when rounding the x values in the
                // description, after they have been scaled by the nice exponent.
                int nDecimals = 3;	// decimal places

                bool bNormalize = this.m_NormalizeEntry.Value;

                // we need the order of x1, x2 by their value (not by their position)
                m_XLeft = m_RangeControl.WorldPos1.X;
                m_XRight = m_RangeControl.WorldPos2.X;
                GlobalChartDimensions globalxDims = this.m_GlobalChartDimensionEntry.Value;

                // The two range positions are put in value order, because the user may drag marker
                // 2 to the left of marker 1.
                if (m_RangeControl.WorldPos1.X > m_RangeControl.WorldPos2.X)
                {
                    double xL = m_RangeControl.WorldPos1.X;
                    m_XLeft = m_RangeControl.WorldPos2.X;
                    m_XRight = xL;
                }

                ArrayList nonFittedGraphList = ExtractNonFittedGraphs();
                bool isActive = (bool)this.m_RangeMarkerActiveState.Get();

                CommonDataStructures.IGraph firstPrimaryGraph = null;
                if (nonFittedGraphList.Count >= 1)
                {
                    ResultObject firstObject = (ResultObject)nonFittedGraphList[0];
                    firstPrimaryGraph = firstObject.Object as CommonDataStructures.IGraph;
                    // With discrete values drawn, both x positions are snapped to the nearest
                    // sample of the first non-fitted graph, so the labels show real data points.
                    if (firstPrimaryGraph != null && this.DrawDiscreteValues)
                    {
                        m_XLeft = firstPrimaryGraph.GetPhysValAt(CommonDataStructures.GraphConvert.FindNearestIndex(m_XLeft,  firstPrimaryGraph)).AxisValue;
                        m_XRight = firstPrimaryGraph.GetPhysValAt(CommonDataStructures.GraphConvert.FindNearestIndex(m_XRight, firstPrimaryGraph)).AxisValue;
                    }
                }

                // With a single graph, y1, y2 and dy are filled in. With several graphs only x1,
                // x2 and dx are shown. When the marker is inactive or there are no graphs, the
                // description is cleared.
                if ((nonFittedGraphList.Count == 1) && (isActive != false))
                {
                    if (firstPrimaryGraph == null)
                    {
                        return;
                    }

                    bool bLeftTooSmallForGraph = false;
                    bool bRightTooSmallForGraph = false;

                    //description for ranger tool
                    m_YLeft = CommonDataStructures.GraphConvert.GetIntensityByAxisIndex(m_XLeft, firstPrimaryGraph);
                    m_YRight = CommonDataStructures.GraphConvert.GetIntensityByAxisIndex(m_XRight, firstPrimaryGraph);

                    // In normalized mode the intensities are divided by the current y axis maximum
                    // before being formatted.
                    if (m_NormalizeEntry.Value)
                    {
                        m_YLeft /= base.YAxisMax;
                        m_YRight /= base.YAxisMax;
                    }

                    string strY1 = "-";
                    string strY2 = "-";
                    string strDY = "-";
                    LMSQuantity lmsquant = new LMSQuantity();
                    lmsquant.BaseUnit = firstPrimaryGraph.Unit;
                    lmsquant.UseImperialUnits = lmsquant.GetUseImperial(_SystemOfUnits.Reference);
                    if (!bLeftTooSmallForGraph)
                    {
                        lmsquant.Value = m_YLeft / m_dNorm;
                        strY1 = lmsquant.ToString();
                    }
                    if (!bRightTooSmallForGraph)
                    {
                        lmsquant.Value = m_YRight / m_dNorm;
                        strY2 = lmsquant.ToString();
                    }
                    if (!bLeftTooSmallForGraph && !bRightTooSmallForGraph)
                    {
                        // dy is the absolute difference of the two y values after division by
                        // m_dNorm, so it is never negative whichever marker is higher.
                        lmsquant.Value = Math.Abs((m_YLeft / m_dNorm) - (m_YRight / m_dNorm));
                       strDY = lmsquant.ToString();
                    } 
                    
                    this.m_strYLeft  = "y1 = " + strY1;
                    this.m_strYRight = "y2 = " + strY2;
                    this.m_strDY = "dy = " + strDY;
                    // The x values are divided by 10^exponent so they match the axis labels. For
                    // example, exponent -3 turns x1 = 0.0012 and x2 = 0.0045 into 1.2 and 4.5,
                    // with dx = 3.3.
                    int axisIndexExponent = GetNiceXAxisExponent(globalxDims, lmsquant);
                    this.XDescriptionText = String.Format("y1 = f(x1={0}) = {1}    y2 = f(x2={2}) = {3}    dx = {4}  dy = {5}",
                        Math.Round(m_XLeft / Math.Pow(10, axisIndexExponent), nDecimals),
                        strY1, 
                        Math.Round(m_XRight / Math.Pow(10, axisIndexExponent), nDecimals),
                        strY2,
                        Math.Round(Math.Abs(m_XLeft-m_XRight) / Math.Pow(10, axisIndexExponent), nDecimals),
                        strDY);
                }
                else if ((nonFittedGraphList.Count > 1) && (isActive != false))
                {
                    LMSQuantity lmsquant = new LMSQuantity();
                    lmsquant.UseImperialUnits = lmsquant.GetUseImperial(_SystemOfUnits.Reference);
                    int axisIndexExponent = GetNiceXAxisExponent(globalxDims, lmsquant);
                    this.XDescriptionText = String.Format("x1 = {0}    x2 = {1}    dx = {2}",
                        Math.Round(m_XLeft / Math.Pow(10, axisIndexExponent), nDecimals),
                        Math.Round(m_XRight / Math.Pow(10, axisIndexExponent), nDecimals),
                        Math.Round(Math.Abs(m_XLeft-m_XRight) / Math.Pow(10, axisIndexExponent), nDecimals));
                }
                else
                {
                    // With no active marker the x description is empty, so the axis shows no range
                    // text.
                    this.XDescriptionText = "";
                }
                this.TriggerRepaint();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// The exponent comes from the span of the global x range, unless the x unit forbids powers
        /// of ten, in which case it is 0 and values are shown unscaled. The dialog code uses the
        /// same exponent, so both scale x the same way.
        /// </summary>
        private static int GetNiceXAxisExponent(GlobalChartDimensions chartDims, LMSQuantity quantity )
        {
            int exponent = 0;
            if (!LMSUnits.UnitForbidsPotentials(chartDims.XUnit))
            {
                exponent = quantity.GetNiceExponent(chartDims.GlobalXMax - chartDims.GlobalXMin);
            }
            return exponent;
        }


        /// <summary>
        /// Set the value display upper chart by current mouse movement
        /// </summary>
        private bool SetCurrMousePosDesc()
        {
            // This returns false and changes nothing while the range control is shown.
            // UpdateChartViewDimensions repaints on its own in that case.
            bool bResult = false; 
            if ( !this.ChartDisplay.IsContained(m_RangeControl) )    // if the range control is not shown
            {
                // The mouse position is clamped into the chart area before it is converted to
                // world coordinates, so a cursor outside the plot maps to the nearest edge.
                Point MouseScreenPoint = GetSafeMouseCoordinates();
                PointF MouseWorldPoint = m_Chart.TheTransform.TransScreenToWorld(MouseScreenPoint);
                m_CurrX = MouseWorldPoint.X;

                ArrayList nonFittedGraphList = ExtractNonFittedGraphs();
                CommonDataStructures.IGraph nearestGraph = null;
                // find the graph nearest to MouseScreenPoint
                double minDelta = Double.MaxValue;
                // The graph whose value at the mouse's x is vertically nearest the mouse's world y
                // wins. For example, mouse y 5 against graphs at 3 and 8 picks the one at 3. Its x
                // and intensity become the cursor point.
                for (int i = 0; i < nonFittedGraphList.Count; i++)
                {
                    ResultObject resultObj = (ResultObject)nonFittedGraphList[i];
                    CommonDataStructures.IGraph graph = resultObj.Object as CommonDataStructures.IGraph;
                    if (graph != null)
                    {
                        // With discrete display the x used is the nearest sample's axis value, so
                        // the cursor jumps between data points instead of sliding.
                        double indexUsed = MouseWorldPoint.X;
                        double intensityFound = 0;
                        if (DrawDiscreteValues)
                        {
                            indexUsed = graph.GetPhysValAt(CommonDataStructures.GraphConvert.FindNearestIndex((double)MouseWorldPoint.X, graph)).AxisValue;
                        }
                        intensityFound = CommonDataStructures.GraphConvert.GetIntensityByAxisIndex(indexUsed, graph);
                        double delta = Math.Abs(MouseWorldPoint.Y - intensityFound);
                        if (delta < minDelta)
                        {
                            minDelta = delta;
                            nearestGraph = graph;
                            m_CurrX = indexUsed;
                            m_CurrY = intensityFound;
                        }
                    }
                }

                if (nearestGraph != null && nonFittedGraphList.Count == 1 && m_NormalizeEntry.Value )
                {
                    m_YLeft /= base.YAxisMax;
                }
                // find event marker
                double fMarkerCatchXMin = Math.Abs(this.m_Chart.TheTransform.TransScreenToWorld_X(MouseScreenPoint.X - 1));
                // An event marker is caught when its x falls within one pixel on either side of
                // the mouse, converted to world units and made absolute. The first match in
                // m_ExistingEvents supplies the text.
                double fMarkerCatchXMax = Math.Abs(this.m_Chart.TheTransform.TransScreenToWorld_X(MouseScreenPoint.X + 1));
                m_CurrEventMarkerTxt = "";
                foreach(EventMarker aEvent in this.m_ExistingEvents)
                {
                    if (aEvent.XPos >= fMarkerCatchXMin && aEvent.XPos <= fMarkerCatchXMax)
                    {
                        m_CurrEventMarkerTxt = aEvent.Text;
                        break;
                    }
                }
                this.TriggerRepaint();
                bResult = true;
               
            }
            return bResult;
        }

        #endregion

        #region Init
        #region resize

        /// <summary>
        /// OnResize updates the chart view dimensions
        /// </summary>
        /// <param name="e">EventArgs</param>
        protected override void OnResize(EventArgs e)
        {
            // The transform is recomputed on every resize, because it is built from m_ChartArea.
            base.OnResize (e);
            this.UpdateChartViewDimensions();
        }

        /// <summary>
        /// This maps the view window onto the chart area. The full global range is stretched to
        /// pixX pixels and shifted left by marginX, so the view minimum lands on the left edge. A
        /// scroll position is also passed to the scroll manager.
        /// </summary>
        private void UpdateChartViewDimensions()
        {
            GlobalChartDimensions globalxDims = m_GlobalChartDimensionEntry.Value;
            EAutoScalingType scaling = 
                (EAutoScalingType)m_XAutoScalingEntry.Get();
            m_XAxisMin = globalxDims.GlobalXMin;
            m_XAxisMax = globalxDims.GlobalXMax;
            // Bar mode keeps the one-unit padding on each side of the x axis that RebuildGraphs
            // gives it.
            if (m_eGraphType == EGraphAppearance.Bar)
            {
                m_XAxisMin--;
                m_XAxisMax++;
            }

            int marginX = 0;
            double pixX = m_ChartArea.Width;
            m_eZoom = EChartZoom.In;
     
            // In FixedToDefault mode the full range is shown at 1:1 and this control's own scroll
            // bar is hidden.
            if ( ( scaling & EAutoScalingType.FixedToDefault ) != 0 )
            {
                m_ScrollManager.SetRanges(globalxDims.GlobalXMin, globalxDims.GlobalXMax, globalxDims.ViewXMin, globalxDims.ViewXMax);
                // status of scroller unchanged
                if (null != m_HScroll)
                {
                    m_HScroll.Visible = false; //leave user control
                }
            }
            else
            {
                bool bApproveZoom = true;
                m_ScrollManager.SetRanges(globalxDims.GlobalXMin, globalxDims.GlobalXMax, globalxDims.ViewXMin, globalxDims.ViewXMax);
                // Zooming applies only when the view is narrower than the global range and neither
                // span nor the chart width is zero. Otherwise the transform stays 1:1 and no
                // division by zero can happen.
                if (globalxDims.ViewXMax - globalxDims.ViewXMin < globalxDims.GlobalXMax - globalxDims.GlobalXMin)
                {		
                    bApproveZoom &= ((globalxDims.ViewXMax - globalxDims.ViewXMin) * m_ChartArea.Width != 0);
                    bApproveZoom &= ((globalxDims.GlobalXMax - globalxDims.GlobalXMin) != 0);
                    if (bApproveZoom)
                    {
				        // Example: global 0..100, view 20..70 and a width of 500 pixels give pixX
				        // = 100/50 × 500 = 1000 and marginX = 20/100 × 1000 = 200, so world 20
				        // maps to the chart's left edge.
				        pixX = ((globalxDims.GlobalXMax - globalxDims.GlobalXMin) / (globalxDims.ViewXMax - globalxDims.ViewXMin)) * m_ChartArea.Width;
                        marginX = (int)(((globalxDims.ViewXMin - globalxDims.GlobalXMin) / (globalxDims.GlobalXMax - globalxDims.GlobalXMin)) * pixX);
                    }
                    m_eZoom = EChartZoom.Out;
                }	
            }
  
            // Only the x part of the transform is set here. The y origin is kept as it is.
            m_Chart.TheTransform.Origin = new PointF(m_ChartArea.Left - marginX, m_Chart.TheTransform.Origin.Y);
            m_Chart.TheTransform.EndPoint_X = new PointF(m_ChartArea.Left - marginX + (float)pixX, m_Chart.TheTransform.Origin.Y);
            if (m_RangeSelectionBar != null)
            {
                UpdateRangeSelectionControl(true);
            }
            // this calculates new vertical bounds
            bool bResult = this.SetCurrMousePosDesc(); 

            // SetCurrMousePosDesc already repaints when it runs its update, so the repaint here
            // happens only when it skipped.
            if (!bResult)
                this.TriggerRepaint();
        }
        #endregion

        #region positions Markers

        /// <summary>
        /// Adds the markers of the viewer positions to the chart
        /// </summary>
        private void RebuildPositionMarkers()
        {
            // Without a position-marker entry nothing is added. Markers already removed by
            // RebuildEventMarkers stay removed.
            if ( null == _PositionMarkers )
                return;

            // Collect the multiImages indices
            List<int> listImages = GetMultiImagesIndices();

            // Retrieve the position markers that must be displayed 
            List<PositionMarker> listPosMarker = GetPositionMarkersToShow(listImages);

            foreach (PositionMarker posMarker in listPosMarker)
            {
                string sToolTipText = "";
                sToolTipText = ResLibrary.ViewModel.LanguageService.Instance.GetLocalizedString("ID_QuantificationSingleChartObserver_ViewerPosition");
                // A marker from a single image gets its one-based image index added to its
                // tooltip. Merged markers have index -1 and get the plain label.
                sToolTipText += posMarker.MultiImageIndex == -1 ? "" : " " + (posMarker.MultiImageIndex + 1);
                EventMarker aMarker = new EventMarker(posMarker.AxisValue, sToolTipText, MarkerColor, FontChartValuesText);
                m_Chart.AddObject(aMarker);
                m_ExistingEvents.Add(aMarker);
            }
        }

        /// <summary>
        /// One index is collected per graph from its channel selector, or its data selector when
        /// there is no channel selector. The scan stops after the first index of -1, which is still
        /// added, so markers for index -1 are matched as well.
        /// </summary>
        private List<int> GetMultiImagesIndices()
        {
            List<int> listResult = new List<int>();
            foreach (ResultObject resultGraph in m_DataGraphs)
            {
                string value = "";
                if (resultGraph.SelectorMap.ContainsKey(SelectorName.Channels))
                {
                    value = (string)resultGraph.SelectorMap[SelectorName.Channels];
                }
                else if (resultGraph.SelectorMap.ContainsKey(SelectorName.Data))
                {
                    value = (string)resultGraph.SelectorMap[SelectorName.Data];
                }

                int imageIndex = CalculatorBase.GetImageFromSelectorValue(value);
                listResult.Add(imageIndex);
                if (imageIndex == -1)
                {
                    // Average or global images can contain multiple image data
                    break;
                }
            }

            return listResult;
        }

        private List<PositionMarker> GetPositionMarkersToShow(List<int> listImages)
        {
            List<PositionMarker> listResult = new List<PositionMarker>();
            // Only enabled markers whose image index is among the shown images are used. Their
            // order follows the position-marker list.
            if (null == _PositionMarkers)
                return listResult;

            // Find the position markers for those specific multi images
            IEnumerable<PositionMarker> listMarkersToShow = 
                from PositionMarker posMarker in _PositionMarkers.Reference
                where   posMarker.Enabled && 
                        listImages.Contains(posMarker.MultiImageIndex)
                select  posMarker;

            //
			// merge the ones in close X
            //
			foreach (PositionMarker currentPosMarker in listMarkersToShow)
			{
				// A marker merges into an earlier kept one when both have the same axis index or
				// lie within 2 screen pixels of each other. For example, markers at pixels 100 and
				// 102 merge, and markers at 100 and 103 do not.
				int intFound = -1;
				int currentPosInList = 0;
				while ( ( intFound == -1 ) && ( currentPosInList < listResult.Count ) )
				{
					if ( listResult[currentPosInList].AxisIndex == currentPosMarker.AxisIndex )
					{
						intFound = currentPosInList;
					}
					else
					{
						// Test int pixel representation, if equals, it's a match (this is to align trigger and position markers)
						if(m_Chart.TheTransform != null)
						{
							int posInList = (int) m_Chart.TheTransform.TransWorldToScreen_X(listResult[currentPosInList].AxisValue);
							int currentpos= (int) m_Chart.TheTransform.TransWorldToScreen_X(currentPosMarker.AxisValue);
							int intProximityAllowed = 2; //pixels
							if ( ( posInList >= currentpos - intProximityAllowed ) &&
								( posInList <= currentpos + intProximityAllowed ) )
							{
								intFound = currentPosInList;
							}
						}
					}
				    
					currentPosInList++;
				}
				// intFound has been set in the while loop above
				if ( intFound != -1 )
				{
                    // change the MultiImageIndex to -1 to keep to same color and tooltip
                    listResult[intFound].MultiImageIndex = -1;
				}
				else
				{
					// The kept marker of a merged pair gets index -1, so it shows the shared
					// colour and the plain tooltip. A marker that matches nothing is added as a
					// new entry.
					listResult.Add(currentPosMarker);
				}
			} // currentTrigger in m_Triggers

            return listResult;
        }

        /// <summary>
        /// Both coordinates are clamped to the chart area. For example, a mouse at x = -20 with the
        /// area's left at 50 becomes x = 50.
        /// </summary>
        private Point GetSafeMouseCoordinates()
        {
            Point mousePos = new Point(Math.Max(m_ChartArea.Left, Math.Min(m_ChartArea.Right, m_CurrMousePos.X)),
                                       Math.Max(m_ChartArea.Top, Math.Min(m_ChartArea.Bottom, m_CurrMousePos.Y)));
            return mousePos;
        }

        /// <summary>
        /// Get the Mouse coordinates relative the chart
        /// </summary>
        /// <returns>a world coordinate point</returns>
        private PointF GetMouseWorldCoordinates()
        {	
            Point mousePos = GetSafeMouseCoordinates();

            PointF loc = m_Chart.TheTransform.TransScreenToWorld(mousePos);
            return loc;
        }
        #endregion
        #endregion

        #region context menu
		/// <summary>
		/// The new context menu assigned to this control
		/// </summary>
		public override VelmeTro.GUI.LMSContextMenu LMSContextMenu
		{
            set
            {
                QuantificationChartContextMenu aQuantificationChartContextMenu = null;
                aQuantificationChartContextMenu = value as QuantificationChartContextMenu;
                if (aQuantificationChartContextMenu != null)
                {
                    // Handlers are detached from the old menu before the new one is assigned, so
                    // no menu keeps calling into this control. Values that are not
                    // QuantificationChartContextMenu are ignored.
                    this.ReleaseContextMenu();

				    // How to react if context menu item of this ChartView should be changed ...
					base.LMSContextMenu	= (QuantificationChartContextMenu)value;
                    QuantificationChartContextMenu aContextMenu = (QuantificationChartContextMenu)this.LMSContextMenu;
                    aContextMenu.EventLineGraphSelect += new EventHandler(QuantificationSingleChartObserver_EventLineGraphSelect);
                    aContextMenu.EventRangeMarkerSelect += new EventHandler(QuantificationSingleChartObserver_EventRangeMarkerSelect);
					aContextMenu.EventRangeMarkerZoomSelect += new EventHandler(QuantificationSingleChartObserver_EventRangeMarkerZoomSelect);
					aContextMenu.EventScalingCommand += new EventHandler(QuantificationSingleChartObserver_EventScalingCommand);
					aContextMenu.EventExportExcelCommand += new EventHandler(QuantificationSingleChartObserver_EventExportExcelCommand);
					aContextMenu.EventExportJpegCommand += new EventHandler(QuantificationSingleChartObserver_EventExportJpegCommand);
					aContextMenu.EventExportTiffCommand += new EventHandler(QuantificationSingleChartObserver_EventExportTiffCommand);
					aContextMenu.EventCopyClipboardCommand += new EventHandler(QuantificationSingleChartObserver_EventCopyClipboardCommand);
                    aContextMenu.EventNormalizeCommand += new EventHandler(QuantificationSingleChartObserver_EventNormalizeCommand);
                    aContextMenu.EventShowDataPointsCommand += new EventHandler(QuantificationSingleChartObserver_EventShowDataPointsCommand);
                    aContextMenu.EventExportToDyeDBCommand += new EventHandler(QuantificationSingleChartObserver_EventExportToDyeDBCommand);
                    aContextMenu.EventCrossMarkerSelect += new EventHandler(QuantificationSingleChartObserver_EventCrossMarkerSelect);
                    // The range-selection add and remove commands are hooked only when this
                    // control owns its scroll bar. When it is managed by a container, those
                    // selections are handled outside this control.
                    if (!m_bManagedByContainer)
					{
                        aContextMenu.EventRangeSelectionAdd += new EventHandler(QuantificationSingleChartObserver_EventRangeSelectionAdd);
                        aContextMenu.EventRangeSelectionRemove += new EventHandler(QuantificationSingleChartObserver_EventRangeSelectionRemove);
                    }
                }
            }
			get
			{
			    return base.LMSContextMenu;
			}
		}

        #region Context-Menu-Events

        /// <summary>
        /// called on two states gray (for COUNT) and FRI (for INT), only possible when MinMaxForGraph == false 
        /// Adopt the FontButton.Checked values 
        /// </summary>
        /// <param name="sender">MenuCommand</param>
        /// <param name="e">EventArgs</param>
        private void QuantificationSingleChartObserver_EventBarGraphSelect(object sender, EventArgs e)
        {
            VelmeTro.SubControls.MenuCommand menuCommand = (VelmeTro.SubControls.MenuCommand)sender;
            this.RebuildGraphs(m_DataGraphs, true);
            this.TriggerRepaint();
        }

        /// <summary>
        /// called on two states dot and line 
        /// Adopt the Button.Checked values 
        /// </summary>
        /// <param name="sender">MenuCommand</param>
        /// <param name="e">EventArgs</param>
        private void QuantificationSingleChartObserver_EventLineGraphSelect(object sender, EventArgs e)
        {
            VelmeTro.SubControls.MenuCommand button = (VelmeTro.SubControls.MenuCommand)sender;
            this.RebuildGraphs(m_DataGraphs, true);
            this.TriggerRepaint();
        }

		/// <summary>
		/// ExportExcelCommand
		/// </summary>
		private void QuantificationSingleChartObserver_EventExportExcelCommand(object sender, EventArgs e)
		{
            // The export gets the graph list of this chart, its name, the hidden selector name and
            // the current normalize state, so the exported data matches what is on screen.
            QuantificationCommandExportExcel aCommand = new QuantificationCommandExportExcel();
            aCommand.Graphs = this.m_DataGraphs;
            aCommand.Name = this.ChartName;
            aCommand.DoNotShowSelector = this.DoNotShowSelectorName;
            aCommand.NormalizeData = m_NormalizeEntry.Value;
            aCommand.Do();
		}

		/// <summary>
		/// ExportJpegCommand
		/// </summary>
		private void QuantificationSingleChartObserver_EventExportJpegCommand(object sender, EventArgs e)
		{
            // A size of zero makes ExportToImage use the control's client size plus the height of
            // the x axis.
            QuantificationCommandExportJpeg aCommand = new QuantificationCommandExportJpeg();
			// if 0 take the size of the chart control itself.
			Size szImageSize = new Size(0,0) ; 

			ExportToImage(aCommand, szImageSize); 
		}

		/// <summary>
		/// CopyClipboardCommand
		/// </summary>
		private void QuantificationSingleChartObserver_EventCopyClipboardCommand(object sender, EventArgs e)
		{
            // The clipboard command goes through the image export path, so it gets both the graph
            // data and a rendered image.
            QuantificationCommandExportExcelToClipboard aCommand = new QuantificationCommandExportExcelToClipboard();
            aCommand.Graphs = this.m_DataGraphs;
            aCommand.Name = this.ChartName;
            aCommand.DoNotShowSelector = this.DoNotShowSelectorName;
            aCommand.NormalizeData = m_NormalizeEntry.Value;
            ExportToImage(aCommand, new Size(0, 0));
		}

        /// <summary>
        /// Renders a fixed 600 by 400 bitmap in the export palette and then restores the display
        /// palette. The chart area and transform are not changed here.
        /// </summary>
        public System.Drawing.Bitmap CreateChartBitmap()
        {
            // PNG Colors in charts ...
            this.SetChartExportColors();
            Bitmap result = DrawChartBitmap(BackColor, new Size(600, 400));
            this.SetChartDisplayColors();
            return result;
        }

        /// <summary>
        /// Export temporarily takes over the chart layout. The chart area and x-axis visibility are
        /// saved, the image is drawn at the target size in the export palette, and the layout is
        /// restored before the exporter runs. An exception thrown before the restore would leave
        /// the export layout in place.
        /// </summary>
        private void ExportToImage(IQuantificationCommandExportImage Exporter, Size ImageSize)
        {
            Rectangle backupArea = new Rectangle(m_ChartArea.Location, m_ChartArea.Size);
            bool backupXAxis = DrawXAxis;
            DrawXAxis = true;

            // If size is zero, make new duplicate
	        if (ImageSize.Equals(new Size(0,0)))
	        {
				// The image gets extra height for the x axis, because DrawXAxis is forced on for
				// the export even when it is hidden on screen.
				ImageSize = this.ClientSize;
                using (Graphics g = this.CreateGraphics())
                    ImageSize.Height += (int) this.XAxisCtrl.CalculateXAxisDrawRectHeight(g);
			}
			// Resize
            using (Graphics g = this.CreateGraphics())
                m_ChartArea = CalculateOptimalChartArea(g, new Rectangle(new Point(0,0), ImageSize));
    		UpdateChartViewDimensions();
			
			// PNG Colors in charts ...
			this.SetChartExportColors();

			// The bitmap is drawn while the export area, the recomputed transform and the export
			// colours are all in effect.
			Exporter.Image = DrawChartBitmap(BackColor, ImageSize);

			// Restore
		    this.SetChartDisplayColors();
            // The chart area and axis flag are restored and the transform is recomputed before the
            // exporter's Do runs, so the on-screen chart is back in its normal state during the
            // export.
            m_ChartArea = new Rectangle(backupArea.Location, backupArea.Size);
            DrawXAxis = backupXAxis;
            UpdateChartViewDimensions();
            Exporter.Do();
 		}

		/// <summary>
		/// ExportTiffCommand
		/// </summary>
		private void QuantificationSingleChartObserver_EventExportTiffCommand(object sender, EventArgs e)
		{
			QuantificationCommandExportTiff aCommand = new QuantificationCommandExportTiff();
			// If see reamrk at QuantificationSingleChartObserver_EventExportJpegCommand()
			Size zeroPixelSize			= new Size(0,0) ;
			ExportToImage(aCommand, zeroPixelSize);
		}

		/// <summary>
		/// ScalingCommand
		/// </summary>
		private void QuantificationSingleChartObserver_EventScalingCommand(object sender, EventArgs e)
		{
			VelmeTro.SubControls.MenuCommand menuCommand = (VelmeTro.SubControls.MenuCommand)sender;

			// The dialog opens only while a context menu is attached.
			if(LMSContextMenu != null)
			{
				DoScaling(); 
			}
		}

        private void QuantificationSingleChartObserver_EventExportToDyeDBCommand(object sender, EventArgs e)
        {
			VelmeTro.SubControls.MenuCommand menuCommand = (VelmeTro.SubControls.MenuCommand)sender;

			if(LMSContextMenu != null)
			{
                // Each shown result is cast in turn, and graph keeps only the value from the last
                // one. An emission profile is added as an emission spectrum, and any other stack
                // profile as an excitation spectrum.
                Graph_StackProfile graph = null;
                foreach (ResultObject result in m_DataGraphs)
                {
                    graph = result.Object as Graph_StackProfile;
                }
                if ( graph != null )
                {
                    if ( graph.SrcDimension == EStackProfileDimIdentifier.Em )
                        Quantification.QuanificationLogic.Instance.AddROIToSpectralDB(graph, "Emission Spectrum", LMSRoutedInterfacesWrapper.DyeDBSpectrumType.Emission);
                    else 
                        Quantification.QuanificationLogic.Instance.AddROIToSpectralDB(graph, "Exct Spectrum", LMSRoutedInterfacesWrapper.DyeDBSpectrumType.Excitation);
                    graph = null;
                }
			}        
        }
        #endregion
        #region Addins user actions with ranger...
        /// <summary>
        /// RangeMarkerSelect
        /// </summary>
        private void QuantificationSingleChartObserver_EventRangeMarkerSelect(object sender, EventArgs e)
        {
            VelmeTro.SubControls.MenuCommand menuCommand = (VelmeTro.SubControls.MenuCommand)sender;

            // Unchecking the range tool removes the control. OnGraphicsObjectRemoved runs as a
            // result, and its state is also cleared and published here.
            if ( m_Chart.IsContained(m_RangeControl) )
            {
                m_Chart.RemoveObject(m_RangeControl);
                this.m_RangeMarkerActiveState.Set(false);
                SubjectManager.Update();
            }

			this.TriggerRepaint();
        }

        /// <summary>
        /// RangeMarkerZoomSelect
        /// </summary>
        private void QuantificationSingleChartObserver_EventRangeMarkerZoomSelect(object sender, EventArgs e)
        {
            VelmeTro.SubControls.MenuCommand menuCommand = (VelmeTro.SubControls.MenuCommand)sender;
            this.ZoomRangeMarker();
        }

        /// <summary>
        /// Zoom the X axis to the ranger markers positions
        /// </summary>
        private void ZoomRangeMarker()
        {
            // Zooming needs a range control in the chart. The x view is set to the markers in
            // value order, x scaling becomes False (manual), and the marker is removed and
            // deactivated.
            if (m_Chart.IsContained(m_RangeControl))
            {	// only in chart with range marker
                double x1;
                double x2;

                x1 = m_RangeControl.WorldPos1.X;
                x2 = m_RangeControl.WorldPos2.X;
                GlobalChartDimensions dim = this.m_GlobalChartDimensionEntry.Value;
                if (m_RangeControl.WorldPos1.X > m_RangeControl.WorldPos2.X)
                {
                    double fL = m_RangeControl.WorldPos1.X;
                    x1 = m_RangeControl.WorldPos2.X;
                    x2 = fL;
                }
                // The dimensions are read again right before they are changed, so the latest
                // shared values are used.
                dim = this.m_GlobalChartDimensionEntry.Value;
                dim.ViewXMin = x1;
                dim.ViewXMax = x2;
                this.m_GlobalChartDimensionEntry.Set(dim);

                this.m_XAutoScalingEntry.Set(EAutoScalingType.False);
                this.m_Chart.RemoveObject(m_RangeControl);
                this.m_RangeMarkerActiveState.Set(false);
                // need to Update Subject because this event is triggered from context menu
                SubjectManager.Update();
            }
            // update screen display
            this.TriggerRepaint();
        }

        private void QuantificationSingleChartObserver_EventRangeSelectionAdd(object sender, EventArgs e)
        {
            // A new selection is refused once the bar holds as many as the maximum entry allows.
            // For example, 3 selections with a maximum of 3 are refused. Without a maximum entry
            // the limit is 0, so none is added while a bar exists.
            bool bAdd = true;
            if (m_RangeSelectionBar != null)
            {
                int numSelections = m_RangeSelectionBar.NumberOfRangeMarkers;
                uint maxSelections = m_RangeMaxSelectionsEntry != null ? (uint)m_RangeMaxSelectionsEntry.Get() : 0;
                if (numSelections >= maxSelections)
                {
                    bAdd = false;
                }
            }
            if (bAdd)
            {
                base.AddRangeSelection(true);
            }
        }

        private void QuantificationSingleChartObserver_EventRangeSelectionRemove(object sender, EventArgs e)
        {
            // Removal goes straight to the base chart. The changed list then comes back through
            // OnRangeSelectionEventDataChanged.
            base.RemoveRangeSelection(true);
        }

        /// <summary>
        /// called when a range change has happen.
        /// </summary>
        /// <param name="pos1">position 1</param>
        /// <param name="pos2">position 2</param>
        public override void OnRangeValuesChanged(PointF pos1, PointF pos2, EMouseAction Action)
        {
            // Only the x positions are published to the shared range entry. Charts observing that
            // entry get them through their own CommonRangeData branch.
            base.OnRangeValuesChanged(pos1, pos2, Action);

            TwoValues commonPoints = new TwoValues();
            commonPoints.val1 = pos1.X;
            commonPoints.val2 = pos2.X;
            this.m_CommonRangeData.Set(commonPoints);
            m_Observer.Update();
            this.TriggerRepaint();

            // The description is rebuilt last, after the shared data and the observer have been
            // updated.
            this.SetRangeMarkerDescription();
        }

        protected override void OnRangeSelectionEventDataChanged(object sender, EventArgs e)
        {
            base.OnRangeSelectionEventDataChanged(sender, e);

            // The selection list kept by the base chart is written back to the shared entry so
            // that other observers see additions and removals.
            if (m_RangeSelectionEntry != null)
            {
                m_RangeSelectionEntry.Set(m_ListSelections);
                m_Observer.Update();
            }
        }
        /// <summary>used to set state if an specific marker and ist made visible</summary>
        /// <param name="GraphicsObject">GraphicsObject</param>
        public override void OnGraphicsObjectAdded(ChartGraphicsObjectBase GraphicsObject)
        {
            base.OnGraphicsObjectAdded(GraphicsObject);

            bool AllowRangeMarkers = (bool)m_CanDoRangeMarker.Get();
            // Adding a range control marks the range marker active. This applies whether the user
            // added it or SetRangeMarkerActiveState did.
            if (GraphicsObject is RangeControl)
            {
                m_RangeMarkerActiveState.Set(true);
                SubjectManager.Update();
            }
            // Adding a cross marker marks the data picker active through this chart's own
            // observer.
            if (GraphicsObject is CrossMarker)
            {
                this.m_DataPickerActiveState.Set(true);
                this.m_Observer.Update();
            }
        }
        /// <summary>
        /// OnGraphicsObjectRemoved()
        /// Callback called when an object is removed from the control
        /// </summary>
        /// <param name="GraphicsObject">The object that has changed</param>
        public override void OnGraphicsObjectRemoved(ChartGraphicsObjectBase GraphicsObject)
        {
            base.OnGraphicsObjectRemoved(GraphicsObject);

            bool AllowRangeMarkers = (bool)m_CanDoRangeMarker.Get();
            // Removing either tool clears its active state, which mirrors OnGraphicsObjectAdded.
            if (GraphicsObject is RangeControl)
            {
                m_RangeMarkerActiveState.Set(false);
                SubjectManager.Update();
            }
            if (GraphicsObject is CrossMarker)
            {
                this.m_DataPickerActiveState.Set(false);
                this.m_Observer.Update();
            }
        }

        private void QuantificationSingleChartObserver_EventCrossMarkerSelect(object sender, EventArgs e)
        {
            // The tool is set or removed from the menu item's checked state rather than through
            // the observer, because the observer has no entry for whether the tool is shown.
            VelmeTro.SubControls.MenuCommand menuCommand = (VelmeTro.SubControls.MenuCommand)sender;
            
            // maybe handled by observer, but observer does not get the shown state
            if ( menuCommand.Checked )
                this.SetTool(ChartControl.EChartTools.CrossMarker);
            else 
                this.RemoveTool(ChartControl.EChartTools.CrossMarker);

            this.TriggerRepaint();
        }

        /// <summary>
        /// Shows or hides the data points of the line graphs
        /// </summary>
        private void QuantificationSingleChartObserver_EventShowDataPointsCommand(object sender, EventArgs e)
        {
            VelmeTro.SubControls.MenuCommand menuCommand = (VelmeTro.SubControls.MenuCommand)sender;
            // The checked state of the menu item directly switches the data-point markers of the
            // line graphs.
            this.ShowLineGraphPoints = menuCommand.Checked;
            this.TriggerRepaint();
        }


        /// <summary>
        /// Do the True or False -as Status Selection
        /// </summary>
        protected override void DoScaling()
        {
            // Runs the scaling dialog with live preview. The x and y state before the dialog is
            // saved, the dialog's changes are applied while it is open, and on Cancel everything
            // is rolled back. Any exception is written to the console, which can leave the dialog
            // undisposed.
            try
            {
                #region get static data like numbers and orignial ranges
                LMSQuantity lmsquant = new LMSQuantity();
                GlobalChartDimensions cdims = this.m_GlobalChartDimensionEntry.Value;
                double Ymin = this.YAxisMin;
                double Ymax = this.YAxisMax;

                EAutoScalingType xScaling = (EAutoScalingType)m_XAutoScalingEntry.Get();
                EScalingType xScalingType = (EScalingType)m_XScalingType.Get();
                EScalingType yScalingType = (EScalingType)m_YScalingType.Get();
                EAutoScalingType yScalingBefore;
                // Only FixedToData is kept from the y auto-scaling type. Any other type is treated
                // as manual (False) both for the dialog and for a rollback.
                if ((EAutoScalingType.FixedToData & this.AutoScalingType) != 0)
                {
                    yScalingBefore = EAutoScalingType.FixedToData;
                }
                else
                {
                    yScalingBefore = EAutoScalingType.False;
                }
                #endregion

                IChartScalingDialog theDialog = this.ChartScalingDialogInterface.GetInstance();
                // The dialog works in units divided by 10^exponent, matching the axis labels. For
                // example, exponent -3 shows a view of 0.002..0.010 as 2..10.
                int axisIndexExponent = GetNiceXAxisExponent(cdims, lmsquant);
                double rangelimitXmin = cdims.GlobalXMin / Math.Pow(10, axisIndexExponent);
                double rangelimitXmax = cdims.GlobalXMax / Math.Pow(10, axisIndexExponent);
                double normViewXMin = cdims.ViewXMin / Math.Pow(10, axisIndexExponent);
                double normViewXMax = cdims.ViewXMax / Math.Pow(10, axisIndexExponent);
                // The live event handlers are attached only if Init succeeds. Otherwise the dialog
                // is just disposed.
                if (theDialog.Init(normViewXMin,
                                   normViewXMax,
                                   Ymin,
                                   Ymax,
                                   xScaling,
                                   yScalingBefore))
                {
                    // Fixed limits of ±1e13 are used for y, while the x limits are the global
                    // range in dialog units.
                    theDialog.SetMaximalXRange(rangelimitXmin, rangelimitXmax);
                    theDialog.SetMaximalYRange(-1e13, +1e13);
                    theDialog.EventAutoScalingState += new EventHandler(this.OnScalingDialog_AutoScalingChanged);
                    theDialog.EventMinMaxSettingsChanged += new EventHandler(this.OnScalingDialog_MinMaxChanged);
                    // Lazy live calculation stays on only while the dialog is open and is switched
                    // off on both OK and Cancel.
                    _LazyLiveCalculationEntry.Value = true;
                    theDialog.BringToFront();
                    // The dialog is centred over this control in screen coordinates.
                    theDialog.Location = PointToScreen(new Point((Width - theDialog.Width) / 2, (Height - theDialog.Height) / 2));

                    // The user flag is saved separately, because the live handlers set it to true
                    // while the dialog is open.
                    bool bOldAuto = AutoScalingChangedByUser;
                    DialogResult result = theDialog.ShowDialog();

                    if (result == DialogResult.OK)
                    {
                        m_eAutoScalingType = theDialog.YAutoScaling;
                        AutoScalingChangedByUser = true;
                        YAxisMin = theDialog.Ymin;
                        YAxisMax = theDialog.Ymax;

                        GlobalChartDimensions cdims2 = m_GlobalChartDimensionEntry.Value;
                        // Dividing by 10^-exponent multiplies back to world units. For example, 2
                        // with exponent -3 becomes 0.002.
                        cdims2.ViewXMin = theDialog.Xmin / Math.Pow(10, -axisIndexExponent);
                        cdims2.ViewXMax = theDialog.Xmax / Math.Pow(10, -axisIndexExponent);
                        this.m_GlobalChartDimensionEntry.Set(cdims2);
                        SubjectManager.Update();
                    }
                    else     //Cancel
                    {
                        // Cancel restores the y limits, the x scaling, the y type, the user flag
                        // and the view window saved before the dialog opened. Any live preview is
                        // then undone.
                        YAxisMin = Ymin;
                        YAxisMax = Ymax;
                        m_XAutoScalingEntry.Set(xScaling);
                        m_eAutoScalingType = yScalingBefore;
                        AutoScalingChangedByUser = bOldAuto;                            
                        GlobalChartDimensions cdims3 = m_GlobalChartDimensionEntry.Value;
                        cdims3.ViewXMin = cdims.ViewXMin; // reset before temporary changes
                        cdims3.ViewXMax = cdims.ViewXMax; // reset before temporary changes
                        this.m_GlobalChartDimensionEntry.Set(cdims3);
                        SubjectManager.Update();
                    }
                    // The handlers are detached, so a dialog instance that is reused does not call
                    // into this chart again.
                    theDialog.EventAutoScalingState -= new EventHandler(this.OnScalingDialog_AutoScalingChanged);
                    theDialog.EventMinMaxSettingsChanged -= new EventHandler(this.OnScalingDialog_MinMaxChanged);
                    _LazyLiveCalculationEntry.Value = false;
                    this.TriggerRepaint();
                }
                theDialog.Dispose();
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// called by a chart scaling dialog,
        /// when a enable/disable state XAutoScaling Y    changes
        /// </summary>
        /// <param name="sender">chart scaling dialog as Object</param>
        /// <param name="e">EventArgs </param>
        private void OnScalingDialog_AutoScalingChanged(object sender, EventArgs e)
        {
            LMSQuantity lmsquant = new LMSQuantity();
            IChartScalingDialog theScalingDlg = (IChartScalingDialog)sender;

            EAutoScalingType xmodePrev = (EAutoScalingType)m_XAutoScalingEntry.Get();
            GlobalChartDimensions cdims = m_GlobalChartDimensionEntry.Value;
            int axisIndexExponent = GetNiceXAxisExponent(cdims, lmsquant);
            // Choosing FixedToDefault for x resets the view to the global range and writes those
            // limits back into the dialog fields in dialog units.
            if ((theScalingDlg.XAutoScaling & EAutoScalingType.FixedToDefault) != 0)
            {
                cdims.ViewXMin = cdims.GlobalXMin;
                cdims.ViewXMax = cdims.GlobalXMax;
                theScalingDlg.Xmin = cdims.GlobalXMin / Math.Pow(10,axisIndexExponent);
                theScalingDlg.Xmax = cdims.GlobalXMax / Math.Pow(10, axisIndexExponent);
                this.m_GlobalChartDimensionEntry.Set(cdims);
            }

            // The x scaling is written to the shared entry, and the y type is copied straight into
            // the base field with the user flag set.
            m_XAutoScalingEntry.Set(theScalingDlg.XAutoScaling);

            m_eAutoScalingType = theScalingDlg.YAutoScaling;
            this.AutoScalingChangedByUser = true;
            // When y becomes FixedToData, the dialog shows the current automatic y limits.
            if ((EAutoScalingType.FixedToData & m_eAutoScalingType) != 0)
            {
                theScalingDlg.Ymin = this.m_AutoYMin;
                theScalingDlg.Ymax = this.m_AutoYMax;
            }
            SubjectManager.Update();
        }

        /// <summary>
        /// called by a chart scaling dialog,
        /// when a enable/disable state Min Y changes
        /// </summary>
        /// <param name="sender">chart scaling dialog as Object</param>
        /// <param name="e">EventArgs</param>
        private void OnScalingDialog_MinMaxChanged(object sender, EventArgs e)
        {
            LMSQuantity lmsquant = new LMSQuantity();
            IChartScalingDialog theScalingDlg = (IChartScalingDialog)sender;

            GlobalChartDimensions cdims = m_GlobalChartDimensionEntry.Value;
            int axisIndexExponent = GetNiceXAxisExponent(cdims, lmsquant);
            // The dialog's x values are converted back to world units and the y limits are applied
            // directly. The published update gives a live preview of the change.
            cdims.ViewXMin = theScalingDlg.Xmin / Math.Pow(10, -axisIndexExponent);
            cdims.ViewXMax = theScalingDlg.Xmax / Math.Pow(10, -axisIndexExponent);
            this.YAxisMin = theScalingDlg.Ymin;
            this.YAxisMax = theScalingDlg.Ymax;
            this.m_GlobalChartDimensionEntry.Set(cdims);

            SubjectManager.Update();
        }


        /// <summary>
        /// called by a chart scaling dialog,
        /// when a Axis Scaling Type changed
        /// </summary>
        /// <param name="sender">chart scaling dialog as Object</param>
        /// <param name="e">EventArgs</param>
        private void OnScalingDialog_ScalingTypeChanged(object sender, EventArgs e)
        {
            ChartScalingDialog theScalingDlg = (ChartScalingDialog)sender;
        }

        /// <summary>
        /// Called by the QuantificationAddin due to the users request of curve display design
        /// </summary>
        public EGraphAppearance GraphDataViewStyle
        {
            // The setter changes only the field. The next RebuildGraphs reads the appearance entry
            // again and replaces this value.
            set
            {
                this.m_eGraphType = value;
            }
            get
            {
                return this.m_eGraphType;
            }
        }

        /// <summary>
        /// called to normalize data
        /// </summary>
        /// <param name="sender">the command given by the core</param>
        /// <param name="e">EventArgs</param>
        private void QuantificationSingleChartObserver_EventNormalizeCommand(object sender, EventArgs e)
        {
            VelmeTro.SubControls.MenuCommand menuCommand = (VelmeTro.SubControls.MenuCommand)sender;
            // The checked state is published to the shared normalize entry. The normalize branch
            // of OnUpdateObserver then saves or restores the y scaling and rebuilds the graphs.
            m_NormalizeEntry.Set(menuCommand.Checked);
            SubjectManager.Update();
        }
        #endregion

		#endregion
    }
}
