/*
 * Holds a character's stress level with a minimum and a maximum. The stored maximum is offset by
 * the owner's fitness, so the reported maximum rises and falls with fitness. Save and load handle
 * the three stored integers and the owner in a fixed order.
 */
using System;
using System.IO;

namespace ContentModel
{
    [Serializable]
    public class Stress : PersistEntity
    {
        #region Поля и свойства
        private int _level;
        private int _levelMaximum;
        private int _levelMinimum;

        private Character _owner;
        #endregion

        #region Свойства

        public int Level
        {
            get { return _level; }
            set { _level = value; }
        }

        public int LevelMaximum
        {
            get
            {
                // The reported maximum is the stored value plus twice the owner's Fitness: a
                // stored 14 with Fitness 3 gives 20.
                return _levelMaximum + GetOwnerFitness();
            }
            set
            {
                // The setter subtracts the current fitness bonus, so assigning 20 with Fitness 3
                // stores 14; a later fitness change then moves the reported value.
                _levelMaximum = value - GetOwnerFitness();
            }
        }

        public int LevelMinimum
        {
            get { return _levelMinimum; }
            set { _levelMinimum = value; }
        }

        public Character Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        #endregion

        #region Методы

        public override void Dispose()
        {
            Owner = null;
        }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            PersistEntitySerializer.WriteInt32(_level, stream);
            // The raw stored maximum is written here, not the fitness-adjusted one.
            PersistEntitySerializer.WriteInt32(_levelMaximum, stream);
            PersistEntitySerializer.WriteInt32(_levelMinimum, stream);
            PersistEntitySerializer.WritePersistEntity(_owner, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            _level = PersistEntitySerializer.ReadInt32(stream);
            _levelMaximum = PersistEntitySerializer.ReadInt32(stream);
            _levelMinimum = PersistEntitySerializer.ReadInt32(stream);
            _owner = PersistEntitySerializer.ReadPersistEntity<Character>(stream);
        }


        private int GetOwnerFitness()
        {
            return Telmero.Storage.Repository.Game.StatisticSystem.GetEntityValue(_owner, Telmero.Statistic.StatisticKey.Fitness) * 2;
        }


        #endregion
    }
}
