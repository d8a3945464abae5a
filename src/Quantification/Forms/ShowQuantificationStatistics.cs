using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using VelmeTro.GUI;
using Quantification;

using SoftwarePatterns;
using CommonDataStructures;
using TableControl;

namespace Quantification.Forms
{
	/// <summary>
	/// Scrollable panel that stacks one statistics table per selected ROI or channel, or a single
	/// combined table, followed by tables from the other results. Layout is debounced through a
	/// timer.
	/// </summary>
	public class QuantificationStatisticsContainer : LMSScrollPanel
	{
		private ITSubjectEntry<ArrayList> m_ROIListEntry;
		private ITSubjectEntry<ArrayList> m_ChannelListEntry;
		private ITSubjectEntry<EQuantifyDisplaySort> m_SortEntry;
		private ITSubjectEntry<bool> m_SortSplitOtherEntry;
		private ITSubjectEntry<bool> m_SortShowImageGallery;
        protected QuantificationResultsCollection m_ResultsCollection;
        protected IQuantificationResults m_Results;
        protected Hashtable m_ResultsMap = new Hashtable();
        protected SortedList m_OtherResultsTablesMap = new SortedList();
		protected LMSBufferedPanel m_SizeableStatisticsLayouter;
		protected ArrayList m_TableList=null;
        protected IObserver m_Observer;
        // Timer for delay of Display Area creating
        // Because the changing of background takes 2 sec this algorithm can be miss sometimes
        // because of exceeding the timeout if the changes from different tables not detected
        // in one iteration (updating of the observer is not executed immediately)
        // Because we waiting longer before each table displaying on the screen it is not countable 
        // changes for some 2/3 tables 
        private Timer m_CreateDisplayAreaTimer;
        // some temporary debug property
        private bool m_bUseCreateDisplayTimer = true;
        /// <summary>
        /// Starting at -1 makes the first layout pass always set the layouter size, even with zero
        /// tables.
        /// </summary>
        private int _NumTables = -1;

		public QuantificationStatisticsContainer(ITSubjectEntry<ArrayList> ROIListEntry, ITSubjectEntry<ArrayList> ChannelListEntry, ITSubjectEntry<EQuantifyDisplaySort> SortEntry, ITSubjectEntry<bool> SortSplitOtherEntry, ITSubjectEntry<bool> SortShowImageGallery, QuantificationResultsCollection ResultsCollection)
		{
            // Set up the timer
            m_CreateDisplayAreaTimer = new Timer();
            m_CreateDisplayAreaTimer.Interval = 100; // 100 millisec delay for display creation 
            m_CreateDisplayAreaTimer.Tick += new EventHandler(OnCreateDisplayAreaTimer);

            m_ResultsCollection = ResultsCollection;
            m_TableList = new ArrayList();
            AutoScroll = true;

			m_SizeableStatisticsLayouter = new LMSBufferedPanel();
			m_SizeableStatisticsLayouter.Location = new Point(0,0);
			AddControl(m_SizeableStatisticsLayouter);

			m_ROIListEntry = ROIListEntry;
			m_ChannelListEntry = ChannelListEntry;
			m_SortEntry = SortEntry;
			m_SortSplitOtherEntry = SortSplitOtherEntry;
			m_SortShowImageGallery = SortShowImageGallery;

			// m_Results is fixed to the main result at construction and must be set before
			// CreateObserver registers its subject entry.
			m_Results = m_ResultsCollection.GetResults(m_ResultsCollection.MainQuantResultID);
            SetUIElements();
            CreateObserver();
        }

        public void SetUIElements()
        {
            ScrollBarWidth = RenderWPFStyle.Apply ? RenderWPFStyle.ScrollBarSmallerDimSize : ScrollBarWidth;
            BackColor = QuantificationUIElements.TableBackColor;
        }

		private void CreateObserver()
		{
			m_Observer = SubjectManager.CreateObserver("QuantificationStatisticsContainer");
			m_Observer.UpdateEvent += new ObserverUpdateHandler(OnUpdateObserver);

			m_Observer.Register(m_SortEntry);
			m_Observer.Register(m_SortSplitOtherEntry);
			m_Observer.Register(m_SortShowImageGallery);
			m_Observer.Register(m_ROIListEntry);
			m_Observer.Register(m_ChannelListEntry);
            m_Observer.Register(m_ResultsCollection.SubjectEntry);
            m_Observer.Register(m_Results.SubjectEntry);
            m_Observer.Register(QuantificationUIElements.QuantifyUISubject.AlteredSheme);
            // Show table initially.
			m_Observer.Update();
			// This is called directly with true, so the first layout is built whatever change
			// flags the observer reports.
			UpdateTables(true);
		}

