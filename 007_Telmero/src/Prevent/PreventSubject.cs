/*
 * Static shortcuts to the three prevent subjects held by the game's PreventSystem; each access
 * reads the current Repository.Game, so a game must be loaded before they are used.
 */
namespace Telmero.Prevent
{

    using ContentModel;

    using GameSystems;
    using Storage;

    /// <summary>
    /// PreventSubject class
    /// </summary>
    public class PreventSubject : PersistEntity
    {
        public static PreventSubject Control
        {
            get { return Repository.Game.PreventSystem.Control; }
        }
        public static PreventSubject Movement
        {
            get { return Repository.Game.PreventSystem.Movement; }
        }
        public static PreventSubject Stress
        {
            get { return Repository.Game.PreventSystem.Stress; }
        }
    }
}
