using LMSRoutedInterfacesWrapper;
using SoftwarePatterns;

namespace Quantification
{
	/// <summary>The quantification settings that the host and the displays share.</summary>
	public class QuantifyEntries : SubjectNode
	{
		/// <summary>The intensity tool whose results are shown.</summary>
		public ITSubjectEntry<EQuantifyIntensityToolType> CurrentIntensityTool;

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
			WorkingStackDimension = m_Subject.CreateEntry<EStackProfileDimIdentifier>("WorkingStackDimension", EStackProfileDimIdentifier.Time);
			LineProfileEntries = new ChartSubjectEntries("LineProfile", logic.LineProfileResults);
			StackProfileEntries = new ChartSubjectEntries("StackProfile", logic.StackProfileResults);
			HistogramEntries = new ChartSubjectEntries("Histogram", logic.HistogramResults);
			PSFEntries = new ChartSubjectEntries("PSF", logic.PSFResults);
		}
	}

	/// <summary>What the host viewer shows, which the quantification works on.</summary>
	public class SourceData : SubjectNode
	{
		/// <summary>The image the host viewer shows.</summary>
		public ITSubjectEntry<string> ViewerCurrentImage;

		/// <summary>The data container element (an image or a collection of images) the host viewer shows, 0 for none.</summary>
		public ITSubjectEntry<int> ViewerInputElementID;

		/// <summary>The channels the host viewer shows: bit n for channel n.</summary>
		public ITSubjectEntry<ulong> ViewerActiveChannelMask;

		public SourceData()
			: base("SourceData")
		{
			ViewerCurrentImage = m_Subject.CreateEntry<string>("ViewerCurrentImage", "");
			ViewerInputElementID = m_Subject.CreateEntry<int>("ViewerInputElementID", 0);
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
		/// <summary>The object tracker's results; result 3 is the velocity graph.</summary>
		public readonly QuantificationResults TrackingResults = new QuantificationResults(0);
		public readonly SourceData SourceData = new SourceData();

		private QuanificationLogic()
		{
			QuantifyEntries = new QuantifyEntries(this);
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
