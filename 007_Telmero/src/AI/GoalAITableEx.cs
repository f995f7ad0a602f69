/*
 * Extends a shared goal table with one student's edits. A dictionary maps base goals to a change
 * status, and the Goals property merges the base list with those edits. Create makes and saves the
 * object in the root database, links the base table and state bag, and then sets the magnitude
 * from the student. Saving writes the base data and then the dictionary, and loading reads them
 * back in that same order.
 */
using System;
using System.Collections.Generic;
using ContentModel;
using Telmero.Statistic;
using Telmero.Wrappers;
using System.IO;

namespace Telmero.AI
{
    public class GoalAITableEx : AITableEx
    {
        /// <summary>
        /// Any key here hides the base goal with that key. Goals adds back only the entries marked
        /// Changed.
        /// </summary>
        private Dictionary<GoalAIGoal, AIChangeItemStatus> _changeList = new Dictionary<GoalAIGoal, AIChangeItemStatus>();

        public static GoalAITableEx Create(GoalAITable baseTable, AIStateBag stateBag)
        {
            GoalAITableEx goalTable = Telmero.Storage.Repository.Game.RootDB.CreateAndSaveObject<GoalAITableEx>();
            goalTable._baseTable = baseTable;
            goalTable._stateBag = stateBag;
            goalTable.SetMagnitude(stateBag.Student);
            return goalTable;
        }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            // Layout is the entry count, then for each entry an entity reference followed by its
            // status as one byte.
            PersistEntitySerializer.WriteInt32(_changeList.Count, stream);
            foreach (KeyValuePair<GoalAIGoal, AIChangeItemStatus> kvp in _changeList)
            {
                PersistEntitySerializer.WritePersistEntity(kvp.Key, stream);
                PersistEntitySerializer.WriteByte((byte)kvp.Value, stream);
            }
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);

            // Cleared first so that loading into an existing object does not merge with old
            // entries. A repeated key keeps the last value read.
            _changeList.Clear();
            int count = PersistEntitySerializer.ReadInt32(stream);
            for (int i = 0; i < count; i++)
            {
                GoalAIGoal key = PersistEntitySerializer.ReadPersistEntity<GoalAIGoal>(stream);
                AIChangeItemStatus value = (AIChangeItemStatus)PersistEntitySerializer.ReadByte(stream);
                _changeList[key] = value;
            }
        }

        /// <summary>
        /// Acessa a lista de objetivos que compõem a tabela de objetivos padrão dos estudantes.
        /// Essa propriedade verifica as alterações e remoções dessa tabela realizadas pelos estudantes.
        /// A lista por esse método retornada representa os objetivos que devem ser considerados
        /// para atualização das Goals do estudante.
        /// </summary>
        public List<GoalAIGoal> Goals
        {
            get
            {
                List<GoalAIGoal> goalList = new List<GoalAIGoal>();
                // Result order is base goals that have no entry, in base order, followed by
                // Changed goals in dictionary order. A new list is built on each read.
                for (int i = 0; i < ((GoalAITable)_baseTable).Goals.Count; i++)
                {
                    GoalAIGoal originalGoal = ((GoalAITable)_baseTable).Goals[i];
                    if (!_changeList.ContainsKey(originalGoal))
                        goalList.Add(originalGoal);
                }
                foreach (var changedGoal in _changeList.Keys)
                    if (_changeList[changedGoal] == AIChangeItemStatus.Changed)
                        goalList.Add(changedGoal);

                return goalList;
            }
        }
    }
}
