/*
 * Shows one combatant's familiar in a duel. SetFamiliar clears the image and caption first, so a
 * null familiar leaves the control blank. Otherwise it loads the picture when a visualization
 * exists and writes a caption naming the combatant and the familiar.
 */
using System.Windows;
using System.Windows.Controls;
using Telmero.Storage;
using ContentModel;
using Telmero.CombatAndDuel;

namespace Telmero.UI.Views.Duel
{
    /// <summary>
    /// Interaction logic for DuelFamiliar.xaml
    /// </summary>
    public partial class DuelFamiliar : UserControl
    {
        public DuelFamiliar()
        {
            InitializeComponent();
        }

        public void SetFamiliar(Combatant combatant, Familiar familiar)
        {
            photoImage.Source = null;
            descTextBlock.Text = string.Empty;

            if (familiar == null)
                return;

            if (familiar.Visualization != null)
            {
                photoImage.Source = ImageConvertor.ImageFromBuffer( familiar.Visualization.Content1024768 );
            }

            descTextBlock.Text = string.Format("{0} familiar is {1}", Duel.GetCombatantName(combatant), familiar.GameDisplayName);
        }
    }
}
