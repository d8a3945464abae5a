// Stand-in for the host's viewer entries: the image a viewer shows, its position along the
// image's dimensions and the frame there, and the zoom of a viewer partition.
using ImageProcessing;
using LMSDataContainerWrapper;
using SoftwarePatterns;

namespace GUISubject.Viewer
{
	/// <summary>How a viewer partition shows its display.</summary>
	public enum EPartitionType { Zooming }
}

namespace GUISubject.ViewerSubjectNodes
{
	/// <summary>The entries of a viewer; <see cref="Instance"/> is the host viewer's.</summary>
	public class ViewerSubjectNode : SubjectNode
	{
		public static readonly ViewerSubjectNode Instance = new ViewerSubjectNode();

		/// <summary>The data container element the viewer shows, 0 for none.</summary>
		public ITSubjectEntry<int> CurrentImageID;

		/// <summary>The viewer's position along each dimension of the image, in the order of its description.</summary>
		public ITSubjectEntry<ulong[]> CurrentDimPositions;

		public ViewerSubjectNode()
			: base("ViewerSubjectNode")
		{
			CurrentImageID = m_Subject.CreateEntry<int>("CurrentImageID", 0);
			CurrentDimPositions = m_Subject.CreateEntry<ulong[]>("CurrentDimPositions", new ulong[0]);
		}

		/// <summary>The index of the frame at the viewer's position, 0 without an image.</summary>
		public ulong CurrentImageFrameIndex
		{
			get
			{
				DMImage image = DataManager.RetrieveImage(CurrentImageID.Value);
				return image == null ? 0 : FrameFilter.CalculateFrameIndex(image.GetImageDescription(), CurrentDimPositions.Reference);
			}
		}
	}

	/// <summary>The zoom of a viewer partition.</summary>
	public class ViewerZoomSubjectNode : SubjectNode
	{
		/// <summary>The display's size relative to the partition, 1 or more.</summary>
		public ITSubjectEntry<double> Zoom;

		public ViewerZoomSubjectNode(string name)
			: base(name)
		{
			Zoom = m_Subject.CreateEntry<double>("Zoom", 1);
		}
	}
}