		protected override void Dispose( bool disposing )
		{
			if (m_Observer!=null)
			{
				m_Observer.UpdateEvent -= new ObserverUpdateHandler(OnUpdateObserver);
				m_Observer.Dispose();
			}
			base.Dispose( disposing );
			// The timer is disposed after the base dispose. The observer is detached first so no
			// update arrives during teardown.
			m_CreateDisplayAreaTimer.Dispose();
		}

		private void UpdateResultsMap()
		{
			// Registrations are diffed against the previous map. New results are registered once,
			// vanished ones are unregistered, and the main result is skipped because
			// CreateObserver registers it separately.
			Hashtable OldResultsMap = m_ResultsMap;
			m_ResultsMap = new Hashtable();
			ArrayList list = m_ResultsCollection.GetExistingQuantificationResults();
			foreach (IQuantificationResults r in list)
			{
				if (r.ID != m_ResultsCollection.MainQuantResultID)
				{
					if (OldResultsMap.Contains(r.ID))
					{
						OldResultsMap.Remove(r.ID);
					}
					else
					{
						m_Observer.Register(r.SubjectEntry);
					}
					m_ResultsMap.Add(r.ID,r);
				}
			}
			foreach (QuantificationResults results in OldResultsMap.Values)
			{
				m_Observer.UnRegister(results.SubjectEntry);
			}
		}

		/// <summary>
		/// Pointers for ascents using Tab button are changed not in same direction as we see the tables on the screen.
		/// This method is created and used for moving tables in required direction (from screen left to right, from up to bottom).
		/// </summary>
		protected virtual void CreateOtherTables()
		{
			UpdateResultsMap();
			SortedList OldTablesMap = m_OtherResultsTablesMap;
			m_OtherResultsTablesMap = new SortedList();
			int index = 0;
			foreach (IQuantificationResults r in m_ResultsMap.Values)
			{
				QuantificationSingleTableObserver table = null;
				ArrayList AllTables = new ArrayList();
				// !!! We must clone the resulting list from MergeObjects as its items are defined static
    			ArrayList qResults = r.Select(new Hashtable(), "");
				foreach (ResultObject o in qResults)
				{
					if (o.Object is ITable)
					{
						AllTables.Add(o);
					}
				}
				if (AllTables.Count > 0)
				{
					if (OldTablesMap.Contains(r.ID))
					{
						table = (QuantificationSingleTableObserver)OldTablesMap[r.ID];
						m_OtherResultsTablesMap.Add(r.ID, table);
						OldTablesMap.Remove(r.ID);
					}
					else
					{
						table = new QuantificationSingleTableObserver();
                        table.SizeChanged += new EventHandler(OnTableSizeChanged);
						table.Name = "AllInOne";
						m_SizeableStatisticsLayouter.Controls.Add(table);
						m_OtherResultsTablesMap.Add(r.ID, table);
						table.Visible = true;
					}
					table.Init((ArrayList)AllTables.Clone(), "");
				    // Results tables take child indices 0..n-1, ahead of the main tables, and
				    // __CreateDisplayArea stacks controls in collection order, so they appear at
				    // the top.
				    m_SizeableStatisticsLayouter.Controls.SetChildIndex(table,index);
					index++;
				}
			}
			// Results that no longer yield any table lose their control here. Unsubscribing first
			// keeps a disposed table from requesting a layout.
			foreach (DictionaryEntry unnecessaryTable in OldTablesMap)
			{
				QuantificationSingleTableObserver table = (QuantificationSingleTableObserver)unnecessaryTable.Value;
                table.SizeChanged -= new EventHandler(OnTableSizeChanged);
				m_SizeableStatisticsLayouter.Controls.Remove(table);
				table.Dispose();
			}
		}

