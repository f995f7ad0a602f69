/*
 * Resolves a selection tree into a concrete game entity by choosing a strategy and walking the
 * tree's node items. ResolveStrategyProvider routes on the tree key to one of several
 * ResolveStrategyEx subclasses, and for actor resolution it also checks for a Character initiator;
 * every strategy is built from the same arguments. The base class keeps the per-resolution state:
 * the chain of entities passed through, the terminal node reached, a one-shot external list and a
 * choice counter. Its helpers fetch candidate lists, filter them by query conditions, type checks
 * and effect-specific constraints, and sort them by display name. DefaultResolveStrategyEx feeds
 * each node's result into the next node and packs the final entity, the chain and the terminal
 * node into a SelectionItemResolveInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Telmero.Objects;
using Telmero.Resolving.Constraints;
using Telmero.Resolving.Rules;
using Telmero.Statistic;
using Telmero.Storage;
using Common;
using ContentModel;
using Storage;
using Telmero.Wrappers;

namespace Telmero.Resolving.Strategy
{
    using Ability = ContentModel.Ability;
    using Story = ContentModel.Story;
    [Serializable]
    public class ResolveStrategyProvider
    {
        /// <summary>
        /// The fixed tree keys are tested before the presence flag, so a key such as "Numeric"
        /// yields PrerequisiteResolveStrategyEx even when IsPresenceTree is also true. Only keys
        /// matching no case fall through to the presence check, and then to the default strategy.
        /// </summary>
        public static IResolveStrategy GetResolveStrategy(SelectionInfo selectionInfo, PersonalizedActor initiator, ResolveRule resolveRule, IResolverChoiceSelector choiceSelector, PrerequisiteWrapperBase action, EffectEx effectEx, ResolveSection resolveSection)
        {
            switch (selectionInfo.Tree.Key)
            {
                case "Relationship":
                case "Character-Instructor":
                case "Initiate-Duel-Target":
                case "Combat-Monster-Target":
                    return new DualEntityResolveStrategyEx(initiator, resolveRule, selectionInfo, choiceSelector, action, effectEx, resolveSection);
                case "Numeric":
                case "Existence":
                    return new PrerequisiteResolveStrategyEx(initiator, resolveRule, selectionInfo, choiceSelector, action, effectEx, resolveSection);
            }
            
            if (selectionInfo.IsPresenceTree)
            {
                return new PresenceResolveStrategyEx(initiator, resolveRule, selectionInfo, choiceSelector, action, effectEx, resolveSection);
            }

            return new DefaultResolveStrategyEx(initiator, resolveRule, selectionInfo, choiceSelector, action, effectEx, resolveSection);
        }

        /// <summary>
        /// The special actor strategy needs both a Character initiator and the tree key
        /// "Character". Only that strategy receives resolvedEntities; in every other case they are
        /// dropped and the call goes to GetResolveStrategy.
        /// </summary>
        public static IResolveStrategy GetActorResolveStrategy(SelectionInfo selectionInfo, PersonalizedActor initiator, ResolveRule resolveRule, IResolverChoiceSelector choiceSelector, PrerequisiteWrapperBase action, EffectEx effectEx, ResolveSection resolveSection, List<PersistEntity> resolvedEntities)
        {
            if (initiator is Character && selectionInfo.Tree.Key == "Character")
            {
                return new SpecialActorResolveStrategyEx((Character)initiator, resolveRule, selectionInfo, choiceSelector, action, effectEx, resolveSection, resolvedEntities);
            }

            return GetResolveStrategy(selectionInfo, initiator, resolveRule, choiceSelector, action, effectEx, resolveSection);
        }

        /// <summary>
        /// Joins the first three ids of the selection path into a slash-prefixed string and matches
        /// it exactly; deeper ids are ignored. For example, a path [40001, 40015, 40082, 7] becomes
        /// "/40001/40015/40082" and yields HighRelationship, while any unmatched prefix yields
        /// None.
        /// </summary>
        public static SpecialActorNodeType GetSpecialStoryNodeType(SelectionInfo selectionInfo)
        {
            List<int> keys = selectionInfo.Path.Path;
            // A path shorter than three ids cannot form the prefix, and the loop below would index
            // out of range, so it is classed as None first.
            if (keys.Count < 3) return SpecialActorNodeType.None;

            string path = string.Empty;
            for (int c = 0; c < 3; c++)
            {
                path += "/" + keys[c];
            }

            switch (path)
            {
                case "/40001/40015/40029":
                    return SpecialActorNodeType.Clique;
                case "/40001/40015/40082":
                    return SpecialActorNodeType.HighRelationship;
                case "/40001/40015/40093":
                    return SpecialActorNodeType.LowRelationship;
                case "/40001/40015/40131":
                    return SpecialActorNodeType.Rival;
            }

            return SpecialActorNodeType.None;
        }

        /// <summary>
        /// Byte-backed, so None is the zero value and is what a defaulted field of this type holds.
        /// </summary>
        [Serializable]
        public enum SpecialActorNodeType : byte
        {
            None,
            Clique,
            HighRelationship,
            LowRelationship,
            Rival
        }
    }

    [Serializable]
    public abstract partial class ResolveStrategyEx : IResolveStrategy
    {
        /// <summary>
        /// Gathers every intermediate entity the walk passes through and is handed to
        /// SelectionItemResolveInfo.Create. Both ProcessNodes and ProcessActorLinkNode append to
        /// it, so one strategy instance serves one resolution.
        /// </summary>
        protected List<PersistEntity> _entityChains = new List<PersistEntity>();
        protected PersonalizedActor _initiator;
        protected SelectionInfo _info;
        /// <summary>
        /// Holds the resolveRule constructor argument.
        /// </summary>
        protected ResolveRule _securityLevelRule;
        protected IResolverChoiceSelector _choiceSelector;
        protected PrerequisiteWrapperBase _action;
        protected EffectEx _effectEx;
        protected ResolveSection _resolveSection;
        /// <summary>
        /// Set by ProcessNodes when it meets a terminal node type; it stays null if the walk
        /// reaches none, which changes what ProcessNodes returns on a null entity.
        /// </summary>
        protected ISelectionTerminalNode _terminalNode;
        protected int _linkLevel = 0;
        /// <summary>
        /// Post-incremented on each ProcessChoiceNodes call, so the first choice made by this
        /// instance gets level 0, the next 1, and so on.
        /// </summary>
        protected int _choiceLevel = 0;
        protected bool _isPresenceContext = false;
        /// <summary>
        /// PrepareExternalList sets this flag. The next GetList call reads _externalList in place
        /// of querying and clears the flag, so the primed list is used exactly once.
        /// </summary>
        protected bool _isExternalList = false;
        protected IList<PersistEntity> _externalList = null;

        /// <summary>
        /// Only stores the arguments, with no validation; every collaborator is read later by the
        /// helpers and by ProcessNodes.
        /// </summary>
        protected ResolveStrategyEx(PersonalizedActor initiator, ResolveRule resolveRule, SelectionInfo selectionInfo, IResolverChoiceSelector choiceSelector, PrerequisiteWrapperBase action, EffectEx effectEx, ResolveSection resolveSection)
        {
            _initiator = initiator;
            _info = selectionInfo;
            _securityLevelRule = resolveRule;
            _choiceSelector = choiceSelector;
            _action = action;
            _effectEx = effectEx;
            _resolveSection = resolveSection;
        }

        public abstract SelectionItemResolveInfo ProcessNodes();

        public ResolveProcessingState ProcessingState { get; set; }

        /// <summary>
        /// A null or empty type list accepts any entity. Otherwise the entity passes if it is an
        /// instance of at least one listed type, subclasses included.
        /// </summary>
        protected bool CheckTypeEquals(PersistEntity entity, ICollection<Type> validTypes)
        {
            if (validTypes == null || validTypes.Count == 0)
            {
                return true;
            }
            foreach (Type validType in validTypes)
            {
                Type entityType = entity.GetType();
                if (validType.IsInstanceOfType(entity) || entityType.IsSubclassOf(validType))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A Familiar is accepted outright when the selection selects itself, before the valid
        /// types are read. Any other entity follows the same rule as the list overload, against
        /// selectionInfo.ValidTypes.
        /// </summary>
        protected bool CheckTypeEquals(PersistEntity entity, SelectionInfo selectionInfo)
        {
            if (entity is Familiar && selectionInfo.SelectSelf())
            {
                return true;
            }

            ICollection<Type> validTypes = selectionInfo.ValidTypes;
            if (validTypes == null || validTypes.Count == 0)
            {
                return true;
            }
            foreach (Type validType in validTypes)
            {
                Type entityType = entity.GetType();
                if (validType.IsInstanceOfType(entity) || entityType.IsSubclassOf(validType))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses exact Type equality with no subclass match, and an empty sequence returns true;
        /// GetDefaultEntity therefore gives up when validTypes is empty.
        /// </summary>
        protected bool NotIn(IEnumerable<Type> types, Type type)
        {
            foreach (Type t in types)
            {
                if (t == type)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the entity when it satisfies the condition and null otherwise. Automatic
        /// abilities are rejected before the condition is looked at, even when the condition is
        /// null. A condition type with no case here leaves the result null, so the entity is
        /// rejected.
        /// </summary>
        protected PersistEntity CheckEntityCondition(PersistEntity entity, QueryCondition condition)
        {
            if ((entity is Ability) && ((Ability)entity).IsAutomatic)
                return null;
            
            if (condition == null)
            {
                return entity;
            }

            PersistEntity result = null;

            object value;
            switch (condition.ConditionType)
            {
                case ConditionType.TYPE_EQUALS:
                    // The type named by the condition is resolved from its full name and passed
                    // through the same instance/subclass test as the valid types.
                    Type type = ContentModel.TypeResolver.GetType(condition.TypeFullName);
                    if (CheckTypeEquals(entity, new Type[] { type }))
                    {
                        result = entity;
                    }
                    break;

                case ConditionType.PROPERTY_VALUE:
                    // The property is read reflectively and compared by its string form with an
                    // exact, case-sensitive match; a null property value always rejects.
                    value = ReflectionHelper.GetValue(entity, condition.PropertyName);
                    if ((value != null) && (value.ToString() == condition.Value))
                    {
                        result = entity;
                    }
                    break;

                case ConditionType.NOT_INITIATOR:
                    // Reference comparison: only the initiator object itself is excluded.
                    if (entity == _initiator)
                    {
                        return null;
                    }
                    result = entity;
                    break;

                case ConditionType.NAMED_FILTER:
                    result = FilterEntity(entity, condition.Value);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Applies a named keyword filter and only ever passes Characters; any other entity gives
        /// null. The keyword is upper-cased first, so "__male__" matches like "__MALE__", and an
        /// unknown keyword gives null. The relationship and information keywords need a Character
        /// initiator and pass it as the first argument with the candidate second.
        /// </summary>
        protected PersistEntity FilterEntity(PersistEntity entity, string value)
        {
            PersistEntity result = null;

            if (!CheckTypeEquals(entity, new Type[] { typeof(Character) }))
            {
                return result;
            }

            Character candidate    = (Character)entity;
            Character sourceActor  = _initiator as Character;

            switch (value.ToUpper())
            {
                case "__MALE__":
                    if (candidate.Gender == GenderType.Male)
                        result = entity;
                    break;
                case "__FEMALE__":
                    if (candidate.Gender == GenderType.Female)
                        result = entity;
                    break;
                case "__HIGH_RELATIONSHIP__":
                    if ((sourceActor != null) && Repository.Game.RelationshipSystem.IsHighRelationship(sourceActor, candidate))
                        result = entity;
                    break;
                case "__MEDIAN_RELATIONSHIP__":
                    if ((sourceActor != null) && Repository.Game.RelationshipSystem.IsMedianRelationship(sourceActor, candidate))
                        result = entity;
                    break;
                case "__LOW_RELATIONSHIP__":
                    if ((sourceActor != null) && Repository.Game.RelationshipSystem.IsLowRelationship(sourceActor, candidate))
                        result = entity;
                    break;
                case "__INFORMATION__":
                    if ((sourceActor != null) && (Repository.Game.InformationSystem.GetInformationLevel(sourceActor, candidate) == InformationLevel.Full))
                        result = entity;
                    break;
                // Passes when the initiator is a Character whose gender differs from the
                // candidate's; a non-Character initiator rejects every candidate.
                case "__OPP_GENDER__":
                    if ((_initiator is Character) && (((Character)_initiator).Gender != candidate.Gender))
                        result = entity;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Primes the one-shot list that the next GetList call consumes. The flag is set and the
        /// old list cleared before anything can return early. After an early exit GetList therefore
        /// sees a null list and returns null, without running its own query. With no entity the
        /// source is every repository object of the query's type; with an entity it is that
        /// entity's statistic values under the key ResolverKeyHelper derives.
        /// </summary>
        protected void PrepareExternalList(PersistEntity entity, SelectionNode selectionNode)
        {
            _isExternalList = true;
            _externalList = null;

            List<PersistEntity> entities = new List<PersistEntity>();

            IList<PersistEntity> list;
            Query query = selectionNode.SelectionQuery;

            // A node without a query cannot be resolved; the message carries the node id, node
            // type and tree key.
            if (query == null)
                throw new Exception(string.Format("RESOLVE FAIL: Query not found (ID: {0}, NODE_TYPE: {1}, TREE: {2})", selectionNode.Id, selectionNode.NodeType, selectionNode.SelectionTree.Key));

            QueryCondition filterCondition = query.QueryResolveType.Condition;

            if (entity == null)
            {
                list = Repository.GetList(query.QueryResolveType.Type, (FilterCollectionDelegate)null);
            }
            else
            {
                StatisticKey statisticKey = ResolverKeyHelper.GetKey(query.QueryResolveType, entity);
                // An underivable key or an entity with no statistic ends here, leaving
                // _externalList null.
                if (statisticKey == StatisticKey.Unknown)
                    return;

                EntityStatistic statistic = Repository.Game.StatisticSystem.GetEntityStatistic(entity);
                if (statistic == null)
                    return;

                list = statistic.GetValues(statisticKey);
            }

            if ((list != null) && (list.Count > 0))
            {
                // Same order as GetList: the helper's condition filter first, then the query's own
                // condition per item, then constraints.
                list = EntityListHelper.FilterByConditions(list);

                PersistEntity result;
                foreach (PersistEntity item in list)
                {
                    result = CheckEntityCondition(item, filterCondition);
                    if (result != null)
                    {
                        entities.Add(result);
                    }
                }

                // Constraints run here, and GetList applies them again to the list it consumes.
                entities = ApplyConstraints(entities, selectionNode, ProcessingState);

                // An empty result leaves _externalList null instead of storing an empty list.
                if (entities.Count == 0)
                {
                    return;
                }

                _externalList = entities;
            }
        }

        /// <summary>
        /// Builds the sorted candidate list for a node. It returns an empty list when the node has
        /// no query, but null when the source list or the filtered result is empty, so callers test
        /// for null. The steps run in this order: source list, FilterByConditions, the per-item
        /// query condition, ApplyConstraints, the vendetta filter, the skill exclusions, then
        /// sorting.
        /// </summary>
        protected List<PersistEntity> GetList(PersistEntity entity, SelectionNode selectionNode)
        {
            List<PersistEntity> entities = new List<PersistEntity>();

            Query query = selectionNode.SelectionQuery;
            if (query == null)
            {
                return new List<PersistEntity>();
            }
            QueryCondition filterCondition = query.QueryResolveType.Condition;

            IList<PersistEntity> list;
            // Consumes the primed external list once and clears the flag, so the following call
            // queries EntityListHelper again.
            if (_isExternalList)
            {
                list = _externalList;
                _isExternalList = false;
            }
            else
            {
                list = EntityListHelper.GetList(_initiator, entity, query);
            }

            if ((list == null) || (list.Count == 0))
            {
                return null;
            }

            list = EntityListHelper.FilterByConditions(list);

            foreach (PersistEntity item in list)
            {
                PersistEntity result = CheckEntityCondition(item, filterCondition);
                if (result != null)
                {
                    entities.Add(result);
                }
            }

            #region Constraints AND QuickFixes
            entities = ApplyConstraints(entities, selectionNode, ProcessingState);

            // In the "Character" tree with a Character initiator and a hostile action, the
            // vendetta filter applies only at leaf nodes. The first element decides whether the
            // list is treated as Characters.
            if ((_info.Tree.Key == "Character") && (_initiator is Character) && (_action != null) && (_action.ActionEntity != null) && (_action.ActionEntity.IsHostileType()))
            {
                Character sourceActor = (Character)_initiator;
                if ((selectionNode.ChildNodes.Count == 0) && (entities.Count > 0) && (entities[0] is Character))
                {
                    entities = Repository.Game.VendettaSystem.FilterCharacterList(sourceActor, entities.OfType<Character>().ToList()).OfType<PersistEntity>().ToList();
                }
            }
            #endregion

            if (entities.Count == 0)
            {
                return null;
            }

            // The attached actor is read from the Secondary section of the processing state;
            // without a processing state no skill exclusion runs.
            AttributedActor attachedActor = ProcessingState == null ? null : ProcessingState.Sections[ResolveSection.Secondary] as AttributedActor;
            // Skill exclusions apply only in the Source section with an attached Character or
            // Familiar, under a root tree keyed "Expand" or "Increase". Research skills are
            // dropped for both actor kinds and bond skills for Characters only. Whether items are
            // unwrapped as ActorSkill or Skill is decided by the first element.
            if ((attachedActor != null) && ((entities[0] is Skill) || (entities[0] is ActorSkill)))
            {
                if (((_resolveSection == ResolveSection.Source)) &&
                    ((attachedActor is Character) || (attachedActor is Familiar)))
                {
                    switch (_info.RootNodeItem.Node.SelectionTree.Key)
                    {
                        case "Expand":
                        case "Increase":
                            if (entities[0] is ActorSkill) entities = entities.Where(p => !IsResearchSkill(((ActorSkill)p).Skill)).ToList(); else entities = entities.Where(p => !IsResearchSkill((Skill)p)).ToList();
                            if ((attachedActor is Character) && (entities.Count > 0))
                            {
                                if (entities[0] is ActorSkill) entities = entities.Where(p => !IsBondSkill(((ActorSkill)p).Skill)).ToList(); else entities = entities.Where(p => !IsBondSkill((Skill)p)).ToList();
                            }
                            break;
                    }
                }
            }
            // OrderBy is a stable sort, so entities sharing a display name keep their filtered
            // order; the result is a new list.
            return entities.OrderBy(p => p.DisplayName).ToList();
        }

        private bool IsResearchSkill(Skill skill)
        {
            if (skill == null) return false;
            return skill.IsResearch;
        }

        /// <summary>
        /// A parent skill is judged by its own type and a child skill by its parent's type; a child
        /// with no parent is never a bond skill.
        /// </summary>
        private bool IsBondSkill(Skill skill)
        {
            if (skill == null) return false;

            if (skill.IsParent)
                return skill.SkillType == SkillType.Bond;

            if (skill.Parent == null)
                return false;
            
            return skill.Parent.SkillType == SkillType.Bond;
        }
        /// <summary>
        /// Always returns a new list. Without an initiator or an effect the list is only copied.
        /// Skill-transfer effects remove the initiator from a Character list. A Student initiator
        /// under AlterRelationship is removed only when the effect subject's path matches one fixed
        /// three-id string. Finally a constraint executor, built only for Character initiators,
        /// filters the list; if there is none, the copy is returned.
        /// </summary>
        private List<PersistEntity> ApplyConstraints(IList<PersistEntity> entities, SelectionNode selectionNode, ResolveProcessingState processingState)
        {
            if ((_initiator == null) || (_effectEx == null))
            {
                return entities.ToList();
            }

            if ((_effectEx.Effect.EffectType == EffectType.TransferSkill) || (_effectEx.Effect.EffectType == EffectType.TransferSkillAlt))
            {
                // Exclude Initiator
                if ((entities.Count > 0) && (entities[0]  is Character))
                {
                    entities = entities.Except(new PersistEntity[] { _initiator }).ToList();
                }
            }

            //STUDENT RELATIONSHIP SPECIAL CASE
            if ((_effectEx.Effect.EffectType == EffectType.AlterRelationship) && (_initiator is Student))
            {
                // Exclude Initiator
                string path = _effectEx.Effect.Subject.Path.Aggregate(string.Empty, (current, node) => current + "/" + node);
                // The subject path is joined as "/" before each id, so ids [1, 2, 3] become
                // "/1/2/3", the same form GetSpecialStoryNodeType uses.
                if ((path == "/430001/430002/430015") && (entities.Count > 0) && (entities[0] is Character))
                {
                    entities = entities.Except(new PersistEntity[] { _initiator }).ToList();
                }
            }

            // Apply Constraints
            IConstraintExecutor constraintExecutor = null;
            if (_initiator is Character)
            {
                constraintExecutor = ConstraintExecutorFactory.GetConstraintExecutor((Character)_initiator, _effectEx.Effect.EffectType, selectionNode, processingState);
            }
            if (constraintExecutor == null)
            {
                return entities.ToList();
            }
            return constraintExecutor.ApplyConstraint(entities.ToList());
        }

        /// <summary>
        /// A destroyed entity is treated the same as a missing one, so no later step sees it.
        /// </summary>
        protected PersistEntity GetEntity(NodeItem nodeItem)
        {
            PersistEntity entity = Repository.GetObject(nodeItem.EntityID);
            if ((entity == null) || (entity.IsDestroyed))
            {
                return null;
            }
            
            return entity;
        }

        /// <summary>
        /// Picks a random candidate of the node's list. During combat with a Student initiator it
        /// defers to ProcessChoiceNodes, which builds its own list through another GetList call and
        /// asks the choice selector.
        /// </summary>
        protected virtual PersistEntity GetRandomEntity(PersistEntity entity, NodeItem nodeItem)
        {
            List<PersistEntity> list = GetList(entity, nodeItem.Node);

            if (list == null)
            {
                return null;
            }

            if (Repository.Game.CombatSystem.IsCombat && _initiator is Student)
            {
                return ProcessChoiceNodes(entity, ref nodeItem);
            }

            return RootDB.GetRandomObject(list);
        }

        /// <summary>
        /// Gives null when there is no rule node or query, or when the query's type is not exactly
        /// one of the valid types. An ItemInstance asked for as "ContentModel.Item" yields its
        /// template directly, with no list lookup; otherwise a random entry of the rule node's list
        /// is returned.
        /// </summary>
        protected PersistEntity GetDefaultEntity(PersistEntity entity, IEnumerable<Type> validTypes, SelectionNode ruleNode)
        {

            if ((ruleNode == null) || (ruleNode.SelectionQuery == null) || (NotIn(validTypes, ruleNode.SelectionQuery.QueryResolveType.Type)))
            {
                return null;
            }

            if (entity is ItemInstance && ruleNode.SelectionQuery.QueryResolveType.Type.FullName == "ContentModel.Item")
            {
                return ((ItemInstance)entity).Template;
            }

            IList<PersistEntity> list = GetList(entity, ruleNode);

            if (list == null)
            {
                return null;
            }

            return RootDB.GetRandomObject(list);
        }

        /// <summary>
        /// The SelfCollege node type gives the initiator's college; any other node type gives a
        /// random study class. A non-Character initiator gives null.
        /// </summary>
        private PersistEntity GetSelfCollegeOrClass(SelectionNodeType node_type)
        {
            if (!(_initiator is Character)) return null;
            if (node_type == SelectionNodeType.SelfCollege)
                return ((Character)_initiator).College;
            return RootDB.GetRandomObject(((Character)_initiator).StudyClasses);
        }

        /// <summary>
        /// Lets the choice selector pick from the node's list, and a null or empty list is passed
        /// on as it is. In the Target section under a hostile owner, Characters who are vendetta
        /// winners against the initiator are removed. In the Source section a Familiar attached as
        /// Secondary becomes the chooser in place of the initiator. Each call stamps the next
        /// choice level.
        /// </summary>
        protected virtual PersistEntity ProcessChoiceNodes(PersistEntity entity, ref NodeItem nodeItem)
        {
            List<PersistEntity> entities = GetList(entity, nodeItem.Node);
            AttributedActor sourceActor = _initiator;

            if ((entities != null) && (entities.Count > 0))
            {
                if ((_resolveSection == ResolveSection.Target) && IsHostileType(_effectEx.Owner) && (entities[0] is Character))
                {
                    entities = entities.OfType<Character>().Except(Repository.Game.VendettaSystem.Observer.GetWinners(_initiator as Character)).OfType<PersistEntity>().ToList();
                }

                if ((_resolveSection == ResolveSection.Source) && ProcessingState != null)
                {
                    Familiar attachedFamiliar = ProcessingState.Sections[ResolveSection.Secondary] as Familiar;
                    if (attachedFamiliar != null)
                        sourceActor = attachedFamiliar;
                }
            }

            return _choiceSelector.Choice(new ChoiceOfContext(sourceActor, entities, nodeItem.Node.SelectionTree.Key, _action, _effectEx, _resolveSection, entity, _info, nodeItem) { ChoiceLevel = _choiceLevel++ });
        }

        /// <summary>
        /// A missing owner counts as not hostile.
        /// </summary>
        private bool IsHostileType(PrerequisiteWrapperBase owner)
        {
            if (owner == null) return false;
            return owner.ActionEntity.IsHostileType();
        }

        /// <summary>
        /// A story exit resolves to its adventure; any other story, or null, is returned as it is.
        /// </summary>
        private Story GetParentAdventure(Story story)
        {
            if (story is IStoryExit)
                return ((IStoryExit)story).Adventure;
            return story;
        }

        /// <summary>
        /// Consumes the rest of the node items through the ref parameter, so the caller's nodeItem
        /// ends null and its walk stops. A linked Story must be the current parent adventure. A
        /// linked StoryActor is replaced by the actor it resolves to in that adventure, which must
        /// pass the selection type check, and its parent is added to the chain. The previous entity
        /// is added at the top of each step, so the returned entity is not in the chain; node types
        /// other than LinkNode leave the current entity unchanged.
        /// </summary>
        protected PersistEntity ProcessActorLinkNode(PersistEntity topEntity, ref NodeItem nodeItem)
        {
            Story parentAdventure = GetParentAdventure(Repository.Game.StorySystem.GetCurrentStory(_initiator));
            if (parentAdventure == null) return null;

            PersistEntity currentEntity = null;
            for (nodeItem = nodeItem.NextNodeItem; nodeItem != null; nodeItem = nodeItem.NextNodeItem)
            {
                if ((currentEntity != null))
                    _entityChains.Add(currentEntity);

                switch (nodeItem.Node.NodeType)
                {
                    case SelectionNodeType.LinkNode:
                        currentEntity = GetEntity(nodeItem);
                        if (currentEntity == null) return null;

                        if (currentEntity is Story)
                        {
                            if (currentEntity != parentAdventure)
                                return null;
                        }
                        else if (currentEntity is StoryActor)
                        {
                            StoryActor storyActor = (StoryActor)currentEntity;
                            PersistEntity parent = storyActor.Parent;

                            currentEntity = Repository.Game.StorySystem.GetResolvedActor(parentAdventure, (StoryActor)currentEntity);
                            if ((currentEntity == null) || (!CheckTypeEquals(currentEntity, _info)))
                            {
                                return null;
                            }
                            if (parent != null)
                                _entityChains.Add(parent);
                        }
                        break;
                }
            }

            return currentEntity;
        }
    }

    /// <summary>
    /// Resolves the tree by walking every node item from the root in order, using the base helpers
    /// for each node type.
    /// </summary>
    [Serializable]
    public class DefaultResolveStrategyEx : ResolveStrategyEx
    {
        public DefaultResolveStrategyEx(PersonalizedActor initiator, ResolveRule resolveRule, SelectionInfo selectionInfo, IResolverChoiceSelector choiceSelector, PrerequisiteWrapperBase action, EffectEx effectEx, ResolveSection resolveSection)
            : base(initiator, resolveRule, selectionInfo, choiceSelector, action, effectEx, resolveSection)
        {
        }

        /// <summary>
        /// Each step's entity is added to the chain before the next node runs, so the chain holds
        /// every entity except the final one. A TerminalNodePred records the terminal node and
        /// leaves the entity untouched. A final entity that fails the type check is added to the
        /// chain and replaced by the default rule's entity. A null result is returned when no
        /// entity remains and the terminal is absent or a link terminal; a predicate terminal still
        /// produces info with a null entity.
        /// </summary>
        public override SelectionItemResolveInfo ProcessNodes()
        {
            NodeItem nodeItem = _info.RootNodeItem;
            PersistEntity entity = null;
            while (nodeItem != null)
            {
                if (entity != null)
                    _entityChains.Add(entity);

                switch (nodeItem.Node.NodeType)
                {
                    case SelectionNodeType.ChoiceNode:
                        entity = ProcessChoiceNodes(entity, ref nodeItem);
                        break;
                    case SelectionNodeType.SiblingNodeLink:
                        entity = ProcessLinkNode(entity, ref nodeItem, true);
                        break;
                    case SelectionNodeType.ActorLinkNode:
                        entity = ProcessActorLinkNode(entity, ref nodeItem);
                        break;
                    case SelectionNodeType.TerminalNodeLink:
                        _terminalNode = (ISelectionTerminalNode)nodeItem.Node;
                        entity = ProcessLinkNode(entity, ref nodeItem, true);
                        break;
                    case SelectionNodeType.TerminalNodePred:
                        _terminalNode = (ISelectionTerminalNode)nodeItem.Node;
                        break;
                    default:
                        entity = ProcessNode(entity, nodeItem);
                        break;
                }

                // A null entity aborts the walk only at random node kinds; at other nodes the walk
                // continues with null.
                if ((entity == null) && (NeedEntity(nodeItem)))
                {
                    return null;
                }

                // The ref calls can leave nodeItem null, as ProcessActorLinkNode does, so it is
                // checked before advancing.
                nodeItem = nodeItem == null ? null : nodeItem.NextNodeItem;
            }

            if ((entity != null) && (!CheckTypeEquals(entity, _info)))
            {
                _entityChains.Add(entity);
                entity = GetDefaultEntity(entity, _info.ValidTypes, _info.DefaultRuleNode);
            }

            if ((entity == null) && ((_terminalNode == null) || (_terminalNode is SelectionTerminalLinkNode)))
            {
                return null;
            }
            return SelectionItemResolveInfo.Create(entity, _terminalNode, _entityChains, _info.Tree.Key);
        }

        /// <summary>
        /// Lists the node kinds whose null result ends resolution; a null node item needs none.
        /// </summary>
        private bool NeedEntity(NodeItem nodeItem)
        {
            if (nodeItem == null) return false;
            switch (nodeItem.Node.NodeType)
            {
                case SelectionNodeType.RandomNode:
                case SelectionNodeType.LinkNodeRand:
                case SelectionNodeType.TerminalNodeRand:
                case SelectionNodeType.TerminalNodeLinkRand:
                    return true;
            }
            return false;
        }
    }
}
