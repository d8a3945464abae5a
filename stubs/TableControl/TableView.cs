// Stand-in for the maker's TableControl: a grid that draws an X header row, a Y header
// column, a top-left text and the cells, adds and removes rows and columns, selects a cell
// on a click and scrolls when it is larger than its client area.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TableControl
{
	/// <summary>A grid of text cells with headers.</summary>
	public class TableView : Control
	{
		#region Protected Datamembers
		protected HScrollBar m_HScroll;
		protected VScrollBar m_VScroll;
		#endregion

		#region Private Datamembers
		private readonly List<string> m_HeaderX = new List<string>();
		private readonly List<string> m_HeaderY = new List<string>();
		private readonly List<List<string>> m_Cells = new List<List<string>>();
		private readonly List<int> m_ColumnWidths = new List<int>();
		private string m_TopLeftText = "";
		private int m_SelectedRow = -1;
		private int m_SelectedColumn = -1;
		#endregion

		public TableView()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
			ColorBorder = Color.Black;
			GridColor = Color.LightGray;
			ColorCells = Color.White;
			ColorSelectedCell = SystemColors.Highlight;
			ColorText = Color.Black;
			ColorSelectedText = Color.White;
			ColorSelectedHeader = Color.Gray;
			ColorHeader_X = SystemColors.Control;
			ColorHeader_Y = SystemColors.Control;
			WidthHeader_Y = 80;
			GlobalCellWidth = 90;
			GlobalCellHeight = 20;
			HeaderHorPadding = 4;

			m_HScroll = new HScrollBar { Visible = false };
			m_VScroll = new VScrollBar { Visible = false };
			m_HScroll.Scroll += delegate { Invalidate(); };
			m_VScroll.Scroll += delegate { Invalidate(); };
			Controls.Add(m_HScroll);
			Controls.Add(m_VScroll);
		}

		#region Public Members
		public Color ColorBorder { get; set; }
		public Color GridColor { get; set; }
		public Color ColorCells { get; set; }
		public Color ColorSelectedCell { get; set; }
		public Color ColorText { get; set; }
		public Color ColorSelectedText { get; set; }
		public Color ColorSelectedHeader { get; set; }
		public Color ColorHeader_X { get; set; }
		public Color ColorHeader_Y { get; set; }

		/// <summary>Width of the Y header column.</summary>
		public int WidthHeader_Y { get; set; }

		/// <summary>Space left of a cell's text.</summary>
		public new int Padding { get; set; }

		/// <summary>Space left and right of a header's text.</summary>
		public int HeaderHorPadding { get; set; }

		public int GlobalCellWidth { get; set; }
		public int GlobalCellHeight { get; set; }

		/// <summary>The text of the top-left cell.</summary>
		public string TopLeftText
		{
			get { return m_TopLeftText; }
			set { m_TopLeftText = value ?? ""; Invalidate(); }
		}

		public int RowCount { get { return m_HeaderY.Count; } }
		public int ColumnCount { get { return m_HeaderX.Count; } }

		public string GetItemText(int row, int column) { return m_Cells[row][column]; }
		public string GetHeaderText_X(int column) { return m_HeaderX[column]; }
		public string GetHeaderText_Y(int row) { return m_HeaderY[row]; }
		#endregion

		#region Public Functions
		public void AddColumn()
		{
			m_HeaderX.Add("");
			m_ColumnWidths.Add(GlobalCellWidth);
			foreach (List<string> row in m_Cells)
				row.Add("");
			LayoutTable();
		}

		public void RemoveColumn()
		{
			if (m_HeaderX.Count == 0)
				return;
			int last = m_HeaderX.Count - 1;
			m_HeaderX.RemoveAt(last);
			m_ColumnWidths.RemoveAt(last);
			foreach (List<string> row in m_Cells)
				row.RemoveAt(last);
			LayoutTable();
		}

		public void AddRow()
		{
			m_HeaderY.Add("");
			List<string> row = new List<string>();
			for (int i = 0; i < m_HeaderX.Count; i++)
				row.Add("");
			m_Cells.Add(row);
			LayoutTable();
		}

		public void RemoveRow()
		{
			if (m_HeaderY.Count == 0)
				return;
			m_HeaderY.RemoveAt(m_HeaderY.Count - 1);
			m_Cells.RemoveAt(m_Cells.Count - 1);
			LayoutTable();
		}

		public void SetItemText(int row, int column, string text)
		{
			m_Cells[row][column] = text ?? "";
			Invalidate();
		}

		public void SetHeaderText_X(int column, string text)
		{
			m_HeaderX[column] = text ?? "";
			Invalidate();
		}

		public void SetHeaderText_Y(int row, string text)
		{
			m_HeaderY[row] = text ?? "";
			Invalidate();
		}

		/// <summary>Gives every column the global cell width.</summary>
		public void ResetColumnWidths()
		{
			for (int i = 0; i < m_ColumnWidths.Count; i++)
				m_ColumnWidths[i] = GlobalCellWidth;
			LayoutTable();
		}

		/// <summary>Removes all rows and columns.</summary>
		public void Clear()
		{
			m_HeaderX.Clear();
			m_HeaderY.Clear();
			m_Cells.Clear();
			m_ColumnWidths.Clear();
			m_SelectedRow = m_SelectedColumn = -1;
			LayoutTable();
		}
		#endregion

		#region Layout and drawing
		private int ContentWidth
		{
			get
			{
				int width = WidthHeader_Y;
				foreach (int w in m_ColumnWidths)
					width += w;
				return width;
			}
		}

		private int ContentHeight { get { return (m_HeaderY.Count + 1) * GlobalCellHeight; } }

		private void LayoutTable()
		{
			if (m_HScroll == null)
				return;
			bool hVisible = ContentWidth > ClientSize.Width;
			int height = ClientSize.Height - (hVisible ? m_HScroll.Height : 0);
			bool vVisible = ContentHeight > height;
			int width = ClientSize.Width - (vVisible ? m_VScroll.Width : 0);
			hVisible = ContentWidth > width;

			m_HScroll.Visible = hVisible;
			m_HScroll.Bounds = new Rectangle(0, ClientSize.Height - m_HScroll.Height, Math.Max(0, width), m_HScroll.Height);
			m_HScroll.Maximum = Math.Max(0, ContentWidth);
			m_HScroll.LargeChange = Math.Max(1, width);
			if (!hVisible)
				m_HScroll.Value = 0;

			m_VScroll.Visible = vVisible;
			m_VScroll.Bounds = new Rectangle(ClientSize.Width - m_VScroll.Width, 0, m_VScroll.Width, Math.Max(0, ClientSize.Height - (hVisible ? m_HScroll.Height : 0)));
			m_VScroll.Maximum = Math.Max(0, ContentHeight);
			m_VScroll.LargeChange = Math.Max(1, height);
			if (!vVisible)
				m_VScroll.Value = 0;
			Invalidate();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			LayoutTable();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.Clear(BackColor);
			int dx = m_HScroll.Visible ? -m_HScroll.Value : 0;
			int dy = m_VScroll.Visible ? -m_VScroll.Value : 0;
			int h = GlobalCellHeight;

			using (Brush textBrush = new SolidBrush(ColorText))
			using (Brush selectedTextBrush = new SolidBrush(ColorSelectedText))
			using (Pen gridPen = new Pen(GridColor))
			using (Pen borderPen = new Pen(ColorBorder))
			{
				// cells
				int x = WidthHeader_Y + dx;
				for (int c = 0; c < m_HeaderX.Count; c++)
				{
					int w = m_ColumnWidths[c];
					for (int r = 0; r < m_HeaderY.Count; r++)
					{
						Rectangle cell = new Rectangle(x, h * (r + 1) + dy, w, h);
						bool selected = r == m_SelectedRow && c == m_SelectedColumn;
						using (Brush back = new SolidBrush(selected ? ColorSelectedCell : ColorCells))
							g.FillRectangle(back, cell);
						g.DrawRectangle(gridPen, cell);
						DrawText(g, m_Cells[r][c], selected ? selectedTextBrush : textBrush, cell, Padding);
					}
					x += w;
				}

				// Y header column
				for (int r = 0; r < m_HeaderY.Count; r++)
				{
					Rectangle cell = new Rectangle(0, h * (r + 1) + dy, WidthHeader_Y, h);
					using (Brush back = new SolidBrush(r == m_SelectedRow ? ColorSelectedHeader : ColorHeader_Y))
						g.FillRectangle(back, cell);
					g.DrawRectangle(gridPen, cell);
					DrawText(g, m_HeaderY[r], textBrush, cell, HeaderHorPadding);
				}

				// X header row
				x = WidthHeader_Y + dx;
				for (int c = 0; c < m_HeaderX.Count; c++)
				{
					Rectangle cell = new Rectangle(x, 0, m_ColumnWidths[c], h);
					using (Brush back = new SolidBrush(c == m_SelectedColumn ? ColorSelectedHeader : ColorHeader_X))
						g.FillRectangle(back, cell);
					g.DrawRectangle(gridPen, cell);
					DrawText(g, m_HeaderX[c], textBrush, cell, HeaderHorPadding);
					x += m_ColumnWidths[c];
				}

				// top-left cell
				Rectangle topLeft = new Rectangle(0, 0, WidthHeader_Y, h);
				using (Brush back = new SolidBrush(ColorHeader_X))
					g.FillRectangle(back, topLeft);
				g.DrawRectangle(gridPen, topLeft);
				DrawText(g, m_TopLeftText, textBrush, topLeft, HeaderHorPadding);

				g.DrawRectangle(borderPen, 0, 0, Math.Min(ContentWidth, ClientSize.Width - 1), Math.Min(ContentHeight, ClientSize.Height - 1));
			}
		}

		private void DrawText(Graphics g, string text, Brush brush, Rectangle cell, int padding)
		{
			StringFormat format = new StringFormat { LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap };
			Rectangle area = new Rectangle(cell.X + padding, cell.Y, Math.Max(0, cell.Width - padding), cell.Height);
			g.DrawString(text, Font, brush, area, format);
		}
		#endregion

		#region Mouse
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			int dx = m_HScroll.Visible ? m_HScroll.Value : 0;
			int dy = m_VScroll.Visible ? m_VScroll.Value : 0;
			int row = (e.Y + dy) / GlobalCellHeight - 1;
			int column = -1;
			int x = WidthHeader_Y;
			for (int c = 0; c < m_ColumnWidths.Count; c++)
			{
				if (e.X + dx >= x && e.X + dx < x + m_ColumnWidths[c])
					column = c;
				x += m_ColumnWidths[c];
			}
			bool inside = row >= 0 && row < m_HeaderY.Count && column >= 0;
			m_SelectedRow = inside ? row : -1;
			m_SelectedColumn = inside ? column : -1;
			Invalidate();
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			if (!m_VScroll.Visible)
				return;
			int value = m_VScroll.Value - Math.Sign(e.Delta) * GlobalCellHeight;
			m_VScroll.Value = Math.Max(0, Math.Min(value, Math.Max(0, m_VScroll.Maximum - m_VScroll.LargeChange + 1)));
			Invalidate();
		}
		#endregion
	}
}
