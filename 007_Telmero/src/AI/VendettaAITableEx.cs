/*
 * Extends the AI table wrapper with a second change list, this one over vendetta goals, using the
 * same hide-or-add rule as for effects. Its data is saved and loaded after the base data, in the
 * same order both ways.
 */
using Telmero.Storage;
using ContentModel;
using System;
using System.Collections.Generic;

namespace Telmero.AI
{
    public class VendettaAITableEx : AITableEx
    {
        /// <summary>
        /// Kept separate from the base Create so the root database builds this subclass; the base
        /// table stored here is later used as a VendettaAITable by Goals.
        /// </summary>
        public static VendettaAITableEx Create(VendettaAITable baseTable, AIStateBag stateBag)
        {
            VendettaAITableEx result = Repository.Game.RootDB.CreateAndSaveObject<VendettaAITableEx>();

            result._baseTable = baseTable;
            result._stateBag = stateBag;
            result.SetMagnitude(stateBag.Student);

            return result;
        }

        /// <summary>
        /// Private to this class and distinct from the base class's effect change list of the same
        /// name.
        /// </summary>
        private Dictionary<VendettaAIGoal, AIChangeItemStatus> _changeList = new Dictionary<VendettaAIGoal, AIChangeItemStatus>();

        public override void SaveToStream(System.IO.Stream stream)
        {
            base.SaveToStream(stream);
            
            PersistEntitySerializer.WriteInt32(_changeList.Count, stream);
            foreach (var pair in _changeList)
            {
                PersistEntitySerializer.WritePersistEntity(pair.Key, stream);
                PersistEntitySerializer.WriteByte((byte)pair.Value, stream);
            }
        }

        public override void LoadFromStream(System.IO.Stream stream)
        {
            base.LoadFromStream(stream);

            // Cleared before reading so a reload holds only the stored goal entries.
            _changeList.Clear();

            int count = PersistEntitySerializer.ReadInt32(stream);
            for (int i = 0; i < count; i++)
            {
                VendettaAIGoal key = PersistEntitySerializer.ReadPersistEntity<VendettaAIGoal>(stream);
                AIChangeItemStatus value = (AIChangeItemStatus)PersistEntitySerializer.ReadByte(stream);
                _changeList[key] = value;
            }
        }

        public List<VendettaAIGoal> Goals
        {
            get
            {
                // get list of goals
                List<VendettaAIGoal> result = new List<VendettaAIGoal>();

                // The loop covers every base goal. With 4 goals, indices 0 to 3 are returned.
                for (int i = 0; i < (_baseTable as VendettaAITable).Goals.Count; i++)
                {
                    VendettaAIGoal goal = (_baseTable as VendettaAITable).Goals[i];
                    if (!_changeList.ContainsKey(goal))
                        result.Add(goal);
                }

                // Goals marked AddNew are appended after the surviving base goals; keys with other
                // statuses only hide a base goal.
                foreach (VendettaAIGoal goal in _changeList.Keys)
                {
                    if (_changeList[goal] == AIChangeItemStatus.AddNew)
                        result.Add(goal);
                }

                return result;
            }
        }
    }
}
