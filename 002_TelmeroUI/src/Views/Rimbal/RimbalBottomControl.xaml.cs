/*
 * On load, shows the player's college blazon from the repository in the image element. It skips a
 * null visualization and swallows any exception, so a failed lookup leaves the image unchanged.
 */
using System.Windows;
using System.Windows.Controls;
using Telmero.Storage;

namespace Telmero.UI.Views.Rimbal
{
	/// <summary>
	/// Interaction logic for RimbalBottomControl.xaml
	/// </summary>
	public partial class RimbalBottomControl : UserControl
	{
		public RimbalBottomControl()
		{
			InitializeComponent();
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				ContentModel.Visualization visualization = Repository.Game.SystemObjects.Player.College.BlazonCentralPanel;
				if (visualization != null)
				{
					_blasonImage.Source = ImageConvertor.ImageFromBuffer(visualization.Content1024768);
				}
			}
			catch { }
		}
	}
}
