/*
 * Shows the chart set for whichever intensity quantification tool is currently selected, keeping
 * four chart containers alive and swapping which one sits in the panel. The constructor builds all
 * four containers from the shared quantification entries and results, then creates an observer on
 * the current-tool entry. It also calls UpdateDisplay once so the panel starts in the right state.
 * Each later observer notification runs UpdateDisplay again, which swaps the visible container,
 * rewrites the header text and help ID, and re-lays out the charts. The help click publishes that
 * help ID to the GUI subject node.
 */
using System;
using VelmeTro.GUI;
using SoftwarePatterns;
using System.Drawing;
using ResLibrary.ViewModel;

namespace Quantification.Forms
{
    public class ModuleQuantifyIntensityChartDisplay : LMSControlPanel
    {
        #region fields
        /// <summary>
        /// Watches the current intensity tool entry; it is also used by the help handler to push
        /// the help ID change.
        /// </summary>
        protected IObserver m_Observer = null;
        /// <summary>
        /// Help topic key for the tool currently shown, set by UpdateDisplay and read by the help
        /// click handler.
        /// </summary>
        private String m_HelpID;
        #endregion

        #region Charts

        // Charts
        protected QuantificationChartContainer m_LineProfileCharts;
        protected QuantificationChartContainer m_StackProfileCharts;
        protected QuantificationChartContainer m_HistogramCharts;
        protected QuantificationChartContainer m_PSFCharts;
        
        
        #endregion
        /// <summary>
        /// The containers are built before CreateObserver and UpdateDisplay because UpdateDisplay
        /// adds and removes them from Controls.
        /// </summary>
        public ModuleQuantifyIntensityChartDisplay()
        {
            
            // Each container is paired with the entries and the result set of one tool type, so
            // each keeps its own chart state while hidden.
            m_LineProfileCharts = new QuantificationChartContainer(QuanificationLogic.Instance.QuantifyEntries.LineProfileEntries, QuanificationLogic.Instance.LineProfileResults, true, null);
            m_StackProfileCharts = new QuantificationChartContainer(QuanificationLogic.Instance.QuantifyEntries.StackProfileEntries, QuanificationLogic.Instance.StackProfileResults, true, null);
            
            m_HistogramCharts = new QuantificationChartContainer(QuanificationLogic.Instance.QuantifyEntries.HistogramEntries, QuanificationLogic.Instance.HistogramResults, true, null);
            m_PSFCharts = new QuantificationChartContainer(QuanificationLogic.Instance.QuantifyEntries.PSFEntries, QuanificationLogic.Instance.PSFResults, true, null);
            
            CreateObserver();
            // Called explicitly so the initial container, header and help ID match the tool
            // already selected.
            UpdateDisplay();

            HelpIcon = true;
            HelpClicked += new EventHandler(Panel_HelpClicked);
        }


        /// <summary>
        /// The observer handler is detached before the observer is disposed so no update reaches a
        /// panel that is being torn down.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (m_Observer != null)
            {
                m_Observer.UpdateEvent -= new ObserverUpdateHandler(this.OnUpdateObserver);
                m_Observer.Dispose();
            }
            if (disposing)
            {
                m_LineProfileCharts.Dispose();
                m_StackProfileCharts.Dispose();
                m_HistogramCharts.Dispose();
                m_PSFCharts.Dispose();
            }
            base.Dispose(disposing);
        }

        private void CreateObserver()
        {
            // The observer is registered only on the current intensity tool entry, so only a tool
            // switch triggers UpdateDisplay.
            m_Observer = SubjectManager.CreateObserver("ModuleQuantifyIntensityChartDisplay");
            m_Observer.UpdateEvent += new ObserverUpdateHandler(this.OnUpdateObserver);
            m_Observer.Register(QuanificationLogic.Instance.QuantifyEntries.CurrentIntensityTool);
            m_Observer.Update();
        }

