/*
 * Runs character creation for the repository's player, who has one pool of common points shared by
 * attribute raises and backgrounds and a separate budget for attribute raises only. Initialize
 * must run first: it picks a default college, resets every attribute to its base value, clears
 * backgrounds, resets both pools and builds a per-type cache of selectable backgrounds. Attribute
 * increase and decrease, and background select and deselect, each spend or refund common points
 * and then refresh the cache. The cache also limits each type to one zero-cost and one
 * negative-cost pick. StartGame then commits the character: it joins the college, grants default
 * skills and a familiar, and applies each background as an ability in a fixed type order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmero.Resolving;
using Telmero.Statistic;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;
using Storage;

namespace Telmero.GameSystems
{
    /// <summary>
    /// Class is used for character creation.
    /// Is used for manage selection of characteristics, attributes, backgrounds.
    /// </summary>
    [Serializable]
    [global::Storage.Publish.NonCustomSerialized]
    public class CharacterCreationSystem : BaseSystem
    {
        /// <summary>
        /// Fixed order of background type names. GetBackgroundTypes returns types in this order and
        /// BackgroundComparasion sorts selected backgrounds by index in it. Names must equal
        /// BackgroundType.Name exactly; a type whose name is not listed gets no cache entry in
        /// Initialize.
        /// </summary>
        private string[] _backbroundTypes = new string[] { "Origin", "Family", 
                                                           "Childhood", "Education", "Familiar"
                                                        , "Possessions", "Travel Experience" };

        #region Fields

        /// <summary>
        /// Pool shared by attribute raises, one point each, and backgrounds, by their cost. A
        /// background with a negative cost adds to it. Initialize resets it to 10.
        /// </summary>
        private int _commonPoints = 10;
        /// <summary>
        /// Budget for attribute raises only. Every raise also costs one common point, so five
        /// raises use 5 of the 10 common points.
        /// </summary>
        private int _attributesPoints = PointNumberForAttributes;
        /// <summary>
        /// Per-type cache rebuilt by FillAvailableBackgrounds. Entries exist only for types
        /// returned by GetBackgroundTypes during Initialize, so indexing by any other type throws
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<BackgroundType, List<Background>> _availableBackgrounds = new Dictionary<BackgroundType, List<Background>>();
        /// <summary>
        /// True once a zero-cost background of that type is selected; while set,
        /// FillAvailableBackgrounds leaves out the other zero-cost backgrounds of the type.
        /// </summary>
        private readonly Dictionary<BackgroundType, bool> _zeroBackgroundSelected = new Dictionary<BackgroundType, bool>();
        /// <summary>
        /// True once a negative-cost background of that type is selected; while set, other
        /// negative-cost backgrounds of the type are left out of the cache.
        /// </summary>
        private readonly Dictionary<BackgroundType, bool> _negativeBackgroundSelected = new Dictionary<BackgroundType, bool>();

        /// <summary>
        /// Backing delegate for the explicit event accessors; only the CommonPoints setter invokes
        /// it.
        /// </summary>
        private EventHandler _commonPointsChanged;
        #endregion

        #region Events

        /// <summary>
        /// Fires when CommonPoints value changed.
        /// </summary>
        public event EventHandler CommonPointsChanged
        {
            add { _commonPointsChanged += value; }
            remove { _commonPointsChanged -= value; }
        }

        #endregion

        #region Constructor fields

        /// <summary>
        /// Base and minimum value of every attribute: InitializePlayerAttributes sets it, and
        /// decreases stop at it.
        /// </summary>
        [NonSerialized]
        private const int AttributeDefaultValue = 1;

        /// <summary>
        /// Highest value an attribute may reach during creation.
        /// </summary>
        [NonSerialized]
        private const int AttributeMaxStartValue = 3;

        /// <summary>
        /// Starting attribute budget, and also the ceiling that CanDecreaseAttributeValue compares
        /// the remaining budget against.
        /// </summary>
        [NonSerialized]
        private const int PointNumberForAttributes = 5;

        [NonSerialized]
        private const int PointNumberForBackgrounds = 5;

        #endregion

        #region Properties

        /// <summary>
        /// Count of common points for Character creation.
        /// </summary>
        public int CommonPoints
        {
            get
            {
                return _commonPoints;
            }
            // Every assignment raises CommonPointsChanged, even when the value does not change.
            // Initialize writes the field directly, so no event fires there.
            set
            {
                _commonPoints = value;

                if (_commonPointsChanged != null)
                {
                    _commonPointsChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Count of attributes points for Character creation.
        /// </summary>
        public int AttributesPoints
        {
            get
            {
                return _attributesPoints;
            }
            set
            {
                _attributesPoints = value;
            }
        }

        /// <summary>
        /// Player who is created.
        /// </summary>
        public Player Player
        {
            // Read through the repository on every access rather than stored, so all methods act
            // on the game's current player.
            get
            {
                return Repository.Game.SystemObjects.Player;
            }
        }

        #endregion

        #region Initializer

        /// <summary>
        /// Initialize object to start new Character creation.
        /// </summary>
        public override void Initialize()
        {
            // Default college
            var colleges = Repository.GetList<College>();
            // Prefers the college named "Vernin". Without one, an already set college is kept, and
            // only a null college falls back to the first in the list. If several colleges match,
            // the last one wins.
            if (colleges.Count > 0)
            {
                foreach (var col in colleges)
                {
                    if (col.Name == "Vernin")
                    {
                        Player.College = col;
                    }
                }
                if (Player.College == null)
                {
                    Player.College = colleges[0];
                }
            }

            InitializePlayerAttributes();

            Player.Backgrounds.Clear();
            // Assigned through the fields, not the properties, so CommonPointsChanged listeners
            // are not notified of the reset.
            _commonPoints = 10;
            _attributesPoints = PointNumberForAttributes;
            // Both flags and an empty list must exist for the type before FillAvailableBackgrounds
            // runs, because it reads all three dictionaries for that type.
            foreach (var t in GetBackgroundTypes())
            {
                _zeroBackgroundSelected[t] = false;
                _negativeBackgroundSelected[t] = false;
                _availableBackgrounds[t] = new List<Background>();
                FillAvailableBackgrounds(t);
            }
        }
        #endregion

        /// <summary>
        /// Gets if background is selected.
        /// </summary>
        /// <param name="background">Target background.</param>
        public bool IsSelectedBackground(Background background)
        {
            return Player.Backgrounds.Contains(background);
        }

        /// <summary>
        /// Gets if background is enabled for current player.
        /// </summary>
        /// <param name="background">Target background.</param>
        public bool IsEnabledBackground(Background background)
        {
            // Rebuilds the cache first, since spent points or met prerequisites may have changed
            // since the last fill. The cache never holds selected backgrounds, which is why
            // selection is checked separately.
            FillAvailableBackgrounds(background.BackgroundType);
            return IsSelectedBackground(background) || _availableBackgrounds[background.BackgroundType].Contains(background);
        }

        #region Methods

        #region Attributes methods

        /// <summary>
        /// Change attribute value.
        /// </summary>
        /// <param name="attributeType">Attribute type.</param>
        /// <param name="newValue">New value.</param>
        public bool ChangeAttribute(AttributeType attributeType, int newValue)
        {
            // Example: old value 1, new value 3, 5 points left. The difference of 2 fits the
            // budget and 3 is within range, so IncreaseAttributeValue runs twice. Each step checks
            // CanIncreaseAttributeValue again, common points included, and the step's result is
            // not inspected.
            var oldValue = Player.GetAttribute(attributeType).Value;
            if (newValue - oldValue > AttributesPoints)
            {
                return false;
            }
            if (newValue > AttributeMaxStartValue || newValue < AttributeDefaultValue)
            {
                return false;
            }

            if (newValue > oldValue)
            {
                for (var i = oldValue; i < newValue; i++)
                {
                    IncreaseAttributeValue(attributeType);
                }
            }
            else if (newValue < oldValue)
            {
                // Steps down one at a time; each step refunds one point to both pools.
                for (var i = oldValue; i > newValue; i--)
                {
                    DecreaseAttributeValue(attributeType);
                }
            }

            return true;
        }

        /// <summary>
        /// Can attribute value be increased or not.
        /// </summary>
        /// <param name="attributeType">Attribute type.</param>
        public bool CanIncreaseAttributeValue(AttributeType attributeType)
        {
            var attribute = Player.GetAttribute(attributeType);
            // Needs room below the cap and at least one point left in both the common pool and the
            // attribute budget.
            if (attribute.Value < AttributeMaxStartValue && CommonPoints > 0 && AttributesPoints > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Can attribute value be decreased or not.
        /// </summary>
        /// <param name="attributeType">Attribute type.</param>
        public bool CanDecreaseAttributeValue(AttributeType attributeType)
        {
            var attribute = Player.GetAttribute(attributeType);
            // A budget below its start means at least one raise is outstanding on some attribute,
            // not necessarily on this one.
            if (attribute.Value > AttributeDefaultValue && AttributesPoints < PointNumberForAttributes)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Increases attribute value.
        /// </summary>
        /// <param name="attributeType">Attribute type.</param>
        public bool IncreaseAttributeValue(AttributeType attributeType)
        {
            var attribute = Player.GetAttribute(attributeType);
            if (CanIncreaseAttributeValue(attributeType))
            {
                attribute.Value++;
                AttributesPoints--;
                // Goes through the property setter, so each single raise fires
                // CommonPointsChanged.
                CommonPoints--;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Decreases attribute value.
        /// </summary>
        /// <param name="attributeType">Attribute type.</param>
        public bool DecreaseAttributeValue(AttributeType attributeType)
        {
            var attribute = Player.GetAttribute(attributeType);
            if (CanDecreaseAttributeValue(attributeType))
            {
                attribute.Value--;
                AttributesPoints++;
                CommonPoints++;
                return true;
            }

            return false;
        }
        #endregion

        #region Backgrounds methods

        /// <summary>
        /// Returns all backgrounds of selected type.
        /// </summary>
        /// <param name="backgroundType">Background type.</param>
        public List<Background> GetBackgrounds(BackgroundType backgroundType)
        {
            // Takes every background of the type from the repository, then keeps only those whose
            // prerequisites the player meets now.
            var backgroundList = Repository.GetList<Background>(entity => ((Background)entity).BackgroundType.Equals(backgroundType));
            return GetCheckedBackgrounds(backgroundList);
        }

        /// <summary>
        /// Return all available backgrounds of selected type.
        /// </summary>
        /// <param name="backgroundType">Background type.</param>
        public List<Background> GetAvailableBackgrounds(BackgroundType backgroundType)
        {
            // Returns the cached list itself. Later fills clear and refill it in place, so a
            // caller holding it sees the updates.
            return _availableBackgrounds[backgroundType];
        }

        /// <summary>
        /// Select background.
        /// </summary>
        /// <param name="selectedBackground">Background to be selected.</param>
        public bool SelectBackground(Background selectedBackground)
        {
            var type = selectedBackground.BackgroundType;
            // Example: with 3 common points, a cost of 4 is refused, while a cost of -2 raises the
            // pool to 5. The point check repeats the cache's own cost filter in case the cache was
            // filled when the pool was larger.
            if (_availableBackgrounds[type].Contains(selectedBackground) && CommonPoints - selectedBackground.BackgroundCost >= 0)
            {
                CommonPoints -= selectedBackground.BackgroundCost;
                Player.Backgrounds.Add(selectedBackground);
                if (selectedBackground.BackgroundCost == 0)
                {
                    _zeroBackgroundSelected[type] = true;
                }
                else if (selectedBackground.BackgroundCost < 0)
                {
                    _negativeBackgroundSelected[type] = true;
                }
                // Only this type's cache is rebuilt; caches of other types stay as they were until
                // they are filled again.
                FillAvailableBackgrounds(type);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Deselect background.
        /// </summary>
        /// <param name="deselectedBackground">Background to be deselected.</param>
        public bool DeselectBackground(Background deselectedBackground)
        {
            var type = deselectedBackground.BackgroundType;
            // The refund must not drive the pool below zero, so the points a negative-cost
            // background granted must still be unspent. Example: cost -2 with 1 point left gives 1
            // - 2 < 0, and the call is refused.
            if (Player.Backgrounds.Contains(deselectedBackground) && CommonPoints + deselectedBackground.BackgroundCost >= 0)
            {
                Player.Backgrounds.Remove(deselectedBackground);
                // After the removal, any remaining background whose prerequisites now fail is
                // counted for a refund as well, because it is dropped below.
                var dependentBackgroundsCost = 0;
                foreach (Background b in Player.Backgrounds)
                {
                    if (!Repository.Game.PrerequisiteSystem.CheckPrerequisite(Player, b.Prerequisite))
                    {
                        dependentBackgroundsCost += b.BackgroundCost;
                    }
                }

                // If the combined refund would still leave the pool negative, the background is
                // put back and the call fails. Add appends it, so its position in the list
                // changes.
                if (deselectedBackground.BackgroundCost + dependentBackgroundsCost + CommonPoints < 0)
                {
                    Player.Backgrounds.Add(deselectedBackground);
                    return false;
                }

                CommonPoints += deselectedBackground.BackgroundCost;
                CommonPoints += dependentBackgroundsCost;
                // Keeps only backgrounds that still meet their prerequisites. The loop clears the
                // zero and negative flags of the dropped ones before the list is replaced.
                var remainingBackgrounds = GetCheckedBackgrounds(Player.Backgrounds);
                foreach (Background b in Player.Backgrounds)
                {
                    if (!remainingBackgrounds.Contains(b))
                    {
                        if (b.BackgroundCost == 0)
                        {
                            _zeroBackgroundSelected[b.BackgroundType] = false;
                        }
                        else if (b.BackgroundCost < 0)
                        {
                            _negativeBackgroundSelected[b.BackgroundType] = false;
                        }
                    }
                }
                // Replaces the player's list with a new List instance; StartGame later relies on
                // Backgrounds being a List<Background>.
                Player.Backgrounds = remainingBackgrounds;

                if (deselectedBackground.BackgroundCost == 0)
                {
                    _zeroBackgroundSelected[type] = false;
                }
                else if (deselectedBackground.BackgroundCost < 0)
                {
                    _negativeBackgroundSelected[type] = false;
                }

                // Only the deselected background's type is refreshed, even when dropped dependents
                // belonged to other types.
                FillAvailableBackgrounds(type);
                return true;
            }

            return false;
        }
        #endregion

        #region Other methods

        /// <summary>
        /// Get visualization for all portraits available for current player.
        /// </summary>
        public List<Visualization> GetPortraitVisualizations()
        {
            var retList = new List<Visualization>();
            // Matches portraits on the player's current college and gender, and skips those
            // without a visualization.
            var portraitList = Repository.GetList(typeof(Portrait),
                                                    entity => ((Portrait)entity).College.Equals(Player.College) &&
                                                              ((Portrait)entity).Gender.Equals(Player.Gender)
                                                              && ((PersistEntity)entity).Visualization != null);
            foreach (Portrait p in portraitList)
            {
                retList.Add(p.Visualization);
            }

            return retList;
        }

        /// <summary>
        /// Get list of available additional classes (not available for selected college).
        /// </summary>
        /// <param name="college">Selected college.</param>
        public IList<Clazz> GetAdditionalClasses(College college)
        {
            // A null college yields an empty list rather than every class.
            if (college == null)
            {
                return new List<Clazz>();
            }
            return GetAdditionalClasses(college.Classes);
        }

        /// <summary>
        /// Get list of available additional classes (not available for selected college).
        /// </summary>
        /// <param name="college">Selected college.</param>
        /// <param name="selectedClazzes">Selected classes.</param>
        public IList<Clazz> GetAdditionalClasses(College college, ICollection<Clazz> selectedClazzes)
        {
            // Combines the college's classes with the explicitly selected ones. Duplicates do no
            // harm because the list is only used for Contains.
            var selected = new List<Clazz>();
            if (college != null)
            {
                selected.AddRange(college.Classes);
            }

            // AddRange throws ArgumentNullException if selectedClazzes is null.
            selected.AddRange(selectedClazzes);
            return GetAdditionalClasses(selected);
        }

        /// <summary>
        /// Get list of available additional classes (not available for selected classes).
        /// </summary>
        /// <param name="selectedClazzes">Selected classes.</param>
        public IList<Clazz> GetAdditionalClasses(ICollection<Clazz> selectedClazzes)
        {
            // Keeps every repository class not in the given collection, compared by that
            // collection's Contains.
            return Repository.GetList<Clazz>(entity => !selectedClazzes.Contains((Clazz)entity));
        }

        /// <summary>
        /// Gets all background types.
        /// </summary>
        public List<BackgroundType> GetBackgroundTypes()
        {
            // The outer loop over the name array gives the result its order. Each name rescans the
            // repository, and a name matched by several types adds every one of them.
            var backgroundTypesList = new List<BackgroundType>();
            foreach (var btName in _backbroundTypes)
            {
                foreach (var bt in Repository.GetList(typeof(BackgroundType)))
                {
                    if (bt is BackgroundType && ((BackgroundType)bt).Name == btName)
                    {
                        backgroundTypesList.Add((BackgroundType)bt);
                    }
                }
            }
            return backgroundTypesList;
        }

        #endregion

        /// <summary>
        /// Start game with created character.
        /// All actions executed in this methods must not be in other code, because this method is only place to start game
        /// and the end of Character Creation Process. Creates default character, familiar and other needed objects.
        /// </summary>
        public void StartGame()
        {
            // Order matters: joining the college and initializing the character come before
            // skills, familiar and backgrounds, and the system update and AI scheduling run last.
            if (Player.College != null)
            {
                Player.College.Students.Add(Player);
            }
            Repository.Game.CharacterSystem.InitializeCharacter(Player);
            Repository.Game.StressSystem.ExpandStressMaximum(Player, Player, 0);

            // The parent skill is only made known to the player; each child skill is made known
            // and added at level 1.
            var defaultsSkill = Repository.FindObject<Skill>(entity => ((Skill)entity).Name == "School Survival");
            if (defaultsSkill != null)
            {
                Repository.Game.InformationSystem.Inform(Player, Player, defaultsSkill);
                foreach (Skill skill in defaultsSkill.ChildSkills)
                {
                    Repository.Game.InformationSystem.Inform(Player, Player, skill);
                    Repository.Game.SkillSystem.AddSkill(Player, Player, skill, 1, null);
                }
            }
            // A default familiar, found by name, is given only when none was chosen. If no
            // familiar matches, the player has none.
            if (Player.Familiar == null)
            {
                var familiar = Repository.FindObject<Familiar>(entity => ((Familiar)entity).Name == "Pamela");
                if (familiar != null)
                {
                    Repository.Game.FamiliarSystem.AddFamiliar(familiar, Player);
                }
            }

            // The as cast yields null if Backgrounds is not a List<Background>, and Sort would
            // then throw. The player's own list is sorted in place.
            var sortedBackgrounds = Player.Backgrounds as List<Background>;
            // Sorts by the index of the type name in _backbroundTypes. List.Sort is not stable, so
            // backgrounds of the same type may change order.
            sortedBackgrounds.Sort(BackgroundComparasion);

            foreach (Background b in sortedBackgrounds)
            {
                // Each background is wrapped as an ability and executed with a newly saved
                // permanent duration condition.
                var abilityBackground = WrapperProvider.WrapActionBaseEntity<AbilityEx>(Player, b);
                Repository.Game.AbilitySystem.Execute(AbilityExecutionContext.Create(Player,
                                                                                    abilityBackground, (ExistenceCondition)Repository.Game.RootDB.CreateAndSaveObject<PermanentDurationCondition>()));
                // After execution, effects that target the player and whose subject maps to
                // VitalityMaximum add their magnitude directly to VitalityLevel.
                foreach (var effect in abilityBackground.FullResolvedEffectList)
                {
                    //We can not resolve now vitality problem because it must be resolved after (skill) but mag need yet.
                    //Before that we should seek in all source of abilities that whould give vitality.
                    if (effect.Targets != null && effect.Targets.Count > 0)
                    {
                        if (effect.Targets.Exists(p => p is Player))
                        {
                            if (effect.ResolvingInfo.Subject != null)
                            {
                                ISelectionTerminalNode subj = effect.ResolvingInfo.Subject.TerminalNode;
                                if (subj != null)
                                {
                                    if (TerminalNodeHelper.GetStatisticKey(subj.TerminalType) == StatisticKey.VitalityMaximum)
                                    {
                                        Player.VitalityLevel += effect.Magnitude;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Runs only after every background has been applied.
            GameController.FirstTimeSystemUpdate();
            GameController.ScheduleAIActionsAsync();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Returns a new list in input order with only the backgrounds whose prerequisites the
        /// player meets.
        /// </summary>
        private List<Background> GetCheckedBackgrounds(IEnumerable<Background> backgroundsList)
        {
            var availableBacgrounds = new List<Background>();

            foreach (Background b in backgroundsList)
            {
                if (Repository.Game.PrerequisiteSystem.CheckPrerequisite(Player, b.Prerequisite))
                {
                    availableBacgrounds.Add(b);
                }
            }

            return availableBacgrounds;
        }

        /// <summary>
        /// Rebuilds the list in place. A background is kept only if it is not selected, its cost
        /// fits the pool, and it is not a second zero-cost or second negative-cost pick of its
        /// type. Example: 2 points with a negative pick made keeps cost 0 and 2, but drops -1 and
        /// 3.
        /// </summary>
        private void FillAvailableBackgrounds(BackgroundType backgroundType)
        {
            _availableBackgrounds[backgroundType].Clear();
            foreach (var b in GetBackgrounds(backgroundType))
            {
                if ((!_negativeBackgroundSelected[backgroundType] || b.BackgroundCost >= 0)
                        && (!_zeroBackgroundSelected[backgroundType] || b.BackgroundCost != 0)
                        && b.BackgroundCost <= CommonPoints
                        && !Player.Backgrounds.Contains(b))
                {
                    _availableBackgrounds[backgroundType].Add(b);
                }
            }
        }

        /// <summary>
        /// Replaces each attribute with a newly saved one at the base value, one per enum member.
        /// Neither point pool is touched here.
        /// </summary>
        private void InitializePlayerAttributes()
        {
            //There can be already existing attributes in new Character Creation proccess
            foreach (AttributeType at in Enum.GetValues(typeof(AttributeType)))
            {
                var attr = Player.GetAttribute(at);
                if (attr != null)
                {
                    Player.Attributes.Remove(attr);
                }
                var newAttr = Repository.Game.RootDB.CreateAndSaveObject<ContentModel.Attribute>();
                newAttr.Type = at;
                newAttr.Value = AttributeDefaultValue;
                newAttr.Actor = Player;
                Player.Attributes.Add(newAttr);
            }
        }
        
        /// <summary>
        /// Unlisted type names keep index 0 and so sort with the first listed type.
        /// </summary>
        private int BackgroundComparasion(Background x, Background y)
        {
            string xName = x.BackgroundType.Name;
            string yName = y.BackgroundType.Name;
            int xval = 0;
            int yval = 0;
            for (int i = 0; i < _backbroundTypes.Length; i++)
            {
                if (xName == _backbroundTypes[i])
                    xval = i;
                if (yName == _backbroundTypes[i])
                    yval = i;
            }
            return xval.CompareTo(yval);
        }

        #endregion
    }
}
