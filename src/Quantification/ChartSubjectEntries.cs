using System;
using System.Collections;
using SoftwarePatterns;

namespace Quantification
{
	/// <summary>
	/// The settings of a quantification tool's charts and tables: the ROI and channel selection
	/// lists and the sort order. Given the tool's results, it fills the selection lists from them.
	/// </summary>
	public class ChartSubjectEntries : IDisposable
	{
		#region Entries
		/// <summary>The regions of interest (<see cref="ROIChannelInfo"/>) of the results.</summary>
		public ITSubjectEntry<ArrayList> ROISelection;

		/// <summary>The channels (<see cref="ROIChannelInfo"/>) of the results.</summary>
		public ITSubjectEntry<ArrayList> ChannelSelection;

		/// <summary>How the results are split into tables and charts.</summary>
		public ITSubjectEntry<EQuantifyDisplaySort> Sorting;

		public ITSubjectEntry<bool> Sorting_SplitOtherCharts;

		public ITSubjectEntry<bool> Sorting_ShowImageGallery;
		#endregion

		#region Private Datamembers
		private readonly QuantificationResultsCollection m_Results;
		private IObserver m_Observer;
		#endregion

		public ChartSubjectEntries(string subjectName, QuantificationResultsCollection results = null)
		{
			SubjectName = subjectName;
			ISubject subject = SubjectManager.CreateSubject(subjectName);
			ROISelection = subject.CreateEntry<ArrayList>("ROISelection", new ArrayList());
			ChannelSelection = subject.CreateEntry<ArrayList>("ChannelSelection", new ArrayList());
			Sorting = subject.CreateEntry<EQuantifyDisplaySort>("Sorting", EQuantifyDisplaySort.ByChannels);
			Sorting_SplitOtherCharts = subject.CreateEntry<bool>("Sorting_SplitOtherCharts", false);
			Sorting_ShowImageGallery = subject.CreateEntry<bool>("Sorting_ShowImageGallery", true);

			m_Results = results;
			if (m_Results != null)
			{
				m_Observer = SubjectManager.CreateObserver("ChartSubjectEntries." + subjectName);
				m_Observer.UpdateEvent += OnUpdateObserver;
				m_Observer.Register(m_Results.GetResults(m_Results.MainQuantResultID).SubjectEntry);
				UpdateSelections();
			}
		}

		/// <summary>The name of the tool.</summary>
		public string SubjectName { get; private set; }

		public void Dispose()
		{
			if (m_Observer != null)
			{
				m_Observer.UpdateEvent -= OnUpdateObserver;
				m_Observer.Dispose();
				m_Observer = null;
			}
		}

		#region Filling the selection lists
		private void OnUpdateObserver(object sender, EventArgs e)
		{
			UpdateSelections();
		}

		/// <summary>Lists the ROIs and channels of the main results, keeping what was deselected.</summary>
		private void UpdateSelections()
		{
			IQuantificationResults results = m_Results.GetResults(m_Results.MainQuantResultID);
			UpdateSelection(ROISelection, results.GetSelectorPossibilities(SelectorName.ROIs), SelectorName.ROIs);
			UpdateSelection(ChannelSelection, results.GetSelectorPossibilities(SelectorName.Channels), SelectorName.Channels);
		}

		private static void UpdateSelection(ITSubjectEntry<ArrayList> entry, ArrayList values, string selector)
		{
			ArrayList oldList = entry.Value;
			ArrayList newList = new ArrayList();
			bool changed = oldList.Count != values.Count;
			for (int i = 0; i < values.Count; i++)
			{
				string name = Convert.ToString(values[i]);
				bool selected = true;
				foreach (ROIChannelInfo old in oldList)
				{
					if (old.name == name)
						selected = old.Selected;
				}
				newList.Add(new ROIChannelInfo(name, selector, selected));
				if (!changed && ((ROIChannelInfo)oldList[i]).name != name)
					changed = true;
			}
			if (changed)
				entry.Set(newList);
		}
		#endregion
	}
}
