/*
 * Hosts one QuantificationChartContainer built from the given chart entries and results,
 * optionally with coupled charts, and keeps it sized to the panel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using VelmeTro.GUI;
using SoftwarePatterns;

namespace Quantification.Forms
{
	public class ModuleQuantifySingleChartDisplay : LMSControlPanel
	{
		protected SoftwarePatterns.IObserver m_Observer;
		protected QuantificationChartContainer m_ChartContainer;

		/// <summary>
		/// Creates no container, so m_ChartContainer stays null until it is assigned.
		/// </summary>
		protected ModuleQuantifySingleChartDisplay()
		{
		}

		public ModuleQuantifySingleChartDisplay(ChartSubjectEntries QEntries, QuantificationResultsCollection Results, bool coupleCharts = false)
		{
			m_ChartContainer = new QuantificationChartContainer(QEntries, Results, coupleCharts, null);

			base.Controls.Add(m_ChartContainer);
		}

		protected override void Dispose(bool disposing)
		{
			// m_Observer is not assigned in this class and is disposed only when it has been set.
			if (m_Observer != null)
			{
				m_Observer.Dispose();
			}
			base.Dispose(disposing);
		}
		

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			// The margins are 10 pixels at the sides and bottom and 25 pixels at the top.
			m_ChartContainer.Location = new Point(10, 25);
			m_ChartContainer.Size = new Size(Width - 20, Height - 35);
		}

	}
}
