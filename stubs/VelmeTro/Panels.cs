// Stand-in for the maker's VelmeTro.GUI panels: a control panel with caption, caption line
// and help icon, a panel with its own drawing buffer, a scrolling panel, double buffered
// panels and the charts' scroll bar.
using System;
using System.Drawing;
using System.Windows.Forms;
using GUISubject;
using SoftwarePatterns;

namespace VelmeTro.GUI
{
	/// <summary>Whether the WPF look applies, and its sizes.</summary>
	public static class RenderWPFStyle
	{
		public static bool Apply = false;
		public static int ScrollBarSmallerDimSize = 10;
	}

	/// <summary>A module panel: caption text, optional caption line, help icon top right.</summary>
	public class LMSControlPanel : Panel
	{
		private const int CaptionHeight = 30;
		private const int HelpIconSize = 18;
		private string m_HelpLink;
		private bool m_CaptionLine;
		private bool m_HelpIcon;

		public LMSControlPanel()
		{
			DoubleBuffered = true;
			ResizeRedraw = true;
		}

		/// <summary>Draws a line under the caption.</summary>
		public bool CaptionLine
		{
			get { return m_CaptionLine; }
			set { m_CaptionLine = value; Invalidate(); }
		}

		public override string Text
		{
			get { return base.Text; }
			set { base.Text = value; Invalidate(); }
		}

		/// <summary>The help page the help icon hands to the host.</summary>
		public void LinkHelp(string helpLink)
		{
			m_HelpLink = helpLink;
			Invalidate();
		}

		/// <summary>The help icon's place.</summary>
		public Rectangle HelpIconBounds
		{
			get { return new Rectangle(Width - HelpIconSize - 8, (CaptionHeight - HelpIconSize) / 2, HelpIconSize, HelpIconSize); }
		}

		/// <summary>Shows the help icon without a linked page; a click raises <see cref="HelpClicked"/>.</summary>
		public bool HelpIcon
		{
			get { return m_HelpIcon; }
			set { m_HelpIcon = value; Invalidate(); }
		}

		/// <summary>Raised when the help icon is clicked.</summary>
		public event EventHandler HelpClicked;

		/// <summary>Hands the linked help page to the host and raises <see cref="HelpClicked"/>.</summary>
		public void OnHelpIconClicked()
		{
			if (m_HelpLink != null)
			{
				GUISubjectNode.Instance.HelpID.Set(m_HelpLink);
				SubjectManager.Update();
			}
			if (HelpClicked != null)
				HelpClicked(this, EventArgs.Empty);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			using (Font font = new Font("Arial", 11, FontStyle.Bold))
			using (Brush brush = new SolidBrush(ForeColor))
				g.DrawString(Text, font, brush, 8, (CaptionHeight - font.Height) / 2);
			if (m_CaptionLine)
			{
				using (Pen pen = new Pen(ForeColor))
					g.DrawLine(pen, 8, CaptionHeight, Width - 8, CaptionHeight);
			}
			if (m_HelpLink != null || m_HelpIcon)
			{
				Rectangle r = HelpIconBounds;
				g.FillEllipse(Brushes.SteelBlue, r);
				using (Font font = new Font("Arial", 9, FontStyle.Bold))
				{
					StringFormat format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
					g.DrawString("?", font, Brushes.White, r, format);
				}
			}
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			if ((m_HelpLink != null || m_HelpIcon) && e.Button == MouseButtons.Left && HelpIconBounds.Contains(e.Location))
				OnHelpIconClicked();
		}
	}

	/// <summary>A bitmap that a control draws into and paints from.</summary>
	public class DoubleBuffer : IDisposable
	{
		private Bitmap m_Bitmap;
		private Graphics m_Graphics;

		/// <summary>Drops the drawn bitmap.</summary>
		public void ResetBuffer()
		{
			if (m_Graphics != null)
				m_Graphics.Dispose();
			if (m_Bitmap != null)
				m_Bitmap.Dispose();
			m_Graphics = null;
			m_Bitmap = null;
		}

		/// <summary>The bitmap of the given size, a new one if the size differs.</summary>
		public Bitmap GetBufferBitmap(Size size)
		{
			size = new Size(Math.Max(1, size.Width), Math.Max(1, size.Height));
			if (m_Bitmap == null || m_Bitmap.Size != size)
			{
				ResetBuffer();
				m_Bitmap = new Bitmap(size.Width, size.Height);
			}
			return m_Bitmap;
		}

