using System.Drawing;
using System.Windows.Forms;
using VelmeTro.General;
using GUISubject;
using System.Collections;
using CommonDataStructures.ClonableGenericCollections;
using CommonDataStructures.SISystem;
using SoftwarePatterns;

namespace Quantification.Forms
{
	/// <summary>
	/// This class implements the GUI interface to QuantificationSingleChartObserver.
	/// </summary>
	public class QuantificationSingleChartObserverCreator
		:	IQuantificationSingleChartObserverCreator
	{
		/// <summary>
		/// Chart where the user can make settings. 
		/// </summary>
		private QuantificationSingleChartObserver chart;

		/// <summary>
		/// Color background of object because the transparency not work 
		/// correctly (grid not visible). So with OnPaint and OnPaintBackground the color of object will
		/// be set correctly.
		/// </summary>
		public Color BackColor
		{
			// All properties forward to the chart, which exists only after Construct. Reading or
			// writing any of them before that throws a NullReferenceException.
			get { return chart.BackColor; }
			set { chart.BackColor = value; }
		}

		/// <summary>
		/// Define chart background color.
		/// </summary>
		public Color ChartBackColor
		{
			get { return chart.ChartBackColor;	}
			set { chart.ChartBackColor = value;	}
		}

		/// <summary>
		/// Gets or sets grid color between first and second view area.
		/// </summary>
		public Color GridColor
		{
			get { return chart.GridColor; }
			set { chart.GridColor = value; }
		}

		/// <summary>
		/// Gets or sets whether the ranger of the chart is active.
		/// </summary>
		public bool ActivRanger
		{
			get { return chart.ActivRanger;	}
			set { chart.ActivRanger	= value; }
		}

		/// <summary>
		/// Gets or sets the name of the element.
		/// </summary>
		public string Name
		{
			get { return chart.Name; }
			set { chart.Name = value; }
		}

		/// <summary>
		/// Define chart name.
		/// </summary>
		public string ChartName
		{
			get { return chart.ChartName; }
			set { chart.ChartName = value; }
		}

		/// <summary>
		/// Creates the chart and sets its default colors.
		/// </summary>
		/// <param name="chartSubjectEntries"></param>
		/// <param name="systemOfUnits"></param>
		/// <param name="eventMarkers"></param>
		/// <param name="positionMarkers"></param>
		public void Construct(ChartSubjectEntries chartSubjectEntries
			, ITSubjectEntryReadOnly<LMSQuantityConfiguration> systemOfUnits
			, EventMarkers eventMarkers
			, ITSubjectEntry<ClonableList<PositionMarker>> positionMarkers)
		{			
			// Each call builds a new chart, so colors, name and ranger state set before a repeated
			// Construct are lost and reset to the defaults below.
			chart = new QuantificationSingleChartObserver(chartSubjectEntries, systemOfUnits, eventMarkers, positionMarkers);
			chart.BackColor = LMSColor.GrayWhite;
			chart.ChartBackColor = Color.White;
			chart.GridColor = LMSColor.GrayWhite;
			// The ranger starts inactive. Callers that need it must set ActivRanger after
			// Construct.
			chart.ActivRanger = false;
		}

		/// <summary>
		/// Initializes the chart with the given graphs.
		/// </summary>
		/// <param name="graphList"></param>
		/// <param name="colorSelector"></param>
		public void Initialize(ArrayList graphList, string colorSelector)
		{
			// Requires Construct to have run first, because the chart field is null until then.
			chart.Init(graphList, colorSelector);
		}

		/// <summary>
		/// Create chart bitmap.
		/// </summary>
		public Bitmap CreateChartBitmap()
		{
			// Also requires Construct first.
			return chart.CreateChartBitmap();
		}
	}
}
