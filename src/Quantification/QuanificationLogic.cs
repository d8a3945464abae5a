using SoftwarePatterns;

namespace Quantification
{
	/// <summary>The quantification settings that the host and the displays share.</summary>
	public class QuantifyEntries : SubjectNode
	{
		/// <summary>The intensity tool whose results are shown.</summary>
		public ITSubjectEntry<EQuantifyIntensityToolType> CurrentIntensityTool;

		public ChartSubjectEntries LineProfileEntries;
		public ChartSubjectEntries StackProfileEntries;
		public ChartSubjectEntries HistogramEntries;
		public ChartSubjectEntries PSFEntries;

		public QuantifyEntries(QuanificationLogic logic)
			: base("QuantifyEntries")
		{
			CurrentIntensityTool = m_Subject.CreateEntry<EQuantifyIntensityToolType>("CurrentIntensityTool", EQuantifyIntensityToolType.LineProfile);
			LineProfileEntries = new ChartSubjectEntries("LineProfile", logic.LineProfileResults);
			StackProfileEntries = new ChartSubjectEntries("StackProfile", logic.StackProfileResults);
			HistogramEntries = new ChartSubjectEntries("Histogram", logic.HistogramResults);
			PSFEntries = new ChartSubjectEntries("PSF", logic.PSFResults);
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

		private QuanificationLogic()
		{
			QuantifyEntries = new QuantifyEntries(this);
		}

		public QuantifyEntries QuantifyEntries { get; private set; }
	}
}
