/*
 * Plots object velocity from the graph held in slot 3 of the tracking results. Each update first
 * sets the shared global X range to span every graph axis in the results and publishes it, then
 * feeds the chart the slot-3 result when it is a Graph. An observer follows the results
 * collection, the global chart dimensions and the slot-3 result, and it re-selects the slot when
 * the collection changes.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using CommonDataStructures;
using CommonDataStructures.ClonableGenericCollections;
using GUISubject;
using VelmeTro.General;
using VelmeTro.GUI;
using SoftwarePatterns;

namespace Quantification.Forms
{
	public class ModuleQuantifyObjectTrackChart : LMSControlPanel
	{
		protected SoftwarePatterns.IObserver m_Observer;
		protected QuantificationSingleChartObserver m_Chart;
		protected IQuantificationResults m_MotionResults;
		protected ChartSubjectEntries m_ChartEntries;
		protected ResultObject m_obj;
		public ModuleQuantifyObjectTrackChart()
		{
			Text = "Object Velocity";
			m_MotionResults = QuanificationLogic.Instance.TrackingResults;
			m_ChartEntries = new ChartSubjectEntries("ModuleQuantifyObjectTrackChart");
			m_ChartEntries.CanDoRangeMarkerEntry.Set(false);

			QuantificationChartContextMenu menu = new QuantificationChartContextMenu(m_ChartEntries);
			m_Chart = new QuantificationSingleChartObserver(m_ChartEntries, m_MotionResults.SystemOfUnits, null, null, null);
			m_Chart.LMSContextMenu = menu;
			m_Chart.Name = "Motion Speed";
			m_Chart.BackColor = LMSColor.GrayWhite;
			m_Chart.ChartBackColor = Color.White;
			m_Chart.GridColor = LMSColor.GrayWhite;
			m_Chart.ActivRanger = false;
			base.Controls.Add(m_Chart);

			ArrayList trackingResults = m_MotionResults.Select(new Hashtable(), "");
			// The selection must hold at least four entries for this index; a null slot is allowed
			// and is simply not observed.
			m_obj = (ResultObject)trackingResults[3];
		
			base.LinkHelp("OVW/Quantify/OVW_quantify_object_velocity.html");

			m_Observer = SubjectManager.CreateObserver("ModuleQuantifyObjectTrackChart");
			m_Observer.UpdateEvent += OnUpdateObserver;
			m_Observer.Register(m_MotionResults.SubjectEntry);
			m_Observer.Register(m_ChartEntries.GlobalChartDimensionEntry);
			if (m_obj != null)
			{
				m_Observer.Register(m_obj.SubjectEntry);
			}
			UpdateChart();

		}
		
		private void UpdateChart()
		{
			ArrayList trackingResults = m_MotionResults.Select(new Hashtable(), "");
			// The range comes from every tracking result, not only the plotted one, so the axis
			// covers all graphs in the collection.
			MinMaxUpdate(trackingResults);
			ArrayList ResultGraphList = new ArrayList();
			// Only the concrete Graph type is plotted, while MinMaxUpdate accepts any IGraph.
			if (m_obj != null && m_obj.Object is Graph)
			{
				ResultGraphList.Add(m_obj);
			}
			m_Chart.Init(ResultGraphList, SelectorName.Channels);
		}
		private void MinMaxUpdate(ArrayList ResultGraphList)
		{
			// When no result holds an IGraph, min and max stay 0.
			double min = 0;
			double max = 0;

			bool first = true;
			foreach (ResultObject obj in ResultGraphList)
			{
				IGraph graph = obj.Object as IGraph;
				if (graph != null)
				{
					// Min and Max are ordered per graph, so a reversed axis still gives gmin <=
					// gmax.
					double gmin = Math.Min(graph.Axis.Min, graph.Axis.Max);
					double gmax = Math.Max(graph.Axis.Min, graph.Axis.Max);
					if (first)
					{
						min = gmin;
						max = gmax;
						first = false;
					}
					else
					{
						min = Math.Min(min, gmin);
						max = Math.Max(max, gmax);
					}
				}
			}
			{
				GlobalChartDimensions gDim = m_ChartEntries.GlobalChartDimensionEntry.Get();
				// True when the view reaches the old global maximum and starts below it, which
				// means the view is pinned to the right end.
				bool isViewXMaxEqualToGlobXMax = gDim.ViewXMax >= gDim.GlobalXMax && gDim.ViewXMin < gDim.GlobalXMax;
				// A previous maximum of 0 is not counted as growth.
				bool isGlobalXMaxChanged = gDim.GlobalXMax != 0 && gDim.GlobalXMax < max;
				
				gDim.GlobalXMax = max;
				gDim.GlobalXMin = min;

				EAutoScalingType xAutoScalingType = m_ChartEntries.XAutoScalingTypeEntry.Get();
				
				if (xAutoScalingType == EAutoScalingType.Total)
				{
					gDim.ViewXMax = gDim.GlobalXMax;
					gDim.ViewXMin = gDim.GlobalXMin;
				}
				// A pinned view slides right and keeps its width: with an old maximum of 10, a
				// view of 6 to 10 and a new maximum of 15, the view becomes 11 to 15.
				if (isViewXMaxEqualToGlobXMax && isGlobalXMaxChanged)
				{
					double xLength = gDim.ViewXMax - gDim.ViewXMin;
					if (xLength > 0)
					{
						gDim.ViewXMax = gDim.GlobalXMax;
						gDim.ViewXMin = gDim.ViewXMax - xLength;
					}
				}
				m_ChartEntries.GlobalChartDimensionEntry.Set(gDim);
				// Publishes the new dimensions, but OnUpdateObserver does not test the dimension
				// entry, so this alone triggers no chart rebuild here.
				SubjectManager.Update();
			}
		}
		
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (m_Observer != null)
				{
					m_Observer.UpdateEvent -= OnUpdateObserver;
					m_Observer.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			m_Chart.Location = new Point(10, 35);
			m_Chart.Size = new Size(Width - 20, Height - 45);
		}

		protected void OnUpdateObserver(object sender, EventArgs e)
		{
			if (m_Observer.HasEntryChanged(m_MotionResults.SubjectEntry))
			{
				if (m_obj != null)
				{
					m_Observer.UnRegister(m_obj.SubjectEntry);
				}
				ArrayList trackingResults = m_MotionResults.Select(new Hashtable(), "");
				m_obj = (ResultObject)trackingResults[3];
				if (m_obj != null)
				{
					m_Observer.Register(m_obj.SubjectEntry);
				}
				UpdateChart();
			}

			if (m_obj != null && m_Observer.HasEntryChanged(m_obj.SubjectEntry))
			{
				UpdateChart();
			}
		}
	}
}