		private void CreateOrUpdateTableControls(ArrayList OuterList, ArrayList InnerList, bool bAllInOne)
		{
			int controlIndex = 0;
			Hashtable OldTablesMap = new Hashtable();
			if (bAllInOne == false)
			{
				// Build a list of all stored tables
				foreach (QuantificationSingleTableObserver oldTable in m_TableList)
				{
					OldTablesMap.Add(oldTable.Name, oldTable);
				}
				// Create SingleTableObservers for each outer item and control the other items.

				// Reset the Table List to order the tables by row and column for Tab-handling
				m_TableList.Clear();
				foreach (ROIChannelInfo OuterRow in OuterList)
				{
					if (OuterRow.Selected)
					{
						if (OldTablesMap.Contains(OuterRow.name))
						{
							m_TableList.Add(OldTablesMap[OuterRow.name]);
							OldTablesMap.Remove(OuterRow.name);
						}
						else
						{
							QuantificationSingleTableObserver OuterTable = new QuantificationSingleTableObserver();
                            OuterTable.SizeChanged += new EventHandler(OnTableSizeChanged);
							OuterTable.Name = OuterRow.name;
							m_TableList.Add(OuterTable);
							
							// find the proper postion to add this table in the layouter
							int addIndex = 0;
							foreach (Control c in m_SizeableStatisticsLayouter.Controls)
							{
								
								QuantificationSingleTableObserver existingTable = c as QuantificationSingleTableObserver;
								if (existingTable != null )
								{
									// The new table goes after every existing table whose key is
									// less than or equal to its own, so equal keys keep their
									// insertion order. For example, key "B" among "A","B","C"
									// gives index 2.
									if (this.ExtractSortKey(OuterRow.name).CompareTo(this.ExtractSortKey(existingTable.Name)) < 0)
									{
										break; // the right position for adding is found
									}
									else
									{
										addIndex ++;
									}
								}
							}
							m_SizeableStatisticsLayouter.Controls.Add(OuterTable);
							// move the control to the proper postion
							m_SizeableStatisticsLayouter.Controls.SetChildIndex(OuterTable, addIndex);
						}
					}
				}
				foreach (DictionaryEntry unnecessaryTable in OldTablesMap)
				{
					QuantificationSingleTableObserver OuterTable = (QuantificationSingleTableObserver)unnecessaryTable.Value;
                    OuterTable.SizeChanged -= new EventHandler(OnTableSizeChanged);
					m_SizeableStatisticsLayouter.Controls.Remove(OuterTable);
					OuterTable.Dispose();
				}
				OldTablesMap.Clear();
			}
			else
			{
				// Build a list of all stored tables
				foreach (QuantificationSingleTableObserver oldTable in m_TableList)
				{
					OldTablesMap.Add(oldTable.Name, oldTable);
				}
				// Create SingleTableObservers for each outer item and control the other items.
				if (OldTablesMap.Contains("AllInOne")==false)
				{
					m_TableList.Clear();
					QuantificationSingleTableObserver AllInOneTable = new QuantificationSingleTableObserver();
                    AllInOneTable.SizeChanged += new EventHandler(OnTableSizeChanged);
					AllInOneTable.Name = "AllInOne";
					m_TableList.Add(AllInOneTable);
					m_SizeableStatisticsLayouter.Controls.Add(AllInOneTable);
					foreach (DictionaryEntry unnecessaryTable in OldTablesMap)
					{
						QuantificationSingleTableObserver  table = (QuantificationSingleTableObserver )unnecessaryTable.Value;
                        table.SizeChanged -= new EventHandler(OnTableSizeChanged);
                        m_SizeableStatisticsLayouter.Controls.Remove(table);
						table.Dispose();
					}
				}
				OldTablesMap.Clear();
			}

            ArrayList all = new ArrayList();
            // Build a list of all stored tables
            foreach (QuantificationSingleTableObserver oldTable in m_TableList)
            {
                OldTablesMap.Add(oldTable.Name, oldTable);
            }
            foreach (ROIChannelInfo OuterRow in OuterList)
            {
                if (OuterRow.Selected)
                {
                    controlIndex++;
                    foreach (ROIChannelInfo innerColumn in InnerList)
                    {
                        if (innerColumn.Selected)
                        {
                            Hashtable filter = new Hashtable();
                            filter.Add(OuterRow.SelectorName, OuterRow.name);
                            filter.Add(innerColumn.SelectorName, innerColumn.name);
                            // !!! We must clone the resulting list from MergeObjects as its items are defined static
                            ArrayList qResults = m_Results.Select(filter, "");
                            foreach (ResultObject o in qResults)
                            {
                                if (o.Object is ITable)
                                {
                                    all.Add(o);
                                }
                            }
                        }
                    }
                    if (bAllInOne == false)
                    {
                        if (OldTablesMap.Contains(OuterRow.name))
                        {
                            QuantificationSingleTableObserver OuterTable = (QuantificationSingleTableObserver)OldTablesMap[OuterRow.name];
                            // A clone is passed because the shared list is cleared right after for
                            // the next outer row.
                            OuterTable.Init((ArrayList)all.Clone(), OuterRow.SelectorName);
                        }
                        // In split mode the collected results are reset for each outer row. In
                        // AllInOne mode they pile up across all selected rows and go into the
                        // single table.
                        all.Clear();
                    }
                }
            }
            if (bAllInOne == true)
            {
                if (OldTablesMap.Contains("AllInOne"))
                {
                    QuantificationSingleTableObserver AllInOneTable = (QuantificationSingleTableObserver)OldTablesMap["AllInOne"];
                    AllInOneTable.Init((ArrayList)all.Clone(), "");
                }
            }
		}
		
