/*
 * Builds a chart context menu whose commands depend on capability flags read from a
 * ChartSubjectEntries object, and turns menu clicks into public events or writes to shared state
 * entries. CreateMenu snapshots the flags through CheckCanDo, tears down any earlier commands with
 * DisposeMenu and then adds one command or submenu group for each enabled capability. When chart
 * entries are given, an observer is registered on the capability, appearance, normalize, range
 * marker, data picker and range selection entries. OnUpdateObserver then either patches Enabled
 * states in place or rebuilds the whole menu. The parameterless constructor has no entries or
 * observer, so every flag stays false and the menu is empty.
 */
using System;
using System.Collections;

using SoftwarePatterns;
using CommonDataStructures;

using ResLibrary.ViewModel;

using VelmeTro.SubControls;

namespace Quantification.Forms
{
	/// <summary>
	/// Context menu.
	/// Allows the user to select tools that can be used on the chart area.
	/// </summary>
    public class QuantificationChartContextMenu : VelmeTro.GUI.LMSContextMenu
    {
        /// <summary>
        /// Source of every capability flag and of the chart state the menu shows and edits; null
        /// when the parameterless constructor is used, and the guarded methods then do nothing.
        /// </summary>
        private ChartSubjectEntries m_ChartEntries = null;
        /// <summary>
        /// Created only by the constructor that takes chart entries, so Dispose must check it for
        /// null.
        /// </summary>
        private IObserver m_Observer = null;
        /// <summary>
        /// Submenu parent that has no Click handler of its own; it is assigned in both the range
        /// marker and the range selection branches of CreateMenu, so when both are on it refers to
        /// the range selection parent.
        /// </summary>
        private MenuCommand MCRangeTool = null;
        private MenuCommand MCDataPickerTool = null;
        private MenuCommand mcRangeMarker = null;
        private MenuCommand mcRangeMarkerZoom = null;
        private MenuCommand mcRangeSelectionAdd = null;
        private MenuCommand mcRangeSelectionRemove = null;
        private MenuCommand mcCrossMarker = null;
        private MenuCommand mcScaling = null;
        private MenuCommand mcExport = null;
        private MenuCommand mcExportAll = null;
        private MenuCommand mcCopyClipboard = null;
        private MenuCommand mcCopyAllClipboard = null;
        private MenuCommand mcGraphView = null;
        private MenuCommand MCTiffFile = null;
        private MenuCommand MCJpegFile = null;
        private MenuCommand MCExcelFile = null;
        private MenuCommand MCAllTiffFile = null;
        private MenuCommand MCAllJpegFile = null;
        private MenuCommand MCBarGraph = null;
        private MenuCommand MCLineGraph = null;
        private MenuCommand MCNormalize = null;
        private MenuCommand MCShowDataPoints = null;
        private MenuCommand mcExportToDyeDB;

		/// <summary>
		/// Each event is raised by a private click handler below, passing the clicked MenuCommand
		/// as sender; every handler checks for null first, so an event with no subscribers is
		/// simply skipped.
		/// </summary>
		public event EventHandler EventScalingCommand     = null;
		public event EventHandler EventExportTiffCommand  = null;
		public event EventHandler EventExportJpegCommand  = null;
		public event EventHandler EventExportExcelCommand = null;
        public event EventHandler EventExportAllTiffCommand  = null;
        public event EventHandler EventExportAllJpegCommand  = null;
        public event EventHandler EventCopyClipboardCommand  = null;
        public event EventHandler EventCopyAllClipboardCommand = null;
        public event EventHandler EventRangeMarkerSelect = null;
        public event EventHandler EventRangeMarkerZoomSelect = null;
        public event EventHandler EventRangeSelectionAdd = null;
        public event EventHandler EventRangeSelectionRemove = null;
        public event EventHandler EventCrossMarkerSelect = null;
        public event EventHandler EventBarGraphSelect = null;
        public event EventHandler EventLineGraphSelect = null;
        public event EventHandler EventNormalizeCommand = null;
		public event EventHandler EventShowDataPointsCommand = null;
		public event EventHandler EventExportToDyeDBCommand;

