/*
 * Displays one motion-speed chart for an externally supplied result set and keeps the shared chart
 * X range in step with that data. The constructor wires a single chart to the given chart entries
 * and registers an observer on the results entry and the global chart dimension entry. It then
 * draws once. On every relevant notification, UpdateChart pulls all results, lets MinMaxUpdate
 * recompute the global X range and move the view window, and passes only the first graph result to
 * the chart. MinMaxUpdate writes back into the dimension entry that the observer itself watches.
 */
using System;
using VelmeTro.GUI;
using SoftwarePatterns;
using System.Drawing;
using System.Collections;
using CommonDataStructures;
using VelmeTro.General;

namespace Quantification.Forms
{
    public class ModuleQuantifyMotionChartDisplay : LMSControlPanel
    {
        #region fields
        protected IObserver m_Observer = null;
        /// <summary>
        /// The only chart in this panel; it is laid out in OnResize and filled by UpdateChart.
        /// </summary>
        protected QuantificationSingleChartObserver m_Chart;

        private ChartSubjectEntries m_ChartSubjectEntries;

        /// <summary>
        /// Source of the results shown; its subject entry is observed and its system of units is
        /// given to the chart.
        /// </summary>
        protected IQuantificationResults m_MotionResults;
        /// <summary>
        /// Shared chart settings: the range marker flag, the X auto-scaling mode and the
        /// global/view X dimensions read and written by MinMaxUpdate.
        /// </summary>
        protected ChartSubjectEntries m_ChartEntries;

        private String m_HelpID;
        #endregion

        /// <summary>
        /// sHelpID is stored as given and published unchanged when the help icon is clicked.
        /// </summary>
        public ModuleQuantifyMotionChartDisplay(IQuantificationResults MotionResults,
            ChartSubjectEntries ChartEntries, 
            String sHelpID)
        {
            m_HelpID = sHelpID;
          
            m_ChartEntries = ChartEntries;
            m_MotionResults = MotionResults;

            // Range markers are switched off in the chart entries, and ActivRanger is cleared on
            // the chart below.
            ChartEntries.CanDoRangeMarkerEntry.Set(false);

            QuantificationChartContextMenu contextmenu = new QuantificationChartContextMenu(ChartEntries);

            // The chart takes its units from the result set, so the axes follow that set's system
            // of units.
            m_Chart = new QuantificationSingleChartObserver(ChartEntries, m_MotionResults.SystemOfUnits, null, null, null);
            m_Chart.LMSContextMenu = contextmenu;
            m_Chart.Name = "Motion Speed";
            m_Chart.BackColor = LMSColor.GrayWhite;
            m_Chart.ChartBackColor = Color.White;
            m_Chart.GridColor = LMSColor.GrayWhite;
            m_Chart.ActivRanger = false;
            Controls.Add(m_Chart);
            
            
            // Both registrations are needed: new results and external changes to the chart
            // dimensions each lead to UpdateChart in OnUpdateObserver.
            m_Observer = SubjectManager.CreateObserver("ModuleQuantifyMotionChartDisplay");
            m_Observer.UpdateEvent += new ObserverUpdateHandler(this.OnUpdateObserver);
            m_Observer.Register(m_MotionResults.SubjectEntry);
            m_Observer.Register(m_ChartEntries.GlobalChartDimensionEntry);


            HelpIcon = true;
            HelpClicked += new EventHandler(ModuleQuantifyMotionChartDisplay_HelpClicked);
            
            // The first draw happens after the observer is wired, so the initial MinMaxUpdate
            // already writes to the observed dimension entry.
            UpdateChart();
        }

        private void ModuleQuantifyMotionChartDisplay_HelpClicked(object sender, EventArgs e)
        {
            GUISubject.GUISubjectNode.Instance.HelpID.Set(m_HelpID);
            m_Observer.Update();
        }

        private void UpdateChart()
        {
            // get results out of container structure
            ArrayList allResults = m_MotionResults.Select(new Hashtable(), "");

            // get min max value
            MinMaxUpdate(allResults);


            // filter for a single graph
            ArrayList VisibleResults = new ArrayList();
            // The X range above is computed over every graph result, but the chart is given at
            // most one: the first result whose object is an IGraph. An empty list is passed when
            // there is none.
            foreach (ResultObject resultObject in allResults)
            {
                if (resultObject.Object is IGraph)
                {
                    VisibleResults.Add(resultObject);
                    break;
                }
            }

            // display
            m_Chart.Init(VisibleResults, SelectorName.Channels);
        }


