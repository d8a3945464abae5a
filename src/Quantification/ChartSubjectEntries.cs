using System;
using System.Collections;
using CommonDataStructures;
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

		/// <summary>The X range of the tool's charts and the part in view.</summary>
		public ITSubjectEntry<GlobalChartDimensions> GlobalChartDimensionEntry;
		public ITSubjectEntry<EAutoScalingType> XAutoScalingTypeEntry;
		public ITSubjectEntry<EAutoScalingType> YAutoScalingTypeEntry;
		public ITSubjectEntry<EScalingType> XScalingTypeEntry;
		public ITSubjectEntry<EScalingType> YScalingTypeEntry;
		public ITSubjectEntry<EGraphAppearance> DataAppearanceEntry;
		public ITSubjectEntry<bool> NormalizeEntry;
		public ITSubjectEntry<uint> Oversampling;
		public ITSubjectEntry<bool> DiscreteValues;
		/// <summary>True while the scaling dialog is open.</summary>
		public ITSubjectEntry<bool> LazyLiveCalculationEntry;
		/// <summary>The range marker's X positions, which all charts of the tool share.</summary>
		public ITSubjectEntry<TwoValues> ChartCommonRangeData;
		/// <summary>The range selections (<see cref="TwoValues"/>).</summary>
		public ITSubjectEntry<ArrayList> ChartRangeSelection;
		public ITSubjectEntry<uint> ChartMaxRangeSelections;

		/// <summary>What the charts' menus offer.</summary>
		public ITSubjectEntry<bool> CanDoRangeMarkerEntry;
		public ITSubjectEntry<bool> CanDoRangeSelectionEntry;
		public ITSubjectEntry<bool> CanDoExportEntry;
		public ITSubjectEntry<bool> CanDoExportAllChartsEntry;
		public ITSubjectEntry<bool> CanDoScalingEntry;
		public ITSubjectEntry<bool> CanDoDataPickerEntry;
		public ITSubjectEntry<bool> CanDoChangeDataAppearanceEntry;
		public ITSubjectEntry<bool> CanDoNormalizeEntry;
		public ITSubjectEntry<bool> CanDoExportTODyeDB;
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
			GlobalChartDimensionEntry = subject.CreateEntry<GlobalChartDimensions>("GlobalChartDimension", new GlobalChartDimensions());
			XAutoScalingTypeEntry = subject.CreateEntry<EAutoScalingType>("XAutoScalingType", EAutoScalingType.OptimumView);
			YAutoScalingTypeEntry = subject.CreateEntry<EAutoScalingType>("YAutoScalingType", EAutoScalingType.FixedToData);
			XScalingTypeEntry = subject.CreateEntry<EScalingType>("XScalingType", EScalingType.Linear);
			YScalingTypeEntry = subject.CreateEntry<EScalingType>("YScalingType", EScalingType.Linear);
			DataAppearanceEntry = subject.CreateEntry<EGraphAppearance>("DataAppearance", EGraphAppearance.Line);
			NormalizeEntry = subject.CreateEntry<bool>("Normalize", false);
			Oversampling = subject.CreateEntry<uint>("Oversampling", 1);
			DiscreteValues = subject.CreateEntry<bool>("DiscreteValues", false);
			LazyLiveCalculationEntry = subject.CreateEntry<bool>("LazyLiveCalculation", false);
			ChartCommonRangeData = subject.CreateEntry<TwoValues>("ChartCommonRangeData", new TwoValues());
			ChartRangeSelection = subject.CreateEntry<ArrayList>("ChartRangeSelection", new ArrayList());
			ChartMaxRangeSelections = subject.CreateEntry<uint>("ChartMaxRangeSelections", 5);
			CanDoRangeMarkerEntry = subject.CreateEntry<bool>("CanDoRangeMarker", true);
			CanDoRangeSelectionEntry = subject.CreateEntry<bool>("CanDoRangeSelection", true);
			CanDoExportEntry = subject.CreateEntry<bool>("CanDoExport", true);
			CanDoExportAllChartsEntry = subject.CreateEntry<bool>("CanDoExportAllCharts", true);
			CanDoScalingEntry = subject.CreateEntry<bool>("CanDoScaling", true);
			CanDoDataPickerEntry = subject.CreateEntry<bool>("CanDoDataPicker", true);
			CanDoChangeDataAppearanceEntry = subject.CreateEntry<bool>("CanDoChangeDataAppearance", true);
			CanDoNormalizeEntry = subject.CreateEntry<bool>("CanDoNormalize", true);
			CanDoExportTODyeDB = subject.CreateEntry<bool>("CanDoExportToDyeDB", true);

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
