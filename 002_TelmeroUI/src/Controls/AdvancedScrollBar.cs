/*
 * Extends the WPF scroll bar so that ViewportSize is recomputed whenever Minimum, Maximum or
 * ThumbSize changes. While ThumbSize is zero, the viewport is left as it was.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Telmero.UI.Controls
{
	public class AdvancedScrollBar : ScrollBar
	{
		protected override void OnMaximumChanged(double oldMaximum, double newMaximum)
		{
			base.OnMaximumChanged(oldMaximum, newMaximum);

			CalculateViewportSize();
		}
		protected override void OnMinimumChanged(double oldMaximum, double newMaximum)
		{
			base.OnMinimumChanged(oldMaximum, newMaximum);

			CalculateViewportSize();
		}

		private double _thumbSize;
		public double ThumbSize
		{
			get { return _thumbSize; }
			set
			{
				if (_thumbSize != value)
				{
					_thumbSize = value;
					CalculateViewportSize();
				}
			}
		}


		private void CalculateViewportSize()
		{
			if (ThumbSize != 0)
			{
				// For example, a range of 0..100 with ThumbSize 10 gives 100 / 10 + 1 = 11.
				ViewportSize = (Maximum - Minimum) / ThumbSize + 1;
			}
		}
	}
}