        /// <summary>
        /// Builds the union of the X axis ranges of all graph results and stores it as the global
        /// range in the chart dimensions. It then adjusts the view window to the auto-scaling mode
        /// and to data growth. With no graph results, both global bounds become 0.
        /// </summary>
        private void MinMaxUpdate(ArrayList ResultGraphList)
        {
            double XMin = 0;
            double XMax = 0;
            bool bFirst = true;
            foreach (ResultObject resObj in ResultGraphList)
            {
                IGraph theGraph = resObj.Object as IGraph;
                if (theGraph != null)
                {
                    double XMinCompare = theGraph.Axis.Min;
                    double XMaxCompare = theGraph.Axis.Max;

                    // Reversed axes are normalised first, so an axis from 80 down to 20 counts as
                    // [20, 80].
                    if (XMinCompare > XMaxCompare)
                    {
                        double tmp = XMinCompare;
                        XMinCompare = XMaxCompare;
                        XMaxCompare = tmp;                        
                    }

                    // The first graph seeds the range so the start values of 0 don't distort it.
                    // Axes [0, 50] and [80, 20] give [0, 80].
                    if (bFirst)
                    {
                        XMin = XMinCompare;
                        XMax = XMaxCompare;
                        bFirst = false;
                    }
                    else
                    {
                        XMin = Math.Min(XMin, XMinCompare);
                        XMax = Math.Max(XMax, XMaxCompare);
                    }
                }
            }

            // Both flags below are computed from the old global range, before it is overwritten.
            GlobalChartDimensions dim = m_ChartEntries.GlobalChartDimensionEntry.Get();

            // True when the view window reaches the old global maximum while still starting below
            // it, meaning the user is looking at the end of the data.
            bool bViewAtGlobalXMax = (dim.ViewXMax >= dim.GlobalXMax) && (dim.ViewXMin < dim.GlobalXMax);
            // True when an earlier, non-zero global maximum is exceeded by the new data.
            bool bGlobalViewChanged = (dim.GlobalXMax != 0 && dim.GlobalXMax < XMax); // vorher nicht reseted (z.B. 1000) 
            
            dim.GlobalXMax = XMax;
            dim.GlobalXMin = XMin;

            // correctly display and handle the range marker
            {
                EAutoScalingType eType = m_ChartEntries.XAutoScalingTypeEntry.Get();
                // In OptimumView mode the view always covers the whole global range.
                if (eType == EAutoScalingType.OptimumView)
                {
                    dim.ViewXMax = dim.GlobalXMax;
                    dim.ViewXMin = dim.GlobalXMin;
                }

                double vl = 0;
                // When the view sat at the end and the data grew, the view keeps its width and
                // slides to the new end. Example: old maximum 100, view 60..100, new maximum 150
                // gives width 40 and view 110..150. A width of 0 or less leaves the view
                // unchanged.
                if (bViewAtGlobalXMax)
                { // if viewmanager delivers a valid height
                    if (bGlobalViewChanged)
                    { // adapt ViewMax to old Value
                        vl = dim.ViewXMax - dim.ViewXMin;
                        if (vl > 0)
                        {
                            dim.ViewXMax = dim.GlobalXMax;
                            dim.ViewXMin = dim.ViewXMax - vl;
                        }
                    }
                }
            }

            // Writing the dimensions back and calling SubjectManager.Update notifies every
            // observer of this entry, including this panel's own.
            m_ChartEntries.GlobalChartDimensionEntry.Set(dim);
            SubjectManager.Update();
        }

        /// <summary>
        /// Observer and entries are released only on explicit disposal, with the handler detached
        /// before the observer is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_Observer != null)
                {
                    m_Observer.UpdateEvent -= new ObserverUpdateHandler(this.OnUpdateObserver);
                    m_Observer.Dispose();
                }

                if (m_ChartSubjectEntries != null)
                {
                    m_ChartSubjectEntries.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Same layout as the other chart panels: 10 pixel side and bottom margins and a 35 pixel
        /// header strip.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            // Resize Charts
            m_Chart.Location = new Point(10, 35);
            m_Chart.Size = new Size(Width - 20, Height - 45);
        }

        /// <summary>
        /// Each changed entry triggers a full UpdateChart, so a notification where both entries
        /// changed redraws twice.
        /// </summary>
        protected void OnUpdateObserver(object sender, EventArgs e)
        {
            if (m_Observer.HasEntryChanged(m_MotionResults.SubjectEntry))
            {
                UpdateChart();
            }
            if (m_Observer.HasEntryChanged(m_ChartEntries.GlobalChartDimensionEntry))
            {
                UpdateChart();
            }
        }
        
    }
}
