// Stand-in for the maker's chart scaling dialog: X and Y range and auto scaling of a chart.
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using CommonDataStructures;

namespace CommonDataStructures
{
	/// <summary>How an axis range is chosen (X: FixedToDefault = whole data range; Y: FixedToData = follows the data; False = set by the user).</summary>
	[Flags]
	public enum EAutoScalingType
	{
		False = 0,
		FixedToData = 1,
		FixedToDefault = 2,
		/// <summary>X: the view follows the whole data range.</summary>
		OptimumView = 4,
		Total = OptimumView,
		ManuallyDataBased = 16,
		AutoSingleGraph = 32,
		/// <summary>Y: fixed limits (the container's name of False).</summary>
		ManualFixed = False,
		/// <summary>Y: follows the data of all graphs of the chart (the container's name of FixedToData).</summary>
		AutoAllGraphs = FixedToData,
		/// <summary>Both axes follow the data.</summary>
		AutoAll = FixedToData | FixedToDefault
	}
}

namespace ChartControl
{
	/// <summary>A dialog setting the X and Y range and the auto scaling of a chart.</summary>
	public interface IChartScalingDialog : IDisposable
	{
		/// <summary>Sets the ranges and the auto scaling states; true on success.</summary>
		bool Init(double xmin, double xmax, double ymin, double ymax, EAutoScalingType xAutoScaling, EAutoScalingType yAutoScaling);
		/// <summary>Sets the limits of the X range the user may enter.</summary>
		void SetMaximalXRange(double min, double max);
		/// <summary>Sets the limits of the Y range the user may enter.</summary>
		void SetMaximalYRange(double min, double max);
		/// <summary>Raised when the user toggles an auto scaling box; sender is the dialog.</summary>
		event EventHandler EventAutoScalingState;
		/// <summary>Raised when the user changes a minimum or maximum; sender is the dialog.</summary>
		event EventHandler EventMinMaxSettingsChanged;
		/// <summary>Brings the dialog to the front.</summary>
		void BringToFront();
		/// <summary>Screen position of the dialog.</summary>
		Point Location { get; set; }
		/// <summary>Width of the dialog.</summary>
		int Width { get; }
		/// <summary>Height of the dialog.</summary>
		int Height { get; }
		/// <summary>Shows the dialog modally.</summary>
		DialogResult ShowDialog();
		/// <summary>FixedToDefault or False.</summary>
		EAutoScalingType XAutoScaling { get; }
		/// <summary>FixedToData or False.</summary>
		EAutoScalingType YAutoScaling { get; }
		/// <summary>Minimum of the X range.</summary>
		double Xmin { get; set; }
		/// <summary>Maximum of the X range.</summary>
		double Xmax { get; set; }
		/// <summary>Minimum of the Y range.</summary>
		double Ymin { get; set; }
		/// <summary>Maximum of the Y range.</summary>
		double Ymax { get; set; }
	}

	/// <summary>Creates chart scaling dialogs, so a test can hand in its own.</summary>
	public interface IChartScalingDialogInterface
	{
		/// <summary>Returns a new dialog.</summary>
		IChartScalingDialog GetInstance();
	}

	/// <summary>The Windows Forms chart scaling dialog.</summary>
	public class ChartScalingDialog : Form, IChartScalingDialog
	{
		/// <summary>Creates Windows Forms chart scaling dialogs.</summary>
		public class ChartScalingInterfaceWinForm : IChartScalingDialogInterface
		{
			/// <summary>Returns a new ChartScalingDialog.</summary>
			public IChartScalingDialog GetInstance()
			{
				return new ChartScalingDialog();
			}
		}

		// Index 0..3: Xmin, Xmax, Ymin, Ymax.
		private readonly TextBox[] m_Boxes = new TextBox[4];
		private readonly double[] m_Values = { 0, 1, 0, 1 };
		private readonly double[] m_Limits = { double.NegativeInfinity, double.PositiveInfinity, double.NegativeInfinity, double.PositiveInfinity };
		private readonly CheckBox m_XAuto, m_YAuto;
		private bool m_Writing;

		/// <summary>Raised when the user toggles an auto scaling box; sender is the dialog.</summary>
		public event EventHandler EventAutoScalingState;
		/// <summary>Raised when the user changes a minimum or maximum; sender is the dialog.</summary>
		public event EventHandler EventMinMaxSettingsChanged;

