using System;
using System.IO;
using System.Windows.Forms;

namespace QuantificationHost
{
	/// <summary>Starts the example host on a data folder (default: the shipped sample).</summary>
	public static class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			string folder = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample");
			Application.EnableVisualStyles();
			Application.Run(new HostForm(folder));
		}
	}
}
