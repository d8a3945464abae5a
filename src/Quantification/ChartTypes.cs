using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using CommonDataStructures;
using CommonDataStructures.ClonableGenericCollections;
using CommonDataStructures.SISystem;
using SoftwarePatterns;

namespace Quantification
{
	/// <summary>The X range of a tool's charts: the whole data range and the part in view.</summary>
	public struct GlobalChartDimensions
	{
		public double GlobalXMin;
		public double GlobalXMax;
		public double ViewXMin;
		public double ViewXMax;
		public string XUnit;
	}

	/// <summary>The state of the chart tools that all charts share.</summary>
	public class QuantificationSubjectNode : SubjectNode
	{
		public static readonly QuantificationSubjectNode Instance = new QuantificationSubjectNode();

		/// <summary>Whether a range marker is shown.</summary>
		public ITSubjectEntry<bool> RangeMarkerActiveState;
		/// <summary>Whether the range markers follow <see cref="RangeMarkerActiveState"/>.</summary>
		public ITSubjectEntry<bool> LockRangeMarkersState;
		/// <summary>Whether the data picker is shown.</summary>
		public ITSubjectEntry<bool> DataPickerActiveState;

		private QuantificationSubjectNode()
			: base("QuantificationSubjectNode")
		{
			RangeMarkerActiveState = m_Subject.CreateEntry<bool>("RangeMarkerActiveState", false);
			LockRangeMarkersState = m_Subject.CreateEntry<bool>("LockRangeMarkersState", true);
			DataPickerActiveState = m_Subject.CreateEntry<bool>("DataPickerActiveState", false);
		}
	}

	/// <summary>Curve colours.</summary>
	public static class QuantificationColor
	{
		/// <summary>No colour of its own: the chart draws the curve in the contrast colour of its background.</summary>
		public static readonly Color Default = Color.Black;
	}

	/// <summary>An event of the acquisition, shown as an event marker at its time.</summary>
	public class AcquisitionEvent
	{
		/// <summary>The value of <see cref="ShowForResultName"/> that shows the event with every result.</summary>
		public const string ShowForAllResults = "";

		/// <summary>A further time at which the event happened.</summary>
		public class TimeInfo
		{
			public double RelativeTime;
		}

		public EventMarkerType Type;
		public string Name = "";
		/// <summary>Seconds since the start of the acquisition.</summary>
		public double RelativeTime;
		public bool bShowInGraph = true;
		/// <summary>The name of the result the event belongs to, or <see cref="ShowForAllResults"/>.</summary>
		public string ShowForResultName = ShowForAllResults;
		public List<TimeInfo> ExtraTimeStamps = new List<TimeInfo>();
	}

	/// <summary>The acquisition events of a result collection, ordered by time.</summary>
	public class EventMarkers
	{
		private readonly List<AcquisitionEvent> m_Events = new List<AcquisitionEvent>();
		private readonly ITSubjectEntry<int> m_SubjectEntry = SubjectManager.CreateSubject("EventMarkers").CreateEntry<int>("Changes", 0);

		/// <summary>Changes when an event is added.</summary>
		public ISubjectEntry SubjectEntry
		{
			get { return m_SubjectEntry; }
		}

		public List<AcquisitionEvent> Events
		{
			get { return m_Events; }
		}

		public void Add(AcquisitionEvent acquisitionEvent)
		{
			int index = m_Events.FindIndex(e => e.RelativeTime > acquisitionEvent.RelativeTime);
			m_Events.Insert(index < 0 ? m_Events.Count : index, acquisitionEvent);
			m_SubjectEntry.Set(m_SubjectEntry.Value + 1);
		}
	}

	/// <summary>The Y scaling a chart container keeps for one of its charts.</summary>
	public class ChartScalingParams
	{
		public double ymin;
		public double ymax;
		public EScalingType YScalingType;
		public EAutoScalingType YAutoScalingType;
	}

	/// <summary>The position of the viewer in a stack, shown as a marker on the stack axis.</summary>
	public class PositionMarker
	{
		public bool Enabled = true;
		/// <summary>The image of a multi-image result, -1 for all.</summary>
		public int MultiImageIndex;
		public uint AxisIndex;
		public double AxisValue;
	}

	/// <summary>A stack profile: a graph along a stack dimension.</summary>
	public class Graph_StackProfile : Graph
	{
		public Graph_StackProfile(string label, string unit, string axisLabel, string axisUnit, EStackProfileDimIdentifier srcDimension)
			: base(label, unit, axisLabel, axisUnit)
		{
			SrcDimension = srcDimension;
		}

		public EStackProfileDimIdentifier SrcDimension { get; private set; }
	}

	/// <summary>Common parts of the calculators that make results.</summary>
	public abstract class CalculatorBase
	{
		/// <summary>
		/// The image index of a selector value: "Image 2\Ch 1" is of image 1, a value without an
		/// image part of image 0, and one whose image part has no number (an average or global
		/// image, which can hold several images) of -1.
		/// </summary>
		public static int GetImageFromSelectorValue(string value)
		{
			string[] parts = (value ?? "").Split('\\');
			if (parts.Length < 2)
				return 0;
			string image = parts[0].TrimEnd();
			int start = image.Length;
			while (start > 0 && Char.IsDigit(image[start - 1]))
				start--;
			return start < image.Length ? Int32.Parse(image.Substring(start)) - 1 : -1;
		}
	}

	/// <summary>Makes a chart picture of results, as a host does for a report.</summary>
	public interface IQuantificationSingleChartObserverCreator
	{
		Color BackColor { get; set; }
		Color ChartBackColor { get; set; }
		Color GridColor { get; set; }
		bool ActivRanger { get; set; }
		string Name { get; set; }
		string ChartName { get; set; }
		void Construct(ChartSubjectEntries chartSubjectEntries, ITSubjectEntryReadOnly<LMSQuantityConfiguration> systemOfUnits, EventMarkers eventMarkers, ITSubjectEntry<ClonableList<PositionMarker>> positionMarkers);
		void Initialize(ArrayList graphList, string colorSelector);
		Bitmap CreateChartBitmap();
	}
}
