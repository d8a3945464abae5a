/*
 * Shows motion statistics as a single table taken from the results collection passed in. The table
 * is rebuilt whenever the observer reports that the collection changed, and it is hidden while the
 * collection is empty.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using VelmeTro.GUI;
using SoftwarePatterns;
using CommonDataStructures;
using GUISubject;

namespace Quantification.Forms
{
	public class ModuleQuantifyMotionStatisticsDisplay : LMSControlPanel
	{
		protected SoftwarePatterns.IObserver m_Observer;
		protected QuantificationSingleTableObserver m_Table;
		private ChartSubjectEntries m_ChartSubjectEntries;
		protected IQuantificationResults m_MotionResults;

		public ModuleQuantifyMotionStatisticsDisplay(IQuantificationResults MotionResults)
		{
			// These chart entries are created and disposed here but are not passed to the table.
			m_ChartSubjectEntries = new ChartSubjectEntries("Motion", null);

			m_MotionResults = MotionResults;

			m_Table = new QuantificationSingleTableObserver();
			m_Table.Name = "Motion Table";
			m_Table.Visible = true;
			base.Controls.Add(m_Table);

			m_Observer = SubjectManager.CreateObserver("ModuleQuantifyMotionStatisticsDisplay");
			m_Observer.UpdateEvent += OnUpdateObserver;
			m_Observer.Register(m_MotionResults.SubjectEntry);
			base.LinkHelp("OVW/Quantify/OVW_quantify_motion_statistics.html");
			UpdateTable();
		}


		private void UpdateTable()
		{
			// Only the first result whose Object is an ITable is handed over, so Init receives a
			// list of zero or one entries.
			ArrayList allResults = m_MotionResults.Select(new Hashtable(), "");
			ArrayList tableResults = new ArrayList();

			if (allResults.Count == 0)
			{
				
				m_Table.Visible = false;
			}
			else
			{
				m_Table.Visible = true;
			}

			foreach (ResultObject resultobj in allResults)
			{
				if (resultobj.Object is ITable)
				{
					tableResults.Add(resultobj);
					break;
				}
			}
			m_Table.Init(tableResults, SelectorName.Channels);
		}

		protected override void Dispose(bool disposing)
		{
			// The observer and chart entries are released only on an explicit Dispose, not on the
			// finalizer path.
			if (disposing)
			{
				if (m_Observer != null)
				{
					m_Observer.UpdateEvent -= OnUpdateObserver;
					m_Observer.Dispose();
				}

				if (m_ChartSubjectEntries != null)
				{
					m_ChartSubjectEntries.Dispose();
				}
			}
			base.Dispose(disposing);
		}


		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			m_Table.Location = new Point(10, 35);
			m_Table.Size = new Size(Width - 20, Height - 45);
		}


		protected void OnUpdateObserver(object sender, EventArgs e)
		{
			if (m_Observer.HasEntryChanged(m_MotionResults.SubjectEntry))
			{
				UpdateTable();
			}
		}
	}
}