		/// <summary>Builds the dialog.</summary>
		public ChartScalingDialog()
		{
			Text = "Chart scaling";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.Manual;
			MaximizeBox = MinimizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(260, 205);
			m_XAuto = AddAxisGroup("X axis", 10, 0);
			m_YAuto = AddAxisGroup("Y axis", 90, 2);
			var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(95, 172), Size = new Size(75, 25) };
			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(175, 172), Size = new Size(75, 25) };
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;
			WriteBoxes();
		}

		private CheckBox AddAxisGroup(string caption, int top, int first)
		{
			var group = new GroupBox { Text = caption, Location = new Point(10, top), Size = new Size(240, 75) };
			var auto = new CheckBox { Text = "Auto", Location = new Point(10, 18), AutoSize = true };
			auto.CheckedChanged += OnAutoChanged;
			group.Controls.Add(auto);
			for (int i = 0; i < 2; i++)
			{
				int index = first + i;
				group.Controls.Add(new Label { Text = i == 0 ? "Min" : "Max", Location = new Point(10 + i * 115, 47), AutoSize = true });
				var box = new TextBox { Location = new Point(45 + i * 115, 44), Width = 70 };
				box.TextChanged += (s, e) => OnBoxTextChanged(index);
				box.Leave += (s, e) => WriteBox(index);
				box.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) WriteBox(index); };
				m_Boxes[index] = box;
				group.Controls.Add(box);
			}
			Controls.Add(group);
			return auto;
		}

		/// <summary>Sets the ranges and the auto scaling states; returns true.</summary>
		public bool Init(double xmin, double xmax, double ymin, double ymax, EAutoScalingType xAutoScaling, EAutoScalingType yAutoScaling)
		{
			m_Values[0] = xmin;
			m_Values[1] = xmax;
			m_Values[2] = ymin;
			m_Values[3] = ymax;
			m_Writing = true;
			try
			{
				m_XAuto.Checked = (xAutoScaling & EAutoScalingType.FixedToDefault) != 0;
				m_YAuto.Checked = (yAutoScaling & EAutoScalingType.FixedToData) != 0;
			}
			finally { m_Writing = false; }
			WriteBoxes();
			return true;
		}

		/// <summary>Sets the limits of the X range the user may enter.</summary>
		public void SetMaximalXRange(double min, double max)
		{
			m_Limits[0] = Math.Min(min, max);
			m_Limits[1] = Math.Max(min, max);
		}

		/// <summary>Sets the limits of the Y range the user may enter.</summary>
		public void SetMaximalYRange(double min, double max)
		{
			m_Limits[2] = Math.Min(min, max);
			m_Limits[3] = Math.Max(min, max);
		}

		/// <summary>FixedToDefault when the X Auto box is checked, else False.</summary>
		public EAutoScalingType XAutoScaling
		{
			get { return m_XAuto.Checked ? EAutoScalingType.FixedToDefault : EAutoScalingType.False; }
		}

		/// <summary>FixedToData when the Y Auto box is checked, else False.</summary>
		public EAutoScalingType YAutoScaling
		{
			get { return m_YAuto.Checked ? EAutoScalingType.FixedToData : EAutoScalingType.False; }
		}

		/// <summary>Minimum of the X range.</summary>
		public double Xmin { get { return m_Values[0]; } set { SetValue(0, value); } }
		/// <summary>Maximum of the X range.</summary>
		public double Xmax { get { return m_Values[1]; } set { SetValue(1, value); } }
		/// <summary>Minimum of the Y range.</summary>
		public double Ymin { get { return m_Values[2]; } set { SetValue(2, value); } }
		/// <summary>Maximum of the Y range.</summary>
		public double Ymax { get { return m_Values[3]; } set { SetValue(3, value); } }

		private void SetValue(int index, double value)
		{
			m_Values[index] = value;
			WriteBox(index);
		}

		private void WriteBoxes()
		{
			for (int i = 0; i < 4; i++)
				WriteBox(i);
		}

		/// <summary>Shows the stored value in its box, without raising events.</summary>
		private void WriteBox(int index)
		{
			string text = m_Values[index].ToString("G6", CultureInfo.InvariantCulture);
			double shown;
			// Keep the user's text when it already stands for the stored value.
			if (TryParse(m_Boxes[index].Text, out shown) && shown == m_Values[index])
				return;
			m_Writing = true;
			try { m_Boxes[index].Text = text; }
			finally { m_Writing = false; }
		}

		private static bool TryParse(string text, out double value)
		{
			return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)
				&& !double.IsNaN(value) && !double.IsInfinity(value);
		}

		private void OnBoxTextChanged(int index)
		{
			double value;
			if (m_Writing || !TryParse(m_Boxes[index].Text, out value))
				return;
			int lo = index & ~1;
			value = Math.Max(m_Limits[lo], Math.Min(m_Limits[lo + 1], value));
			if (value == m_Values[index])
				return;
			m_Values[index] = value;
			EventMinMaxSettingsChanged?.Invoke(this, EventArgs.Empty);
		}

		private void OnAutoChanged(object sender, EventArgs e)
		{
			m_Boxes[0].Enabled = m_Boxes[1].Enabled = !m_XAuto.Checked;
			m_Boxes[2].Enabled = m_Boxes[3].Enabled = !m_YAuto.Checked;
			if (!m_Writing)
				EventAutoScalingState?.Invoke(this, EventArgs.Empty);
		}
	}
}
