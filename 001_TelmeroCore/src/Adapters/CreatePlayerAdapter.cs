/*
 * Presents the creation system in Repository.Game.CharacterCreationSystem to a character-creation
 * screen. At construction it copies the player's attributes into Attributes and moves to the first
 * background type. NextBackgroundType and PreviousBackgroundType step through the types, and each
 * step rebuilds Backgrounds with that type's backgrounds. BackgroundDescription objects are cached
 * per Background, so a background keeps one description and one event subscription across visits.
 * Ticking a description calls the system, raises WasSelectedChanged and reaches
 * description_IsSelectedChanged, which keeps SelectedBackgrounds in name order and rechecks which
 * backgrounds are enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Telmero.Core.Data;

using ContentModel;
using Telmero.Storage;
using Attribute = ContentModel.Attribute;

namespace Telmero.Core.Adapters
{
    public class CreatePlayerAdapter : ContentAdapter
    {

        private AttributeDescriptionCollection _attributes = new AttributeDescriptionCollection();
        private BackgroundDescriptionCollection _backgrounds = new BackgroundDescriptionCollection();
        private BackgroundDescriptionCollection _selectedBackgrounds = new BackgroundDescriptionCollection();
        

        /// <summary>
        /// Each Background gets one description, created the first time its type is shown and
        /// reused afterwards, so the selection handler is attached only once.
        /// </summary>
        private Dictionary<Background, BackgroundDescription> descsByBackground = new Dictionary<Background, BackgroundDescription>();

        private List<BackgroundType> _backgroundTypes;

        BackgroundType _currentType;

        /// <summary>
        /// Handlers are attached directly to the creation system's event, so the adapter keeps no
        /// handler list of its own.
        /// </summary>
        public event EventHandler CommonPointsChanged
        {
            add
            {
                Repository.Game.CharacterCreationSystem.CommonPointsChanged += value;
            }
            remove
            {
                Repository.Game.CharacterCreationSystem.CommonPointsChanged -= value;
            }
        }

        public CreatePlayerAdapter()
        {
            CreateAttributesDescription();
            _backgroundTypes = Repository.Game.CharacterCreationSystem.GetBackgroundTypes();
            _currentType = null;
            // _currentType is null just before this call, so it selects the first type, or leaves
            // Backgrounds empty when there are no types.
            NextBackgroundType();
        }

        public BackgroundType CurrentType
        {
            get
            {
                return _currentType;
            }
        }

        public int AttributePointsRemaining
        {
            get
            {
                return Repository.Game.CharacterCreationSystem.AttributesPoints;
            }
        }

        public int CommonPointsRemaining
        {
            get
            {
                return Repository.Game.CharacterCreationSystem.CommonPoints;
            }
        }

        public Player Player
        {
            get
            {
                return Repository.Game.CharacterCreationSystem.Player;
            }
        }

        public AttributeDescriptionCollection Attributes
        {
            get
            {
                return _attributes;
            }
        }

        public BackgroundDescriptionCollection Backgrounds
        {
            get
            {
                return _backgrounds;
            }
        }

        public BackgroundDescriptionCollection SelectedBackgrounds
        {
            get
            {
                return _selectedBackgrounds;
            }
        }

        /// <summary>
        /// Returns false at the last type and leaves CurrentType as it was. For example, with types
        /// [A, B, C] and current B, the index is 1, and 2 &lt; 3 moves to C; at C, 3 &gt;= 3
        /// returns false.
        /// </summary>
        public bool NextBackgroundType()
        {
            if (CurrentType == null)
            {
                if (_backgroundTypes.Count == 0)
                    return false;

                _currentType = _backgroundTypes[0];
            }
            else
            {

                int index = _backgroundTypes.IndexOf(CurrentType);
                if (index + 1 >= _backgroundTypes.Count)
                    return false;

                _currentType = _backgroundTypes[index + 1];
            }

            CreateBackgroundsDescription(CurrentType);

            return true;
        }

        /// <summary>
        /// Before moving back, drops the current type's selected backgrounds from
        /// SelectedBackgrounds. It does not deselect them in the creation system.
        /// </summary>
        public bool PreviousBackgroundType()
        {
            if (CurrentType == null)
                return false;

            int index = _backgroundTypes.IndexOf(CurrentType);
            if (index <= 0)
                return false;

            _currentType = _backgroundTypes[index - 1];

            foreach (BackgroundDescription description in _backgrounds)
            {
                if (description.WasSelected)
                    _selectedBackgrounds.Remove(description);
            }

            CreateBackgroundsDescription(CurrentType);

            return true;

        }


        void CreateAttributesDescription()
        {

            AttributeDescription desc;

            foreach (Attribute att in Player.Attributes)
            {

                desc = new AttributeDescription();
                desc.AttributeType = att.Type;
                desc.Value = att.Value;
                desc.Initialized = true;

                // Uses the indexer, so a repeated attribute type overwrites the earlier entry
                // instead of throwing.
                Attributes[att.Type] = desc;
            }

            
        }

        /// <summary>
        /// A null type returns before anything changes, so Backgrounds keeps its previous contents.
        /// </summary>
        void CreateBackgroundsDescription(BackgroundType type)
        {
            List<BackgroundDescription> bgsDescs = new List<BackgroundDescription>();

            if (type == null)
                return;

            List<Background> bgs = Repository.Game.CharacterCreationSystem.GetBackgrounds(type);

            BackgroundDescription backgroundDesc;

            foreach (Background bg in bgs)
            {
                if (descsByBackground.ContainsKey(bg))
                    backgroundDesc = descsByBackground[bg];
                else
                {
                    backgroundDesc = new BackgroundDescription(bg);
                    backgroundDesc.WasSelectedChanged += new EventHandler(description_IsSelectedChanged);
                    descsByBackground.Add(bg, backgroundDesc);
                }

                bgsDescs.Add(backgroundDesc);
            }

            // Sorts by BackgroundDescription.CompareTo, which compares Background.Name.
            bgsDescs.Sort();

            // The same collection instance is cleared and refilled rather than replaced, so views
            // bound to Backgrounds stay attached.
            _backgrounds.Clear();

            foreach (BackgroundDescription desc in bgsDescs)
                _backgrounds.Add(desc);

            foreach (BackgroundDescription description in _backgrounds)
            {
                // Selected backgrounds not yet listed are appended at the end, not inserted in
                // name order.
                if (description.WasSelected && !_selectedBackgrounds.Contains(description))
                    _selectedBackgrounds.Add(description);
            }

            RefreshBackgrounds();

        }

        /// <summary>
        /// Inserts at the first position whose DisplayName sorts after the new one. For example,
        /// with [Archer, Knight] and new Cleric, Archer is not greater so index becomes 1, Knight
        /// is greater so the loop stops, and Cleric goes in at 1.
        /// </summary>
        void description_IsSelectedChanged(object sender, EventArgs e)
        {
            BackgroundDescription description = sender as BackgroundDescription;

            if (description.WasSelected && !_selectedBackgrounds.Contains(description))

            {
                int index = 0;
                foreach ( BackgroundDescription temp in _selectedBackgrounds )
                {
                    if ( System.Collections.Comparer.DefaultInvariant.Compare(temp.DisplayName , description.DisplayName) > 0)
                        break;

                    index++;
                }

                _selectedBackgrounds.Insert(index, description);
            }

            else if (!description.WasSelected && _selectedBackgrounds.Contains(description))
                _selectedBackgrounds.Remove(description);

            // A selection change can alter which other backgrounds the system allows, so the
            // enabled flags are re-read.
            RefreshBackgrounds();
        }

        /// <summary>
        /// Only the backgrounds currently shown are re-evaluated; the setter raises its event only
        /// on an actual change.
        /// </summary>
        void RefreshBackgrounds()
        {
        

            foreach (BackgroundDescription desc in _backgrounds)
            {
                desc.IsBackgroundEnabled = Repository.Game.CharacterCreationSystem.IsEnabledBackground(desc.Background);
            }
        }


    }
}