		protected void OnUpdateObserver(object sender, EventArgs e)
		{
            bool bRecreateDisplayArea = false;
            if (m_Observer.HasEntryChanged(QuantificationUIElements.QuantifyUISubject.AlteredSheme))
            {
                SetUIElements();
                bRecreateDisplayArea = true;
            }
            
			if (m_Observer.HasEntryChanged(m_SortEntry) || m_Observer.HasEntryChanged(m_SortSplitOtherEntry) || m_Observer.HasEntryChanged(m_SortShowImageGallery)
				|| m_Observer.HasEntryChanged(m_ROIListEntry) || m_Observer.HasEntryChanged(m_ChannelListEntry))
			{
                bRecreateDisplayArea = true;
			}
            
            // Tables are rebuilt on every observer update. Only the layout pass depends on sort,
            // selection or scheme changes; otherwise it depends on OnTableSizeChanged.
            UpdateTables(bRecreateDisplayArea);
		}

        private void UpdateTables(bool createDisplayArea)
        {
            ArrayList ROIList = m_ROIListEntry.Get();
            SortTableList(ROIList);
            ArrayList ChannelList = m_ChannelListEntry.Get();
            SortTableList(ChannelList);

            EQuantifyDisplaySort sort = m_SortEntry.Get();
			switch(sort)
			{
				case EQuantifyDisplaySort.ByChannels:
					CreateOrUpdateTableControls(ChannelList, ROIList, false);
					break;
				case EQuantifyDisplaySort.ByObjects:
					CreateOrUpdateTableControls(ROIList, ChannelList, false);
					break;
				case EQuantifyDisplaySort.AllInOne:
					CreateOrUpdateTableControls(ROIList, ChannelList, true);
					break;
			}
			// This runs after the main tables are built, so its child-index moves determine the
			// final order.
			CreateOtherTables();

            // "Fix" a empty image container bug , tables are created but not displayed
            // => force DisplayAreaCreation even if observers have no change
            if (createDisplayArea)
            {
                CreateDisplayArea();
            }
        }


		#region Overridden LAFCustomPanel functions

		protected override void OnHandleDestroyed(EventArgs e)
		{
			base.OnHandleDestroyed (e);
            // Stopping here keeps a pending tick from laying out controls after the handle is
            // gone.
            m_CreateDisplayAreaTimer.Stop();
		}
		#endregion

		#region Overridden Control functions
		public override Color BackColor
		{
			get
			{
                return base.BackColor;
			}
			set
			{
                base.BackColor = value;
            }
		}

