// Stand-in for the maker's CommonDataStructures colour tables and bit arrays: a look-up table that
// gives each 8-bit value its colour, the repository of the named tables, and a row of bits such
// as the channels a viewer shows.
using System.Collections.Generic;
using System.Drawing;

namespace CommonDataStructures
{
	/// <summary>A fixed number of bits.</summary>
	public class LMSBitArray
	{
		private readonly bool[] m_Bits;

		/// <summary>Creates count bits, each set to value.</summary>
		public LMSBitArray(int count, bool value)
		{
			m_Bits = new bool[count];
			for (int i = 0; i < count; i++)
				m_Bits[i] = value;
		}

		public int Count
		{
			get { return m_Bits.Length; }
		}

		public bool this[int index]
		{
			get { return m_Bits[index]; }
		}
	}
}

namespace CommonDataStructures.LUTs
{
	/// <summary>A colour table: the colour of each value from 0 to 255.</summary>
	public class LUT
	{
		private readonly Color[] m_Colors = new Color[256];

		/// <summary>A table running from black to the given colour.</summary>
		public LUT(Color color)
		{
			for (int i = 0; i < m_Colors.Length; i++)
				m_Colors[i] = Color.FromArgb(color.R * i / 255, color.G * i / 255, color.B * i / 255);
		}

		public Color this[int value]
		{
			get { return m_Colors[value]; }
		}
	}

	/// <summary>The colour tables by name.</summary>
	public class LUTRepository
	{
		public static readonly LUTRepository Instance = new LUTRepository();

		private readonly Dictionary<string, LUT> m_LUTs = new Dictionary<string, LUT>();

		private LUTRepository()
		{
			m_LUTs.Add("Gray", new LUT(Color.White));
		}

		/// <summary>The table of a name, or null.</summary>
		public LUT GetLUT(string name)
		{
			LUT lut;
			return m_LUTs.TryGetValue(name, out lut) ? lut : null;
		}
	}
}
