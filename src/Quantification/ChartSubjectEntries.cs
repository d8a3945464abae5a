using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CommonDataStructures;
using SoftwarePatterns;

namespace Quantification
{
	/// <summary>
	/// The settings of a quantification tool's charts and tables: the ROI, channel and further
	/// graph selection lists, the sort order and the X range. Given the tool's results, it fills
	/// the selection lists and the X range from them.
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

		/// <summary>Whether the further results get a chart each or one per unit.</summary>
		public ITSubjectEntry<bool> Sorting_SplitOtherCharts;

		/// <summary>Whether the gallery of the source image's frames is shown under the charts.</summary>
		public ITSubjectEntry<bool> Sorting_ShowImageGallery;
		public ITSubjectEntry<bool> Show_ShowImageGallery;

		/// <summary>The graphs (<see cref="ROIChannelInfo"/>) of the further results, named "main selector_result name".</summary>
		public ITSubjectEntry<ArrayList> OtherGraphSelection;

		/// <summary>The calculator whose results are shown.</summary>
		public ITSubjectEntry<string> CalculatorSelection;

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
			Show_ShowImageGallery = subject.CreateEntry<bool>("Show_ShowImageGallery", true);
			OtherGraphSelection = subject.CreateEntry<ArrayList>("OtherGraphSelection", new ArrayList());
			CalculatorSelection = subject.CreateEntry<string>("CalculatorSelection", "");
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
				m_Observer.Register(m_Results.SubjectEntry);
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

		/// <summary>
		/// Lists the ROIs and channels of the main results and the graphs of the further ones,
		/// keeping what was deselected, and sets the X range to that of all graphs.
		/// </summary>
		private void UpdateSelections()
		{
			IQuantificationResults results = m_Results.GetResults(m_Results.MainQuantResultID);
			UpdateSelection(ROISelection, results.GetSelectorPossibilities(SelectorName.ROIs), SelectorName.ROIs);
			UpdateSelection(ChannelSelection, results.GetSelectorPossibilities(SelectorName.Channels), SelectorName.Channels);

			ArrayList otherGraphs = new ArrayList();
			ArrayList otherTexts = new ArrayList();
			List<IGraph> graphs = new List<IGraph>();
			foreach (IQuantificationResults res in m_Results.GetExistingQuantificationResults())
			{
				m_Observer.Register(res.SubjectEntry);
				foreach (ResultObject obj in res.GetAllResultObjects())
				{
					if (obj.Object is IGraph)
					{
						graphs.Add((IGraph)obj.Object);
						if (res.ID != m_Results.MainQuantResultID)
						{
							otherGraphs.Add(res.Selectors[0] + "_" + obj.Name);
							otherTexts.Add(obj.Name);
						}
					}
				}
			}
			UpdateSelection(OtherGraphSelection, otherGraphs, SelectorName.ROIs, otherTexts);
			UpdateGlobalChartDimension(graphs);
		}

		/// <summary>Sets the X range to that of the graphs' axes and shows all of it, unless it is unchanged.</summary>
		private void UpdateGlobalChartDimension(List<IGraph> graphs)
		{
			if (graphs.Count == 0)
				return;
			GlobalChartDimensions dim = GlobalChartDimensionEntry.Value;
			double min = graphs.Min(g => Math.Min(g.Axis.Min, g.Axis.Max));
			double max = graphs.Max(g => Math.Max(g.Axis.Min, g.Axis.Max));
			if (dim.GlobalXMin == min && dim.GlobalXMax == max && dim.XUnit == graphs[0].Axis.Unit)
				return;
			dim.GlobalXMin = dim.ViewXMin = min;
			dim.GlobalXMax = dim.ViewXMax = max;
			dim.XUnit = graphs[0].Axis.Unit;
			GlobalChartDimensionEntry.Set(dim);
		}

		private static void UpdateSelection(ITSubjectEntry<ArrayList> entry, ArrayList values, string selector, ArrayList texts = null)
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
				ROIChannelInfo info = new ROIChannelInfo(name, selector, selected);
				if (texts != null)
					info.Text = (string)texts[i];
				newList.Add(info);
				if (!changed && ((ROIChannelInfo)oldList[i]).name != name)
					changed = true;
			}
			if (changed)
				entry.Set(newList);
		}
		#endregion
	}
}