        /// <summary>
        /// Every resize re-lays out all four containers, including the ones not currently in
        /// Controls, so a hidden one has the right size when it is swapped in.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            ResizeChartContainer();
        }

        private void ResizeChartContainer()
        {
            // Resize Charts
            m_LineProfileCharts.Location = new Point(10, 35);
            // The chart fills the panel with a 10 pixel margin left, right and bottom and 35
            // pixels at the top for the header. For example, a 400×300 panel gives a 380×255 chart
            // at (10, 35).
            m_LineProfileCharts.Size = new Size(Width - 20, Height - 45);
            m_StackProfileCharts.Location = new Point(10, 35);
            m_StackProfileCharts.Size = new Size(Width - 20, Height - 45);
            m_HistogramCharts.Location = new Point(10, 35);
            m_HistogramCharts.Size = new Size(Width - 20, Height - 45);
            m_PSFCharts.Location = new Point(10, 35);
            m_PSFCharts.Size = new Size(Width - 20, Height - 45);
        }

        protected void OnUpdateObserver(object sender, EventArgs e)
        {
            UpdateDisplay();
        }

        //
        // changes display
        //
        private void UpdateDisplay()
        {
            // The tool type is read from the shared entry on each call rather than cached, so the
            // display follows whatever was last set.
            EQuantifyIntensityToolType type = QuanificationLogic.Instance.QuantifyEntries.CurrentIntensityTool.Get();
            // Every case follows the same pattern: add the matching container, remove the other
            // three, build the header from the tool name plus the common header string, and set
            // the help key. A tool type with no case leaves the controls, text and help ID as they
            // were.
            switch (type)
            {
                case EQuantifyIntensityToolType.LineProfile:
                    Controls.Add(m_LineProfileCharts);
                    Controls.Remove(m_StackProfileCharts);
                    Controls.Remove(m_HistogramCharts);
                    Controls.Remove(m_PSFCharts);

                    Text = LanguageService.Instance.GetLocalizedString("ID_QuantificationIntensityTool_LineProfile") + " " + LanguageService.Instance.GetLocalizedString("ID_ModuleQuantifyChartDisplay_Header");
                    m_HelpID = "LineProfileCharts";
                    break;
                case EQuantifyIntensityToolType.StackProfile:
                    Controls.Add(m_StackProfileCharts);
                    Controls.Remove(m_LineProfileCharts);
                    Controls.Remove(m_HistogramCharts);
                    Controls.Remove(m_PSFCharts);
                    
                    Text = LanguageService.Instance.GetLocalizedString("ID_QuantificationIntensityTool_StackProfile") + " " + LanguageService.Instance.GetLocalizedString("ID_ModuleQuantifyChartDisplay_Header");
                    m_HelpID = "StackProfileCharts";
                    break;
                
                case EQuantifyIntensityToolType.Histogram:
                    Controls.Add(m_HistogramCharts);
                    Controls.Remove(m_LineProfileCharts);
                    Controls.Remove(m_StackProfileCharts);
                    Controls.Remove(m_PSFCharts);

                    Text = LanguageService.Instance.GetLocalizedString("ID_QuantificationIntensityTool_Histogram") + " " + LanguageService.Instance.GetLocalizedString("ID_ModuleQuantifyChartDisplay_Header");
                    m_HelpID = "HistogramCharts";break;
                case EQuantifyIntensityToolType.PSF:
                    Controls.Add(m_PSFCharts);
                    Controls.Remove(m_LineProfileCharts);
                    Controls.Remove(m_StackProfileCharts);
                    Controls.Remove(m_HistogramCharts);

                    Text = LanguageService.Instance.GetLocalizedString("ID_QuantificationIntensityTool_PSF") + " " + LanguageService.Instance.GetLocalizedString("ID_ModuleQuantifyChartDisplay_Header");
                    m_HelpID = "PSFCharts";break;
            }
            // Re-applies the layout after the swap, then repaints with the new header.
            ResizeChartContainer();
            Refresh();
        }

        private void Panel_HelpClicked(object sender, EventArgs e)
        {
            // The help ID is set in the shared GUI subject node and the observer update is
            // triggered so the change is propagated.
            GUISubject.GUISubjectNode.Instance.HelpID.Set(m_HelpID);
            m_Observer.Update();
        }
    }
}