		/// <summary>Graphics of the bitmap of the given size, cleared with the colour.</summary>
		public Graphics GetBufferGraphicsDevice(Color backColor, Size size)
		{
			Bitmap bitmap = GetBufferBitmap(size);
			if (m_Graphics == null)
				m_Graphics = Graphics.FromImage(bitmap);
			m_Graphics.Clear(backColor);
			return m_Graphics;
		}

		/// <summary>Paints the bitmap at x, y.</summary>
		public void PaintBuffer(Graphics grfx, int x, int y)
		{
			if (m_Bitmap != null)
				grfx.DrawImageUnscaled(m_Bitmap, x, y);
		}

		public void Dispose()
		{
			ResetBuffer();
		}
	}

	/// <summary>A panel with a drawing buffer.</summary>
	public class LMSPanel : Panel
	{
		protected DoubleBuffer m_DoubleBuffer = new DoubleBuffer();

		public LMSPanel()
			: this(false)
		{
		}

		public LMSPanel(bool doubleBuffered)
		{
			DoubleBuffered = doubleBuffered;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				m_DoubleBuffer.Dispose();
			base.Dispose(disposing);
		}

		private bool m_NoHeight;

		protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
		{
			m_NoHeight = height == 0;
			base.SetBoundsCore(x, y, width, height, specified);
		}

		/// <summary>
		/// A hidden panel set to no height is given its old height back by Mono's X11 windows, so
		/// that the height it gets when shown again is no change; a panel shown after it was set
		/// to no height lays out as resized, as it is where it keeps no height while hidden.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			if (Visible && m_NoHeight)
				OnResize(e);
		}
	}

	/// <summary>A panel that scrolls the controls added to it.</summary>
	public class LMSScrollPanel : Panel
	{
		private int m_ScrollBarWidth = SystemInformation.VerticalScrollBarWidth;

		public LMSScrollPanel()
		{
			AutoScroll = true;
		}

		public int ScrollBarWidth
		{
			get { return m_ScrollBarWidth; }
			set { m_ScrollBarWidth = value; }
		}

		public void AddControl(Control control)
		{
			Controls.Add(control);
		}
	}

	/// <summary>A double buffered panel.</summary>
	public class LMSBufferedPanel : Panel
	{
		public LMSBufferedPanel()
		{
			DoubleBuffered = true;
		}
	}

	/// <summary>A double buffered panel that lays out the controls drawn on it.</summary>
	public class LMSBufferedDrawPanel : LMSBufferedPanel { }

	/// <summary>
	/// The horizontal scroll bar of charts. It takes any range up to Int32.MaxValue and shows it
	/// on a scroll bar of a fixed resolution.
	/// </summary>
	public class LMSHScrollBar : HScrollBar
	{
		private const int Resolution = 10000;
		private int m_Minimum;
		private int m_Maximum = 100;
		private int m_Value;
		private int m_SmallChange = 1;
		private int m_LargeChange = 10;

		public LMSHScrollBar()
		{
			base.Maximum = Resolution;
			base.Scroll += OnBaseScroll;
			Apply();
		}

		public new int Minimum { get { return m_Minimum; } set { m_Minimum = value; Apply(); } }
		public new int Maximum { get { return m_Maximum; } set { m_Maximum = value; Apply(); } }
		public new int Value { get { return m_Value; } set { m_Value = value; Apply(); } }
		public new int SmallChange { get { return m_SmallChange; } set { m_SmallChange = value; Apply(); } }
		public new int LargeChange { get { return m_LargeChange; } set { m_LargeChange = value; Apply(); } }

		/// <summary>Raised when the user scrolls, with the new value in this bar's range.</summary>
		public new event ScrollEventHandler Scroll;

		private double ValueScale
		{
			get { return Resolution / Math.Max(1.0, (double)m_Maximum - m_Minimum); }
		}

		private void Apply()
		{
			base.LargeChange = Math.Max(1, Math.Min(Resolution, (int)(m_LargeChange * ValueScale)));
			base.SmallChange = Math.Max(1, Math.Min(Resolution, (int)(m_SmallChange * ValueScale)));
			base.Value = Math.Max(0, Math.Min(Resolution - base.LargeChange + 1, (int)((m_Value - (double)m_Minimum) * ValueScale)));
		}

		private void OnBaseScroll(object sender, ScrollEventArgs e)
		{
			m_Value = (int)Math.Min(m_Maximum, m_Minimum + e.NewValue / ValueScale);
			if (Scroll != null)
				Scroll(this, new ScrollEventArgs(e.Type, m_Value));
		}
	}
}
