/*
 * Hosts a statistics container built from the ROI selection, channel selection, sorting options
 * and results of the given entries, inside a captioned panel named after the class. On resize the
 * container fills the panel within fixed margins.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using VelmeTro.GUI;
using SoftwarePatterns;

namespace Quantification.Forms
{
	public class ModuleQuantifySingleStatisticsDisplay : LMSControlPanel
	{
		protected QuantificationStatisticsContainer m_StatisticsContainer;
		protected SoftwarePatterns.IObserver m_Observer;

		public ModuleQuantifySingleStatisticsDisplay(ChartSubjectEntries QEntries, QuantificationResultsCollection Results)
			: base()
		{
			base.LinkHelp("OVW/Quantify/OVW_quantify_colocalization_statistics.html");
			// The observer is created here with no handler and no registrations.
			m_Observer = SubjectManager.CreateObserver("ModuleQuantifySingleStatisticsDisplay");
			m_StatisticsContainer = new QuantificationStatisticsContainer(QEntries.ROISelection, QEntries.ChannelSelection, QEntries.Sorting, QEntries.Sorting_SplitOtherCharts, QEntries.Sorting_ShowImageGallery, Results);
			base.Controls.Add(m_StatisticsContainer);

			InitModule();
		}

		private void InitModule()
		{
			base.Name = "ModuleQuantifySingleStatisticsDisplay";
			base.CaptionLine = true;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// The margins are 8 pixels at the sides, 35 at the top and 10 at the bottom; for
			// example, a 400×300 panel gets the container at (8,35) sized 384×255.
			m_StatisticsContainer.Location = new Point(8, 35);
			m_StatisticsContainer.Size = new Size(Width - 16, Height - 45);
		}
	}
}
