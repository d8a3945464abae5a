/*
 * Keeps a horizontal scroll bar in step with a shared GlobalChartDimensions entry that holds the
 * full X range and the visible view window. The bar works on an integer scale from 0 to
 * int.MaxValue. SetRanges maps the view width onto the thumb size and shows the bar only while the
 * view is narrower than the full range, and SetPos turns an X start into a thumb position. User
 * scrolling runs through CheckScroll, which turns the thumb value back into a start and end,
 * raises EventScrollDataChanged and writes the window into the shared entry. Changes to that entry
 * from elsewhere arrive through the observer's Update, which reapplies the ranges and position.
 */
using System;
using System.Windows.Forms;
using VelmeTro.GUI;
using SoftwarePatterns;
using CommonDataStructures.SISystem;

namespace Quantification
{
	/// <summary>
	/// This class implements the horizontal (Time) scrolling of a chart
	/// </summary>
	public class QuantificationChartScrollManager : IDisposable
	{
		/// <summary>
		/// Carries the visible window start and end, in X units, to EventScrollDataChanged
		/// handlers.
		/// </summary>
		public class ScrollEventArgs : System.EventArgs
		{
			public double Start;
			public double End;
		}

		protected LMSHScrollBar m_HScroll;
		protected double m_AbsMin;
		protected double m_AbsMax;
		protected double m_Min;
		protected double m_Max;
		protected double m_dRange;
		protected double m_WorldStart;
		protected double m_WorldEnd;
		protected IObserver	m_Observer;
		protected ITSubjectEntry<GlobalChartDimensions> m_GlobalScrollData;

		public event EventHandler EventScrollDataChanged;

		protected LMSQuantity m_Quantity;

		private void CreateObserver()
		{
			m_Observer = SubjectManager.CreateObserver("QuantificationChartScrollManager");
			m_Observer.UpdateEvent += new ObserverUpdateHandler(Update);
			m_Observer.Register(m_GlobalScrollData);
		}

		// ***********************************************************
		public QuantificationChartScrollManager()
		{
		}

		// ***********************************************************
		public QuantificationChartScrollManager(LMSHScrollBar scrollbar, ITSubjectEntry<GlobalChartDimensions> GlobalScrollData)
		{
			// init scrollbar
			this.m_HScroll = scrollbar;
			// Each position is the fraction of the full range times this maximum, so a large fixed
			// value gives fine resolution.
			this.m_HScroll.Maximum = int.MaxValue;
			this.m_HScroll.Minimum = 0;
			m_Quantity = new LMSQuantity();
			this.m_HScroll.Visible = false;
			this.m_HScroll.Scroll += new ScrollEventHandler(this.OnHScroll);

			this.m_GlobalScrollData = GlobalScrollData;
			this.CreateObserver();

			GlobalChartDimensions GlobalScrollDataTmp = m_GlobalScrollData.Get();
			this.SetRanges(GlobalScrollDataTmp.GlobalXMin, GlobalScrollDataTmp.GlobalXMax, GlobalScrollDataTmp.ViewXMin, GlobalScrollDataTmp.ViewXMax);
			// Position 0 moves the view to start at the full range minimum and publishes it, which
			// replaces the view start read above.
			CheckScroll(0);
		}

		// ***********************************************************
		/// <summary>
		/// Changes ranges of the scroll bar;
		/// </summary>
		public void SetRanges(double AbsMin, double AbsMax, double min, double max)
		{
			try
			{
				// Skips the work when all four bounds are unchanged, so repeated observer updates
				// leave the bar alone.
				if ((this.m_AbsMin != AbsMin) ||
					(this.m_AbsMax != AbsMax) ||
					(this.m_Min != min) ||
					(this.m_Max != max))
				{
					// Falls nur ein/mehrere Punkt(e) im Journal vorhanden ist
					double dRange = (AbsMax - AbsMin);
					// When the full range has no width, for example a single point, it is treated
					// as 1 to avoid dividing by zero.
					if (dRange == 0)
						dRange = 1;

					// Example: a full range of 0..100 and a view of 20..45 give a thumb a quarter
					// of int.MaxValue wide.
					int newWidth = (int)(((max - min) / dRange) * m_HScroll.Maximum);
					if (m_HScroll.SmallChange >= newWidth)
						m_HScroll.SmallChange = 1;

					m_HScroll.LargeChange = newWidth;
					m_HScroll.SmallChange = newWidth / 20;

					double dExp = 0;
					// Both widths are scaled by the nice exponent, rounded to two decimals and
					// scaled back, so widths that differ only by tiny floating-point amounts
					// compare as equal.
					dExp = m_Quantity.GetNiceExponent(AbsMax - AbsMin);

					double dAbsMaxMin = AbsMax - AbsMin;
					dAbsMaxMin *= Math.Pow(10, -dExp);
					dAbsMaxMin *= Math.Pow(10, 2);	// rounding
					dAbsMaxMin = (int)(dAbsMaxMin + 0.5);
					dAbsMaxMin *= Math.Pow(10, -2);	// rounding
					dAbsMaxMin *= Math.Pow(10, dExp);

					dExp = 0;
					dExp = m_Quantity.GetNiceExponent(max - min);

					double dMaxMin = max - min;
					dMaxMin *= Math.Pow(10, -dExp);
					dMaxMin *= Math.Pow(10, 2); // rounding
					dMaxMin = (int)(dMaxMin + 0.5);
					dMaxMin *= Math.Pow(10, -2); // rounding 
					dMaxMin *= Math.Pow(10, dExp);

					// The bar is hidden when the view covers the whole range.
					if (dMaxMin >= dAbsMaxMin)
					{
						m_HScroll.Visible = false;
					}
					else
					{
						m_HScroll.Visible = true;
					}

					this.m_AbsMin = AbsMin;
					this.m_AbsMax = AbsMax;
					this.m_Min = min;
					this.m_Max = max;
				}
			}
			catch
			{
			}
		}

