// Plain stand-in for the host's dye database: it keeps the spectra handed to it, so that the
// host could offer them as dyes.
using System.Collections.Generic;

namespace LMSRoutedInterfacesWrapper
{
	/// <summary>The kinds of spectra the dye database holds.</summary>
	public enum DyeDBSpectrumType { Emission, Excitation }

	/// <summary>A spectrum in the dye database.</summary>
	public class DyeDBSpectrum
	{
		public string Name;
		public DyeDBSpectrumType Type;
		public double[] Wavelengths;
		public double[] Intensities;
	}

	/// <summary>The host's dye database.</summary>
	public class DyeDatabase
	{
		public static readonly DyeDatabase Instance = new DyeDatabase();

		public readonly List<DyeDBSpectrum> Spectra = new List<DyeDBSpectrum>();

		public void AddSpectrum(string name, DyeDBSpectrumType type, double[] wavelengths, double[] intensities)
		{
			Spectra.Add(new DyeDBSpectrum { Name = name, Type = type, Wavelengths = wavelengths, Intensities = intensities });
		}
	}
}
