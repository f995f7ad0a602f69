/*
 * Changes the configured font size from a key press: Right or Add raises it and Left or Subtract
 * lowers it by 2, kept within 12 to 20, while other keys leave it as it is; the stored size is
 * returned.
 */
using System.Windows.Input;
using Telmero.UI.Views.Storyline;
using static Common.SystemVariables;
namespace Telmero.UI.Utilities
{
	public class FontFormatterHelper
	{
		private const int fontSizeStep = 2;
		private const int fontSizeMinimum = 12;
		private const int fontSizeMaximum = 20;
		
		public static int UpdateFontSize(FontFormaterParam fontFormaterParam)
		{
			int fontSize = AppConfiguration.FontFormat.FontSize;
			switch(fontFormaterParam.InputKey)
			{
				case(Key.Right):
				case(Key.Add):
					AppConfiguration.FontFormat.FontSize = IncreaseFontSize(fontSize);
					break;
				case(Key.Left):
				case(Key.Subtract):
					AppConfiguration.FontFormat.FontSize = DecreaseFontSize(fontSize);
					break;
				case(Key.Up):
					break;
				case(Key.Separator):
					break;
			}
			
			return AppConfiguration.FontFormat.FontSize;
		}
		
		/// <summary>
		/// Example: 13 minus 2 gives 11, which is raised to 12.
		/// </summary>
		private static int DecreaseFontSize(int size)
		{
			size -= fontSizeStep;
			
			if(size < fontSizeMinimum)
			{
				size = fontSizeMinimum;
			}
			
			return size;
		}
		
		/// <summary>
		/// Example: 19 plus 2 gives 21, which is lowered to 20.
		/// </summary>
		private static int IncreaseFontSize(int size)
		{
			size += fontSizeStep;
			
			if(size > fontSizeMaximum)
			{
				size = fontSizeMaximum;
			}
			
			return size;
		}
	}
}
