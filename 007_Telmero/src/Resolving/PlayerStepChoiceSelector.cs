/*
 * Runs choice selection in two passes keyed by effect. In the first pass each context is recorded
 * into a PlayerStepChoice for its effect and null is returned; once IsSecondStep is set, the
 * stored target for the same effect, level and section is returned. The ordered dictionary keeps
 * effects in first-seen order, which GetChoicesForResolve preserves.
 */
namespace Telmero.Resolving {
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using ContentModel;

    public class PlayerStepChoiceSelector : IResolverChoiceSelector {
        private readonly OrderedDictionary _playerSteps = new OrderedDictionary();

        public bool IsSecondStep {
            get;
            set;
        }

        public PersistEntity Choice( ChoiceOfContext context ) {
            if( !IsSecondStep ) {
                PlayerStepChoice choice;
                // An effect seen again reuses its entry, so several levels and sections accumulate
                // on one PlayerStepChoice.
                if( !_playerSteps.Contains( context.Effect ) ) {
                    choice = new PlayerStepChoice {
                        EffectEx = context.Effect
                    };
                    _playerSteps.Add( context.Effect, choice );
                }
                else
                    choice = ( PlayerStepChoice )_playerSteps[ context.Effect ];
                choice.SetSectionEx( context.ChoiceLevel, context.ResolveSection, context );
                return null;
            }
            else if( _playerSteps.Contains( context.Effect ) )
                return ( ( PlayerStepChoice )_playerSteps[ context.Effect ] ).GetSectionTargetEx( context.ChoiceLevel, context.ResolveSection );
            return null;
        }

        /// <summary>
        /// Returns to the recording pass and drops all stored choices.
        /// </summary>
        public void Reset() {
            IsSecondStep = false;
            _playerSteps.Clear();
        }

        /// <summary>
        /// Leaves out choices whose effect has a Failure resolve status.
        /// </summary>
        public List<PlayerStepChoice> GetChoicesForResolve() {
            return
                _playerSteps.Values.Cast<PlayerStepChoice>().Where(
                    item => !( item.EffectEx.ResolveStatus == ResolveStatus.Failure ) ).ToList();
        }
    }
}
