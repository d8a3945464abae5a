// Stand-in for the maker's VelmeTro context menu: a tree of menu commands shown as a
// Windows Forms context menu strip.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using VelmeTro.SubControls;

namespace VelmeTro.SubControls
{
	/// <summary>A menu item with optional sub commands.</summary>
	public class MenuCommand : IDisposable
	{
		private readonly List<MenuCommand> m_MenuCommands = new List<MenuCommand>();

		public MenuCommand()
			: this("")
		{
		}

		public MenuCommand(string text)
		{
			Text = text;
			Enabled = true;
		}

		public event EventHandler Click;

		public string Text { get; set; }
		public bool Enabled { get; set; }
		public bool Checked { get; set; }

		/// <summary>The sub commands.</summary>
		public IList<MenuCommand> MenuCommands { get { return m_MenuCommands; } }

		/// <summary>Runs the command as a click does.</summary>
		public void PerformClick()
		{
			if (Enabled && Click != null)
				Click(this, EventArgs.Empty);
		}

		internal ToolStripMenuItem CreateItem()
		{
			ToolStripMenuItem item = new ToolStripMenuItem(Text) { Enabled = Enabled, Checked = Checked };
			foreach (MenuCommand sub in m_MenuCommands)
				item.DropDownItems.Add(sub.CreateItem());
			if (m_MenuCommands.Count == 0)
				item.Click += delegate { PerformClick(); };
			return item;
		}

		public void Dispose()
		{
			Click = null;
			m_MenuCommands.Clear();
		}
	}
}

namespace VelmeTro.GUI
{
	/// <summary>A context menu made of menu commands.</summary>
	public class LMSContextMenu : IDisposable
	{
		private readonly List<MenuCommand> m_MenuCommands = new List<MenuCommand>();
		private ContextMenuStrip m_Strip;

		public IList<MenuCommand> MenuCommands { get { return m_MenuCommands; } }

		/// <summary>Shows the menu at a point of a control.</summary>
		public void Show(Control control, Point position)
		{
			if (m_Strip != null)
				m_Strip.Dispose();
			m_Strip = new ContextMenuStrip();
			foreach (MenuCommand command in m_MenuCommands)
				m_Strip.Items.Add(command.CreateItem());
			m_Strip.Show(control, position);
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (m_Strip != null)
				m_Strip.Dispose();
			m_Strip = null;
		}
	}
}
