// Stand-in for the maker's SI system: physical quantities shown as value and unit with SI prefixes.
using System;
using System.Globalization;

namespace CommonDataStructures.SISystem
{
	/// <summary>How a quantity is written: Standard (Automatic) plain where readable, else with SI prefix; Exponent always with SI prefix.</summary>
	public enum EnumDataFormat { Standard, Automatic = Standard, Exponent }

	/// <summary>The host's system-of-units configuration.</summary>
	public class LMSQuantityConfiguration : ICloneable
	{
		public bool UseImperialUnits;

		/// <summary>A copy of the configuration.</summary>
		public object Clone()
		{
			return MemberwiseClone();
		}
	}

	/// <summary>Facts about unit names.</summary>
	public static class LMSUnits
	{
		private static readonly string[] s_NoPrefixUnits = { "a.u.", "%", "°", "px", "#", "1" };
		private static readonly string[] s_BaseUnits = { "m", "s", "g", "Hz", "V", "A", "W" };
		private const string Prefixes = "fpnµμmckMGT";

		/// <summary>True for units that take no SI prefix (none, dimensionless, or whose first unit is already prefixed).</summary>
		public static bool UnitForbidsPotentials(string unit)
		{
			if (string.IsNullOrEmpty(unit) || Array.IndexOf(s_NoPrefixUnits, unit) >= 0)
				return true;
			string first = unit.Split('/', '*', '·', '^')[0];
			return first.Length > 1 && Prefixes.IndexOf(first[0]) >= 0 && Array.IndexOf(s_BaseUnits, first.Substring(1)) >= 0;
		}
	}

	/// <summary>A physical quantity: value and unit.</summary>
	public class LMSQuantity
	{
		private static readonly string[] s_Prefixes = { "p", "n", "µ", "m", "", "k", "M", "G", "T" };

		/// <summary>Unit without prefix.</summary>
		public string BaseUnit { get; set; } = "";
		/// <summary>Value in the base unit.</summary>
		public double Value { get; set; }
		/// <summary>How the value is written.</summary>
		public EnumDataFormat Format { get; set; } = EnumDataFormat.Standard;
		/// <summary>Shows lengths in inches.</summary>
		public bool UseImperialUnits { get; set; }

		/// <summary>Whether the configuration asks for imperial units.</summary>
		public bool GetUseImperial(LMSQuantityConfiguration configuration)
		{
			return configuration != null && configuration.UseImperialUnits;
		}

		/// <summary>Engineering power of ten putting |range| into [1, 1000); 0 for 0, NaN or infinite.</summary>
		public int GetNiceExponent(double range)
		{
			double r = Math.Abs(range);
			if (r == 0 || double.IsNaN(r) || double.IsInfinity(r))
				return 0;
			int exp = (int)Math.Floor(Math.Floor(Math.Log10(r)) / 3.0) * 3;
			if (r / Math.Pow(10, exp) >= 1000)
				exp += 3;
			else if (r / Math.Pow(10, exp) < 1)
				exp -= 3;
			return exp;
		}

		/// <summary>Value and unit, with SI prefix where the unit takes one.</summary>
		public override string ToString()
		{
			return ToString(null);
		}

		/// <summary>As <see cref="ToString()"/> with the given number of decimals.</summary>
		public string ToStringPrecision(int digits)
		{
			return ToString("F" + digits);
		}

		private string ToString(string numberFormat)
		{
			CultureInfo inv = CultureInfo.InvariantCulture;
			string unit = BaseUnit ?? "";
			if (UseImperialUnits && unit == "m")
				return Text((Value / 0.0254).ToString(numberFormat ?? "G4", inv), "in");
			if (double.IsNaN(Value) || LMSUnits.UnitForbidsPotentials(unit))
				return Text(Value.ToString(numberFormat ?? "G4", inv), unit);
			double abs = Math.Abs(Value);
			if (Format == EnumDataFormat.Standard && (abs == 0 || (abs >= 0.001 && abs < 100000)))
				return Text(Value.ToString(numberFormat ?? "G6", inv), unit);
			int exp = Math.Max(-12, Math.Min(12, GetNiceExponent(Value)));
			return Text((Value / Math.Pow(10, exp)).ToString(numberFormat ?? "G4", inv), s_Prefixes[exp / 3 + 4] + unit);
		}

		private static string Text(string number, string unit)
		{
			return unit.Length == 0 ? number : number + " " + unit;
		}
	}
}
