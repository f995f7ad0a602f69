/*
 * Wraps a shared AI table with per-student state: a state bag, a magnitude picked from the student
 * by the table's kind, and a change list that hides base effects or adds new ones. Create saves a
 * new instance through the root database and fills it. SetMagnitude must come after the base table
 * is set, since it tests that table's type. SaveToStream and LoadFromStream must keep the same
 * field order, and Effects merges the base list with the change list on every read.
 */
using Telmero.Storage;
using ContentModel;
using System;
using System.Collections.Generic;

namespace Telmero.AI
{
    public class AITableEx : PersistEntity, IAITableEx
    {
        /// <summary>
        /// The state bag must be non-null, because its Student is read to set the magnitude.
        /// </summary>
        public static AITableEx Create(IAITable baseTable, AIStateBag stateBag)
        {
            AITableEx result = Repository.Game.RootDB.CreateAndSaveObject<AITableEx>();

            result._baseTable = baseTable;
            result._stateBag = stateBag;
            result.SetMagnitude(stateBag.Student);

            return result;
        }

        protected IAITable _baseTable;
        protected AIStateBag _stateBag;
        protected int _magnitude;

        /// <summary>
        /// Any key here hides that effect from the base list, and keys with AddNew status are also
        /// appended to the result of Effects.
        /// </summary>
        private Dictionary<AIEffect, AIChangeItemStatus> _changeList = new Dictionary<AIEffect, AIChangeItemStatus>();

        public override void SaveToStream(System.IO.Stream stream)
        {
            base.SaveToStream(stream);
            
            PersistEntitySerializer.WritePersistEntity((PersistEntity)_baseTable, stream);
            PersistEntitySerializer.WritePersistEntity(_stateBag, stream);
            PersistEntitySerializer.WriteInt32(_magnitude, stream);

            // Written as a count followed by key and one-byte status pairs, so each status value
            // must fit in a byte.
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

            _baseTable = (IAITable)PersistEntitySerializer.ReadPersistEntity<PersistEntity>(stream);
            _stateBag = PersistEntitySerializer.ReadPersistEntity<AIStateBag>(stream);
            _magnitude = PersistEntitySerializer.ReadInt32(stream);

            // Cleared first so a reload replaces, rather than merges with, entries already held; a
            // stored count of zero leaves it empty.
            _changeList.Clear();

            int count = PersistEntitySerializer.ReadInt32(stream);
            for (int i = 0; i < count; i++)
            {
                AIEffect key = PersistEntitySerializer.ReadPersistEntity<AIEffect>(stream);
                AIChangeItemStatus value = (AIChangeItemStatus)PersistEntitySerializer.ReadByte(stream);
                _changeList[key] = value;
            }
        }

        #region IAITableEx Members

        public AIStateBag StateBag
        {
            get { return _stateBag; }
        }

        #endregion

        #region IAITable Members

        public AITableType TableType
        {
            get { return _baseTable.TableType; }
        }

        /// <summary>
        /// Rebuilt on each read. For base effects [A, B, C] and a change list {B: any status, D:
        /// AddNew}, the result is [A, C, D]: surviving base effects in base order first, then added
        /// effects in dictionary order.
        /// </summary>
        public List<AIEffect> Effects
        {
            get
            {
                // get list of effects
                List<AIEffect> result = new List<AIEffect>();

                // eject effects for goal table
                if (_baseTable is GoalAITable)
                    return result;

                for (int i = 0; i < (_baseTable as AITable).Effects.Count; i++)
                {
                    AIEffect effect = (_baseTable as AITable).Effects[i];
                    if (!_changeList.ContainsKey(effect))
                        result.Add(effect);
                }

                foreach (AIEffect effect in _changeList.Keys)
                {
                    if (_changeList[effect] == AIChangeItemStatus.AddNew)
                        result.Add(effect);
                }

                return result;
            }
        }

        public int Magnitude
        {
            get { return _magnitude; }
            set { _magnitude = value; }
        }

        public IAITable BaseTable
        {
            get { return _baseTable; }
            set { _baseTable = value; }
        }

        #endregion

        protected void SetMagnitude(Student student)
        {
            _magnitude = 0;

            // If the base table is none of these four kinds, the magnitude stays 0.
            if (_baseTable is StudiesAITable)
                _magnitude = student.StudiesMagnitude;
            else if (_baseTable is PersonalAITable)
                _magnitude = student.PersonalMagnitude;
            else if (_baseTable is GoalAITable)
                _magnitude = student.GoalMagnitude;
            else if (_baseTable is InterestsAITable)
                _magnitude = student.InterestsMagnitude;
        }
    }
}
