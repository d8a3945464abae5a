// Stand-in for the maker's VelmeTro colour table (RAL colours).
using System.Drawing;

namespace VelmeTro.General
{
	/// <summary>The RAL colours the GUI uses.</summary>
	public class LMSColor
	{
		public static readonly Color GrayWhite = Color.FromArgb(0xE7, 0xEB, 0xDA);
		public static readonly Color AgateGray = Color.FromArgb(0xB5, 0xB8, 0xB1);
		public static readonly Color CoralRed = Color.FromArgb(0xB3, 0x28, 0x21);
		public static readonly Color Black = Color.FromArgb(0x0A, 0x0A, 0x0A);
	}
}