		// ***********************************************************
		/// <summary>
		/// Changes the scroll bar position. 
		/// </summary>
		/// <param name="WStart">Start time.</param>
		public void SetPos(double WStart)
		{
			double dAbsRange = (this.m_AbsMax - m_AbsMin);
			if (dAbsRange == 0)
				dAbsRange = 1;

			// Example: a full range of 0..100 and WStart 50 give a value of about int.MaxValue /
			// 2.
			this.m_HScroll.Value = (int)(((WStart - this.m_AbsMin) / dAbsRange) * (double)this.m_HScroll.Maximum);
		}

		// ***********************************************************
		/// <summary>
		/// Callback to the scroll event.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnHScroll(object sender, System.Windows.Forms.ScrollEventArgs e)
		{
			this.CheckScroll(e.NewValue);
		}

		// ***********************************************************
		/// <summary>
		/// Checks the scroll bar contents.
		/// </summary>
		/// <param name="NewValue"></param>
		private void CheckScroll(int NewValue)
		{
			GlobalChartDimensions GlobalScrollDataTmp = m_GlobalScrollData.Get();
			try
			{
				double dAbsRange = (this.m_AbsMax - this.m_AbsMin);
				if (dAbsRange == 0)
					dAbsRange = 1;

				// Reverses SetPos's mapping; the end keeps the current view width.
				this.m_WorldStart = (((double)NewValue / this.m_HScroll.Maximum) * dAbsRange) + this.m_AbsMin;
				this.m_WorldEnd = this.m_WorldStart + (this.m_Max - this.m_Min);

				if (EventScrollDataChanged != null)
				{
					QuantificationChartScrollManager.ScrollEventArgs ScrollArgs = new QuantificationChartScrollManager.ScrollEventArgs();
					
					ScrollArgs.Start = m_WorldStart;
					ScrollArgs.End = m_WorldEnd;
					EventScrollDataChanged(this, ScrollArgs);
				}
				GlobalScrollDataTmp.ViewXMin = this.m_WorldStart;
				GlobalScrollDataTmp.ViewXMax = this.m_WorldEnd;

				// Writing the window back lets the entry's other observers follow the scroll.
				m_GlobalScrollData.Set(GlobalScrollDataTmp);
				m_Observer.Update();
			}
			catch
			{
			}
		}

		// ***********************************************************
		/// <summary>
		/// Callback to the observer event.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="e"></param>
		private void Update(object source, System.EventArgs e)
		{
			if (m_Observer.HasEntryChanged(m_GlobalScrollData))
			{
				GlobalChartDimensions GlobalScrollDataTmp = m_GlobalScrollData.Get();
				this.SetRanges(GlobalScrollDataTmp.GlobalXMin, GlobalScrollDataTmp.GlobalXMax, GlobalScrollDataTmp.ViewXMin, GlobalScrollDataTmp.ViewXMax);
				this.SetPos(GlobalScrollDataTmp.ViewXMin);
			}
		}

		// ***********************************************************
		public void Dispose()
		{
			// Removes both event handlers so that neither the observer nor the scroll bar calls
			// into this instance after disposal.
			if (m_Observer != null)
			{
				m_Observer.UpdateEvent -= new ObserverUpdateHandler(Update);
				m_Observer.Dispose();
				m_Observer = null;
			}
			if (m_HScroll != null)
				m_HScroll.Scroll -= new ScrollEventHandler(this.OnHScroll);
		}
	}
}
