/*
 * Shows the statistics panel for whichever intensity tool the quantification logic currently
 * selects. The constructor builds one statistics container per tool (line profile, stack profile,
 * histogram, PSF). It then registers an observer on the current-tool entry. Each time that entry
 * changes, UpdateDisplay makes the matching container the only one of the four hosted in this
 * panel. It also sets the panel title and help link and resizes the container to fill the panel
 * below a fixed top strip.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VelmeTro.GUI;
using ResLibrary.ViewModel;
using SoftwarePatterns;

namespace Quantification.Forms
{
    public class ModuleQuantifyStatisticsDisplay : LMSControlPanel
    {
        /// <summary>
        ///     Observer instance after registration in subject
        /// </summary>
        protected IObserver m_Observer;
        /// <summary>
        /// Only one of these four containers is a child control at a time; the others stay alive
        /// but detached, so switching tools keeps each container's state.
        /// </summary>
        protected QuantificationStatisticsContainer m_LineProfileStatistics;
        protected QuantificationStatisticsContainer m_StackProfileStatistics;
        protected QuantificationStatisticsContainer m_HistogramStatistics;
        protected QuantificationStatisticsContainer m_PSFStatistics;

        #region Constructors

        public ModuleQuantifyStatisticsDisplay()
        {
            // Each container gets its own tool's ROI selection, channel selection and results, but
            // all four take their sorting, split-charts and image-gallery settings from the stack
            // profile entries.
            m_LineProfileStatistics = new QuantificationStatisticsContainer(QuanificationLogic.Instance.QuantifyEntries.LineProfileEntries.ROISelection, QuanificationLogic.Instance.QuantifyEntries.LineProfileEntries.ChannelSelection,
                QuanificationLogic.Instance.QuantifyEntries.StackProfileEntries.Sorting, QuanificationLogic.Instance.QuantifyEntries.StackProfileEntries.Sorting_SplitOtherCharts, QuanificationLogic.Instance.QuantifyEntries.StackProfileEntries.Sorting_ShowImageGallery,
                QuanificationLogic.Instance.LineProfileResults);
            m_StackProfileStatistics = new QuantificationStatisticsContainer(QuanificationLogic.Instance.QuantifyEntries.StackProfileEntries.ROISelection, QuanificationLogic.Instance.QuantifyEntries.StackProfileEntries.ChannelSelection,
                QuanificationLogic.Instance.QuantifyEntries.StackProfileEntries.Sorting, QuanificationLogic.Instance.QuantifyEntries.StackProfileEntries.Sorting_SplitOtherCharts, QuanificationLogic.Instance.QuantifyEntries.StackProfileEntries.Sorting_ShowImageGallery,
                QuanificationLogic.Instance.StackProfileResults);
            m_HistogramStatistics = new QuantificationStatisticsContainer(QuanificationLogic.Instance.QuantifyEntries.HistogramEntries.ROISelection, QuanificationLogic.Instance.QuantifyEntries.HistogramEntries.ChannelSelection,
                QuanificationLogic.Instance.QuantifyEntries.StackProfileEntries.Sorting, QuanificationLogic.Instance.QuantifyEntries.StackProfileEntries.Sorting_SplitOtherCharts, QuanificationLogic.Instance.QuantifyEntries.StackProfileEntries.Sorting_ShowImageGallery,
                QuanificationLogic.Instance.HistogramResults);
            m_PSFStatistics = new QuantificationStatisticsContainer(QuanificationLogic.Instance.QuantifyEntries.PSFEntries.ROISelection, QuanificationLogic.Instance.QuantifyEntries.PSFEntries.ChannelSelection,
                QuanificationLogic.Instance.QuantifyEntries.StackProfileEntries.Sorting, QuanificationLogic.Instance.QuantifyEntries.StackProfileEntries.Sorting_SplitOtherCharts, QuanificationLogic.Instance.QuantifyEntries.StackProfileEntries.Sorting_ShowImageGallery,
                QuanificationLogic.Instance.PSFResults);
            // The observer must exist before UpdateDisplay so that later tool changes reach this
            // panel; UpdateDisplay then attaches the container for the tool selected at
            // construction time.
            CreateObserver();
            UpdateDisplay();
        }




        #endregion




        #region destructor

        /// <summary>
        /// The observer is detached and disposed whether or not disposing is true, so the shared
        /// tool entry stops calling back into this panel.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (null != m_Observer)
            {
                m_Observer.UpdateEvent -= OnUpdateObserver;
                m_Observer.Dispose();
            }
            // The containers are disposed explicitly because the three not currently shown are not
            // in Controls, so the base disposal, which releases child controls, would not reach
            // them.
            if (disposing)
            {
                m_LineProfileStatistics.Dispose();
                m_StackProfileStatistics.Dispose();
                m_HistogramStatistics.Dispose();
                m_PSFStatistics.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion destructor

        #region initialization

        /// <summary>
        ///     Create observers and register observer in required subjects
        /// </summary>
        private void CreateObserver()
        {
            // The returned observer raises UpdateEvent for changes in every subject it is
            // registered with; here that is only the current intensity tool entry.
            m_Observer = SubjectManager.CreateObserver("ModuleQuantifyStatisticsDisplay");
            m_Observer.UpdateEvent += OnUpdateObserver;
            m_Observer.Register(QuanificationLogic.Instance.QuantifyEntries.CurrentIntensityTool);
            m_Observer.Update();
        }

        #endregion initialization

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            ResizeStatisticsContainer();
        }

        /// <summary>
        /// Runs for every change of the current intensity tool and rebuilds the display from that
        /// tool's value.
        /// </summary>
        protected void OnUpdateObserver(object sender, System.EventArgs e)
        {
            UpdateDisplay();
        }
        /// <summary>
        /// All four containers get the same bounds, so the hidden ones already have the right size
        /// when a tool switch attaches them.
        /// </summary>
        private void ResizeStatisticsContainer()
        {
            m_LineProfileStatistics.Location = new System.Drawing.Point(10, 35);
            // The container keeps a 10 px margin on the left, right and bottom and starts 35 px
            // from the top. For example, a 400 x 300 panel gives a 380 x 255 container at (10,
            // 35).
            m_LineProfileStatistics.Size = new System.Drawing.Size(Width - 20, Height - 45);

            m_StackProfileStatistics.Location = new System.Drawing.Point(10, 35);
            m_StackProfileStatistics.Size = new System.Drawing.Size(Width - 20, Height - 45);

            m_HistogramStatistics.Location = new System.Drawing.Point(10, 35);
            m_HistogramStatistics.Size = new System.Drawing.Size(Width - 20, Height - 45);

            m_PSFStatistics.Location = new System.Drawing.Point(10, 35);
            m_PSFStatistics.Size = new System.Drawing.Size(Width - 20, Height - 45);
        }

        /// <summary>
        /// Reads the tool value afresh on each call rather than caching it, so the shown container
        /// always follows the entry's current value.
        /// </summary>
        private void UpdateDisplay()
        {
            EQuantifyIntensityToolType l_CurrentIntensityTool = QuanificationLogic.Instance.QuantifyEntries.CurrentIntensityTool.Get();
            // A value matching none of the four cases leaves the hosted container, title and help
            // link unchanged; only the resize and refresh below still run.
            switch(l_CurrentIntensityTool)
            {
                case EQuantifyIntensityToolType.LineProfile:
                    // The chosen container is added and the other three removed, so exactly one
                    // statistics container is hosted after a matched case. Removing a control that
                    // is not in the collection has no effect.
                    this.Controls.Add(m_LineProfileStatistics);
                    this.Controls.Remove(m_StackProfileStatistics);
                    this.Controls.Remove(m_HistogramStatistics);
                    this.Controls.Remove(m_PSFStatistics);
                    // The title is the localized tool name, a space, and the localized statistics
                    // header.
                    this.Text = LanguageService.Instance.GetLocalizedString(@"ID_QuantificationIntensityTool_LineProfile") + " " + LanguageService.Instance.GetLocalizedString(@"ID_ModuleQuantifyStatisticsDisplay_Header");
                    // The help link is switched together with the title, so help always opens the
                    // page for the statistics now shown.
                    this.LinkHelp(@"OVW/Quantify/OVW_quantify_line_profile_statistics.html");
                    break;
                case EQuantifyIntensityToolType.StackProfile:
                    this.Controls.Add(m_StackProfileStatistics);
                    this.Controls.Remove(m_LineProfileStatistics);
                    this.Controls.Remove(m_HistogramStatistics);
                    this.Controls.Remove(m_PSFStatistics);
                    this.Text = LanguageService.Instance.GetLocalizedString(@"ID_QuantificationIntensityTool_StackProfile") + " " + LanguageService.Instance.GetLocalizedString(@"ID_ModuleQuantifyStatisticsDisplay_Header");
                    this.LinkHelp(@"OVW/Quantify/OVW_quantify_stack_profile_statistics.html");
                    break;
                case EQuantifyIntensityToolType.Histogram:
                    this.Controls.Add(m_HistogramStatistics);
                    this.Controls.Remove(m_LineProfileStatistics);
                    this.Controls.Remove(m_StackProfileStatistics);
                    this.Controls.Remove(m_PSFStatistics);
                    this.Text = LanguageService.Instance.GetLocalizedString(@"ID_QuantificationIntensityTool_Histogram") + " " + LanguageService.Instance.GetLocalizedString(@"ID_ModuleQuantifyStatisticsDisplay_Header");
                    this.LinkHelp(@"OVW/Quantify/OVW_quantify_histogram_statistics.html");
                    break;
                case EQuantifyIntensityToolType.PSF:
                    this.Controls.Add(m_PSFStatistics);
                    this.Controls.Remove(m_LineProfileStatistics);
                    this.Controls.Remove(m_StackProfileStatistics);
                    this.Controls.Remove(m_HistogramStatistics);
                    this.Text = LanguageService.Instance.GetLocalizedString(@"ID_QuantificationIntensityTool_PSF") + " " + LanguageService.Instance.GetLocalizedString(@"ID_ModuleQuantifyStatisticsDisplay_Header");
                    this.LinkHelp(@"OVW/Quantify/OVW_quantify_psf_statistics.html");
                    break;
            }
            // Resizing after the switch gives the newly attached container the current panel
            // bounds; the refresh then repaints the panel.
            ResizeStatisticsContainer();
            this.Refresh();
        }
    }
}
