namespace Quantification
{
	/// <summary>
	/// How the results are split into tables and charts. The statistics spell the values
	/// By... (what a table is for), the charts Per... (what a chart's curves are for): one table
	/// per channel goes with one chart per channel, a curve per region of interest.
	/// </summary>
	public enum EQuantifyDisplaySort
	{
		/// <summary>One table or chart per channel.</summary>
		ByChannels = 0,
		PerAreaOfInterest = ByChannels,
		/// <summary>One table or chart per region of interest.</summary>
		ByObjects = 1,
		PerChannel = ByObjects,
		/// <summary>Everything in one table or chart.</summary>
		AllInOne = 2,
		AllInOneChart = AllInOne
	}

	/// <summary>The intensity quantification tools.</summary>
	public enum EQuantifyIntensityToolType
	{
		LineProfile,
		StackProfile,
		/// <summary>The stack profile, which quantifies ROIs along a stack dimension.</summary>
		Roi = StackProfile,
		Histogram,
		PSF
	}

	/// <summary>The motion quantification tools: the motion speed chart, the motion-vector field, the object tracker.</summary>
	public enum EQuantifyMotionToolType
	{
		MotionSpeed,
		MotionVectorField,
		ObjectTracking
	}

	/// <summary>How a chart draws its graphs. The menu spells the values e..._GRAPH: both name the same appearance.</summary>
	public enum EGraphAppearance
	{
		Line,
		eLINE_GRAPH = Line,
		Bar,
		eBAR_GRAPH = Bar,
		Invisible,
		eNO_GRAPH = Invisible
	}

	/// <summary>The stack dimension a stack profile runs along.</summary>
	public enum EStackProfileDimIdentifier
	{
		Time,
		Z,
		Channel,
		/// <summary>Emission wavelength (lambda scan).</summary>
		Em,
		/// <summary>Excitation wavelength.</summary>
		Exc
	}

	/// <summary>The kinds of acquisition events shown as event markers.</summary>
	public enum EventMarkerType
	{
		Unspecific,
		UserComment,
		ChangeRequest,
		SwitchJob,
		SwitchJobEnd,
		PrepareScan,
		StartScan,
		StartPause,
		FinishPause,
		TriggerIn,
		WaitTriggerIn,
		BleachPointLightOn,
		BleachPointLightOff,
		TriggerOutOnStart,
		TriggerOutOnEnd,
		TriggerOutOnFrame
	}
}
