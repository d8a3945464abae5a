using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using CommonDataStructures;
using CommonDataStructures.ClonableGenericCollections;
using CommonDataStructures.SISystem;
using SoftwarePatterns;

namespace Quantification
{
	/// <summary>
	/// A result (a graph, a table, an image) filed under selector values such as its ROI and channel.
	/// </summary>
	public class ResultObject
	{
		private readonly ITSubjectEntry<object> m_SubjectEntry;

		public ResultObject(object obj, Hashtable selectorMap)
		{
			// A null map becomes empty, so lookups need no null checks. Such a result matches only
			// an empty filter.
			SelectorMap = selectorMap ?? new Hashtable();
			// Each result has its own subject, so observers of one result see only that result's
			// replacements.
			m_SubjectEntry = SubjectManager.CreateSubject("ResultObject").CreateEntry<object>("Object", obj);
		}

		/// <summary>The result; setting it records a change of <see cref="SubjectEntry"/>.</summary>
		public object Object
		{
			get { return m_SubjectEntry.Value; }
			set { m_SubjectEntry.Set(value); }
		}

		/// <summary>Selector name to selector value.</summary>
		public Hashtable SelectorMap { get; private set; }

		/// <summary>Changes when the result is replaced.</summary>
		public ISubjectEntry SubjectEntry
		{
			get { return m_SubjectEntry; }
		}

		/// <summary>The name of the result.</summary>
		public string Name { get; set; } = "";

		/// <summary>The calculator that made the result; "Fit" for fitted curves.</summary>
		public string CalculatorName { get; set; } = "";

		/// <summary>Selector name to the colour of the result's curve under that selector.</summary>
		public Hashtable SelectorColors { get; private set; } = new Hashtable();

		/// <summary>The curve colour under a selector, or <see cref="QuantificationColor.Default"/>.</summary>
		public Color GetSelectorColor(string selector)
		{
			// A null selector is looked up as "", because a Hashtable throws on a null key.
			return SelectorColors.ContainsKey(selector ?? "") ? (Color)SelectorColors[selector ?? ""] : QuantificationColor.Default;
		}

		/// <summary>The smallest value of the result's graph (0 for other results).</summary>
		public double GetSelectorMinPossVal(string selector)
		{
			// This never throws, because GraphValues yields at least one value.
			return GraphValues().Min();
		}

		/// <summary>The largest value of the result's graph (0 for other results).</summary>
		public double GetSelectorMaxPossVal(string selector)
		{
			return GraphValues().Max();
		}

		/// <summary>The values of the result's graph; a single 0 for other results and empty graphs.</summary>
		private IEnumerable<double> GraphValues()
		{
			IGraph graph = Object as IGraph;
			uint count = graph != null ? graph.Count : 0;
			// DefaultIfEmpty turns an empty graph, or a result that is not a graph, into a single
			// 0, where Min and Max would otherwise throw.
			return Enumerable.Range(0, (int)count).Select(i => graph[(uint)i].Value).DefaultIfEmpty(0);
		}

		/// <summary>The line style of the result's curve under a selector: every curve is drawn solid.</summary>
		public DashStyle GetSelectorLineStyle(string selector)
		{
			return DashStyle.Solid;
		}
	}

	/// <summary>The results of one quantification.</summary>
	public interface IQuantificationResults
	{
		uint ID { get; }

		/// <summary>Changes when results are added or removed.</summary>
		ISubjectEntryReadOnly SubjectEntry { get; }

		/// <summary>The results whose selector values match all of the filter's, ordered by the sort selector if one is given.</summary>
		ArrayList Select(Hashtable filter, string sortSelector);

		/// <summary>The distinct values of a selector.</summary>
		ArrayList GetSelectorPossibilities(string selector);

		/// <summary>The host's system-of-units configuration the results are shown in.</summary>
		ITSubjectEntryReadOnly<LMSQuantityConfiguration> SystemOfUnits { get; }

		/// <summary>The name of the results.</summary>
		string Name { get; }

		/// <summary>The selector names the results are filed under, the main one first.</summary>
		ArrayList Selectors { get; }

		/// <summary>The viewer's positions shown on the charts of the results.</summary>
		ITSubjectEntry<ClonableList<PositionMarker>> PositionMarkers { get; }

		/// <summary>All results, in the order they were added.</summary>
		ArrayList GetAllResultObjects();

		/// <summary>The smallest value the results can take (of the image they were measured on); 0 when not known.</summary>
		double GetMinimalPossibleValue();

		/// <summary>The largest value the results can take; 0 when not known.</summary>
		double GetMaximalPossibleValue();
	}

	/// <summary>The results of one quantification.</summary>
	public class QuantificationResults : IQuantificationResults
	{
		private readonly ArrayList m_Objects = new ArrayList();
		private readonly ITSubjectEntry<int> m_SubjectEntry;
		private double m_MinimalPossibleValue;
		private double m_MaximalPossibleValue;

		public QuantificationResults(uint id)
		{
			ID = id;
			ISubject subject = SubjectManager.CreateSubject("QuantificationResults" + id);
			// Change counter: every add, clear or range change increments it, so each change sets
			// a new value that observers can detect.
			m_SubjectEntry = subject.CreateEntry<int>("Changes", 0);
			SystemOfUnits = subject.CreateEntry<LMSQuantityConfiguration>("SystemOfUnits", new LMSQuantityConfiguration());
			PositionMarkers = subject.CreateEntry<ClonableList<PositionMarker>>("PositionMarkers", new ClonableList<PositionMarker>());
			Selectors = new ArrayList { SelectorName.ROIs, SelectorName.Channels };
		}

		public uint ID { get; private set; }

