// Plain stand-in for the host's image viewer, a renderer that is not rebuilt here: a display that
// shows the frame it is given through a colour table with the decorators registered on it drawn
// over the frame, its snapshot, and a partition that holds a display with a margin and zooms it
// with the mouse wheel.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using CommonDataStructures;
using CommonDataStructures.LUTs;
using GUISubject.ViewerSubjectNodes;
using ImageProcessing;
using Viewer.Decorator;

namespace Viewer
{
	/// <summary>How a display is shown.</summary>
	[Flags]
	public enum EDisplayFlags { None = 0, SmallView = 1 }

	/// <summary>Shows the first frame of its input image, as large as fits, and its decorators over it.</summary>
	public class ViewerDisplayImage : Control
	{
		private readonly LMSBitArray m_ActiveChannels;
		private LUT m_ExternalLUT;
		/// <summary>The frame through the colour table, made at the first paint after a new frame or table.</summary>
		private Bitmap m_Shown;

		/// <summary>A display of the given channels (the red, green and blue parts of a frame as channels 0, 1 and 2), decoratable where asked; every display is drawn alike whatever its flags.</summary>
		public ViewerDisplayImage(LMSBitArray activeChannels, EDisplayFlags flags, bool decoratable)
		{
			m_ActiveChannels = activeChannels;
			if (decoratable)
				DecoratableImpl = new DecoratableImpl();
			BackColor = Color.Black;
			DoubleBuffered = true;
			ResizeRedraw = true;
			MouseEnter += delegate { Focus(); };
		}

		/// <summary>The colour table the brightest active channel goes through; without one the frame is drawn as it is.</summary>
		public LUT ExternalLUT
		{
			get { return m_ExternalLUT; }
			set { m_ExternalLUT = value; DropShown(); }
		}

		/// <summary>The decorators; null for a display that is not decoratable.</summary>
		public DecoratableImpl DecoratableImpl { get; private set; }

		public IImage InputImage { get; private set; }

		public void SetInputImage(IImage image, bool invalidate)
		{
			InputImage = image;
			DropShown();
			if (invalidate)
				Invalidate();
		}

		/// <summary>A picture of what the display shows.</summary>
		public Bitmap Snapshot()
		{
			Bitmap snapshot = new Bitmap(Math.Max(Width, 1), Math.Max(Height, 1));
			using (Graphics grfx = Graphics.FromImage(snapshot))
				Draw(grfx);
			return snapshot;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Draw(e.Graphics);
		}

		private void Draw(Graphics grfx)
		{
			grfx.Clear(BackColor);
			if (InputImage == null || InputImage.Frames.Count == 0)
				return;
			Bitmap frame = InputImage.Frames[0];
			float scale = Math.Min((float)Width / frame.Width, (float)Height / frame.Height);
			Size size = new Size((int)(frame.Width * scale), (int)(frame.Height * scale));
			Rectangle imageArea = new Rectangle(new Point((Width - size.Width) / 2, (Height - size.Height) / 2), size);
			grfx.InterpolationMode = InterpolationMode.NearestNeighbor;
			grfx.PixelOffsetMode = PixelOffsetMode.Half;
			if (m_Shown == null)
				m_Shown = ApplyLUT(frame);
			grfx.DrawImage(m_Shown, imageArea);
			if (DecoratableImpl != null)
			{
				foreach (DecoratorBase decorator in DecoratableImpl.EventProxy.Decorators)
					decorator.Draw(grfx, imageArea);
			}
		}

		private void DropShown()
		{
			if (m_Shown != null)
				m_Shown.Dispose();
			m_Shown = null;
		}

		private Bitmap ApplyLUT(Bitmap frame)
		{
			Bitmap shown = new Bitmap(frame);
			if (ExternalLUT == null)
				return shown;
			for (int y = 0; y < shown.Height; y++)
			{
				for (int x = 0; x < shown.Width; x++)
				{
					Color color = shown.GetPixel(x, y);
					int[] channels = { color.R, color.G, color.B };
					int value = 0;
					for (int channel = 0; channel < channels.Length && channel < m_ActiveChannels.Count; channel++)
					{
						if (m_ActiveChannels[channel])
							value = Math.Max(value, channels[channel]);
					}
					shown.SetPixel(x, y, ExternalLUT[value]);
				}
			}
			return shown;
		}
	}

	/// <summary>The decoratable part of a display.</summary>
	public class DecoratableImpl
	{
		public readonly DecoratorEventProxy EventProxy = new DecoratorEventProxy();
	}

	/// <summary>Keeps the decorators of a display with the events they take, in the order they are drawn.</summary>
	public class DecoratorEventProxy
	{
		private readonly List<DecoratorBase> m_Decorators = new List<DecoratorBase>();

		public IList<DecoratorBase> Decorators
		{
			get { return m_Decorators.AsReadOnly(); }
		}

		public void RegisterDecoratorWithEventSet(DecoratorBase decorator, EDecoratorEventSet eventSet)
		{
			decorator.EventSet = eventSet;
			m_Decorators.Add(decorator);
		}
	}

	/// <summary>Holds a display inside a margin; the mouse wheel over the display zooms it, and the partition scrolls.</summary>
	public class ViewerPartitionZoom : Panel
	{
		private readonly ViewerDisplayImage m_Display;
		private readonly ViewerZoomSubjectNode m_ZoomNode;
		private int m_PartitionMargin;

		/// <summary>A partition of a display with its zoom entries; every type zooms, and the viewer entries are not used by this stand-in.</summary>
		public ViewerPartitionZoom(ViewerDisplayImage display, GUISubject.Viewer.EPartitionType partitionType, ViewerSubjectNode viewerNode, ViewerZoomSubjectNode zoomNode)
		{
			m_Display = display;
			m_ZoomNode = zoomNode;
			AutoScroll = true;
			Controls.Add(display);
			display.MouseWheel += OnDisplayMouseWheel;
		}

		/// <summary>The space around the display, in pixels.</summary>
		public int PartitionMargin
		{
			get { return m_PartitionMargin; }
			set { m_PartitionMargin = value; LayoutDisplay(); }
		}

		protected override void OnResize(EventArgs eventargs)
		{
			base.OnResize(eventargs);
			LayoutDisplay();
		}

		private void OnDisplayMouseWheel(object sender, MouseEventArgs e)
		{
			m_ZoomNode.Zoom.Set(Math.Max(1, m_ZoomNode.Zoom.Value * (e.Delta > 0 ? 1.25 : 0.8)));
			LayoutDisplay();
		}

		/// <summary>The display fills the partition inside the margin, times the zoom.</summary>
		private void LayoutDisplay()
		{
			double zoom = m_ZoomNode.Zoom.Value;
			AutoScrollMargin = new Size(m_PartitionMargin, m_PartitionMargin);
			m_Display.Bounds = new Rectangle(
				m_PartitionMargin + AutoScrollPosition.X, m_PartitionMargin + AutoScrollPosition.Y,
				Math.Max((int)((Width - 2 * m_PartitionMargin) * zoom), 1), Math.Max((int)((Height - 2 * m_PartitionMargin) * zoom), 1));
		}
	}
}
