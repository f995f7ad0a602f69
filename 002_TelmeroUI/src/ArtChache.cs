using System.Windows.Media.Imaging;
using ContentModel;

namespace Telmero.UI
{
    /// <summary>
    /// Holds the player's pictures decoded once per game: the portrait photo and the crest and
    /// decoration of the player's college. MainContainer clears and fills it when a game view
    /// starts; the views read it. A picture the content lacks stays null.
    /// </summary>
    public static class ArtChache
    {
        public static Player Player { get; private set; }

        public static BitmapImage Photo { get; private set; }

        public static BitmapImage CollegeBlazonCentralPanel { get; private set; }

        public static BitmapImage CollegeBlazonRightPanel { get; private set; }

        public static BitmapImage CollegeBlazonColor { get; private set; }

        public static BitmapImage CollegeDecoration { get; private set; }

        public static void Clear()
        {
            Player = null;
            Photo = null;
            CollegeBlazonCentralPanel = null;
            CollegeBlazonRightPanel = null;
            CollegeBlazonColor = null;
            CollegeDecoration = null;
        }

        /// <summary>
        /// Decodes the pictures of the given player; null leaves everything empty.
        /// </summary>
        public static void Initialize(Player player)
        {
            Clear();
            Player = player;
            if (player == null)
            {
                return;
            }

            Photo = FromVisualization(player.Visualization);

            College college = player.College;
            if (college != null)
            {
                CollegeBlazonCentralPanel = FromVisualization(college.BlazonCentralPanel);
                CollegeBlazonRightPanel = FromVisualization(college.BlazonRightPanel);
                CollegeBlazonColor = FromVisualization(college.BlazonColor);
                CollegeDecoration = FromVisualization(college.Decoration);
            }
        }

        private static BitmapImage FromVisualization(Visualization visualization)
        {
            return visualization != null ? ImageConvertor.ImageFromBuffer(visualization.Content1024768) : null;
        }
    }
}
