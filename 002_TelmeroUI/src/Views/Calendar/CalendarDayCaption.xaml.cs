/*
 * Caption control for a calendar day. DayName reads and writes the week-day text block, and Color
 * pushes one brush onto both of the caption's text blocks.
 */
namespace Telmero.UI.Views.Calendar
{
	using System.Windows.Media;
	using System.Windows.Controls;

	using ContentModel;

	public partial class CalendarDayCaption
	{
		/// <summary>
		/// Color's getter returns this field. Its value only reaches the text blocks once the
		/// setter has run.
		/// </summary>
		private Brush _color = Brushes.Black;
		
		public CalendarDayCaption()
		{
			InitializeComponent();
		}

		#region Properties
		public string DayName
		{
			get { return this._day_week.Text; }
			set { this._day_week.Text = value;}
		}

		public Brush Color
		{
			get { return this._color; }
			set
			{
				this._color = value;
				this._day_name.Foreground = this._color;
				this._day_week.Foreground = this._color;
			}
		}
		#endregion
	}
}