        /// <summary>
        /// Snapshots of the capability entries, refreshed by CheckCanDo at the start of each
        /// CreateMenu; they decide which commands exist, not whether they are enabled.
        /// </summary>
        private bool m_CanDoRangeMarker = false;
        private bool m_bCanDoRangeSelection = false;
        private bool m_bCanDoScaling = false;
        private bool m_bCanDoExport = false;
        private bool m_bCanDoExportAllCharts = false;
        private bool m_bCanDoDataPicker = false;
        private bool m_CanDoChangeDataAppearance = false;
        private bool m_bCanDoNormalize = false;

        public QuantificationChartContextMenu(ChartSubjectEntries ChartEntries)
        {
            // Must be assigned before CreateMenu, because CheckCanDo reads it to set the flags.
            m_ChartEntries = ChartEntries;

            CreateMenu();
            // The observer is registered after the menu is built, so the first build does not go
            // through OnUpdateObserver.
            CreateObserver();
        }

        public QuantificationChartContextMenu()
        {
            CreateMenu();
        }

        private void CreateObserver()
        {
            m_Observer = SubjectManager.CreateObserver("QuantificationChartContextMenu");
            m_Observer.UpdateEvent += new ObserverUpdateHandler(this.OnUpdateObserver);

            // Every registered entry can make OnUpdateObserver run; that method only acts on the
            // range marker state, the two range selection entries, and the three entries that
            // force a rebuild.
            m_Observer.Register(m_ChartEntries.CanDoRangeMarkerEntry);
            m_Observer.Register(m_ChartEntries.CanDoRangeSelectionEntry);
            m_Observer.Register(m_ChartEntries.CanDoExportEntry);
            m_Observer.Register(m_ChartEntries.CanDoExportAllChartsEntry);
            m_Observer.Register(m_ChartEntries.CanDoScalingEntry);
            m_Observer.Register(m_ChartEntries.CanDoDataPickerEntry);
            m_Observer.Register(m_ChartEntries.CanDoChangeDataAppearanceEntry);
            m_Observer.Register(m_ChartEntries.CanDoExportTODyeDB);
            
            m_Observer.Register(m_ChartEntries.DataAppearanceEntry);
			// These two states come from the shared QuantificationSubjectNode.Instance rather than
			// from m_ChartEntries.
			m_Observer.Register(QuantificationSubjectNode.Instance.RangeMarkerActiveState);
            m_Observer.Register(QuantificationSubjectNode.Instance.DataPickerActiveState);

            m_Observer.Register(m_ChartEntries.CanDoNormalizeEntry);
            m_Observer.Register(m_ChartEntries.NormalizeEntry);

            m_Observer.Register(m_ChartEntries.ChartMaxRangeSelections);
            m_Observer.Register(m_ChartEntries.ChartRangeSelection);
        }

        /// <summary>
        /// Delete the object
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Menu commands are torn down first, so their Click handlers are detached before the
            // observer stops sending updates.
            DisposeMenu();
            
