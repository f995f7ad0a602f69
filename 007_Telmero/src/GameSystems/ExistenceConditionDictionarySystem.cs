using System;
using System.Collections.Generic;
using System.IO;
using Telmero.DateAndTime;
using Telmero.Statistic;
using Telmero.Storage;
using ContentModel;

namespace Telmero.GameSystems
{
    /// <summary>
    /// Словарь условий существования объектов
    /// </summary>
    [Serializable]
    public class ExistenceConditionDictionarySystem<T> : BaseSystem
        where T : PersistEntity
    {

        #region private fields

        /// <summary>
        /// Each key maps to its own list of conditions; a key stays in the dictionary only while
        /// its list is non-empty, since Remove and Update drop keys whose list becomes empty.
        /// </summary>
        private Dictionary<T, List<ExistenceCondition>> _locks = new Dictionary<T, List<ExistenceCondition>>();

        #endregion



        #region public methods

        /// <summary>
        /// получает условия для объекта
        /// </summary>
        public virtual List<ExistenceCondition> this[T key]
        {
            get
            {
                if (_locks.ContainsKey(key))
                {
                    return _locks[key];
                }
                // A missing key yields a fresh empty list that is not stored, so adding to the
                // returned list does not attach a condition to the key.
                return new List<ExistenceCondition>();
            }
        }

        /// <summary>
        /// Добавить длительность существоания объекту 
        /// </summary>
        /// <param name="key">объект</param>
        /// <param name="ticks">длительность</param>
        public virtual void Add(T key, int ticks)
        {
            // The duration condition is created through the root database and saved before its
            // tick count is set, then goes through the common Add path.
            DurationCondition condition = Repository.Game.RootDB.CreateAndSaveObject<DurationCondition>();
            condition.Ticks = ticks;
            Add(key, condition);
        }

        /// <summary>
        /// Добавить условие существоания объекту
        /// </summary>
        /// <param name="key">объект</param>
        /// <param name="condition">условие</param>
        public virtual void Add(T key, ExistenceCondition condition)
        {
            List<ExistenceCondition> list;
            if (_locks.ContainsKey(key) == false)
            {
                list = new List<ExistenceCondition>();
                _locks[key] = list;
            }
            else
            {
                list = _locks[key];
            }
            // A condition that is not yet initialized is started at the current game time, so its
            // countdown begins when it is attached.
            if (condition.Initialized == false)
            {
                condition.Initialize(Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime);
            }
            list.Add(condition);
        }

        /// <summary>
        /// Удаляем все условия с объекта
        /// </summary>
        /// <param name="key">объект</param>
        public virtual void Remove(T key)
        {
            // Throws KeyNotFoundException if the key has no conditions; callers should check
            // ContainsKey first.
            List<ExistenceCondition> list = _locks[key];
            // Iterates over a copy because the list is changed inside the loop; the removed
            // conditions are not destroyed here, unlike in Update.
            foreach (ExistenceCondition condition in new List<ExistenceCondition>(list))
            {
                list.Remove(condition);
            }
            if (list.Count == 0)
            {
                _locks.Remove(key);
            }
        }

        /// <summary>
        /// Проверяем, содержит ли словарь объект
        /// </summary>
        /// <param name="key">объект</param>
        /// <returns></returns>
        public virtual bool ContainsKey(T key)
        {
            return this[key].Count > 0;
        }

        /// <summary>
        /// Проверяем условия на объекте, если срок их исполнения истек, то удаляем условие
        /// </summary>
        public virtual void Update()
        {
            // Keys and lists are copied before the loop because both the dictionary and the lists
            // are changed while iterating.
            foreach (T key in new List<T>(_locks.Keys))
            {
                List<ExistenceCondition> value = _locks[key];
                foreach (ExistenceCondition condition in new List<ExistenceCondition>(value))
                {
                    // A condition is only checked when it reports it is due at the current time,
                    // and is removed and destroyed only when its check fails.
                    if (condition.NeedCheck(Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime) && condition.Check() == false)
                    {
                        value.Remove(condition);
                        condition.Destroy();
                    }
                }
                if (value.Count == 0)
                {
                    _locks.Remove(key);
                }
            }
        }



        /// <summary>
        /// Чистим неиспользуемые объекты
        /// </summary>
        /// <param name="cleanoutObject"></param>
        public override void CleanoutObject(object cleanoutObject)
        {
            // Keys are copied because entries are removed while iterating.
            foreach (T key in new List<T>(_locks.Keys))
            {
                if (NeedCleanupKey(key, cleanoutObject) == true)
                {
                    _locks.Remove(key);
                }
            }
        }

        /// <summary>
        /// Нужно ли удалять ключ при очистке объекта
        /// </summary>
        /// <param name="key"></param>
        /// <param name="cleanoutObject"></param>
        /// <returns></returns>
        protected virtual bool NeedCleanupKey(T key, object cleanoutObject)
        {
            // The base version never removes anything; subclasses decide which keys belong to the
            // cleaned-out object.
            return false;
        }

        /// <summary>
        /// Записываем в поток данные класса
        /// </summary>
        /// <param name="stream">Поток</param>
        public override void SaveToStream(Stream stream)
        {
            // Saves the whole key-to-list map; LoadFromStream must read it back in the same
            // format.
            PersistEntitySerializer.WriteDictionaryList(_locks, stream);
        }

        /// <summary>
        /// Читаем из потока данные класса
        /// </summary>
        /// <param name="stream">Поток</param>
        public override void LoadFromStream(Stream stream)
        {
            PersistEntitySerializer.ReadDictionaryList(_locks, stream);
        }

        #endregion
    }
}
