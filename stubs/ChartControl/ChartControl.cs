// Stand-in for the maker's ChartControl: a chart with axes, grid, graphics objects, auto scaled
// Y axis, range marker, data picker, range selections, context menu and bitmap export.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CommonDataStructures;
using CommonDataStructures.SISystem;
using VelmeTro.GUI;

namespace ChartControl
{
	/// <summary>The graphics objects of a chart and their common transform.</summary>
	public class ChartDisplay
	{
		private readonly List<ChartGraphicsObjectBase> m_Objects = new List<ChartGraphicsObjectBase>();
		private readonly LMSChartControl m_Owner;

		public ChartDisplay(LMSChartControl owner)
		{
			m_Owner = owner;
			TheTransform = new ScaleTransform();
		}

		public ScaleTransform TheTransform { get; private set; }

		public IList<ChartGraphicsObjectBase> Objects
		{
			get { return m_Objects.AsReadOnly(); }
		}

		public void AddObject(ChartGraphicsObjectBase obj)
		{
			if (obj == null || m_Objects.Contains(obj))
				return;
			obj.TheTransform = TheTransform;
			m_Objects.Add(obj);
			m_Owner.OnGraphicsObjectAdded(obj);
		}

		public void RemoveObject(ChartGraphicsObjectBase obj)
		{
			if (m_Objects.Remove(obj))
				m_Owner.OnGraphicsObjectRemoved(obj);
		}

		public bool IsContained(ChartGraphicsObjectBase obj)
		{
			return m_Objects.Contains(obj);
		}

		/// <summary>Whether an object takes part in auto scaling.</summary>
		public bool HasAutoScaleProperties()
		{
			return m_Objects.Exists(o => o.GetBounds() != null);
		}

		/// <summary>The union of the objects' bounds; false, and nothing changed, when no object has bounds.</summary>
		public bool GetAutoScaleParameters(ref double xmin, ref double xmax, ref double ymin, ref double ymax, ref double zmin, ref double zmax)
		{
			bool found = false;
			foreach (ChartGraphicsObjectBase obj in m_Objects)
			{
				XYZBounds b = obj.GetBounds();
				if (b == null)
					continue;
				xmin = found ? Math.Min(xmin, b.XBounds.Min) : b.XBounds.Min;
				xmax = found ? Math.Max(xmax, b.XBounds.Max) : b.XBounds.Max;
				ymin = found ? Math.Min(ymin, b.YBounds.Min) : b.YBounds.Min;
				ymax = found ? Math.Max(ymax, b.YBounds.Max) : b.YBounds.Max;
				zmin = found ? Math.Min(zmin, b.ZBounds.Min) : b.ZBounds.Min;
				zmax = found ? Math.Max(zmax, b.ZBounds.Max) : b.ZBounds.Max;
				found = true;
			}
			return found;
		}

		/// <summary>Takes the bounds of the objects as they are now.</summary>
		public void UpdateAutoScaleMinMaxParameters(ref double xmin, ref double xmax, ref double ymin, ref double ymax, ref double zmin, ref double zmax)
		{
			GetAutoScaleParameters(ref xmin, ref xmax, ref ymin, ref ymax, ref zmin, ref zmax);
		}
	}

