namespace Quantification
{
	/// <summary>
	/// How the results are split into tables and charts. The statistics spell the values
	/// By..., the charts Per...: both name the same sort.
	/// </summary>
	public enum EQuantifyDisplaySort
	{
		/// <summary>One table or chart per channel.</summary>
		ByChannels = 0,
		PerChannel = ByChannels,
		/// <summary>One table or chart per region of interest.</summary>
		ByObjects = 1,
		PerAreaOfInterest = ByObjects,
		/// <summary>Everything in one table or chart.</summary>
		AllInOne = 2,
		AllInOneChart = AllInOne
	}

	/// <summary>The intensity quantification tools.</summary>
	public enum EQuantifyIntensityToolType
	{
		LineProfile,
		StackProfile,
		Histogram,
		PSF
	}
}
