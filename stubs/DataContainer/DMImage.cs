// Plain stand-in for the host's data container: images and collections of images under element
// IDs, the description of an image's dimensions, the frames of an image as bitmaps, and the
// experiment's input list, and the data manager that gives the image of an ID. The container may
// dispose an image while results still refer to it.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ImageProcessing;

namespace LMSDataContainerWrapper
{
	/// <summary>The dimensions an image can have.</summary>
	public enum EDimIdentifier { DimensionX, DimensionY, DimensionT, DimensionPlane }

	/// <summary>One dimension of an image and its number of samples.</summary>
	public class DimDescription
	{
		public EDimIdentifier DimID;
		public ulong Size;

		public DimDescription(EDimIdentifier dimID, ulong size)
		{
			DimID = dimID;
			Size = size;
		}
	}

	/// <summary>The dimensions of an image, X and Y first.</summary>
	public class ImageDescription
	{
		private readonly List<DimDescription> m_Dimensions;

		public ImageDescription(params DimDescription[] dimensions)
		{
			m_Dimensions = new List<DimDescription>(dimensions);
		}

		public int NumberOfDimensions
		{
			get { return m_Dimensions.Count; }
		}

		public bool HasDimension(EDimIdentifier dimID)
		{
			return m_Dimensions.Exists(d => d.DimID == dimID);
		}

		public DimDescription GetDimDescription(int index)
		{
			return m_Dimensions[index];
		}
	}

	/// <summary>An element of the data container.</summary>
	public class DMObject
	{
		/// <summary>The ID the container gave the element, 0 before it is added.</summary>
		public int ElementID { get; internal set; }
	}

	/// <summary>An image: its description and one bitmap per frame.</summary>
	public class DMImage : DMObject, IImage, IDisposable
	{
		private readonly ImageDescription m_Description;

		public DMImage(ImageDescription description, IList<Bitmap> frames)
		{
			m_Description = description;
			Frames = frames;
		}

		/// <summary>A single frame image of a bitmap, added to the data container where asked.</summary>
		public static DMImage CreateNewImage(string name, string description, Bitmap bitmap, bool addToContainer)
		{
			DMImage image = new DMImage(new ImageDescription(new DimDescription(EDimIdentifier.DimensionX, (ulong)bitmap.Width), new DimDescription(EDimIdentifier.DimensionY, (ulong)bitmap.Height)), new[] { bitmap });
			image.Name = name;
			if (addToContainer)
				DataContainerClient.Instance().GetFactory().AddElement(image);
			return image;
		}

		public string Name { get; private set; } = "";

		public IList<Bitmap> Frames { get; private set; }

		/// <summary>The X and Y extent of a frame.</summary>
		public Rectangle FrameRectangle
		{
			get { return new Rectangle(0, 0, (int)m_Description.GetDimDescription(0).Size, (int)m_Description.GetDimDescription(1).Size); }
		}

		public ImageDescription GetImageDescription()
		{
			return m_Description;
		}

		public bool IsDisposed { get; private set; }

		public void Dispose()
		{
			IsDisposed = true;
		}
	}

	/// <summary>A collection of elements.</summary>
	public class DMCollection : DMObject
	{
		public readonly List<DMObject> Elements = new List<DMObject>();
	}

	/// <summary>An entry of the experiment's input list.</summary>
	public class DCNode
	{
		public int ElementID;
		public ImageDescription ImageDescription;
	}

	/// <summary>The experiment's elements as input lists.</summary>
	public static class ExperimentManager
	{
		/// <summary>The elements of a type in a collection (in its sub collections too when recursive), or the element itself.</summary>
		public static List<DCNode> CreateInputList(int elementID, Type type, bool recursive)
		{
			List<DCNode> nodes = new List<DCNode>();
			Collect(DataContainerClient.Instance().GetFactory().GetElement(elementID), type, recursive, true, nodes);
			return nodes;
		}

		private static void Collect(DMObject element, Type type, bool recursive, bool top, List<DCNode> nodes)
		{
			if (type.IsInstanceOfType(element))
				nodes.Add(new DCNode { ElementID = element.ElementID, ImageDescription = (element as DMImage)?.GetImageDescription() });
			else if (element is DMCollection && (top || recursive))
			{
				foreach (DMObject child in ((DMCollection)element).Elements)
					Collect(child, type, recursive, false, nodes);
			}
		}
	}

	/// <summary>Holds the elements under their IDs.</summary>
	public class DMFactory
	{
		private readonly Dictionary<int, DMObject> m_Elements = new Dictionary<int, DMObject>();

		/// <summary>Adds an element and gives it the next ID.</summary>
		public int AddElement(DMObject element)
		{
			element.ElementID = m_Elements.Count == 0 ? 1 : m_Elements.Keys.Max() + 1;
			m_Elements.Add(element.ElementID, element);
			return element.ElementID;
		}

		/// <summary>The element of an ID, or null.</summary>
		public DMObject GetElement(int elementID)
		{
			DMObject element;
			return m_Elements.TryGetValue(elementID, out element) ? element : null;
		}
	}

	/// <summary>Gives the images of the data container.</summary>
	public static class DataManager
	{
		/// <summary>The image of an element ID, or null where the element is no image.</summary>
		public static DMImage RetrieveImage(int elementID)
		{
			return DataContainerClient.Instance().GetFactory().GetElement(elementID) as DMImage;
		}
	}

	/// <summary>The host's connection to its data container.</summary>
	public class DataContainerClient
	{
		private static readonly DataContainerClient s_Instance = new DataContainerClient();
		private readonly DMFactory m_Factory = new DMFactory();

		public static DataContainerClient Instance()
		{
			return s_Instance;
		}

		public DMFactory GetFactory()
		{
			return m_Factory;
		}
	}
}
