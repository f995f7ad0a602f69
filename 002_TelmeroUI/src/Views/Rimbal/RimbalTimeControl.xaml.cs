/*
 * Shows the current game time on up to thirteen round controls named _round1 to _round13.
 */
using System;
using System.Windows.Controls;
using Telmero.DateAndTime;
using Telmero.Storage;

namespace Telmero.UI.Views.Rimbal
{
    /// <summary>
    /// Interaction logic for RimbalTimeControl.xaml
    /// </summary>
    public partial class RimbalTimeControl : UserControl
    {
        public RimbalTimeControl()
        {
            InitializeComponent();
        }

        public void Update()
        {
            RimbalTime time = Repository.Game.RimbalSystem.CurrentGame.Time;
            // Rounds before time.Order are marked closed and the one at Order gets the current
            // round. With Order 4, rounds 1 to 3 close and round 4 shows the round. Closed flags
            // are never cleared here.
            Int32 counter = 1;
            for (; counter < time.Order; counter++)
                if (counter <= 13)
                {
                    RoundControl round = this.FindName("_round" + counter.ToString()) as RoundControl;
                    round.IsClosedOrder = true;
                }
            if (counter <= 13)
            {
                RoundControl round = this.FindName("_round" + counter.ToString()) as RoundControl;
                round.Round = time.Round;
            }
        }
    }
}