	/// <summary>
	/// A chart: the chart area with grid and graphics objects, X and Y axes, chart name and
	/// description texts. Y is scaled to the objects' bounds or to set limits; X shows the world
	/// range m_XAxisMin..m_XAxisMax through a transform that owners may stretch to zoom.
	/// </summary>
	public class LMSChartControl : Control
	{
		#region Protected data
		protected ChartDisplay m_Chart;
		protected Rectangle m_ChartArea;
		protected LMSHScrollBar m_HScroll;
		protected VScrollBar m_VScroll;
		protected LMSMultipleRangeBar m_RangeSelectionBar;
		protected ArrayList m_ListSelections = new ArrayList();
		protected RangeControl m_RangeControl = new RangeControl();
		protected CrossMarker m_CrossMark = new CrossMarker();
		protected XAxis m_XAxis = new XAxis();
		protected YAxis m_YAxis = new YAxis();
		protected double m_XAxisMin;
		protected double m_XAxisMax = 1;
		protected double m_AutoXMin, m_AutoXMax = 1, m_AutoYMin, m_AutoYMax = 1, m_AutoZMin, m_AutoZMax;
		protected EAutoScalingType m_eAutoScalingType = EAutoScalingType.FixedToData;
		protected EChartZoom m_eZoom = EChartZoom.In;
		/// <summary>The owner computes the auto scaling values itself.</summary>
		protected bool m_bPreventDeterminateAutoScaleValues;
		/// <summary>A container manages scrolling and range selections of several charts.</summary>
		protected bool m_bManagedByContainer;
		#endregion

		private double m_YAxisMin;
		private double m_YAxisMax = 1;
		private LMSContextMenu m_ContextMenu;
		private bool m_bRangeDragging;
		private Point m_DragStart;
		private static readonly Bitmap s_MeasureBitmap = new Bitmap(1, 1);

		public LMSChartControl()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
			m_Chart = new ChartDisplay(this);
			m_RangeControl.TheTransform = m_Chart.TheTransform;
			m_CrossMark.TheTransform = m_Chart.TheTransform;
			FontDescText = new Font("Arial", 10);
			FontLabelText = new Font("Arial", 7);
			FontChartNameText = new Font("Arial", 20);
			FontChartValuesText = new Font("Arial", 8);
			ChartBackColor = Color.White;
			GridColor = Color.LightGray;
			ChartNameTextColor = SystemColors.Control;
			LabelTextColor = DescTextColor = AxisLineColor = TickColor = MarkerColor = Color.Black;
			DiffMarkerColor = Color.DarkRed;
			DataPointMarkerColor = Color.Green;
			DrawXAxis = true;
			SystemOfUnits = new LMSQuantityConfiguration();
		}

		#region Properties
		public ChartDisplay ChartDisplay { get { return m_Chart; } }
		public XAxis XAxisCtrl { get { return m_XAxis; } }
		public LMSHScrollBar HScroll { get { return m_HScroll; } }
		public VScrollBar VScroll { get { return m_VScroll; } }

		public Font FontDescText { get; set; }
		public Font FontLabelText { get; set; }
		public Font FontChartNameText { get; set; }
		public Font FontChartValuesText { get; set; }
		public Color ChartBackColor { get; set; }
		public Color GridColor { get; set; }
		public Color ChartNameTextColor { get; set; }
		public Color LabelTextColor { get; set; }
		public Color DescTextColor { get; set; }
		public Color AxisLineColor { get; set; }
		public Color TickColor { get; set; }
		public Color MarkerColor { get; set; }
		public Color DiffMarkerColor { get; set; }
		public Color DataPointMarkerColor { get; set; }

		/// <summary>The name drawn in the chart area.</summary>
		public string ChartName { get; set; }
		public string XUnit { get { return m_XAxis.Unit; } set { m_XAxis.Unit = value; } }
		public string YUnit { get { return m_YAxis.Unit; } set { m_YAxis.Unit = value; } }
		/// <summary>The text line under the X axis.</summary>
		public string XDescriptionText { get { return m_XAxis.DescText; } set { m_XAxis.DescText = value ?? ""; } }
		/// <summary>The text along the Y axis.</summary>
		public string YDescriptionText { get { return m_YAxis.DescText; } set { m_YAxis.DescText = value ?? ""; } }
		public LMSQuantityConfiguration SystemOfUnits { get { return m_XAxis.SystemOfUnits; } set { m_XAxis.SystemOfUnits = m_YAxis.SystemOfUnits = value; } }

