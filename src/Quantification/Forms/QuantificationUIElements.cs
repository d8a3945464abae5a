using System.Drawing;
using VelmeTro.General;
using SoftwarePatterns;
using GUISubject;

namespace Quantification.Forms
{
	/// <summary>
	/// Subject node through which quantification views learn of WinForms color scheme changes.
	/// </summary>
	public class QuantificationUIElementsSubjectNode : SubjectNode
	{
		/// <summary>
		/// Observers register this entry and query HasEntryChanged on it to reapply colors, as the
		/// table observer does.
		/// </summary>
		public ITSubjectEntryReadOnly<int> AlteredSheme;

		public QuantificationUIElementsSubjectNode(string name)	: base(name)
		{
			// Refers to the GUI node's own entry, so every instance reports the same scheme
			// change. Building a node touches the GUI singleton, which for QuantifyUISubject
			// happens when QuantificationUIElements is initialized.
			AlteredSheme = GUISubjectNode.Instance.WinFormColorShemeAltered;
		}
	}

	/// <summary>
	/// Configuration of UI elements like color, fonts etc. This component is a given by the Quantification plugin. 
	/// This class implements some UI elements configurations.
	/// </summary>
	public static class QuantificationUIElements
	{
		/// <summary>
		/// The subjectnode for the Quantified UUI elements.
		/// </summary>
		public static QuantificationUIElementsSubjectNode QuantifyUISubject = new QuantificationUIElementsSubjectNode("QuantifyUISubject");

		/// <summary>
		/// Chart visible portion background color.
		/// </summary>
		public static Color ChartBackColor = LMSColor.GrayWhite;

		/// <summary>
		/// Background color of the parts of the chart laying outside of the plot field.
		/// </summary>
		public static Color ChartViewBackColor = Color.White;

		/// <summary>
		/// Color of the grid.
		/// </summary>
		public static Color ChartGridColor = LMSColor.GrayWhite;

		/// <summary>
		/// Chart name text color.
		/// </summary>
		public static Color ChartNameColor = SystemColors.Control;

		/// <summary>
		/// Chart axis color.
		/// </summary>
		public static Color ChartAxisColor = Color.Black;

		/// <summary>
		/// Chart difference color.
		/// </summary>
		public static Color ChartDiffMarkerColor = Color.DarkRed;

		/// <summary>
		/// Chart marker color.
		/// </summary>
		public static Color ChartMarkerColor = Color.Black;

		/// <summary>
		/// Chart axis values text color.
		/// </summary>
		public static Color ChartAxisValuesColor = Color.Black;

		/// <summary>
		/// Chart axis description text color
		/// </summary>
		public static Color ChartAxisDescColor = Color.Black;

		/// <summary>
		/// Color of a data point if no colorselector is available
		/// </summary>
		public static Color ChartGraphDataPointColor = Color.Green;

		/// <summary>
		/// Background color of the table (same as WinFormBackColor).
		/// </summary>
		public static Color TableBackColor = LMSColor.GrayWhite;

		/// <summary>
		/// Border color of the table (same as WinFormForeColor).
		/// </summary>
		public static Color TableBorderColor = LMSColor.Black;

		/// <summary>
		/// Table header color.
		/// </summary>
		public static Color TableHeaderColor = LMSColor.GrayWhite;
		
		/// <summary>
		/// Table header selected color.
		/// </summary>
		public static Color TableSelectedHeaderColor = LMSColor.AgateGray;

		/// <summary>
		/// Table cell color.
		/// </summary>
		public static Color TableCellColor = Color.White;

		/// <summary>
		/// Table cell selected color.
		/// </summary>
		public static Color TableSelectedCellColor = LMSColor.CoralRed;

		/// <summary>
		/// Table grid color.
		/// </summary>
		public static Color TableGridColor = Color.LightGray;

		/// <summary>
		/// Table text color.
		/// </summary>
		public static Color TableTextColor = Color.Black;

		/// <summary>
		/// Table text color if cell is selected.
		/// </summary>
		public static Color TableSelectedTextColor = Color.White;

		/// <summary>
		/// Small text font name.
		/// </summary>
		public static string SmallFontName = "Arial";

		/// <summary>
		/// Standard text font name.
		/// </summary>
		public static string StandardFontName = "Arial";

		/// <summary>
		/// Font size of the chart axis unit description.
		/// </summary>
		public static int ChartAxisUnitFontSize = 7;

		/// <summary>
		/// Font size of the chart axis decriptions.
		/// </summary>
		public static int ChartAxisDescFontSize = 10;

		/// <summary>
		/// Font size of the chart name.
		/// </summary>
		public static int ChartNameFontSize = 20;

		/// <summary>
		/// Font size of the chart description.
		/// </summary>
		public static int ChartValuesFontSize = 8;

		/// <summary>
		/// Font size of the table text.
		/// </summary>
		public static int TableTextFontSize = 10;
	}
}
