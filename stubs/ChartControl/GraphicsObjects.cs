// Stand-in for the maker's ChartControl graphics objects: the world-to-screen transform, the
// axes and what a chart draws (line, bar and demo graphs, event markers, range and cross markers).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using CommonDataStructures;
using CommonDataStructures.SISystem;

namespace ChartControl
{
	/// <summary>Whether the chart shows a part of its X range.</summary>
	public enum EChartZoom { In, Out }

	/// <summary>The tools a chart offers.</summary>
	public enum EChartTools { Ranger, CrossMarker }

	/// <summary>The mouse action that changed a range.</summary>
	public enum EMouseAction { Down, Move, Up }

	/// <summary>A minimum and a maximum.</summary>
	public struct MinMax
	{
		public float Min;
		public float Max;
	}

	/// <summary>The bounds of a graphics object in world coordinates.</summary>
	public class XYZBounds
	{
		public MinMax XBounds;
		public MinMax YBounds;
		public MinMax ZBounds;

		/// <summary>The X and Y bounds of points and a start point.</summary>
		public static XYZBounds Of(PointF[] points, PointF start)
		{
			XYZBounds bounds = new XYZBounds();
			bounds.XBounds.Min = bounds.XBounds.Max = start.X;
			bounds.YBounds.Min = bounds.YBounds.Max = start.Y;
			foreach (PointF p in points)
			{
				bounds.XBounds.Min = Math.Min(bounds.XBounds.Min, p.X);
				bounds.XBounds.Max = Math.Max(bounds.XBounds.Max, p.X);
				bounds.YBounds.Min = Math.Min(bounds.YBounds.Min, p.Y);
				bounds.YBounds.Max = Math.Max(bounds.YBounds.Max, p.Y);
			}
			return bounds;
		}
	}

	/// <summary>
	/// Maps world to screen coordinates: (m_xmin, m_ymin) lies at Origin, m_xmax at EndPoint_X and
	/// m_ymax at EndPoint_Y; the X mapping may reach beyond the chart area when zoomed.
	/// </summary>
	public class ScaleTransform
	{
		public double m_xmin;
		public double m_xmax = 1;
		public double m_ymin;
		public double m_ymax = 1;
		public PointF m_Origin;
		private PointF m_EndPointX;
		private PointF m_EndPointY;

		public PointF Origin { get { return m_Origin; } set { m_Origin = value; } }
		public PointF EndPoint_X { get { return m_EndPointX; } set { m_EndPointX = value; } }
		public PointF EndPoint_Y { get { return m_EndPointY; } set { m_EndPointY = value; } }
		public RectangleF ChartArea { get; set; }

		public void SetWorldCoordinates(double xmin, double xmax, double ymin, double ymax, double zmin, double zmax)
		{
			m_xmin = xmin;
			m_xmax = xmax;
			m_ymin = ymin;
			m_ymax = ymax;
		}

		private static double Span(double min, double max)
		{
			return max != min ? max - min : 1;
		}

		public float TransWorldToScreen_X(double x)
		{
			return (float)(m_Origin.X + (x - m_xmin) / Span(m_xmin, m_xmax) * (m_EndPointX.X - m_Origin.X));
		}

		public float TransWorldToScreen_Y(double y)
		{
			return (float)(m_Origin.Y + (y - m_ymin) / Span(m_ymin, m_ymax) * (m_EndPointY.Y - m_Origin.Y));
		}

		public double TransScreenToWorld_X(float x)
		{
			float width = m_EndPointX.X - m_Origin.X;
			return m_xmin + (width != 0 ? (x - m_Origin.X) / width : 0) * Span(m_xmin, m_xmax);
		}

		public double TransScreenToWorld_Y(float y)
		{
			float height = m_EndPointY.Y - m_Origin.Y;
			return m_ymin + (height != 0 ? (y - m_Origin.Y) / height : 0) * Span(m_ymin, m_ymax);
		}

		public PointF TransWorldToScreen(PointF p)
		{
			return new PointF(TransWorldToScreen_X(p.X), TransWorldToScreen_Y(p.Y));
		}

		public PointF[] TransWorldToScreen(PointF[] points)
		{
			return Array.ConvertAll(points, TransWorldToScreen);
		}

