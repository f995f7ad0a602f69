/*
 * Holds the state of a pending ChoiceOf selection: the initiator, the candidate entities, the tree
 * key, the action, the effect, the section being resolved and path hints. Initiator, tree key and
 * effect are fixed at construction. The entity list, section, top entity, action, level and hints
 * can be changed afterward. IsDualTree is derived from the tree key on every read.
 */
using System.Collections.Generic;
using System.Linq;
using ContentModel;

namespace Telmero.Resolving
{
    [System.Serializable]
    public class ChoiceOfContext
    {
        /// <summary>
        /// Stands for dual end selection trees like Characters relationship
        /// </summary>
        public bool IsDualTree
        {
            get
            {
                // Exact, case-sensitive match against three keys; a null or any other key gives
                // false, and the array is rebuilt on every read.
                string[] dualTrees = new [] 
                {
                    "Relationship", 
                    "Initiate-Duel-Target",
                    "Combat-Monster-Target"
                };
                return dualTrees.Contains(_treeKey);
            }
        }

        public int ChoiceLevel
        {
            get; set;
        }

        public PersistEntity TopEntity
        {
            get;
            set;
        }

        private AttributedActor _initiator;
        public AttributedActor Initiator
        {
            get { return _initiator; }
        }
        
        private string _treeKey;
        public string TreeKey
        {
            get { return _treeKey; }
        }

        /// <summary>
        /// The constructor stores the caller's list reference, so later changes to that list appear
        /// here and the reverse.
        /// </summary>
        private List<PersistEntity> _entities;
        public List<PersistEntity> Entities
        {
            get { return _entities; }
            set { _entities = value; }
        }

        public Wrappers.PrerequisiteWrapperBase Action
        {
            get;
            set;
        }

        private Wrappers.EffectEx _effectEx;
        public Wrappers.EffectEx Effect
        {
            get { return _effectEx; }
        }

        private ResolveSection _resolveSection = ResolveSection.None;
        public ResolveSection ResolveSection
        {
            get { return _resolveSection; }
            set { _resolveSection = value; }
        }
        
        /// <summary>
        /// Some tips helping to resolve actors.
        /// </summary>
        public SelectionInfo SelectionInfo
        {
            get; set;
        }

        /// <summary>
        /// Some tips helping to resolve actors.
        /// </summary>
        public NodeItem NodeItem
        {
            get; set;
        }

        /// <summary>
        /// Every argument is stored as passed, with no null checks.
        /// </summary>
        public ChoiceOfContext(AttributedActor initiator, List<PersistEntity> entities, string treeKey, 
            Wrappers.PrerequisiteWrapperBase action, Wrappers.EffectEx effectEx, ResolveSection resolveSection, 
            PersistEntity topEntity, SelectionInfo selectionInfo, NodeItem nodeItem)
        {
            _initiator = initiator;
            _entities = entities;
            _treeKey = treeKey;

            Action = action;
            _effectEx = effectEx;
            _resolveSection = resolveSection;
            
            TopEntity = topEntity;
            this.SelectionInfo = selectionInfo;
            this.NodeItem = nodeItem;
        }
    }
}
