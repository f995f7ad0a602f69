/*
 * Chooses the resolver choice selector for an action from its initiator and effect type. The
 * player and scheduler selectors are shared static instances installed through the two setters,
 * and GetSelector returns null for those cases until they are set.
 */
using ContentModel;

namespace Telmero.GameSystems
{
    public static class ChoiceSelectorFactory
    {
        private static Telmero.Resolving.IResolverChoiceSelector _playerSelector;
        private static Telmero.Resolving.IResolverChoiceSelector _schedulerSelector;

        public static Telmero.Resolving.IResolverChoiceSelector SchedulerSelector
        {
            get { return _schedulerSelector; }
        } 

        /// <summary>
        /// The checks run in a fixed order: Familiar, Player, Compete, Favor, null initiator, then
        /// everything else. So a null initiator with a Compete effect gets a new compete selector,
        /// not the default AI one.
        /// </summary>
        public static Telmero.Resolving.IResolverChoiceSelector GetSelector(PersonalizedActor intiator, EffectType effectType)
        {
            if (intiator is Familiar)
            {
                return null;
            }

            if (intiator is Player)
            {
                return _playerSelector;
            }

            if (effectType == EffectType.Compete)
            {
                return new Telmero.Resolving.Selectors.CompeteChoiceSelector();
            }

            if (effectType == EffectType.Favor)
            {
                return new Telmero.Resolving.Selectors.FavorChoiceSelector();
            }

            if (intiator == null)
            {
                return new Telmero.Resolving.Selectors.DefaultAIChoiceOfSelector();
            }

            return _schedulerSelector;
        }

        public static void SetPlayerChoiceOfSelector(Telmero.Resolving.IResolverChoiceSelector selector)
        {
            _playerSelector = selector;
        }

        public static void SetSchedulerChoiceOfSelector(Telmero.Resolving.IResolverChoiceSelector selector)
        {
            _schedulerSelector = selector;
        }
    }
}
