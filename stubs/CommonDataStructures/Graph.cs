// Stand-in for the maker's CommonDataStructures graphs: sampled curves along a physical axis and the conversions the charts use.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace CommonDataStructures
{
	/// <summary>Scaling of a chart axis.</summary>
	public enum EScalingType { Linear, Logarithmic }

	/// <summary>A pair of numbers.</summary>
	public struct TwoValues
	{
		public double val1;
		public double val2;

		/// <summary>Creates the pair.</summary>
		public TwoValues(double v1, double v2)
		{
			val1 = v1;
			val2 = v2;
		}
	}

	/// <summary>One sample of a graph.</summary>
	public struct PhysicalGraphValue
	{
		public uint AxisIndex;
		public double AxisValue;
		public double Value;
		public bool PauseAfter;

		/// <summary>The sample as a point (axis value, value).</summary>
		public PointF ToPointF()
		{
			return new PointF((float)AxisValue, (float)Value);
		}
	}

	/// <summary>The physical axis of a graph: the axis value of each sample.</summary>
	public class GraphAxis
	{
		private readonly List<double> m_Values = new List<double>();
		public string Label;
		public string Unit;

		/// <summary>Number of samples.</summary>
		public int Count { get { return m_Values.Count; } }
		/// <summary>The axis value of a sample.</summary>
		public double this[int index] { get { return m_Values[index]; } }
		/// <summary>Axis value of the first sample (0 when empty).</summary>
		public double Min { get { return Count > 0 ? m_Values[0] : 0; } }
		/// <summary>Axis value of the last sample (0 when empty).</summary>
		public double Max { get { return Count > 0 ? m_Values[Count - 1] : 0; } }

		internal void Add(double value)
		{
			m_Values.Add(value);
		}
	}

	/// <summary>A sampled curve along a physical axis.</summary>
	public interface IGraph
	{
		string Label { get; }
		string Unit { get; }
		GraphAxis Axis { get; }
		uint Count { get; }
		PhysicalGraphValue this[uint index] { get; }
		PhysicalGraphValue GetPhysValAt(uint index);
	}

	/// <summary>A graph holding its samples in a list.</summary>
	public class Graph : IGraph
	{
		private readonly List<PhysicalGraphValue> m_Samples = new List<PhysicalGraphValue>();

		/// <summary>Creates an empty graph.</summary>
		public Graph(string label, string unit, string axisLabel, string axisUnit)
		{
			Label = label;
			Unit = unit;
			Axis = new GraphAxis { Label = axisLabel, Unit = axisUnit };
		}

		/// <summary>Name of the graph.</summary>
		public string Label { get; set; }
		/// <summary>Unit of the values.</summary>
		public string Unit { get; set; }
		/// <summary>The axis.</summary>
		public GraphAxis Axis { get; private set; }
		/// <summary>Number of samples.</summary>
		public uint Count { get { return (uint)m_Samples.Count; } }
		/// <summary>The sample at an index.</summary>
		public PhysicalGraphValue this[uint index] { get { return m_Samples[(int)index]; } }

		/// <summary>The sample at an index.</summary>
		public PhysicalGraphValue GetPhysValAt(uint index)
		{
			return m_Samples[(int)index];
		}

		/// <summary>Appends a sample.</summary>
		public void Add(double axisValue, double value, bool pauseAfter = false)
		{
			m_Samples.Add(new PhysicalGraphValue { AxisIndex = (uint)m_Samples.Count, AxisValue = axisValue, Value = value, PauseAfter = pauseAfter });
			Axis.Add(axisValue);
		}
	}

	/// <summary>A graph whose samples come from an image of the host's data container.</summary>
	public class DataContainerGraph : Graph
	{
		/// <summary>Creates an empty graph for the image.</summary>
		public DataContainerGraph(object image, string label, string unit, string axisLabel, string axisUnit)
			: base(label, unit, axisLabel, axisUnit)
		{
			Image = image;
		}

		/// <summary>The data container image.</summary>
		public object Image { get; private set; }

		/// <summary>Minimum and maximum of axis values and values.</summary>
		public void GetBounds(out double xmin, out double ymin, out double xmax, out double ymax)
		{
			GraphConvert.GetBounds(out xmin, out ymin, out xmax, out ymax, this);
		}
	}

	/// <summary>Conversions of graphs for the charts.</summary>
	public static class GraphConvert
	{
		/// <summary>Minimum and maximum of axis values and values; all 0 when empty.</summary>
		public static void GetBounds(out double xmin, out double ymin, out double xmax, out double ymax, IGraph graph)
		{
			xmin = ymin = xmax = ymax = 0;
			if (graph == null || graph.Count == 0)
				return;
			xmin = ymin = double.MaxValue;
			xmax = ymax = double.MinValue;
			for (uint i = 0; i < graph.Count; i++)
			{
				PhysicalGraphValue v = graph[i];
				xmin = Math.Min(xmin, v.AxisValue);
				xmax = Math.Max(xmax, v.AxisValue);
				ymin = Math.Min(ymin, v.Value);
				ymax = Math.Max(ymax, v.Value);
			}
		}

		/// <summary>Index of the sample whose axis value is closest; 0 when empty.</summary>
		public static uint FindNearestIndex(double axisValue, IGraph graph)
		{
			uint best = 0;
			double bestDist = double.MaxValue;
			uint count = graph == null ? 0 : graph.Count;
			for (uint i = 0; i < count; i++)
			{
				double d = Math.Abs(graph[i].AxisValue - axisValue);
				if (d < bestDist)
				{
					bestDist = d;
					best = i;
				}
			}
			return best;
		}

		/// <summary>The value at an axis position, linearly interpolated; end values outside; 0 when empty.</summary>
		public static double GetIntensityByAxisIndex(double axisValue, IGraph graph)
		{
			if (graph == null || graph.Count == 0)
				return 0;
			for (uint i = 0; i + 1 < graph.Count; i++)
			{
				PhysicalGraphValue a = graph[i], b = graph[i + 1];
				if (axisValue < Math.Min(a.AxisValue, b.AxisValue) || axisValue > Math.Max(a.AxisValue, b.AxisValue))
					continue;
				if (a.AxisValue == b.AxisValue)
					return a.Value;
				return a.Value + (b.Value - a.Value) * (axisValue - a.AxisValue) / (b.AxisValue - a.AxisValue);
			}
			PhysicalGraphValue first = graph[0], last = graph[graph.Count - 1];
			return Math.Abs(axisValue - first.AxisValue) <= Math.Abs(axisValue - last.AxisValue) ? first.Value : last.Value;
		}

		/// <summary>First and last sample index in the axis range; returns the number of samples in it.</summary>
		public static uint GetRangeBounds(double axisMin, double axisMax, IGraph graph, out uint indexFirst, out uint indexLast)
		{
			indexFirst = indexLast = 0;
			double lo = Math.Min(axisMin, axisMax), hi = Math.Max(axisMin, axisMax);
			uint found = 0;
			uint count = graph == null ? 0 : graph.Count;
			for (uint i = 0; i < count; i++)
			{
				double x = graph[i].AxisValue;
				if (x < lo || x > hi)
					continue;
				if (found == 0)
					indexFirst = i;
				indexLast = i;
				found++;
			}
			return found;
		}

		/// <summary>The points of the samples in the axis range, optionally with their outer neighbours, reduced to min/max per cluster; pauses get the indices of points followed by a pause.</summary>
		public static PointF[] GetValueRange(double axisMin, double axisMax, bool withNeighbours, IGraph graph, int pixelWidth, uint clusterSize, ref uint[] pauses)
		{
			if (graph == null || graph.Count == 0)
				return null;
			var points = new List<PointF>();
			var pauseList = new List<uint>();
			uint first, last;
			if (GetRangeBounds(axisMin, axisMax, graph, out first, out last) == 0)
			{
				// no sample in the range: the two samples around it, where the line crosses it
				pauses = new uint[0];
				uint next = 0;
				while (next < graph.Count && graph[next].AxisValue < Math.Min(axisMin, axisMax))
					next++;
				return !withNeighbours || next == 0 || next == graph.Count ? new PointF[0] : new[] { graph[next - 1].ToPointF(), graph[next].ToPointF() };
			}
			uint inRange = last - first + 1;
			if (clusterSize <= 1 && pixelWidth > 0 && inRange > 4 * (uint)pixelWidth)
				clusterSize = inRange / (uint)pixelWidth;
			if (clusterSize < 1)
				clusterSize = 1;

			if (withNeighbours && first > 0)
				AddPoint(graph[first - 1], points, pauseList);
			for (uint start = first; start <= last; start += clusterSize)
			{
				uint end = Math.Min(last, start + clusterSize - 1);
				uint iMin = start, iMax = start;
				bool pause = false;
				for (uint i = start; i <= end; i++)
				{
					PhysicalGraphValue v = graph[i];
					if (v.Value < graph[iMin].Value)
						iMin = i;
					if (v.Value > graph[iMax].Value)
						iMax = i;
					pause |= v.PauseAfter;
				}
				if (iMin != iMax)
					points.Add(graph[Math.Min(iMin, iMax)].ToPointF());
				points.Add(graph[Math.Max(iMin, iMax)].ToPointF());
				if (pause)
					pauseList.Add((uint)(points.Count - 1));
			}
			if (withNeighbours && last + 1 < graph.Count)
				AddPoint(graph[last + 1], points, pauseList);

			pauses = pauseList.ToArray();
			return points.ToArray();
		}

		private static void AddPoint(PhysicalGraphValue v, List<PointF> points, List<uint> pauses)
		{
			points.Add(v.ToPointF());
			if (v.PauseAfter)
				pauses.Add((uint)(points.Count - 1));
		}
	}
}

namespace CommonDataStructures.ClonableGenericCollections
{
	/// <summary>A list that clones itself with its items.</summary>
	public class ClonableList<T> : List<T>, ICloneable
	{
		/// <summary>A new list with the same items, cloned when they can be.</summary>
		public object Clone()
		{
			var copy = new ClonableList<T>();
			foreach (T item in this)
				copy.Add(item is ICloneable c ? (T)c.Clone() : item);
			return copy;
		}
	}
}
