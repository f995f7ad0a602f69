/*
 * Turns a selection item's path into a concrete target entity for one initiator. Both public entry
 * points reject null or empty items and the listed sequel prefixes, then parse the path. They then
 * ask ResolveStrategyProvider for a strategy built from the initiator, rule, choice selector,
 * action, effect and section, and the strategy's ProcessNodes produces the result. Resolve also
 * short-cuts certain paths to the current combat opponent and passes a processing state on.
 * ResolveActor instead forwards a list of already resolved entities.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Telmero.Resolving.Rules;
using Telmero.Resolving.Strategy;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;

namespace Telmero.Resolving
{
    [Serializable]
    public class SelectionResolver
    {
        private PersonalizedActor _initiator;
        private ResolveRule _resolveRule;
        private IResolverChoiceSelector _choiceSelector;
        private readonly EffectEx _effectEx;

        /// <summary>
        /// Конструктор обработчика событий
        /// </summary>
        /// <param name="initiator">Инициатор применения силы</param>
        /// <param name="resolveRule">Правило разрешения</param>
        /// <param name="choiceSelector">Интерфейс вывода выбора поьзователем</param>
        public SelectionResolver(PersonalizedActor initiator, ResolveRule resolveRule, IResolverChoiceSelector choiceSelector, EffectEx effectEx)
        {
            _initiator = initiator;
            _resolveRule = resolveRule;
            _choiceSelector = choiceSelector;
            _effectEx = effectEx;

            if (_choiceSelector == null)
            {
                // A missing selector is replaced by DefaultChoiceSelector, so _choiceSelector is
                // never null afterwards.
                _choiceSelector = new DefaultChoiceSelector();
            }
        }

        public SelectionItemResolveInfo Resolve(ResolveSection resolveSection ,SelectionItem selectionItem, PrerequisiteWrapperBase action)
        {
            // Same as the four-argument overload with no processing state.
            return Resolve(resolveSection, selectionItem, action, null);
        }

        public SelectionItemResolveInfo Resolve(ResolveSection resolveSection, SelectionItem selectionItem, PrerequisiteWrapperBase action, ResolveProcessingState processingState) 
        {
         
            // Sequel paths resolve to null here rather than to a target.
            if (IsSequelSelectionPath(selectionItem))
            {
                return null;
            }
            
            // ParsePath may return null or an info without a tree, and both end in a null result.
            SelectionInfo selectionInfo = SelectionItemHelper.ParsePath(selectionItem, true);
          
            if (selectionInfo == null)
            {
                return null;
            }

            if (selectionInfo.Tree == null)
            {
                return null;
            }

            // Если в качестве источника или получателя магии выступает монстр или противник в бою

			if(_initiator is Character)
			{
				if(Repository.Game.CombatSystem != null && Repository.Game.CombatSystem.CurrentCombat != null )
				{
					// During a running combat, a Character initiator whose path starts with one of
					// these three prefixes targets its own opponent, and no strategy runs. The
					// entity type tag is Monster for a Monster opponent and Character otherwise.
					if(selectionInfo.Path.StartsWith(new int[]{40001,40015,40016}) 
					   ||selectionInfo.Path.StartsWith(new int[]{40001,40015,40017}) || selectionInfo.Path.StartsWith(new int[]{450001,450002,450022}))
					{
						string entityType = "Character";
						PersistEntity opponent = Repository.Game.CombatSystem.CurrentCombat.GetOpponent((Character)_initiator);
						if(opponent is Monster) { entityType = "Monster"; }

						return SelectionItemResolveInfo.Create(opponent, null, null, entityType);
					}
				}
			}

			IResolveStrategy resolveStrategy = ResolveStrategyProvider.GetResolveStrategy(selectionInfo, _initiator, _resolveRule, _choiceSelector, 
            action, _effectEx, resolveSection);

            if (resolveStrategy == null)
            {
                return null;
            }

    
            // A null state from the three-argument overload is passed on as is.
            resolveStrategy.ProcessingState = processingState;
            return resolveStrategy.ProcessNodes();

        }

        /// <summary>
        /// Unlike Resolve, this has no combat shortcut and sets no processing state.
        /// resolvedEntities goes to the actor strategy.
        /// </summary>
        public SelectionItemResolveInfo ResolveActor(ResolveSection resolveSection, SelectionItem selectionItem, PrerequisiteWrapperBase action, List<PersistEntity> resolvedEntities)
        {
            if (IsSequelSelectionPath(selectionItem))
            {
                return null;
            }

            SelectionInfo selectionInfo = SelectionItemHelper.ParsePath(selectionItem, true);
          
            if (selectionInfo == null)
            {
                return null;
            }

            if (selectionInfo.Tree == null)
            {
                return null;
            }

            IResolveStrategy resolveStrategy = ResolveStrategyProvider.GetActorResolveStrategy(selectionInfo, _initiator, _resolveRule,
                                                                                        _choiceSelector, action, _effectEx, resolveSection, resolvedEntities);

            if (resolveStrategy == null)
            {
                return null;
            }
            return resolveStrategy.ProcessNodes();
        }

        private bool IsSequelSelectionPath(SelectionItem item)
        {
            // A null item or an empty path is reported as a sequel, which makes both resolve
            // methods return null.
            if (item == null || item.Path.Count == 0)
            {
                return true;
            }

            //Сиквелы составных заклинаний
            List<int[]> stringWeSearchForIn = new List<int[]>() {
                                                                   new int[] {430001, 430002, 430005},
                                                                   new int[] {430001, 430002, 430006},
                                                                   new int[] {430001, 430002, 430007},

                                                                   new int[] {760001, 760002, 760005},
                                                                   new int[] {760001, 760002, 760006},

                                                                   new int[] {580001, 580002, 580004},
                                                                   new int[] {580001, 580002, 580005},
                                                                   new int[] {580001, 580002, 580006}
                                                               };

            for (int i = 0; i < stringWeSearchForIn.Count; i++)
            {
                // Matching is by prefix on the item, so any longer path under one of the eight
                // listed prefixes also counts.
                if (item.StartsWith(stringWeSearchForIn[i]))
                {
                    return true;
                }
            }


            return false;
        }
    }
}