            if(m_Observer != null)
            {
                // Removing a newly created delegate works because C# delegates compare equal when
                // they have the same target and method.
                m_Observer.UpdateEvent -= new ObserverUpdateHandler(this.OnUpdateObserver);
                m_Observer.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// Find out what sort of analysis this is and determine what tools to offer
        /// </summary>
        private void CheckCanDo()
        {
            // Without entries the flags keep their previous values, which after the parameterless
            // constructor are all false.
            if(m_ChartEntries != null)
            {
                m_CanDoRangeMarker = m_ChartEntries.CanDoRangeMarkerEntry.Get();
                m_bCanDoRangeSelection = m_ChartEntries.CanDoRangeSelectionEntry.Get();
                m_bCanDoDataPicker = m_ChartEntries.CanDoDataPickerEntry.Get();
                m_bCanDoExport = m_ChartEntries.CanDoExportEntry.Get();
                m_bCanDoExportAllCharts = m_ChartEntries.CanDoExportAllChartsEntry.Get();
                m_bCanDoScaling = m_ChartEntries.CanDoScalingEntry.Get();
                m_CanDoChangeDataAppearance = m_ChartEntries.CanDoChangeDataAppearanceEntry.Get();
                m_bCanDoNormalize = m_ChartEntries.CanDoNormalizeEntry.Get();
            }
        }

        /// <summary>
        /// Returns how many range selections exist and writes the allowed maximum through the ref
        /// parameter; with no entries it returns 0 and leaves the maximum as the caller set it.
        /// </summary>
        private int GetCurrSelectorVals(ref uint uiMaxSelectors)
        {
            int iNrOfSelectors = 0;

            if(m_ChartEntries != null)
            {
                ArrayList aCurrSelections = m_ChartEntries.ChartRangeSelection.Get();
                iNrOfSelectors = aCurrSelections.Count;
                uiMaxSelectors = m_ChartEntries.ChartMaxRangeSelections.Get();
            }
            return iNrOfSelectors;
        }

        private void UpdateRangeSelectionMenu()
        {
            // Skipped when range selection is off, because the Add and Remove commands are null
            // then.
            if(m_bCanDoRangeSelection)
            {
                uint uiMaxSel = 0;
                int iNrSel;

                iNrSel = GetCurrSelectorVals(ref uiMaxSel);

                // The int and uint values are compared after both are widened to long; for
                // example, 2 selections with a maximum of 3 enables Add, 3 of 3 disables it, and a
                // maximum of 0 always disables it.
                mcRangeSelectionAdd.Enabled = (iNrSel < uiMaxSel);
                // Remove is available only while at least one selection exists.
                mcRangeSelectionRemove.Enabled = (iNrSel > 0);
            }
        }

        /// <summary>
        /// Destroy a menu system.
        /// </summary>
        private void DisposeMenu()
        {

            // Each block detaches the Click handler that CreateMenu attached, disposes the command
            // and nulls the field, so CreateMenu can rebuild without duplicate handlers and later
            // null checks see a clean state.
            if(MCNormalize != null)
            {
                MCNormalize.Click -= new EventHandler(this.OnNormalizeData);
                MCNormalize.Dispose();
                MCNormalize = null;
            }
            // Submenu parents such as this one have no handler, so they are only disposed.
            if(MCRangeTool != null)
            {
                MCRangeTool.Dispose();
                MCRangeTool = null;
            } 
            if(mcRangeMarker != null)
            {
                mcRangeMarker.Click -= new System.EventHandler(mcRangeMarker_Click);
                mcRangeMarker.Dispose();
                mcRangeMarker = null;
            }
            if(mcRangeMarkerZoom != null)
            {
                mcRangeMarkerZoom.Click -= new System.EventHandler(mcRangeMarkerZoom_Click);
                mcRangeMarkerZoom.Dispose();
                mcRangeMarkerZoom = null;
            }
            if(mcRangeSelectionAdd != null)
            {
                mcRangeSelectionAdd.Click -= new System.EventHandler(mcRangeSelectionAdd_Click);
                mcRangeSelectionAdd.Dispose();
                mcRangeSelectionAdd = null;
            }
            if(mcRangeSelectionRemove != null)
            {
                mcRangeSelectionRemove.Click -= new System.EventHandler(mcRangeSelectionRemove_Click);
                mcRangeSelectionRemove.Dispose();
                mcRangeSelectionRemove = null;
            }
            if(MCDataPickerTool != null)
            {
                MCDataPickerTool.Dispose();
                MCDataPickerTool = null;
            }
            if(mcCrossMarker != null)
            {
                mcCrossMarker.Click -= new System.EventHandler(mcCrossMarker_Click);
                mcCrossMarker.Dispose();
                mcCrossMarker = null;
            }
            if(mcScaling != null)
            {
                mcScaling.Click -= new EventHandler(this.OnMCScaling);
                mcScaling.Dispose();
                mcScaling = null;
            }
            if(mcExportToDyeDB != null)
            {
                mcExportToDyeDB.Click -= new EventHandler(mcExportToDyeDB_Click);
                mcExportToDyeDB.Dispose();
                mcExportToDyeDB = null;
            }
            if(mcExport != null)
            {
                mcExport.Dispose();
                mcExport = null;
            }
            if(MCTiffFile != null)
            {
                MCTiffFile.Click -= new EventHandler(this.OnExportTiff);
                MCTiffFile.Dispose();
                MCTiffFile = null;
            }
            if(MCJpegFile != null)
            {
                MCJpegFile.Click -= new EventHandler(this.OnExportJpeg);
                MCJpegFile.Dispose();
                MCJpegFile = null;
            }
            if(MCExcelFile != null)
            {
                MCExcelFile.Click -= new EventHandler(this.OnExportExcel);
                MCExcelFile.Dispose();
                MCExcelFile = null;
            }
            if(mcExportAll != null)
            {
                mcExportAll.Dispose();
                mcExportAll = null;
            }
            if(MCAllTiffFile != null)
            {
                MCAllTiffFile.Click -= new EventHandler(this.OnExportAllTiff);
                MCAllTiffFile.Dispose();
                MCAllTiffFile = null;
            }
            if(MCAllJpegFile != null)
            {
                MCAllJpegFile.Click -= new EventHandler(this.OnExportAllJpeg);
                MCAllJpegFile.Dispose();
                MCAllJpegFile = null;
            }
            if(mcCopyClipboard != null)
            {
                mcCopyClipboard.Click -= new EventHandler(this.OnCopyClipboard);
                mcCopyClipboard.Dispose();
                mcCopyClipboard = null;
            }
            if(mcCopyAllClipboard != null)
            {
                mcCopyAllClipboard.Click -= new EventHandler(this.OnCopyAllClipboard);
                mcCopyAllClipboard.Dispose();
                mcCopyAllClipboard = null;
            }
            if(mcGraphView != null)
            {
                mcGraphView.Dispose();
                mcGraphView  = null;
            }
            if(MCBarGraph != null)
            {
                MCBarGraph.Click -= new EventHandler(this.OnMCShowBarGraph);
                MCBarGraph.Dispose();
                MCBarGraph = null;
            }
            if(MCLineGraph != null)
            {
                MCLineGraph.Click -= new EventHandler(this.OnMCShowLineGraph);
                MCLineGraph.Dispose();
                MCLineGraph = null;
            }
            // Clears the top-level list; submenu children were added to their parents' lists, not
            // to this one.
            this.MenuCommands.Clear();
        }

        private void CreateMenu()
        {
            // Flags are read before teardown so the rebuild reflects the current entry values.
            CheckCanDo();
            DisposeMenu();

            if(m_bCanDoNormalize)
            {
                MCNormalize = new MenuCommand();
                MCNormalize.Text = LanguageService.Instance.GetLocalizedString("ID_QuantificationChartContextMenu_MenuNormalize");
                // NormalizeEntry is safe to read here because m_bCanDoNormalize can only be true
                // when m_ChartEntries is not null.
                MCNormalize.Checked = m_ChartEntries.NormalizeEntry.Value;
                MCNormalize.Click += new EventHandler(this.OnNormalizeData);
                this.MenuCommands.Add(MCNormalize);
            }


            if(m_CanDoRangeMarker)
            {
                MCRangeTool               = new MenuCommand();
                MCRangeTool.Text          = LanguageService.Instance.GetLocalizedString("ID_QuantificationChartContextMenu_MenuRangeMarker");
                this.MenuCommands.Add(MCRangeTool);

				// One read of the shared marker state sets both the delete and the zoom command,
				// so the two start out enabled or disabled together.
				bool bMarkerEnabled = QuantificationSubjectNode.Instance.RangeMarkerActiveState.Get();
                mcRangeMarker = new MenuCommand();
                mcRangeMarker.Text = LanguageService.Instance.GetLocalizedString("ID_QuantificationChartContextMenu_MenuDelete");
                mcRangeMarker.Click += new System.EventHandler(mcRangeMarker_Click);
                mcRangeMarker.Enabled = bMarkerEnabled;
                MCRangeTool.MenuCommands.Add(mcRangeMarker);

                mcRangeMarkerZoom = new MenuCommand();
                mcRangeMarkerZoom.Text = LanguageService.Instance.GetLocalizedString("ID_QuantificationChartContextMenu_MenuZoom");
                mcRangeMarkerZoom.Click += new System.EventHandler(mcRangeMarkerZoom_Click);
                mcRangeMarkerZoom.Enabled = bMarkerEnabled;
                MCRangeTool.MenuCommands.Add(mcRangeMarkerZoom);

            }

            if(m_bCanDoRangeSelection)
            {
                MCRangeTool               = new MenuCommand();
                MCRangeTool.Text          = LanguageService.Instance.GetLocalizedString("ID_QuantificationChartContextMenu_MenuRangeSelection");
                this.MenuCommands.Add(MCRangeTool);

                mcRangeSelectionAdd = new MenuCommand();
                mcRangeSelectionAdd.Text = LanguageService.Instance.GetLocalizedString("ID_QuantificationChartContextMenu_MenuAdd");
                mcRangeSelectionAdd.Click += new System.EventHandler(mcRangeSelectionAdd_Click);
                MCRangeTool.MenuCommands.Add(mcRangeSelectionAdd);

                mcRangeSelectionRemove = new MenuCommand();
                mcRangeSelectionRemove.Text = LanguageService.Instance.GetLocalizedString("ID_QuantificationChartContextMenu_MenuDelete");
                mcRangeSelectionRemove.Click += new System.EventHandler(mcRangeSelectionRemove_Click);
                MCRangeTool.MenuCommands.Add(mcRangeSelectionRemove);

                // Called after both commands exist, since it sets Enabled on each of them from the
                // current selection count and maximum.
                UpdateRangeSelectionMenu();
                
            }

            if(m_bCanDoDataPicker)
            {
                MCDataPickerTool                  = new MenuCommand();
                MCDataPickerTool.Text             = LanguageService.Instance.GetLocalizedString("ID_QuantificationChartContextMenu_MenuDataPicker");
                this.MenuCommands.Add(MCDataPickerTool);

                mcCrossMarker = new MenuCommand();
                mcCrossMarker.Text = LanguageService.Instance.GetLocalizedString("ID_QuantificationChartContextMenu_MenuDelete");
                mcCrossMarker.Click += new System.EventHandler(mcCrossMarker_Click);
                MCDataPickerTool.MenuCommands.Add(mcCrossMarker);
            }

			if (m_bCanDoScaling)
			{
				mcScaling = new MenuCommand();
				mcScaling.Text = LanguageService.Instance.GetLocalizedString("ID_QuantificationChartContextMenu_MenuScaling");
				mcScaling.Click += new EventHandler(this.OnMCScaling);
				this.MenuCommands.Add(mcScaling);
			}

            // Reads the entry directly instead of a cached flag; the null check keeps the
            // parameterless constructor's menu empty.
            if(m_ChartEntries != null && m_ChartEntries.CanDoExportTODyeDB.Value)
            {
                mcExportToDyeDB = new MenuCommand();
                mcExportToDyeDB.Text = LanguageService.Instance.GetLocalizedString("ID_QuantificationChartContextMenu_MenuExportToDyeDB");
                mcExportToDyeDB.Click += new EventHandler(mcExportToDyeDB_Click);
                this.MenuCommands.Add(mcExportToDyeDB);
			}

            if(m_bCanDoExport)
            {
                mcExport      = new MenuCommand();
                mcExport.Text = LanguageService.Instance.GetLocalizedString("ID_QuantificationChartContextMenu_MenuExport");
                this.MenuCommands.Add(mcExport);

                MCTiffFile       = new MenuCommand();
                // The image format labels are fixed strings, while the CSV label is localized.
                MCTiffFile.Text  = @"Tif";
                MCTiffFile.Click += new EventHandler(this.OnExportTiff);

                MCJpegFile       = new MenuCommand();
                MCJpegFile.Text  = @"Jpeg";
                MCJpegFile.Click += new EventHandler(this.OnExportJpeg);

                MCExcelFile       = new MenuCommand();
                MCExcelFile.Text  = LanguageService.Instance.GetLocalizedString("ID_QuantificationChartContextMenu_MenuExportCSV");
                MCExcelFile.Click += new EventHandler(this.OnExportExcel);

                mcExport.MenuCommands.Add(MCTiffFile);
                mcExport.MenuCommands.Add(MCJpegFile);
                mcExport.MenuCommands.Add(MCExcelFile);

                // The export-all group is nested in the export branch, so it needs both the export
                // and the export-all flags.
                if(m_bCanDoExportAllCharts)
                {
                    mcExportAll      = new MenuCommand();
                    mcExportAll.Text = LanguageService.Instance.GetLocalizedString("ID_QuantificationChartContextMenu_MenuExportAll");
                    this.MenuCommands.Add(mcExportAll);

                    MCAllTiffFile       = new MenuCommand();
                    MCAllTiffFile.Text  = @"Tif";
                    MCAllTiffFile.Click += new EventHandler(this.OnExportAllTiff);

                    MCAllJpegFile       = new MenuCommand();
                    MCAllJpegFile.Text  = @"Jpeg";
                    MCAllJpegFile.Click += new EventHandler(this.OnExportAllJpeg);

                    mcExportAll.MenuCommands.Add(MCAllTiffFile);
                    mcExportAll.MenuCommands.Add(MCAllJpegFile);
                }
                                                        
                // Copy to clipboard is offered whenever export is, and copy-all only when
                // export-all is also allowed.
                mcCopyClipboard           = new MenuCommand();
                mcCopyClipboard.Text      = LanguageService.Instance.GetLocalizedString("ID_QuantificationChartContextMenu_MenuCopy");
                mcCopyClipboard.Click    += new EventHandler(this.OnCopyClipboard);
                this.MenuCommands.Add(mcCopyClipboard);
                
                
                if(m_bCanDoExportAllCharts)
                {
                    mcCopyAllClipboard           = new MenuCommand();
                    mcCopyAllClipboard.Text      = LanguageService.Instance.GetLocalizedString("ID_QuantificationChartContextMenu_MenuCopyAll");
                    mcCopyAllClipboard.Click    += new EventHandler(this.OnCopyAllClipboard);
                    this.MenuCommands.Add(mcCopyAllClipboard);

                }
           }

			if (m_CanDoChangeDataAppearance)
			{
                mcGraphView                   = new MenuCommand();
                mcGraphView.Text              = LanguageService.Instance.GetLocalizedString("ID_QuantificationChartContextMenu_MenuGraphView");
                this.MenuCommands.Add(mcGraphView);

                MCBarGraph       = new MenuCommand();
                MCBarGraph.Text  = LanguageService.Instance.GetLocalizedString("ID_QuantificationChartContextMenu_MenuBarGraph");
                // The check marks mirror DataAppearanceEntry; with eNO_GRAPH neither command is
                // checked.
                MCBarGraph.Checked = m_ChartEntries.DataAppearanceEntry.Value == EGraphAppearance.eBAR_GRAPH;
                MCBarGraph.Click += new EventHandler(this.OnMCShowBarGraph);

                MCLineGraph       = new MenuCommand();
                MCLineGraph.Text  = LanguageService.Instance.GetLocalizedString("ID_QuantificationChartContextMenu_MenuLineGraph");
                MCLineGraph.Checked = m_ChartEntries.DataAppearanceEntry.Value == EGraphAppearance.eLINE_GRAPH;
                MCLineGraph.Click += new EventHandler(this.OnMCShowLineGraph);

                // The line graph command is added before the bar graph command, so it appears
                // first in the submenu.
                mcGraphView.MenuCommands.Add(MCLineGraph);
                mcGraphView.MenuCommands.Add(MCBarGraph);

			}
		}

        private void mcExportToDyeDB_Click(object sender, EventArgs e)
        {
            if(EventExportToDyeDBCommand != null)
            {
                EventExportToDyeDBCommand(sender, e);
            }
        }

        /// <summary>
        /// Runs for any change in a registered entry; it uses m_ChartEntries without a null check,
        /// which holds because the observer only exists when entries were supplied.
        /// </summary>
        protected void OnUpdateObserver(object sender, EventArgs e)
        {
			if (m_Observer.HasEntryChanged(QuantificationSubjectNode.Instance.RangeMarkerActiveState))
			{
				// Guard needed because the marker commands exist only when the range marker
				// capability is on.
				if (m_CanDoRangeMarker)
				{
                    mcRangeMarker.Enabled = QuantificationSubjectNode.Instance.RangeMarkerActiveState.Get();
                    mcRangeMarkerZoom.Enabled = QuantificationSubjectNode.Instance.RangeMarkerActiveState.Value;
				}
			}

            // A change in either the maximum or the current selection list recomputes the Add and
            // Remove enabled states without rebuilding.
            if(m_Observer.HasEntryChanged(m_ChartEntries.ChartMaxRangeSelections) ||
                m_Observer.HasEntryChanged(m_ChartEntries.ChartRangeSelection))
            {
                UpdateRangeSelectionMenu();
            }

            // The results are combined with |= so that all three entries are checked and any one
            // change is enough.
            bool bNeedsRecreation = false;

            bNeedsRecreation |= m_Observer.HasEntryChanged(m_ChartEntries.CanDoExportTODyeDB);
            bNeedsRecreation |= m_Observer.HasEntryChanged(m_ChartEntries.CanDoNormalizeEntry);
            bNeedsRecreation |= m_Observer.HasEntryChanged(m_ChartEntries.NormalizeEntry);

            if (bNeedsRecreation)
            {
                // A rebuild disposes and recreates every command, which picks up the new
                // export-to-DyeDB availability and the normalize check mark from NormalizeEntry.
                CreateMenu();
            }
		}

        //------------------------------------------------------------------------------------
        // Option to set the graph to be scaled by the user
        private void OnMCScaling(object sender, EventArgs e)
        {
            if(EventScalingCommand != null)
            {
                EventScalingCommand(sender, e);
            }
        }

        private void OnExportTiff(object sender, EventArgs e)
        {
            if(EventExportTiffCommand != null)
            {
                EventExportTiffCommand(sender, e);
            }
        }

        private void OnExportJpeg(object sender, EventArgs e)
        {
            if(EventExportJpegCommand != null)
            {
                EventExportJpegCommand(sender, e);
            }
        }

        private void OnExportExcel(object sender, EventArgs e)
        {
            if(EventExportExcelCommand != null)
            {
                EventExportExcelCommand(sender, e);
            }
        }

        private void OnExportAllTiff(object sender, EventArgs e)
        {
            if(EventExportAllTiffCommand != null)
            {
                EventExportAllTiffCommand(sender, e);
            }
        }

        private void OnExportAllJpeg(object sender, EventArgs e)
        {
            if(EventExportAllJpegCommand != null)
            {
                EventExportAllJpegCommand(sender, e);
            }
        }

        private void OnCopyClipboard(object sender, EventArgs e)
        {
            if(EventCopyClipboardCommand != null)
            {
                EventCopyClipboardCommand(sender, e);
            }
        }

        private void OnCopyAllClipboard(object sender, EventArgs e)
        {
            if(EventCopyAllClipboardCommand != null)
            {
                EventCopyAllClipboardCommand(sender, e);
            }
        }

        private void OnMCShowBarGraph(object sender, EventArgs e)
        {
            // The cast holds because this handler is attached only to MCBarGraph.
            MenuCommand menuItem = (MenuCommand)sender;

            // Clicking the checked item clears the appearance to eNO_GRAPH; clicking the unchecked
            // item checks it, unchecks the line graph and selects eBAR_GRAPH, so at most one of
            // the pair is checked.
            if (menuItem.Checked == true)
            {
                menuItem.Checked = false;
                m_ChartEntries.DataAppearanceEntry.Set(EGraphAppearance.eNO_GRAPH);
            }
            else
            {
                menuItem.Checked = true;
                MCLineGraph.Checked = false;
                m_ChartEntries.DataAppearanceEntry.Set(EGraphAppearance.eBAR_GRAPH);
            }
            // m_Observer.Update is called after the entry is written and before listeners of
            // EventBarGraphSelect are raised.
            m_Observer.Update();

            if(EventBarGraphSelect != null)
            {
                EventBarGraphSelect(sender, e);
            }

        }

        private void OnMCShowLineGraph(object sender, EventArgs e)
        {
            MenuCommand menuItem = (MenuCommand)sender;

            // Mirrors the bar graph handler: checked goes to eNO_GRAPH, unchecked selects
            // eLINE_GRAPH and unchecks the bar graph command.
            if (menuItem.Checked == true)
            {
                menuItem.Checked = false;
                m_ChartEntries.DataAppearanceEntry.Set(EGraphAppearance.eNO_GRAPH);
            }
            else
            {
                menuItem.Checked = true;
                MCBarGraph.Checked = false;
                m_ChartEntries.DataAppearanceEntry.Set(EGraphAppearance.eLINE_GRAPH);
            }
            m_Observer.Update();

            if(EventLineGraphSelect != null)
            {
                EventLineGraphSelect(sender, e);
            }

        }

        private void mcRangeMarker_Click(object sender, System.EventArgs e)
        {
            MenuCommand menuItem = (MenuCommand)sender;

            // If the command is enabled, both marker commands are disabled and the shared marker
            // state is set false; otherwise only this command is re-enabled and the state set
            // true.
            if (menuItem.Enabled == true)
            {
                menuItem.Enabled = false;
                mcRangeMarkerZoom.Enabled = false;
                QuantificationSubjectNode.Instance.RangeMarkerActiveState.Set(false);
            }
            else
            {
                menuItem.Enabled = true;
                QuantificationSubjectNode.Instance.RangeMarkerActiveState.Set(true);
            }
            m_Observer.Update();

            if(EventRangeMarkerSelect != null)
            {
                EventRangeMarkerSelect(sender, e);
            }
        }

        private void mcRangeMarkerZoom_Click(object sender, System.EventArgs e)
        {
            MenuCommand menuItem = (MenuCommand)sender;

            // Same toggle as the delete command, applied to the zoom command.
            if (menuItem.Enabled == true)
            {
                mcRangeMarker.Enabled = false;
                menuItem.Enabled = false;
                QuantificationSubjectNode.Instance.RangeMarkerActiveState.Set(false);
            }
            else
            {
                menuItem.Enabled = true;
                QuantificationSubjectNode.Instance.RangeMarkerActiveState.Set(true);
            }
            
            // In this handler the event is raised before m_Observer.Update, the opposite order to
            // the other toggle handlers.
            if(EventRangeMarkerZoomSelect != null)
            {
                EventRangeMarkerZoomSelect(sender, e);
            }
            m_Observer.Update();

        }

        /// <summary>
        /// Only forwards the click; the selection list itself is changed by listeners, and the
        /// observer then updates the Add and Remove enabled states.
        /// </summary>
        private void mcRangeSelectionAdd_Click(object sender, System.EventArgs e)
        {
            if(EventRangeSelectionAdd != null)
            {
                EventRangeSelectionAdd(sender, e);
            }
        }

        private void mcRangeSelectionRemove_Click(object sender, System.EventArgs e)
        {
            if(EventRangeSelectionRemove != null)
            {
                EventRangeSelectionRemove(sender, e);
            }
        }

        private void mcCrossMarker_Click(object sender, System.EventArgs e)
        {
            MenuCommand menuItem = (MenuCommand)sender;
            
            // Toggles the check mark and writes the same value to the shared
            // DataPickerActiveState.
            if (menuItem.Checked == true)
            {
                menuItem.Checked = false;
                QuantificationSubjectNode.Instance.DataPickerActiveState.Set(false);
            }
            else
            {
                menuItem.Checked = true;
                QuantificationSubjectNode.Instance.DataPickerActiveState.Set(true);
            }
            m_Observer.Update();

            if(EventCrossMarkerSelect != null)
            {
                EventCrossMarkerSelect(sender, e);
            }
        }

        private void mcZoom_Click(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Select if data normalization is enabled.
        /// </summary>
        private void OnNormalizeData(object sender, System.EventArgs e)
        {            
            // Only the check mark is flipped here; if a listener writes NormalizeEntry, the
            // observer rebuild sets the check mark again from that entry.
            MCNormalize.Checked = !MCNormalize.Checked;

            if(EventNormalizeCommand != null)
            {
                EventNormalizeCommand(sender, e);
            }
        }

        private void MCShowDataPoints_Click(object sender, System.EventArgs e)
        {                         
            // MCShowDataPoints is never created in CreateMenu, so this handler is not attached to
            // any command.
            MCShowDataPoints.Checked = !MCShowDataPoints.Checked;

            if(EventShowDataPointsCommand != null)
            {
                EventShowDataPointsCommand(sender, e);
            }
        }
    }
}