		public PointF TransScreenToWorld(PointF p)
		{
			return new PointF((float)TransScreenToWorld_X(p.X), (float)TransScreenToWorld_Y(p.Y));
		}

		/// <summary>As <see cref="TransWorldToScreen(PointF[])"/> with a logarithmic X axis.</summary>
		public PointF[] TransLogWorldToScreen(PointF[] points)
		{
			double lmin = Math.Log10(m_xmin), lmax = Math.Log10(m_xmax);
			return Array.ConvertAll(points, p => new PointF(
				(float)(m_Origin.X + (Math.Log10(p.X) - lmin) / Span(lmin, lmax) * (m_EndPointX.X - m_Origin.X)),
				TransWorldToScreen_Y(p.Y)));
		}

		public double TransLogScreenToWorld_X(float x)
		{
			double lmin = Math.Log10(m_xmin), lmax = Math.Log10(m_xmax);
			float width = m_EndPointX.X - m_Origin.X;
			return Math.Pow(10, lmin + (width != 0 ? (x - m_Origin.X) / width : 0) * Span(lmin, lmax));
		}
	}

	/// <summary>Something a chart draws through its transform.</summary>
	public abstract class ChartGraphicsObjectBase
	{
		protected ScaleTransform m_TheTransform;

		public ScaleTransform TheTransform
		{
			get { return m_TheTransform; }
			set { m_TheTransform = value; }
		}

		/// <summary>The world bounds for auto scaling; null for objects that take no part in it.</summary>
		public virtual XYZBounds GetBounds()
		{
			return null;
		}

		public abstract void Draw(Graphics grfx);
	}

	/// <summary>A polyline through world data points, with optional data point markers.</summary>
	public class LineGraph : ChartGraphicsObjectBase
	{
		/// <summary>Shapes of data point markers.</summary>
		public enum eDataPointMark { EmptyCircle, SolidCircle, OpenSquare, SolidSquare, OpenCross, OpenTriangle, SolidTriangle }

		protected EScalingType m_eXScaling = EScalingType.Linear;
		protected EScalingType m_eYScaling = EScalingType.Linear;
		protected int m_nCount;
		protected Color m_LineColor = Color.Black;
		protected Color m_MarkerBoundsColor = Color.Black;
		protected Color m_MarkerColor = Color.Black;
		protected float m_LineWidth = 1.0f;
		protected DashStyle m_LineStyle = DashStyle.Solid;
		protected bool m_bShowDataMarker;
		protected eDataPointMark m_DataMarker = eDataPointMark.OpenSquare;
		protected RectangleF m_ChartArea;
		protected int m_nMaxVisibleDataPoints = 40;
		protected int m_nCurrentVisiblePoints;
		protected bool m_bMarkActivePoint;
		protected int m_nActivePoint;
		protected Color m_cMarkActiveColor = Color.Black;
		protected PointF[] m_DataPoints = new PointF[0];
		protected PointF[] m_PixelDataPoints = new PointF[0];
		protected uint[] m_Pauses = new uint[0];

		public Color LineColor { get { return m_LineColor; } set { m_LineColor = value; } }
		public Color MarkerBoundsColor { get { return m_MarkerBoundsColor; } set { m_MarkerBoundsColor = value; } }
		public DashStyle LineStyle { get { return m_LineStyle; } set { m_LineStyle = value; } }
		public bool ShowDataMarker { get { return m_bShowDataMarker; } set { m_bShowDataMarker = value; } }
		public EScalingType XScaling { get { return m_eXScaling; } set { m_eXScaling = value; } }

		/// <summary>Draws the values as steps of discrete samples.</summary>
		public bool DrawDiscreteValues { get; set; }

		public bool ValidData
		{
			get { return m_DataPoints != null && m_DataPoints.Length > 0; }
		}

		/// <summary>Indices of the points after which the line is interrupted.</summary>
		public virtual uint[] Pauses
		{
			get { return m_Pauses; }
			set { m_Pauses = value ?? new uint[0]; }
		}

		public override XYZBounds GetBounds()
		{
			return ValidData ? XYZBounds.Of(m_DataPoints, m_DataPoints[0]) : null;
		}

		public virtual PointF[] CalcScreenPoints()
		{
			return m_TheTransform == null ? null : m_TheTransform.TransWorldToScreen(m_DataPoints);
		}