        protected override bool ScaleChildren
        {
            get
            {
                return false;
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // !!! CreateDisplayArea should be called here because :
            // On closing the ROI Edit Dialog the currently selected ROI is deselected. This event 
            // only triggers OnResize, also if OnModelChanged is called lated than OnResize   
            CreateDisplayArea();
        }


		#endregion


        private void SortTableList(ArrayList list)
        {
            // How to move a List to a new arry list in the right order
            try
            {
                SortedList tempSortList = new SortedList();
                // Both backslash and forward slash act as separators.
                string sep = "\\/"; 
                char[] separator = sep.ToCharArray();
                bool sorted = false;
                foreach (ROIChannelInfo tableRow in list)
                {
                    string[] splitted = tableRow.name.Split(separator);
                    if (splitted.Length > 1)
                    {
                        string chanName = splitted[1];
                        try
                        {
                            // The indexer, not Add, is used, so rows with the same second path
                            // segment overwrite each other and only the last one is kept. Rows
                            // whose name has no separator are not added here, so they are dropped
                            // when the list is rebuilt below.
                            tempSortList[chanName] = tableRow;
                        }
                        catch (Exception ex)
                        {
                            DebugTracer dbg = new DebugTracer();
                            dbg.Write(ex);
                            dbg.Trace();
                        }
                        sorted = true;
                    }
                }
                // If no name contains a separator, the list keeps its original order.
                if (sorted)
                {
                    list.Clear();
                    foreach (ROIChannelInfo row in tempSortList.Values)
                    {
                        list.Add(row);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugTracer dbg = new DebugTracer();
                dbg.Write(ex);
                dbg.Trace();
            }
        }

        /// <summary>
        /// Returns the second segment split on '\' or '/', or the whole name when there is no
        /// separator. "ROI1/Ch2/x" gives "Ch2".
        /// </summary>
        private string ExtractSortKey(string FullName)
        {
            string sep = "\\/";
            char[] separator = sep.ToCharArray();
            string[] splitted = FullName.Split(separator);
            if (splitted.Length > 1)
            {
                return splitted[1];
            }
            return splitted[0];
        }

        protected void CreateDisplayArea()
        {
            if (m_bUseCreateDisplayTimer)
            {
                // Stop timer and reset it if we have an additional update            
                // Normally the OnTableShown method will be called at the end of creating tables
                // and the display area will be recreated with all tables from one update (one iteration)
                // improvement for multipule updates: 
                // wait 0.1sec from the last event which triggers an update
                m_CreateDisplayAreaTimer.Stop();
                // Stopping before starting restarts the interval, so a burst of calls gives a
                // single layout pass 100 ms after the last call.
                m_CreateDisplayAreaTimer.Start();
            }
            else
            {
                __CreateDisplayArea();
            }
        }  

        private void OnCreateDisplayAreaTimer(object sender, EventArgs e)
        {
            // No more updates, start display creation
            m_CreateDisplayAreaTimer.Stop();
            __CreateDisplayArea();
        }

        /// <summary>
        ///  iterate over all controls and move the tables to the right position
        /// </summary>
        private void __CreateDisplayArea()
        {
            int maxHeight = 0;
            int maxWidth = 0;
            ArrayList tables = new ArrayList();
            foreach (Control myControl in m_SizeableStatisticsLayouter.Controls)
            {
                if (myControl is QuantificationSingleTableObserver)
                {
                    tables.Add(myControl);
                }
            }
            foreach (QuantificationSingleTableObserver myControl in tables)
            {
                // move the controll to the right position in the scrolled window
                myControl.Location = new Point(10, maxHeight);
                // the next control is shifted down by the current control
                maxHeight = myControl.Bottom + 25;
                maxWidth = Math.Max(maxWidth, myControl.Right);
            }
            // adjust the scroll range of the window
            int numTables = tables.Count;
            // The layouter is resized only when the table count changes or the tables outgrow it.
            // It never shrinks while the count stays the same, so a table that gets smaller leaves
            // its old scroll range in place.
            bool bSizeChanged = numTables != _NumTables || maxHeight > m_SizeableStatisticsLayouter.Height || maxWidth > m_SizeableStatisticsLayouter.Width;
            if (bSizeChanged)
            {
                // Keeping the layouter at the origin is what the coordinate comparison in
                // OnTableSizeChanged depends on.
                this.m_SizeableStatisticsLayouter.Location = new Point(0, 0);
                this.m_SizeableStatisticsLayouter.Size = new Size(maxWidth, maxHeight);
            }
            _NumTables = numTables;
        }

        private void OnTableSizeChanged(object sender, EventArgs e)
        {
            // This handler is attached only to QuantificationSingleTableObserver instances, and
            // the cast requires them to be TableView.
            TableView Table = (TableView)sender;
            // Comparing Table.Bottom (layouter coordinates) with the layouter's Bottom (container
            // coordinates) holds only because the layouter stays at (0,0).
            if (m_SizeableStatisticsLayouter.Width != Table.Right || Table.Bottom > m_SizeableStatisticsLayouter.Bottom)
            {
                CreateDisplayArea();
            }
        }
    }
}