		/// <summary>Dragging in the chart area sets the range marker.</summary>
		public bool ActivRanger { get; set; }
		public bool DrawXAxis { get; set; }
		public bool DrawZAxis { get; set; }
		public bool DrawDiscreteValues { get; set; }
		public bool ShowLineGraphPoints { get; set; }
		/// <summary>Whether the user has chosen the Y scaling.</summary>
		public bool AutoScalingChangedByUser { get; set; }
		/// <summary>The Y scaling type, which the chart keeps for its owner.</summary>
		public EScalingType YScaling { get; set; }
		/// <summary>The area the graphs are drawn in.</summary>
		public Rectangle ChartArea { get { return m_ChartArea; } }
		/// <summary>The X data range.</summary>
		public double XAxisMin { get { return m_XAxisMin; } }
		public double XAxisMax { get { return m_XAxisMax; } }

		/// <summary>How the Y axis is scaled: to the objects' bounds (FixedToData) or to YAxisMin..YAxisMax.</summary>
		public EAutoScalingType AutoScalingType
		{
			get { return m_eAutoScalingType; }
			set { m_eAutoScalingType = value; Invalidate(); }
		}

		/// <summary>The lower end of the Y axis as shown; setting it sets the fixed limit.</summary>
		public double YAxisMin
		{
			get { double min, max; GetYRange(out min, out max); return min; }
			set { m_YAxisMin = value; Invalidate(); }
		}

		/// <summary>The upper end of the Y axis as shown; setting it sets the fixed limit.</summary>
		public double YAxisMax
		{
			get { double min, max; GetYRange(out min, out max); return max; }
			set { m_YAxisMax = value; Invalidate(); }
		}

		/// <summary>The context menu shown on a right click.</summary>
		public virtual LMSContextMenu LMSContextMenu
		{
			get { return m_ContextMenu; }
			set { m_ContextMenu = value; }
		}
		#endregion

		#region Layout
		private void GetYRange(out double min, out double max)
		{
			bool auto = (m_eAutoScalingType & EAutoScalingType.FixedToData) != 0 && m_AutoYMin <= m_AutoYMax;
			min = auto ? m_AutoYMin : m_YAxisMin;
			max = auto ? m_AutoYMax : m_YAxisMax;
			if (max == min)
			{
				double margin = min != 0 ? Math.Abs(min) * 0.1 : 1;
				min -= margin;
				max += margin;
			}
		}

		/// <summary>Height the scroll bar and the range selection bar take at the bottom.</summary>
		private int BottomControlsHeight
		{
			get
			{
				return (m_HScroll != null ? m_HScroll.Height : 0)
					+ (m_RangeSelectionBar != null && m_RangeSelectionBar.Visible ? m_RangeSelectionBar.Height : 0);
			}
		}

		/// <summary>The chart area inside a rectangle: room for the axes, labels and texts around it.</summary>
		public Rectangle CalculateOptimalChartArea(Graphics g, Rectangle rect)
		{
			if (rect == ClientRectangle)
				rect.Height -= BottomControlsHeight;
			UpdateTransform();
			ApplyAxisStyle();
			int left = rect.Left + (int)Math.Ceiling(m_YAxis.CalculateWidth(g)) + 4;
			int top = rect.Top + (int)Math.Ceiling(g.MeasureString("0", FontLabelText).Height) + 6;
			int right = rect.Right - 14;
			int bottom = rect.Bottom - (DrawXAxis ? (int)Math.Ceiling(m_XAxis.CalculateXAxisDrawRectHeight(g)) : 4);
			return Rectangle.FromLTRB(left, top, Math.Max(right, left + 1), Math.Max(bottom, top + 1));
		}

