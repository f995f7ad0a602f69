/*
 * Records, per resolve section, the choice contexts offered to the player and the entity chosen
 * for each, keyed by an integer index. SetSectionEx registers a context and marks its slot
 * unresolved, and SetSectionTargetEx later fills that slot. A section must therefore get a context
 * before a target. IsResolvedEx holds once every registered slot in every section has an entity.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Telmero.Wrappers;
using ContentModel;

namespace Telmero.Resolving
{
    /// <summary>
    /// Stores choices made by player on resolve Entites
    /// </summary>
    public class PlayerStepChoice
    {
        /// <summary>
        /// One SectionStepChoice per section, created only by SetSectionEx.
        /// </summary>
        private readonly Dictionary<ResolveSection, SectionStepChoice> _sectionChoice = new Dictionary<ResolveSection, SectionStepChoice>();

        public EffectEx EffectEx { get; set; }

        public bool IsResolvedEx
        {
            // All over no sections is true, so a choice with nothing registered counts as
            // resolved.
            get { return _sectionChoice.Values.All(stepChoice => stepChoice.IsResolved); }
        }

        public bool IsDualTreeSection(ResolveSection section)
        {
            if (!_sectionChoice.ContainsKey(section))
            {
                return false;
            }

            SectionStepChoice sectionChoice = _sectionChoice[section];
            // Reads the context at index 0, so a section without one throws KeyNotFoundException.
            return sectionChoice.IsDualTreeChoice();
        }

        public List<ChoiceOfContext> GetSectionEx(ResolveSection section)
        {
            if (!_sectionChoice.ContainsKey(section))
            {
                return null;
            }

            SectionStepChoice sectionChoice = _sectionChoice[section];
            return sectionChoice.GetContext();
        }

        public ChoiceOfContext GetSectionEx(int index, ResolveSection section)
        {
            if (!_sectionChoice.ContainsKey(section))
            {
                return null;
            }

            SectionStepChoice sectionChoice = _sectionChoice[section];
            return sectionChoice.GetContext(index);
                
        }

        public void SetSectionEx(int index, ResolveSection section, ChoiceOfContext context)
        {
            if (!_sectionChoice.ContainsKey(section))
            {
                // The section is created when its first context arrives.
                _sectionChoice[section] = new SectionStepChoice();
            }
            SectionStepChoice sectionChoice = _sectionChoice[section];
            // Re-adding a context at an index replaces it and clears the entity chosen there.
            sectionChoice.AddContext(index, context);
        }

        public ICollection GetSectionsForResolveEx()
        {
            // A live view of the keys, so sections added later appear in it, and adding during
            // enumeration throws.
            return _sectionChoice.Keys;
        }

        public bool HasContext(ResolveSection section)
        {
            return _sectionChoice.ContainsKey(section);
        }

        public bool NeedSectionToResolveEx(ResolveSection section)
        {
            List<ChoiceOfContext> context = GetSectionEx(section);

            // True for any registered section, even one whose slots are all filled.
            return context != null;
        }

        public bool NeedSectionToResolveEx(int index, ResolveSection section)
        {
            if (!_sectionChoice.ContainsKey(section))
            {
                return false;
            }

            SectionStepChoice sectionChoice = _sectionChoice[section];
            ChoiceOfContext context = sectionChoice.GetContext(index);
            return context != null;
        }

        public void SetSectionTargetEx(ResolveSection section, int index, PersistEntity entity)
        {
            // There is no existence check, so a section never passed to SetSectionEx throws
            // KeyNotFoundException.
            SectionStepChoice sectionChoice = _sectionChoice[section];
            sectionChoice.AddValue(index, entity);
             
        }

        public PersistEntity GetSectionTargetEx(int index, ResolveSection section)
        {
            if (!_sectionChoice.ContainsKey(section))
            {
                return null;
            }

            SectionStepChoice sectionChoice = _sectionChoice[section];

            return sectionChoice.GetValue(index);
        }

        public ICollection GetSectionTargetEx(ResolveSection section)
        {
            if (!_sectionChoice.ContainsKey(section))
            {
                return null;
            }

            SectionStepChoice sectionChoice = _sectionChoice[section];

            // A live view that includes null for slots not yet filled.
            return sectionChoice.Values;
        }

        private class SectionStepChoice
        {
            private readonly Dictionary<int, ChoiceOfContext> _contexts = new Dictionary<int, ChoiceOfContext>();
            /// <summary>
            /// Shares indexes with _contexts. AddContext writes a null placeholder here, which is
            /// how IsResolved detects open slots.
            /// </summary>
            private readonly Dictionary<int, PersistEntity> _values = new Dictionary<int, PersistEntity>();

            public bool IsResolved
            {
                // For example, contexts at 0 and 1 with only slot 0 filled leave {0: entity, 1:
                // null}, so the section is unresolved.
                get { return !_values.ContainsValue(null); }
            }

            public List<ChoiceOfContext> GetContext()
            {
                return _contexts.Values.ToList();
            }

            public ChoiceOfContext GetContext(int index)
            {
                if (_contexts.ContainsKey(index))
                {
                    return _contexts[index];
                }
                return null;
            }

            public void AddContext(int index, ChoiceOfContext context)
            {
                _contexts[index] = context;
                _values[index] = null;
            }

            public void AddValue(int index, PersistEntity entity)
            {
                // Assigning null reopens the slot. A value at an index with no context is stored
                // as well.
                _values[index] = entity;
            }

            public bool IsDualTreeChoice()
            {
                return _contexts[0].IsDualTree;
            }

            public PersistEntity GetValue(int index)
            {
                if (!_values.ContainsKey(index))
                {
                    return null;
                }
                return _values[index];
            }

            public ICollection Values
            {
                get { return _values.Values; }
            }
        }
    }
}
