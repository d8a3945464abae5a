// Plain stand-in for the host's image processing: the frames of an image along its further
// dimensions, and a frame rendered into a bitmap with the active channels (the red, green and
// blue parts of the frame's bitmap as channels 0, 1 and 2).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using LMSDataContainerWrapper;

namespace ImageProcessing
{
	/// <summary>An image: its description and frames.</summary>
	public interface IImage
	{
		Rectangle FrameRectangle { get; }
		IList<Bitmap> Frames { get; }
		ImageDescription GetImageDescription();
	}

	/// <summary>Splits an image into its frames.</summary>
	public class FrameFilter
	{
		public IImage InputImage { get; set; }

		/// <summary>The number of frames of the two dimensions given along the others.</summary>
		public static ulong CalculateFrameCount(ImageDescription description, EDimIdentifier frameDim1, EDimIdentifier frameDim2)
		{
			ulong count = 1;
			for (int i = 0; i < description.NumberOfDimensions; i++)
			{
				DimDescription dim = description.GetDimDescription(i);
				if (dim.DimID != frameDim1 && dim.DimID != frameDim2)
					count *= dim.Size;
			}
			return count;
		}

		/// <summary>The index of the frame at the given position along each dimension of the image (X and Y and missing ones count as 0); the first further dimension runs fastest.</summary>
		public static ulong CalculateFrameIndex(ImageDescription description, ulong[] dimPositions)
		{
			ulong index = 0, stride = 1;
			for (int i = 2; i < description.NumberOfDimensions; i++)
			{
				index += (i < dimPositions.Length ? dimPositions[i] : 0) * stride;
				stride *= description.GetDimDescription(i).Size;
			}
			return index;
		}

		/// <summary>The number of frames of the input image, 0 without one.</summary>
		public ulong GetFrameCount()
		{
			if (InputImage == null)
				return 0;
			ImageDescription description = InputImage.GetImageDescription();
			return CalculateFrameCount(description, description.GetDimDescription(0).DimID, description.GetDimDescription(1).DimID);
		}

		/// <summary>The frame at a position along each dimension, as an image of its own; null without input image.</summary>
		public IImage GetFrame(ulong[] dimPositions)
		{
			return InputImage == null ? null : GetFrame(CalculateFrameIndex(InputImage.GetImageDescription(), dimPositions));
		}

		/// <summary>A frame as an image of its own; null without input image.</summary>
		public IImage GetFrame(ulong index)
		{
			if (InputImage == null)
				return null;
			ImageDescription description = InputImage.GetImageDescription();
			return new DMImage(new ImageDescription(description.GetDimDescription(0), description.GetDimDescription(1)), new[] { InputImage.Frames[(int)index] });
		}
	}

	/// <summary>Renders the first frame of its input image into a bitmap.</summary>
	public class BitmapFilter : IDisposable
	{
		/// <summary>Which channels are drawn: bit n for channel n.</summary>
		public struct ParameterSet
		{
			public ulong ChannelBitMask;
		}

		public BitmapFilter()
		{
			Parameters = new ParameterSet { ChannelBitMask = ulong.MaxValue };
		}

		public IImage InputImage { get; set; }

		public ParameterSet Parameters { get; set; }

		/// <summary>Draws the source rectangle of the frame into the destination rectangle of the bitmap.</summary>
		public void RenderBitmap(Rectangle source, Bitmap target, Rectangle destination)
		{
			ColorMatrix matrix = new ColorMatrix();
			for (int channel = 0; channel < 3; channel++)
				matrix[channel, channel] = (Parameters.ChannelBitMask >> channel & 1) != 0 ? 1 : 0;
			using (ImageAttributes attributes = new ImageAttributes())
			using (Graphics grfx = Graphics.FromImage(target))
			{
				attributes.SetColorMatrix(matrix);
				grfx.DrawImage(InputImage.Frames[0], destination, source.X, source.Y, source.Width, source.Height, GraphicsUnit.Pixel, attributes);
			}
		}

		public void Dispose()
		{
		}
	}
}