		public override void Draw(Graphics grfx)
		{
			if (m_TheTransform == null || !ValidData)
				return;
			m_ChartArea = m_TheTransform.ChartArea;
			m_PixelDataPoints = CalcScreenPoints();
			grfx.SetClip(m_ChartArea);
			DrawCurve(grfx, m_PixelDataPoints);
			grfx.ResetClip();
		}

		protected virtual void DrawCurve(Graphics grfx, PointF[] XYData)
		{
			using (Pen pen = new Pen(m_LineColor, m_LineWidth))
			{
				SetDashStyle(pen);
				if (XYData.Length == 1)
					DrawLine(grfx, pen, XYData[0]);
				else if (XYData.Length > 1)
					DrawLines(grfx, pen, XYData);
			}
			if (m_bShowDataMarker)
				DrawMarkers(grfx, XYData);
		}

		protected virtual void DrawMarkers(Graphics grfx, PointF[] XYData)
		{
			using (Pen pen = new Pen(m_MarkerBoundsColor))
			{
				foreach (PointF p in XYData)
					grfx.DrawRectangle(pen, p.X - 2, p.Y - 2, 4, 4);
			}
		}

		protected void SetDashStyle(Pen pen)
		{
			pen.DashStyle = m_LineStyle;
		}

		/// <summary>Draws a single point as a short horizontal line.</summary>
		protected void DrawLine(Graphics grfx, Pen pen, PointF point)
		{
			grfx.DrawLine(pen, point.X - 2, point.Y, point.X + 2, point.Y);
		}

		/// <summary>Draws the points as a polyline, or as steps when drawing discrete values.</summary>
		protected void DrawLines(Graphics grfx, Pen pen, PointF[] points)
		{
			if (!DrawDiscreteValues)
			{
				grfx.DrawLines(pen, points);
				return;
			}
			for (int i = 0; i + 1 < points.Length; i++)
			{
				grfx.DrawLine(pen, points[i].X, points[i].Y, points[i + 1].X, points[i].Y);
				grfx.DrawLine(pen, points[i + 1].X, points[i].Y, points[i + 1].X, points[i + 1].Y);
			}
		}
	}

	/// <summary>A line graph of a computed test curve at a Z value.</summary>
	public class XYZLineGraph : LineGraph
	{
		public XYZLineGraph(int count)
		{
			m_nCount = count;
		}

		public double ZValue { get; set; }

		/// <summary>Computes a damped sine shifted by the Z value.</summary>
		public void PrivateCalcGraph()
		{
			m_DataPoints = new PointF[m_nCount];
			for (int i = 0; i < m_nCount; i++)
				m_DataPoints[i] = new PointF(i, (float)(ZValue / 10 + Math.Sin(i / 8.0) * Math.Exp(-i / 50.0)));
		}
	}

	/// <summary>Bars from zero to each world data point.</summary>
	public class BarGraph : ChartGraphicsObjectBase
	{
		public PointF[] XYWorldData { get; set; }
		public Color BarColor { get; set; } = Color.SteelBlue;

		public override XYZBounds GetBounds()
		{
			return XYWorldData == null || XYWorldData.Length == 0 ? null : XYZBounds.Of(XYWorldData, new PointF(XYWorldData[0].X, 0));
		}

		public override void Draw(Graphics grfx)
		{
			if (m_TheTransform == null || XYWorldData == null || XYWorldData.Length == 0)
				return;
			float step = XYWorldData.Length > 1 ? Math.Abs(m_TheTransform.TransWorldToScreen_X(XYWorldData[1].X) - m_TheTransform.TransWorldToScreen_X(XYWorldData[0].X)) : 10;
			float width = Math.Max(1, step * 0.8f);
			float zero = m_TheTransform.TransWorldToScreen_Y(Math.Max(m_TheTransform.m_ymin, Math.Min(0, m_TheTransform.m_ymax)));
			grfx.SetClip(m_TheTransform.ChartArea);
			using (SolidBrush brush = new SolidBrush(BarColor))
			{
				foreach (PointF p in XYWorldData)
				{
					PointF s = m_TheTransform.TransWorldToScreen(p);
					grfx.FillRectangle(brush, s.X - width / 2, Math.Min(s.Y, zero), width, Math.Abs(zero - s.Y));
				}
			}
			grfx.ResetClip();
		}
	}

