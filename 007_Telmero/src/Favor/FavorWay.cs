namespace Telmero.Favor
{
    public class FavorWay : ContentModel.PersistEntity
    {
        /// <summary>
        /// Get a favor way for receiving a reward
        /// </summary>
        public static FavorWay ObtainRewards
        {
            // Not cached: each read goes through the repository's current game, so callers get
            // whatever favor system is loaded at that moment.
            get { return Telmero.Storage.Repository.Game.FavorSystem.ObtainRewardsWay; }
        }

        /// <summary>
        /// Get a favor way for duel cancellation
        /// </summary>
        public static FavorWay CancelDuel
        {
            get { return Telmero.Storage.Repository.Game.FavorSystem.CancelDuelWay; }
        }

        /// <summary>
        /// Get a favor way for inflicting a reprimand
        /// </summary>
        public static FavorWay InflictReprimand
        {
            get { return Telmero.Storage.Repository.Game.FavorSystem.InflictReprimandWay; }
        }
    }
}
