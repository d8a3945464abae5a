// Stand-in for the maker's VelmeTro.GUI panels: a control panel with caption, caption line
// and help icon, a scrolling panel and a double buffered panel.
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

		/// <summary>Hands the linked help page to the host.</summary>
		public void OnHelpIconClicked()
		{
			GUISubjectNode.Instance.HelpID.Set(m_HelpLink);
			SubjectManager.Update();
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
			if (m_HelpLink != null)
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
			if (m_HelpLink != null && e.Button == MouseButtons.Left && HelpIconBounds.Contains(e.Location))
				OnHelpIconClicked();
		}
	}

	/// <summary>The other spelling of <see cref="LMSControlPanel"/>.</summary>
	public class RALVONOControlPanel : LMSControlPanel { }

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
}