	/// <summary>A vertical line at an X position with a text, such as an acquisition event.</summary>
	public class EventMarker : ChartGraphicsObjectBase
	{
		private readonly Color m_Color;
		private readonly Font m_Font;

		public EventMarker(double xPos, string text, Color color, Font font)
		{
			XPos = xPos;
			Text = text;
			m_Color = color;
			m_Font = font;
		}

		public double XPos { get; private set; }
		public string Text { get; private set; }

		public override void Draw(Graphics grfx)
		{
			if (m_TheTransform == null)
				return;
			RectangleF area = m_TheTransform.ChartArea;
			float x = m_TheTransform.TransWorldToScreen_X(XPos);
			if (x < area.Left || x > area.Right)
				return;
			using (Pen pen = new Pen(m_Color) { DashStyle = DashStyle.Dash })
				grfx.DrawLine(pen, x, area.Top, x, area.Bottom);
			using (SolidBrush brush = new SolidBrush(m_Color))
				grfx.DrawString(Text, m_Font, brush, x + 2, area.Top + 2);
		}
	}

	/// <summary>Two vertical lines that mark a range of X.</summary>
	public class RangeControl : ChartGraphicsObjectBase
	{
		public PointF WorldPos1 { get; private set; }
		public PointF WorldPos2 { get; private set; }
		public Color Color { get; set; } = Color.Black;

		public void SetWorldPos1(PointF pos) { WorldPos1 = pos; }
		public void SetWorldPos2(PointF pos) { WorldPos2 = pos; }

		/// <summary>Screen position of the first line.</summary>
		public PointF Pos1 { get { return ToScreen(WorldPos1); } }
		/// <summary>Screen position of the second line.</summary>
		public PointF Pos2 { get { return ToScreen(WorldPos2); } }

		private PointF ToScreen(PointF world)
		{
			return m_TheTransform == null ? PointF.Empty : new PointF(m_TheTransform.TransWorldToScreen_X(world.X), m_TheTransform.ChartArea.Bottom);
		}

		public override void Draw(Graphics grfx)
		{
			if (m_TheTransform == null)
				return;
			RectangleF area = m_TheTransform.ChartArea;
			float x1 = Pos1.X, x2 = Pos2.X;
			grfx.SetClip(area);
			using (SolidBrush brush = new SolidBrush(Color.FromArgb(40, Color)))
				grfx.FillRectangle(brush, Math.Min(x1, x2), area.Top, Math.Abs(x2 - x1), area.Height);
			using (Pen pen = new Pen(Color))
			{
				grfx.DrawLine(pen, x1, area.Top, x1, area.Bottom);
				grfx.DrawLine(pen, x2, area.Top, x2, area.Bottom);
			}
			grfx.ResetClip();
		}
	}

	/// <summary>The data picker: a cross at a picked data point with its values.</summary>
	public class CrossMarker : ChartGraphicsObjectBase
	{
		public PointF WorldPos { get; set; }
		public Color Color { get; set; } = Color.Green;
		public Font Font { get; set; } = SystemFonts.DefaultFont;

		public override void Draw(Graphics grfx)
		{
			if (m_TheTransform == null)
				return;
			RectangleF area = m_TheTransform.ChartArea;
			PointF p = m_TheTransform.TransWorldToScreen(WorldPos);
			grfx.SetClip(area);
			using (Pen pen = new Pen(Color))
			{
				grfx.DrawLine(pen, p.X, area.Top, p.X, area.Bottom);
				grfx.DrawLine(pen, area.Left, p.Y, area.Right, p.Y);
				grfx.DrawEllipse(pen, p.X - 4, p.Y - 4, 8, 8);
			}
			using (SolidBrush brush = new SolidBrush(Color))
				grfx.DrawString(String.Format(CultureInfo.InvariantCulture, "{0:G5}; {1:G5}", WorldPos.X, WorldPos.Y), Font, brush, p.X + 4, p.Y + 4);
			grfx.ResetClip();
		}
	}