		public ITSubjectEntryReadOnly<LMSQuantityConfiguration> SystemOfUnits { get; private set; }

		public string Name { get; set; } = "";

		public ArrayList Selectors { get; private set; }

		public ITSubjectEntry<ClonableList<PositionMarker>> PositionMarkers { get; private set; }

		public ArrayList GetAllResultObjects()
		{
			// A copy: callers may change the list without affecting the stored results, but the
			// result objects themselves are shared.
			return new ArrayList(m_Objects);
		}

		/// <summary>Sets the range the values can take, such as the grey values of the measured image.</summary>
		public void SetPossibleValueRange(double min, double max)
		{
			m_MinimalPossibleValue = min;
			m_MaximalPossibleValue = max;
			m_SubjectEntry.Set(m_SubjectEntry.Value + 1);
		}

		public double GetMinimalPossibleValue()
		{
			return m_MinimalPossibleValue;
		}

		public double GetMaximalPossibleValue()
		{
			return m_MaximalPossibleValue;
		}

		public ISubjectEntryReadOnly SubjectEntry
		{
			get { return m_SubjectEntry; }
		}

		/// <summary>Adds a result filed under the given selector values.</summary>
		public ResultObject Add(object obj, Hashtable selectorMap)
		{
			ResultObject result = new ResultObject(obj, selectorMap);
			m_Objects.Add(result);
			m_SubjectEntry.Set(m_SubjectEntry.Value + 1);
			return result;
		}

		/// <summary>Removes all results.</summary>
		public void Clear()
		{
			m_Objects.Clear();
			m_SubjectEntry.Set(m_SubjectEntry.Value + 1);
		}

		public ArrayList Select(Hashtable filter, string sortSelector)
		{
			List<ResultObject> selected = new List<ResultObject>();
			foreach (ResultObject result in m_Objects)
			{
				bool matches = true;
				// An empty filter matches every result. Values compare with object.Equals, so a
				// boxed 1 and 1L do not match.
				foreach (DictionaryEntry condition in filter)
				{
					if (!result.SelectorMap.ContainsKey(condition.Key) || !Equals(result.SelectorMap[condition.Key], condition.Value))
					{
						matches = false;
						break;
					}
				}
				if (matches)
					selected.Add(result);
			}
			if (!String.IsNullOrEmpty(sortSelector))
			{
				// Ordinal string order puts "10" before "9". A result without the selector sorts
				// as "", and so comes first. Ties keep the order in which results were added.
				selected = selected.OrderBy(r => Convert.ToString(r.SelectorMap[sortSelector]), StringComparer.Ordinal).ToList();
			}
			return new ArrayList(selected);
		}

		/// <summary>The distinct values of a selector, in the order the results were added.</summary>
		public ArrayList GetSelectorPossibilities(string selector)
		{
			ArrayList values = new ArrayList();
			foreach (ResultObject result in m_Objects)
			{
				// Duplicates are detected with Equals, so the first occurrence fixes the position
				// of each value.
				if (result.SelectorMap.ContainsKey(selector) && !values.Contains(result.SelectorMap[selector]))
					values.Add(result.SelectorMap[selector]);
			}
			return values;
		}
	}

	/// <summary>
	/// The results of a quantification tool: the main results and further results, each under its ID.
	/// </summary>
	public class QuantificationResultsCollection
	{
		/// <summary>
		/// IDs are kept ascending, so the main ID 0 always comes first in the value list.
		/// </summary>
		private readonly SortedList<uint, IQuantificationResults> m_Results = new SortedList<uint, IQuantificationResults>();
		private readonly ITSubjectEntry<int> m_SubjectEntry;

		public QuantificationResultsCollection(string name)
		{
			m_SubjectEntry = SubjectManager.CreateSubject(name).CreateEntry<int>("Changes", 0);
			// The main results exist from the start, so the SystemOfUnits and PositionMarkers
			// getters never get null from GetResults.
			m_Results.Add(MainQuantResultID, new QuantificationResults(MainQuantResultID));
		}

		/// <summary>The ID of the main results.</summary>
		public uint MainQuantResultID
		{
			get { return 0; }
		}

		/// <summary>Changes when results are added to the collection.</summary>
		public ISubjectEntryReadOnly SubjectEntry
		{
			get { return m_SubjectEntry; }
		}

		/// <summary>The system of units of the main results.</summary>
		public ITSubjectEntryReadOnly<LMSQuantityConfiguration> SystemOfUnits
		{
			get { return GetResults(MainQuantResultID).SystemOfUnits; }
		}

		/// <summary>The position markers of the main results.</summary>
		public ITSubjectEntry<ClonableList<PositionMarker>> PositionMarkers
		{
			get { return GetResults(MainQuantResultID).PositionMarkers; }
		}

		/// <summary>The acquisition events shown on the charts.</summary>
		public EventMarkers EventMarkers { get; private set; } = new EventMarkers();

		/// <summary>The results of an ID, or null.</summary>
		public IQuantificationResults GetResults(uint id)
		{
			IQuantificationResults results;
			return m_Results.TryGetValue(id, out results) ? results : null;
		}

		/// <summary>All results, the main ones first.</summary>
		public ArrayList GetExistingQuantificationResults()
		{
			// A copy, so later additions do not change the returned list.
			return new ArrayList((ICollection)m_Results.Values);
		}

		/// <summary>Adds further results under a new ID.</summary>
		public QuantificationResults AddResults(uint id)
		{
			QuantificationResults results = new QuantificationResults(id);
			// A duplicate ID, including 0, makes SortedList.Add throw before the change counter is
			// incremented.
			m_Results.Add(id, results);
			m_SubjectEntry.Set(m_SubjectEntry.Value + 1);
			return results;
		}
	}
}