		/// <summary>Moves the chart area; the X mapping keeps its place relative to the area.</summary>
		private void SetChartArea(Rectangle area)
		{
			ScaleTransform t = m_Chart.TheTransform;
			if (m_ChartArea.Width > 0 && t.EndPoint_X.X != t.Origin.X)
			{
				float scale = area.Width / (float)m_ChartArea.Width;
				t.Origin = new PointF(area.Left + (t.Origin.X - m_ChartArea.Left) * scale, area.Bottom);
				t.EndPoint_X = new PointF(area.Left + (t.EndPoint_X.X - m_ChartArea.Left) * scale, area.Bottom);
			}
			else
			{
				t.Origin = new PointF(area.Left, area.Bottom);
				t.EndPoint_X = new PointF(area.Right, area.Bottom);
			}
			m_ChartArea = area;
			UpdateTransform();
		}

		/// <summary>Brings the transform to the chart area, the X range and the Y scaling.</summary>
		private void UpdateTransform()
		{
			ScaleTransform t = m_Chart.TheTransform;
			double ymin, ymax;
			GetYRange(out ymin, out ymax);
			t.SetWorldCoordinates(m_XAxisMin, m_XAxisMax != m_XAxisMin ? m_XAxisMax : m_XAxisMin + 1, ymin, ymax, m_AutoZMin, m_AutoZMax);
			t.ChartArea = m_ChartArea;
			t.Origin = new PointF(t.Origin.X, m_ChartArea.Bottom);
			t.EndPoint_X = new PointF(t.EndPoint_X.X, m_ChartArea.Bottom);
			t.EndPoint_Y = new PointF(t.Origin.X, m_ChartArea.Top);
		}

