using System.Collections;
using GUISubject.ViewerSubjectNodes;
using LMSRoutedInterfacesWrapper;
using SoftwarePatterns;

namespace Quantification
{
	/// <summary>The quantification settings that the host and the displays share.</summary>
	public class QuantifyEntries : SubjectNode
	{
		/// <summary>The intensity tool whose results are shown.</summary>
		public ITSubjectEntry<EQuantifyIntensityToolType> CurrentIntensityTool;

		/// <summary>The motion tool whose results are shown.</summary>
		public ITSubjectEntry<EQuantifyMotionToolType> CurrentMotionTool;

		/// <summary>The stack dimension the stack profile runs along.</summary>
		public ITSubjectEntry<EStackProfileDimIdentifier> WorkingStackDimension;

		public ChartSubjectEntries LineProfileEntries;
		public ChartSubjectEntries StackProfileEntries;
		public ChartSubjectEntries HistogramEntries;
		public ChartSubjectEntries PSFEntries;

		public QuantifyEntries(QuanificationLogic logic)
			: base("QuantifyEntries")
		{
			CurrentIntensityTool = m_Subject.CreateEntry<EQuantifyIntensityToolType>("CurrentIntensityTool", EQuantifyIntensityToolType.LineProfile);
			CurrentMotionTool = m_Subject.CreateEntry<EQuantifyMotionToolType>("CurrentMotionTool", EQuantifyMotionToolType.MotionVectorField);
			WorkingStackDimension = m_Subject.CreateEntry<EStackProfileDimIdentifier>("WorkingStackDimension", EStackProfileDimIdentifier.Time);
			LineProfileEntries = new ChartSubjectEntries("LineProfile", logic.LineProfileResults);
			StackProfileEntries = new ChartSubjectEntries("StackProfile", logic.StackProfileResults);
			HistogramEntries = new ChartSubjectEntries("Histogram", logic.HistogramResults);
			PSFEntries = new ChartSubjectEntries("PSF", logic.PSFResults);
		}
	}

	/// <summary>What the host viewer shows, which the quantification works on: the host viewer's own entries.</summary>
	public class SourceData : SubjectNode
	{
		/// <summary>The image the host viewer shows: its data container element.</summary>
		public ITSubjectEntry<int> ViewerCurrentImage;

		/// <summary>The data container element (an image or a collection of images) the host viewer shows, 0 for none.</summary>
		public ITSubjectEntry<int> ViewerInputElementID;

		/// <summary>The host viewer's position along each dimension of the image.</summary>
		public ITSubjectEntry<ulong[]> ViewerDimPositions;

		/// <summary>The channels the host viewer shows: bit n for channel n.</summary>
		public ITSubjectEntry<ulong> ViewerActiveChannelMask;

		public SourceData()
			: base("SourceData")
		{
			ViewerCurrentImage = ViewerInputElementID = ViewerSubjectNode.Instance.CurrentImageID;
			ViewerDimPositions = ViewerSubjectNode.Instance.CurrentDimPositions;
			ViewerActiveChannelMask = m_Subject.CreateEntry<ulong>("ViewerActiveChannelMask", ulong.MaxValue);
		}
	}

	/// <summary>
	/// The quantification logic as the displays see it: the settings and the results of the
	/// intensity tools, which the host hands in.
	/// </summary>
	public class QuanificationLogic
	{
		public static readonly QuanificationLogic Instance = new QuanificationLogic();

		public readonly QuantificationResultsCollection LineProfileResults = new QuantificationResultsCollection("LineProfileResults");
		public readonly QuantificationResultsCollection StackProfileResults = new QuantificationResultsCollection("StackProfileResults");
		public readonly QuantificationResultsCollection HistogramResults = new QuantificationResultsCollection("HistogramResults");
		public readonly QuantificationResultsCollection PSFResults = new QuantificationResultsCollection("PSFResults");
		/// <summary>The motion-vector field's results: an image of the motion at the host viewer's position.</summary>
		public readonly QuantificationResults MotionVectorFieldResults = new QuantificationResults(0);
		/// <summary>
		/// The object tracker's results, there from the start, before any tracking has run, and the same
		/// objects whatever comes in: result 0 is the tracked object, 3 its velocity graph, 4 the object path's picture.
		/// </summary>
		public readonly QuantificationResults TrackingResults = new QuantificationResults(0);
		public readonly SourceData SourceData = new SourceData();

		private QuanificationLogic()
		{
			QuantifyEntries = new QuantifyEntries(this);
			for (int i = 0; i < 5; i++)
				TrackingResults.Add(null, new Hashtable());
		}

		public QuantifyEntries QuantifyEntries { get; private set; }

		/// <summary>Hands a spectrum (intensity over wavelength) to the host's dye database.</summary>
		public void AddROIToSpectralDB(Graph_StackProfile graph, string name, DyeDBSpectrumType type)
		{
			double[] wavelengths = new double[graph.Count];
			double[] intensities = new double[graph.Count];
			for (uint i = 0; i < graph.Count; i++)
			{
				wavelengths[i] = graph[i].AxisValue;
				intensities[i] = graph[i].Value;
			}
			DyeDatabase.Instance.AddSpectrum(name, type, wavelengths, intensities);
		}
	}
}
