// Plain stand-in for the host viewer's decorators, which draw over a display's frame: the motion
// decorator lays its motion image over the frame; the snapshot and object tracker decorators
// draw nothing here, and no decorator takes the viewer's mouse events.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using LMSDataContainerWrapper;

namespace Viewer.Decorator
{
	/// <summary>The events of a display that a decorator takes.</summary>
	[Flags]
	public enum EDecoratorEventSet { None = 0, Internal = 1, Motion = 2, Snapshot = 4, ObjectTrackManual = 8 }

	/// <summary>Draws over the frame of the display it is made for.</summary>
	public class DecoratorBase
	{
		public DecoratorBase(ViewerDisplayImage display)
		{
		}

		/// <summary>The events the display hands on to the decorator.</summary>
		public EDecoratorEventSet EventSet { get; internal set; }

		/// <summary>Draws over the area the frame takes on the display.</summary>
		public virtual void Draw(Graphics grfx, Rectangle imageArea)
		{
		}
	}

	/// <summary>Lays the first frame of its motion image over the frame; the motion image's transparent parts leave the frame as it is.</summary>
	public class DecoratorMotion : DecoratorBase
	{
		public DecoratorMotion(ViewerDisplayImage display)
			: base(display)
		{
		}

		public DMImage MotionImage { get; set; }

		public override void Draw(Graphics grfx, Rectangle imageArea)
		{
			if (MotionImage == null || MotionImage.Frames.Count == 0)
				return;
			grfx.InterpolationMode = InterpolationMode.NearestNeighbor;
			grfx.DrawImage(MotionImage.Frames[0], imageArea);
		}
	}

	/// <summary>The decorator of a display whose snapshots are taken, which draws nothing in this stand-in.</summary>
	public class DecoratorSnapshot : DecoratorBase
	{
		public DecoratorSnapshot(ViewerDisplayImage display, string name)
			: base(display)
		{
		}
	}

	/// <summary>The object tracker's decorator, which draws nothing in this stand-in.</summary>
	public class DecoratorObjectTracker : DecoratorBase
	{
		public DecoratorObjectTracker(ViewerDisplayImage display)
			: base(display)
		{
		}
	}
}
