/*
 * Shows quantification result tables merged into one grid, and rebuilds the grid whenever an
 * observed subject changes. Result tables are grouped by their selector values: each group becomes
 * a column, and the rows are name units from TableMergeEvaluator. The constructor applies styles,
 * creates the observer, attaches the tables and builds the context menu. SetTables swaps the
 * observed subject entries and calls RebuildTables, which OnUpdateObserver also calls after every
 * update. Right-clicking opens a menu whose commands export m_DataTables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using VelmeTro.GUI;
using VelmeTro.SubControls;

using SoftwarePatterns;

using CommonDataStructures;

namespace Quantification.Forms
{
	public class QuantificationSingleTableObserver : TableControl.TableView
	{
		#region Public Functions	
		public QuantificationSingleTableObserver( ArrayList DataTables, string SelectorName )
		{
			SetStyle( ControlStyles.SupportsTransparentBackColor, true );
			
			m_SelectorName = SelectorName;
			                                             			
			// SetTables walks m_DataTables to unregister old entries, so the list must exist
			// before it is called. The observer must also be created before SetTables runs.
			m_DataTables = new ArrayList();
						
			SetVelmeTroUIStyles();

			// Create an observer
			CreateObserver();
						
			// Observe the tables and rebuild them
			SetTables( DataTables );
			
			// create the context menus
			CreateContextMenu();
		}
		
		/// <summary>
		/// An empty selector name makes RebuildTables use default column names, with the channel
		/// name first and the ROI name after it.
		/// </summary>
		public QuantificationSingleTableObserver()
		: this( new ArrayList(), "" )
		{
		}
		#endregion
		
		#region Private Functions
		/// <summary>
		/// The menu commands pass all of m_DataTables to the export commands. OnMouseUp depends on
		/// m_ContextMenu, which is set here.
		/// </summary>
		void CreateContextMenu()
		{
			m_ContextMenu = new LMSContextMenu();

			m_mcExport = new MenuCommand( ResLibrary.ViewModel.LanguageService.Instance.GetLocalizedString("ID_QuantificationChartContextMenu_MenuExport") );
			m_mcExport.Click += new EventHandler( mcExportCSV_Click );
			m_ContextMenu.MenuCommands.Add( m_mcExport );

			m_mcCopyClipboard = new MenuCommand( ResLibrary.ViewModel.LanguageService.Instance.GetLocalizedString("ID_QuantificationChartContextMenu_MenuCopy") );
			m_mcCopyClipboard.Click += new EventHandler( mcCopyClipBoard_Click );
			m_ContextMenu.MenuCommands.Add( m_mcCopyClipboard );
		}
		
		/// <summary>
		/// Each scroll bar is narrowed only when RenderWPFStyle.Apply is set; otherwise it keeps
		/// its size. This runs at construction and again when the scheme subject changes.
		/// </summary>
		private void SetVelmeTroUIStyles()
		{			
			if( m_HScroll != null )
				m_HScroll.Height = RenderWPFStyle.Apply ? RenderWPFStyle.ScrollBarSmallerDimSize : m_HScroll.Height;
			if( m_VScroll != null )
				m_VScroll.Width = RenderWPFStyle.Apply ? RenderWPFStyle.ScrollBarSmallerDimSize : m_VScroll.Width;
			
			BackColor = QuantificationUIElements.TableBackColor;
			ColorBorder = QuantificationUIElements.TableBorderColor;
			GridColor = QuantificationUIElements.TableGridColor;
			ColorCells = QuantificationUIElements.TableCellColor;
			ColorSelectedCell = QuantificationUIElements.TableSelectedCellColor;
			ColorText = QuantificationUIElements.TableTextColor;
			ColorSelectedText = QuantificationUIElements.TableSelectedTextColor;
			ColorSelectedHeader = QuantificationUIElements.TableSelectedHeaderColor;
			ColorHeader_X = QuantificationUIElements.TableHeaderColor;
			ColorHeader_Y = QuantificationUIElements.TableHeaderColor;			
			Font = new Font( QuantificationUIElements.StandardFontName, QuantificationUIElements.TableTextFontSize, FontStyle.Regular );	
			// This is only a starting width. Each RebuildTables call replaces it with the measured
			// width of the row names.
			WidthHeader_Y = 80;
			Padding = 0;
		}
		
		/// <summary>
		/// Lets a control made by the parameterless constructor receive its tables and selector
		/// name later, re-registering the entries through SetTables.
		/// </summary>
		public void Init( ArrayList DataTables, string SelectorName )
		{
			m_SelectorName = SelectorName;
			SetTables( DataTables );
		}
		
		/// <summary>
		/// Detaches the menu and observer handlers and disposes the observer, so that no later
		/// update can reach a disposed control.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( m_mcExport != null )
				m_mcExport.Click -= new System.EventHandler(mcExportCSV_Click);
			
			if( m_mcCopyClipboard != null )
				m_mcCopyClipboard.Click -= new System.EventHandler(mcCopyClipBoard_Click);
			
			if( m_Observer != null )
			{
				m_Observer.UpdateEvent -= new ObserverUpdateHandler(this.OnUpdateObserver);
				m_Observer.Dispose();
			}
			
			m_DataTables.Clear();
			m_ExistingDataTables.Clear();
			
			Clear();
			
			base.Dispose( disposing );
		}
		
		void CreateObserver()
		{
			m_Observer = SubjectManager.CreateObserver( "QuantificationSingleTableObserver" );
			m_Observer.UpdateEvent += new ObserverUpdateHandler( OnUpdateObserver );
			// Registering the scheme subject lets OnUpdateObserver tell a style change apart from
			// a data change.
			m_Observer.Register( QuantificationUIElements.QuantifyUISubject.AlteredSheme );		
		}
		
		
		/// <summary>
		/// Each item must be a ResultObject, because the foreach casts it. Old subject entries are
		/// unregistered before the new ones are registered, so each current result is observed
		/// once.
		/// </summary>
		public void SetTables( ArrayList DataTables )
		{
			foreach(ResultObject ro in m_DataTables )
				m_Observer.UnRegister( ro.SubjectEntry );			
			
			m_DataTables.Clear();
			
			foreach( ResultObject ro in DataTables )
			{
				m_DataTables.Add( ro );
				m_Observer.Register( ro.SubjectEntry );
			}			
			RebuildTables();
		}

		/// <summary>
		/// The first table's SelectorMap is the reference for the names. For example, with no
		/// selector name, channel "Ch1" and ROI "R" produce the column name "Ch1/R". When the
		/// selector name is ROIs, the channel names the column and the ROI goes to TopLeftText, and
		/// the last table processed sets it.
		/// </summary>
		public void RebuildTables()
		{
			Hashtable mergeTables = new Hashtable();
			ArrayList tablesToMerge = new ArrayList();
			Hashtable headerSelectorMap = null;
			
			TableMergeEvaluator evaluator = new TableMergeEvaluator();
			ArrayList continuousTables = new ArrayList();
			
			// for the series column
			Graphics g = CreateGraphics();
			int width = 0;
			
			ResetColumnWidths();
			
			foreach( ResultObject ro in m_DataTables )
			{
				ITable table = ro.Object as ITable;
				
				if( table != null )
				{
					if( headerSelectorMap == null )
					   headerSelectorMap = ro.SelectorMap;
					
					string tableName = "error";
					string tableNameSubTitle = QuantifySelectionInfo.GetSelectorValue( headerSelectorMap, ro.SelectorMap, SelectorName.Channels );
					string tableNameMainTitle = CommonDataStructures.ROIs.ROI.RemoveID(QuantifySelectionInfo.GetSelectorValue( headerSelectorMap, ro.SelectorMap, SelectorName.ROIs ));
					
					string mergeTableID = QuantifySelectionInfo.GetSelectorValues( headerSelectorMap, ro.SelectorMap, false, "");
					
					
					tableName = mergeTableID;
					
					if( !String.IsNullOrEmpty(tableNameMainTitle) || !String.IsNullOrEmpty(tableNameSubTitle) )
					{
						if( m_SelectorName == "" )
						{
							// default by showing channel name first then ROI name
							if( String.IsNullOrEmpty(tableNameMainTitle) )
							{
								tableName = tableNameSubTitle;
							}
							else
							{
								tableName = tableNameSubTitle + (String.IsNullOrEmpty(tableNameSubTitle) || String.IsNullOrEmpty(tableNameMainTitle) ? "" : "/");
								tableName += tableNameMainTitle;
							}
						}
						else
						{
							if( m_SelectorName.Equals(SelectorName.ROIs) )
							{
								tableName = tableNameSubTitle;
								TopLeftText = tableNameMainTitle;
							}
							
							if( m_SelectorName.Equals(SelectorName.Channels) )
							{
								tableName = tableNameMainTitle;
								TopLeftText = tableNameSubTitle;
							}
						}
					}
					
					// when there are no selectors for merging, this particular table should be ignored
					// in such a case, no merging is involved for the time being
					if( mergeTableID == "" )
					   continue;
					
					// Tables with the same mergeTableID share one TableInfo, and the first table's
					// name becomes the column name. Tables with an empty ID were skipped above and
					// are not shown.
					TableInfo ti = null;
					if( mergeTables.Contains( mergeTableID ) )
					{
						ti = (TableInfo) mergeTables[ mergeTableID ];
					}
					else
					{
						ti = new TableInfo();
						ti.ID = mergeTableID;
						ti.Name = tableName;
						mergeTables[ mergeTableID ] = ti; 
						tablesToMerge.Add( ti );
					}
					
					ti.SubTables.Add( table );				
					continuousTables.Add( table );
				}
			}			
			
			// The evaluator sees every kept table in order. It supplies the shared row names and,
			// through GetStartRow, each table's row offset.
			evaluator.Analyse( continuousTables );
						
			List<TableMergeEvaluator.CNameUnit> nameUnits = evaluator.NameUnitList;
			
			int count_RowsNew = nameUnits.Count;
			int count_ColumnsNew = tablesToMerge.Count;
			int i_0, i_1;
					
			// clear last table
			i_0 = m_nLastColumnCount;
			// Adds or removes one column per pass until the count matches. For example, going from
			// 5 columns to 3 takes two RemoveColumn calls. When the counts are already equal, one
			// pass runs and changes nothing.
			do
			{
				if( i_0 > count_ColumnsNew )
				{
					RemoveColumn();
					i_0--;
				}
				if( i_0 < count_ColumnsNew )
				{
					AddColumn();
					i_0++;
				}
			} while( count_ColumnsNew != i_0 );
						
			i_0 = m_nLastRowCount;
			do
			{
				if( i_0 > count_RowsNew )
				{
					RemoveRow();
					i_0--;
				}
				if( i_0 < count_RowsNew )
				{
					AddRow();
					i_0++;
				}
			} while( count_RowsNew != i_0);		
			
			// Every cell is reset to "-" before values are written, so a row that a table lacks
			// shows "-". The widest row name sets the header width.
			for( i_0 = 0; i_0 < count_ColumnsNew; i_0++)
			{
				for( i_1 = 0; i_1 < count_RowsNew; i_1++)
				{
					// clear to table
					SetItemText(i_1, i_0, "-");
					
					TableMergeEvaluator.CNameUnit nameUnit = nameUnits[i_1];
					SetHeaderText_Y( i_1, nameUnit.Name );
					SizeF size = g.MeasureString( nameUnit.Name, Font );
					width = Math.Max( width, (int)size.Width );					
				}
			}
			
			g.Dispose();
			// Padding is added on both sides of the widest measured name.
			WidthHeader_Y = width + 2 * HeaderHorPadding;
			
			int i = 0;
			foreach(TableInfo ti in tablesToMerge)
			{
				SetHeaderText_X( i, ti.Name );
				
				// A subtable's values go into rows starting at its evaluator offset. Empty values
				// keep the "-" placeholder.
				foreach( CommonDataStructures.Table subTable in ti.SubTables)
				{
					int nStartRow = evaluator.GetStartRow ( subTable );
					
					for(i_1 = 0; i_1 < subTable.Count; i_1++)
					{
						ITableEntry iEntry = subTable[i_1];
						
						string sVal = iEntry.ValueAsString;
						
						if(!String.IsNullOrEmpty(sVal))
						{
							SetItemText(nStartRow + i_1, i, iEntry.ValueAsString);
						}
					}					
				}
				i++;
			}
			
			// The extra row is the header row. For example, 4 rows with a cell height of 20 and a
			// 10-pixel scroll bar give (4+1)*20+10+10 = 120.
			int newHeight = ( count_RowsNew + 1 ) * GlobalCellHeight + m_HScroll.Height + 10;
			int newWidth = count_ColumnsNew * GlobalCellWidth + WidthHeader_Y + 1;
			
			// The control resizes when either count changes or the content grows wider. If the
			// counts stay the same and the content gets narrower, it does not shrink.
			bool bSizeHasChanged = ( count_RowsNew != m_nLastRowCount || count_ColumnsNew != m_nLastColumnCount || newWidth > this.Size.Width );
			
			if( bSizeHasChanged )
			{
				this.Size = new Size(newWidth, newHeight);
			}
			
			// The stored counts let the next rebuild add or remove only the difference.
			m_nLastRowCount = count_RowsNew;
			m_nLastColumnCount = count_ColumnsNew;
			
		}

		/// <summary>
		/// Styles are reapplied only for a scheme change, but the grid is rebuilt and repainted at
		/// once on every update.
		/// </summary>
		protected void OnUpdateObserver(object sender, EventArgs e)
		{
			if( m_Observer.HasEntryChanged (QuantificationUIElements.QuantifyUISubject.AlteredSheme) )
			{
				SetVelmeTroUIStyles();				
			}
			
			RebuildTables();
			
			Invalidate();
			Update();
		}	
		#endregion
				
		#region Public Moembers
		/// <summary>
		/// Gets/Sets the context menu.
		/// </summary>
		public LMSContextMenu LMSContextMenu
		{
			get{ return m_ContextMenu; }
			set{ m_ContextMenu = value; }
		}
		#endregion
		
		#region Protected Members
		/// <summary>
		/// The right button opens the context menu at the cursor, after the base handler has
		/// processed the click.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{			
			base.OnMouseUp( e );
			
			if( e.Button == MouseButtons.Right )
			{
				m_ContextMenu.Show( this, new Point(e.X, e.Y) );
			}
		}
		#endregion
		
		#region Protected Datamembers
		protected IObserver m_Observer;
		protected ArrayList m_ExistingDataTables = new ArrayList(); 
		protected ArrayList m_DataTables;
		
		private int m_nLastRowCount;
		private int m_nLastColumnCount;		
		#endregion
		
		#region Private Members		
		private string m_SelectorName = "";
		
		/// <summary>
		/// One merged column: its heading, its ID key, and the tables whose values fill it.
		/// </summary>
		private class TableInfo
		{
			public string Name = "";
			public ArrayList SubTables = new ArrayList();
			public string ID = "";
		}
		
		private LMSContextMenu m_ContextMenu;
		private MenuCommand m_mcExport;
		private MenuCommand m_mcCopyClipboard;
		#endregion
		
		#region Seller EventHandler
		/// <summary>
		/// Exports every attached result, including tables that were skipped in the grid because
		/// their merge ID was empty.
		/// </summary>
		void mcExportCSV_Click(object sender, EventArgs e)
		{			
			new QuantificationCommandTableExportExcel(){ Tables = m_DataTables }.Do();
		}
		
		void mcCopyClipBoard_Click(object sender, EventArgs e)
		{			
			new QuantificationCommandTableExportExcelToClipboard(){ Tables = m_DataTables }.Do();
		}
		#endregion
	}
}