	/// <summary>Common parts of the X and Y axes: nice ticks and the SI prefix of their labels.</summary>
	public abstract class AxisBase
	{
		public string Unit = "";
		public string DescText = "";
		public bool DrawMinorTicks;
		public bool ShowNiceTicks = true;
		public ScaleTransform TheTransform;
		public RectangleF ChartArea;
		public LMSQuantityConfiguration SystemOfUnits = new LMSQuantityConfiguration();
		public Font FontLabelText = new Font("Arial", 7);
		public Font FontDescText = new Font("Arial", 10);
		public Color LineColor = Color.Black;
		public Color TickColor = Color.Black;
		public Color LabelTextColor = Color.Black;
		public Color DescTextColor = Color.Black;
		protected const int TickLength = 5;

		/// <summary>Ticks at multiples of 1, 2 or 5 times a power of ten between min and max.</summary>
		public List<double> CalculateTicks(double min, double max)
		{
			List<double> ticks = new List<double>();
			if (max < min) { double t = min; min = max; max = t; }
			double span = max - min;
			if (span <= 0 || double.IsNaN(span) || double.IsInfinity(span))
				return ticks;
			double step = span / 10;
			if (ShowNiceTicks)
			{
				double magnitude = Math.Pow(10, Math.Floor(Math.Log10(span / 6)));
				step = magnitude;
				foreach (double factor in new[] { 1.0, 2.0, 5.0, 10.0 })
				{
					step = factor * magnitude;
					if (span / step <= 8)
						break;
				}
			}
			for (double v = Math.Ceiling(min / step - 1e-9) * step; v <= max + step * 1e-9; v += step)
				ticks.Add(Math.Abs(v) < step * 1e-9 ? 0 : v);
			return ticks;
		}

		/// <summary>The exponent (a multiple of 3) the labels are divided by, 0 for units without prefixes.</summary>
		public int LabelExponent(double range)
		{
			return LMSUnits.UnitForbidsPotentials(Unit) ? 0 : new LMSQuantity().GetNiceExponent(range);
		}

		/// <summary>The unit with the SI prefix of an exponent, in brackets.</summary>
		public string UnitText(int exponent)
		{
			const string prefixes = "pnµm kMGT";
			int index = Math.Max(0, Math.Min(prefixes.Length - 1, exponent / 3 + 4));
			string prefix = exponent == 0 ? "" : prefixes[index].ToString();
			return String.IsNullOrEmpty(Unit) ? "" : "[" + prefix + Unit + "]";
		}

		protected static string Label(double value)
		{
			return value.ToString("G4", CultureInfo.InvariantCulture);
		}
	}

	/// <summary>The X axis: line, ticks, labels and unit under the chart area, and a description line.</summary>
	public class XAxis : AxisBase
	{
		/// <summary>Where the axis was drawn last.</summary>
		public Rectangle DrawAxisRect;

		public float CalculateXAxisDrawRectHeight(Graphics g)
		{
			return TickLength + 2 + g.MeasureString("0", FontLabelText).Height + 2 + g.MeasureString("Ag", FontDescText).Height + 2;
		}

		public void Draw(Graphics g)
		{
			if (TheTransform == null)
				return;
			float height = CalculateXAxisDrawRectHeight(g);
			DrawAxisRect = Rectangle.Round(new RectangleF(ChartArea.Left, ChartArea.Bottom, ChartArea.Width, height));
			double min = TheTransform.TransScreenToWorld_X(ChartArea.Left);
			double max = TheTransform.TransScreenToWorld_X(ChartArea.Right);
			int exponent = LabelExponent(TheTransform.m_xmax - TheTransform.m_xmin);
			float labelTop = ChartArea.Bottom + TickLength + 2;
			using (Pen line = new Pen(LineColor))
			using (Pen tick = new Pen(TickColor))
			using (SolidBrush label = new SolidBrush(LabelTextColor))
			using (SolidBrush desc = new SolidBrush(DescTextColor))
			{
				g.DrawLine(line, ChartArea.Left, ChartArea.Bottom, ChartArea.Right, ChartArea.Bottom);
				List<double> ticks = CalculateTicks(min, max);
				foreach (double v in ticks)
				{
					float x = TheTransform.TransWorldToScreen_X(v);
					g.DrawLine(tick, x, ChartArea.Bottom, x, ChartArea.Bottom + TickLength);
					string text = Label(v / Math.Pow(10, exponent));
					float w = g.MeasureString(text, FontLabelText).Width;
					g.DrawString(text, FontLabelText, label, x - w / 2, labelTop);
				}
				if (DrawMinorTicks && ticks.Count > 1)
				{
					double minor = (ticks[1] - ticks[0]) / 5;
					for (double v = ticks[0] - 4 * minor; v <= max; v += minor)
					{
						float x = TheTransform.TransWorldToScreen_X(v);
						if (x >= ChartArea.Left && x <= ChartArea.Right)
							g.DrawLine(tick, x, ChartArea.Bottom, x, ChartArea.Bottom + TickLength / 2);
					}
				}
				string unit = UnitText(exponent);
				float unitWidth = g.MeasureString(unit, FontLabelText).Width;
				float descTop = labelTop + g.MeasureString("0", FontLabelText).Height + 2;
				g.DrawString(unit, FontLabelText, label, ChartArea.Right - unitWidth, descTop);
				g.DrawString(DescText, FontDescText, desc, ChartArea.Left, descTop);
			}
		}
	}

