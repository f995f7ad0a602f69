/*
 * Remembers the entity a player picked for each combination of resolve section, index and effect
 * GUID, so later choices for the same effect can be prefilled. SaveTarget stores the pick under
 * that key. LoadTarget restores it only when the slot is still empty and the entity is still among
 * the context's candidates. A single shared instance is created on first use, and Clear forgets
 * everything.
 */
using System;
using ContentModel;
using System.Collections.Generic;

namespace Telmero.Resolving
{
    public class TargetAutoComplete
    {
        private static TargetAutoComplete _instance;
        public static TargetAutoComplete Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TargetAutoComplete();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Two keys are equal only when all three fields match. The hash uses only Section, so keys
        /// that differ in effect or index share a bucket but are still kept apart.
        /// </summary>
        private class Key
        {
            public ResolveSection Section;
            public Guid EffectGuid;
            public int Index;

            public override bool Equals(object obj)
            {
                return ((Key)obj).Section == this.Section && ((Key)obj).Index == this.Index && ((Key)obj).EffectGuid == this.EffectGuid;
            }

            public override int GetHashCode()
            {
                return (byte)this.Section;
            }
        }

        private Dictionary<Key, PersistEntity> _targets = new Dictionary<Key, PersistEntity>();

        public void Clear()
        {
            _targets.Clear();
        }

        public void SaveTarget(ResolveSection section, int index, PlayerStepChoice playerChoice, PersistEntity selectionObject)
        {
            Key key = new Key()
            {
                Section = section,
                EffectGuid = playerChoice.EffectEx.Effect.Guid,
                Index = index
            };
            // Saving again under the same key overwrites the earlier pick.
            _targets[key] = selectionObject;
        }

        public void LoadTarget(ResolveSection section, int index, PlayerStepChoice playerChoice)
        {
            Key key = new Key()
            {
                Section = section,
                EffectGuid = playerChoice.EffectEx.Effect.Guid,
                Index = index
            };
            // A slot that already has a target is left untouched, and so is a remembered entity
            // that is no longer offered.
            if (_targets.ContainsKey(key) && playerChoice.GetSectionTargetEx(index, section) == null)
            {
                ChoiceOfContext context = playerChoice.GetSectionEx(index, section);
                if (context != null && context.Entities != null && context.Entities.Contains(_targets[key]))
                {
                    playerChoice.SetSectionTargetEx(section, index, _targets[key]);
                }
            }
        }
    }
}
