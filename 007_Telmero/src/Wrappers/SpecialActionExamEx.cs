/*
 * An exam special action that carries a fixed description and one score per class, and persists
 * those scores after the base action data.
 */
using ContentModel;
using Telmero.Storage;
using System.IO;
using System;
using System.Collections.Generic;

namespace Telmero.Wrappers
{
    [Serializable]
    public class SpecialActionExamEx : SpecialActionBaseEx
    {
        #region Поля и свойства

        /// <summary>
        /// Readonly, so LoadFromStream clears and refills this same dictionary instead of replacing
        /// it; Scores exposes it directly to callers.
        /// </summary>
        private readonly Dictionary<Clazz, int> _scores = new Dictionary<Clazz, int>();

        #endregion


        #region Свойства

        public override string Description
        {
            get { return "This Actions allows you to attend a scheduled Examination. Every class has a midterm and a final, and their" +
                                " grades combined form your final grade for the year. All your training, studying and preparation has come" +
                                " to this- if you'd like to attend a second year at the Telmero, you had better do well...";}
        }

        public Dictionary<Clazz, int> Scores
        {
            get { return _scores; }
        }

        public void AddScore(Clazz clazz, int score)
        {
            // Indexer assignment, so a second score for the same class replaces the first.
            _scores[clazz] = score;
        }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            // Оценки
            PersistEntitySerializer.WriteInt32(_scores.Count, stream);
            // The count written just above lets LoadFromStream read back exactly that many class
            // and score pairs.
            foreach (var pair in _scores)
            {
                PersistEntitySerializer.WritePersistEntity(pair.Key, stream);
                PersistEntitySerializer.WriteInt32(pair.Value, stream);
            }
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);

            // Cleared so scores added before loading are not mixed with the stored ones.
            _scores.Clear();

            // Оценки
            int scoresCount = PersistEntitySerializer.ReadInt32(stream);
            for (int i = 0; i < scoresCount; i++)
            {
                Clazz clazz = PersistEntitySerializer.ReadPersistEntity<Clazz>(stream);
                int score = PersistEntitySerializer.ReadInt32(stream);
                _scores[clazz] = score;
            }
        }

        #endregion
    }
}