	/// <summary>The Y axis: line, ticks, labels, unit and description left of the chart area.</summary>
	public class YAxis : AxisBase
	{
		/// <summary>Labels show the values divided by the axis maximum.</summary>
		public bool Normalize;

		private double Divisor(out int exponent)
		{
			double range = Math.Max(Math.Abs(TheTransform.m_ymin), Math.Abs(TheTransform.m_ymax));
			exponent = Normalize ? 0 : LabelExponent(range);
			return Normalize ? (TheTransform.m_ymax != 0 ? TheTransform.m_ymax : 1) : Math.Pow(10, exponent);
		}

		/// <summary>The world values of the ticks: nice values of the labels.</summary>
		public IEnumerable<double> TickValues()
		{
			int exponent;
			double divisor = Divisor(out exponent);
			return CalculateTicks(TheTransform.m_ymin / divisor, TheTransform.m_ymax / divisor).Select(v => v * divisor);
		}

		/// <summary>The width the labels and the description need.</summary>
		public float CalculateWidth(Graphics g)
		{
			if (TheTransform == null)
				return 40;
			int exponent;
			double divisor = Divisor(out exponent);
			// At least four digits wide, so that charts stacked over a common X axis line up.
			float width = Math.Max(g.MeasureString(UnitText(exponent), FontLabelText).Width / 2, g.MeasureString("-8888", FontLabelText).Width);
			foreach (double v in CalculateTicks(TheTransform.m_ymin / divisor, TheTransform.m_ymax / divisor))
				width = Math.Max(width, g.MeasureString(Label(v), FontLabelText).Width);
			return width + TickLength + 4 + g.MeasureString("Ag", FontDescText).Height;
		}

		public void Draw(Graphics g)
		{
			if (TheTransform == null)
				return;
			int exponent;
			double divisor = Divisor(out exponent);
			using (Pen line = new Pen(LineColor))
			using (Pen tick = new Pen(TickColor))
			using (SolidBrush label = new SolidBrush(LabelTextColor))
			using (SolidBrush desc = new SolidBrush(DescTextColor))
			{
				g.DrawLine(line, ChartArea.Left, ChartArea.Top, ChartArea.Left, ChartArea.Bottom);
				foreach (double v in CalculateTicks(TheTransform.m_ymin / divisor, TheTransform.m_ymax / divisor))
				{
					float y = TheTransform.TransWorldToScreen_Y(v * divisor);
					g.DrawLine(tick, ChartArea.Left - TickLength, y, ChartArea.Left, y);
					string text = Label(v);
					SizeF size = g.MeasureString(text, FontLabelText);
					g.DrawString(text, FontLabelText, label, ChartArea.Left - TickLength - 2 - size.Width, y - size.Height / 2);
				}
				string unit = Normalize ? "" : UnitText(exponent);
				SizeF unitSize = g.MeasureString(unit, FontLabelText);
				g.DrawString(unit, FontLabelText, label, Math.Max(0, ChartArea.Left - unitSize.Width / 2), ChartArea.Top - unitSize.Height - 2);
				if (!String.IsNullOrEmpty(DescText))
				{
					GraphicsState state = g.Save();
					SizeF size = g.MeasureString(DescText, FontDescText);
					g.TranslateTransform(0, ChartArea.Top + ChartArea.Height / 2 + size.Width / 2);
					g.RotateTransform(-90);
					g.DrawString(DescText, FontDescText, desc, 0, 0);
					g.Restore(state);
				}
			}
		}
	}
}
