using System.Windows.Controls;

namespace Telmero.UI.Views.Rimbal
{
    /// <summary>
    /// Shows one Rimbal number, a team score or a team attribute value.
    /// </summary>
    public class RimbalScoreControl : TextBlock
    {
        private int _score;

        public RimbalScoreControl()
        {
            Text = _score.ToString();
        }

        public int Score
        {
            get { return _score; }
            set
            {
                _score = value;
                Text = _score.ToString();
            }
        }
    }
}