		private void ApplyAxisStyle()
		{
			foreach (AxisBase axis in new AxisBase[] { m_XAxis, m_YAxis })
			{
				axis.TheTransform = m_Chart.TheTransform;
				axis.ChartArea = m_ChartArea;
				axis.FontLabelText = FontLabelText;
				axis.FontDescText = FontDescText;
				axis.LineColor = AxisLineColor;
				axis.TickColor = TickColor;
				axis.LabelTextColor = LabelTextColor;
				axis.DescTextColor = DescTextColor;
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			int bottom = ClientSize.Height;
			if (m_HScroll != null)
			{
				bottom -= m_HScroll.Height;
				m_HScroll.SetBounds(0, bottom, ClientSize.Width, m_HScroll.Height);
			}
			using (Graphics g = Graphics.FromImage(s_MeasureBitmap))
				SetChartArea(CalculateOptimalChartArea(g, ClientRectangle));
			PlaceRangeSelectionBar();
			Invalidate();
		}
		#endregion

		#region Drawing
		/// <summary>Repaints the chart.</summary>
		public void TriggerRepaint()
		{
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			DrawChart(e.Graphics, ClientRectangle, false);
		}

		/// <summary>Draws background, grid, objects, axes and texts into a rectangle.</summary>
		public virtual void DrawChart(Graphics grfx, Rectangle ChartRect, bool bDrawToImage)
		{
			Rectangle area = CalculateOptimalChartArea(grfx, ChartRect);
			if (area != m_ChartArea)
				SetChartArea(area);
			ApplyAxisStyle();
			using (SolidBrush brush = new SolidBrush(BackColor))
				grfx.FillRectangle(brush, ChartRect);
			using (SolidBrush brush = new SolidBrush(ChartBackColor))
				grfx.FillRectangle(brush, m_ChartArea);
			if (!String.IsNullOrEmpty(ChartName))
			{
				using (SolidBrush brush = new SolidBrush(ChartNameTextColor))
					grfx.DrawString(ChartName, FontChartNameText, brush, m_ChartArea.Left + 4, m_ChartArea.Top + 2);
			}
			DrawGrid(grfx);
			DrawRangeSelections(grfx);
			m_RangeControl.Color = MarkerColor;
			m_CrossMark.Color = DataPointMarkerColor;
			m_CrossMark.Font = FontChartValuesText;
			foreach (ChartGraphicsObjectBase obj in m_Chart.Objects)
			{
				LineGraph line = obj as LineGraph;
				if (line != null)
				{
					line.DrawDiscreteValues = DrawDiscreteValues;
					line.ShowDataMarker = ShowLineGraphPoints;
				}
				obj.Draw(grfx);
			}
			m_YAxis.Draw(grfx);
			if (DrawXAxis)
				m_XAxis.Draw(grfx);
		}

		private void DrawGrid(Graphics g)
		{
			ScaleTransform t = m_Chart.TheTransform;
			using (Pen pen = new Pen(GridColor))
			{
				foreach (double x in m_XAxis.CalculateTicks(t.TransScreenToWorld_X(m_ChartArea.Left), t.TransScreenToWorld_X(m_ChartArea.Right)))
				{
					float sx = t.TransWorldToScreen_X(x);
					g.DrawLine(pen, sx, m_ChartArea.Top, sx, m_ChartArea.Bottom);
				}
				foreach (double y in m_YAxis.TickValues())
				{
					float sy = t.TransWorldToScreen_Y(y);
					g.DrawLine(pen, m_ChartArea.Left, sy, m_ChartArea.Right, sy);
				}
			}
		}

		private void DrawRangeSelections(Graphics g)
		{
			ScaleTransform t = m_Chart.TheTransform;
			g.SetClip(m_ChartArea);
			using (SolidBrush brush = new SolidBrush(Color.FromArgb(30, MarkerColor)))
			{
				foreach (object o in m_ListSelections)
				{
					if (!(o is TwoValues))
						continue;
					TwoValues v = (TwoValues)o;
					float x1 = t.TransWorldToScreen_X(Math.Min(v.val1, v.val2));
					float x2 = t.TransWorldToScreen_X(Math.Max(v.val1, v.val2));
					g.FillRectangle(brush, x1, m_ChartArea.Top, x2 - x1, m_ChartArea.Height);
				}
			}
			g.ResetClip();
		}

		/// <summary>Draws the chart into a new bitmap of the given size.</summary>
		public Bitmap DrawChartBitmap(Color backColor, Size size)
		{
			Bitmap bitmap = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height));
			ScaleTransform t = m_Chart.TheTransform;
			Rectangle area = m_ChartArea;
			PointF origin = t.Origin, end = t.EndPoint_X;
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				g.Clear(backColor);
				DrawChart(g, new Rectangle(Point.Empty, size), true);
			}
			m_ChartArea = area;
			t.Origin = origin;
			t.EndPoint_X = end;
			UpdateTransform();
			return bitmap;
		}
		#endregion

		#region Graphics object hooks
		/// <summary>Called when an object was added to the chart.</summary>
		public virtual void OnGraphicsObjectAdded(ChartGraphicsObjectBase GraphicsObject)
		{
			if (!m_bPreventDeterminateAutoScaleValues)
				m_Chart.GetAutoScaleParameters(ref m_AutoXMin, ref m_AutoXMax, ref m_AutoYMin, ref m_AutoYMax, ref m_AutoZMin, ref m_AutoZMax);
			Invalidate();
		}

		/// <summary>Called when an object was removed from the chart.</summary>
		public virtual void OnGraphicsObjectRemoved(ChartGraphicsObjectBase GraphicsObject)
		{
			if (GraphicsObject == m_RangeControl)
			{
				m_RangeControl.SetWorldPos1(PointF.Empty);
				m_RangeControl.SetWorldPos2(PointF.Empty);
			}
			if (!m_bPreventDeterminateAutoScaleValues)
				m_Chart.GetAutoScaleParameters(ref m_AutoXMin, ref m_AutoXMax, ref m_AutoYMin, ref m_AutoYMax, ref m_AutoZMin, ref m_AutoZMax);
			Invalidate();
		}
		#endregion

		#region Tools
		/// <summary>Opens the scaling of the chart; owners override it with their dialog.</summary>
		protected virtual void DoScaling()
		{
		}

		/// <summary>Called when the range marker was moved by the mouse.</summary>
		public virtual void OnRangeValuesChanged(PointF pos1, PointF pos2, EMouseAction Action)
		{
			Invalidate();
		}

		/// <summary>Places the range marker at two world X positions.</summary>
		public void PositionRangeControl(PointF pos1, PointF pos2)
		{
			m_RangeControl.SetWorldPos1(pos1);
			m_RangeControl.SetWorldPos2(pos2);
			Invalidate();
		}

		public void RemoveRangeControl()
		{
			m_Chart.RemoveObject(m_RangeControl);
		}

		public void SetTool(EChartTools tool)
		{
			if (tool == EChartTools.Ranger)
				ActivRanger = true;
			else if (!m_Chart.IsContained(m_CrossMark))
			{
				m_CrossMark.WorldPos = PickData(new Point((m_ChartArea.Left + m_ChartArea.Right) / 2, (m_ChartArea.Top + m_ChartArea.Bottom) / 2));
				m_Chart.AddObject(m_CrossMark);
			}
		}

		public void RemoveTool(EChartTools tool)
		{
			if (tool == EChartTools.Ranger)
				ActivRanger = false;
			else
				m_Chart.RemoveObject(m_CrossMark);
		}

		/// <summary>The world point of the line graph point nearest to a screen point.</summary>
		private PointF PickData(Point screen)
		{
			ScaleTransform t = m_Chart.TheTransform;
			PointF best = t.TransScreenToWorld(screen);
			double bestDistance = double.MaxValue;
			foreach (ChartGraphicsObjectBase obj in m_Chart.Objects)
			{
				LineGraph line = obj as LineGraph;
				PointF[] points = line != null ? line.CalcScreenPoints() : null;
				if (points == null)
					continue;
				foreach (PointF p in points)
				{
					double distance = Math.Abs(p.X - screen.X) * 4 + Math.Abs(p.Y - screen.Y);
					if (distance < bestDistance)
					{
						bestDistance = distance;
						best = t.TransScreenToWorld(p);
					}
				}
			}
			return best;
		}
		#endregion

		#region Range selections
		/// <summary>Called when the user changed the range selections.</summary>
		protected virtual void OnRangeSelectionEventDataChanged(object sender, EventArgs e)
		{
			m_ListSelections = new ArrayList();
			for (int i = 0; i < m_RangeSelectionBar.NumberOfRangeMarkers; i++)
			{
				double x1 = 0, x2 = 0;
				m_RangeSelectionBar.GetXWorldDataRange(i, ref x1, ref x2);
				m_ListSelections.Add(new TwoValues(x1, x2));
			}
			Invalidate();
		}

		private void EnsureRangeSelectionBar()
		{
			if (m_RangeSelectionBar != null)
				return;
			m_RangeSelectionBar = new LMSMultipleRangeBar();
			m_RangeSelectionBar.Height = m_RangeSelectionBar.MinHeight;
			m_RangeSelectionBar.EventDataChanged += OnRangeSelectionEventDataChanged;
			Controls.Add(m_RangeSelectionBar);
		}

		private void PlaceRangeSelectionBar()
		{
			if (m_RangeSelectionBar == null)
				return;
			bool visible = m_RangeSelectionBar.NumberOfRangeMarkers > 0;
			if (visible != m_RangeSelectionBar.Visible)
			{
				m_RangeSelectionBar.Visible = visible;
				OnResize(EventArgs.Empty);
				return;
			}
			int top = ClientSize.Height - BottomControlsHeight;
			m_RangeSelectionBar.SetBounds(m_ChartArea.Left, top, m_ChartArea.Width, m_RangeSelectionBar.Height);
			UpdateRangeSelectionControl(false);
		}

		/// <summary>Brings the range selection bar to the X range and view of the chart.</summary>
		public void UpdateRangeSelectionControl(bool bGenerateEvent)
		{
			if (m_RangeSelectionBar == null)
				return;
			ScaleTransform t = m_Chart.TheTransform;
			m_RangeSelectionBar.Minimum = m_XAxisMin;
			m_RangeSelectionBar.Maximum = m_XAxisMax;
			m_RangeSelectionBar.MinimumVisible = t.TransScreenToWorld_X(m_ChartArea.Left);
			m_RangeSelectionBar.MaximumVisible = t.TransScreenToWorld_X(m_ChartArea.Right);
			if (bGenerateEvent)
				OnRangeSelectionEventDataChanged(m_RangeSelectionBar, EventArgs.Empty);
		}

		/// <summary>Adds a range selection in the visible part.</summary>
		public void AddRangeSelection(bool bGenerateEvent)
		{
			EnsureRangeSelectionBar();
			UpdateRangeSelectionControl(false);
			m_RangeSelectionBar.AddRangeMarker();
			PlaceRangeSelectionBar();
			if (bGenerateEvent)
				OnRangeSelectionEventDataChanged(m_RangeSelectionBar, EventArgs.Empty);
		}

		/// <summary>Removes the active (or last) range selection.</summary>
		public void RemoveRangeSelection(bool bGenerateEvent)
		{
			if (m_RangeSelectionBar == null)
				return;
			int index = m_RangeSelectionBar.ActiveControl();
			m_RangeSelectionBar.RemoveControl(index >= 0 ? index : m_RangeSelectionBar.NumberOfRangeMarkers - 1);
			PlaceRangeSelectionBar();
			if (bGenerateEvent)
				OnRangeSelectionEventDataChanged(m_RangeSelectionBar, EventArgs.Empty);
		}

		/// <summary>Shows the given range selections.</summary>
		public void PositionRangeSelections(List<double> x1, List<double> x2)
		{
			if (m_RangeSelectionBar == null && x1.Count == 0)
				return;
			EnsureRangeSelectionBar();
			m_RangeSelectionBar.RemoveAllRangeMarkers();
			for (int i = 0; i < x1.Count; i++)
				m_RangeSelectionBar.AddControl(x1[i], x2[i]);
			PlaceRangeSelectionBar();
		}
		#endregion

		#region Mouse
		private bool InChartArea(Point p)
		{
			return m_ChartArea.Contains(p);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Focus();
			if (e.Button != MouseButtons.Left || !InChartArea(e.Location))
				return;
			if (m_Chart.IsContained(m_CrossMark))
			{
				m_CrossMark.WorldPos = PickData(e.Location);
				Invalidate();
			}
			else if (ActivRanger)
			{
				m_bRangeDragging = true;
				m_DragStart = e.Location;
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (!m_bRangeDragging)
				return;
			if (!m_Chart.IsContained(m_RangeControl))
			{
				if (Math.Abs(e.X - m_DragStart.X) < 3)
					return;
				PointF start = m_Chart.TheTransform.TransScreenToWorld(m_DragStart);
				m_RangeControl.SetWorldPos1(new PointF(start.X, 0));
				m_RangeControl.SetWorldPos2(new PointF(start.X, 0));
				m_Chart.AddObject(m_RangeControl);
			}
			int x = Math.Max(m_ChartArea.Left, Math.Min(m_ChartArea.Right, e.X));
			m_RangeControl.SetWorldPos2(new PointF((float)m_Chart.TheTransform.TransScreenToWorld_X(x), 0));
			OnRangeValuesChanged(m_RangeControl.WorldPos1, m_RangeControl.WorldPos2, EMouseAction.Move);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (m_bRangeDragging)
			{
				m_bRangeDragging = false;
				if (m_Chart.IsContained(m_RangeControl))
					OnRangeValuesChanged(m_RangeControl.WorldPos1, m_RangeControl.WorldPos2, EMouseAction.Up);
			}
			else if (e.Button == MouseButtons.Right && LMSContextMenu != null)
			{
				LMSContextMenu.Show(this, e.Location);
			}
		}
		#endregion
	}
}
