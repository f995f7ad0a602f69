/*
 * Records which character controls which actor, with a power level on each link and a condition
 * that limits how long the link lasts. Control creates, renews or transfers a link. A slave who is
 * already controlled can be taken over only by a stronger master, and the stored power becomes the
 * margin of that win. Update drops links whose condition has failed. Some queries filter by the
 * duration found through GetDurationCondition, and others ignore expiry entirely.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Telmero.DateAndTime;
using Telmero.Effects;
using Telmero.Statistic;
using Telmero.Storage;
using Storage;
using ContentModel;

namespace Telmero.GameSystems
{
    using EffectCondition = Telmero.Effects.EffectCondition;
    [System.Serializable]
    public class ControlSystem : BaseSystem
    {
        /// <summary>
        /// Keyed by master/slave pair, with the key also holding Power; Control keeps at most one
        /// entry per slave.
        /// </summary>
        private Dictionary<MasterSlaveKey, ExistenceCondition> _controllers = new Dictionary<MasterSlaveKey, ExistenceCondition>();

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            PersistEntitySerializer.WriteDictionary(_controllers, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            PersistEntitySerializer.ReadDictionary(_controllers, stream);
        }

        /// <summary>
        /// Returns only links whose duration condition ends after the current game time; links with
        /// no duration condition are left out.
        /// </summary>
        public List<PersonalizedActor> GetSlaveList(Character master)
        {
            List<PersonalizedActor> result = new List<PersonalizedActor>();

            GeneralTime now = Repository.Game.NowDateTime;
            DurationCondition condition;
            foreach (KeyValuePair<MasterSlaveKey, ExistenceCondition> controller in _controllers)
            {
                if (controller.Key.FirstObject == master)
                {
                    condition = GetDurationCondition(controller.Value);
                    if (condition != null && condition.EndHour > (TimeBasePointer)now)
                    {
                        result.Add((PersonalizedActor)controller.Key.SecondObject);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Finds the duration behind a condition: either a DurationCondition itself or the
        /// ParentCondition of an EffectCondition when that parent is one. Anything else gives null.
        /// </summary>
        private DurationCondition GetDurationCondition(ExistenceCondition condition)
        {
            if (condition is DurationCondition)
            {
                return (DurationCondition)condition;
            }

            if (condition is EffectCondition)
            {
                return ((EffectCondition)condition).ParentCondition as DurationCondition;
            }
            return null;
        }

        /// <summary>
        /// Lists every controlled actor once, without checking whether its link has expired.
        /// </summary>
        public List<PersonalizedActor> GetSlaveList()
        {
            List<PersonalizedActor> result = new List<PersonalizedActor>();
            foreach (MasterSlaveKey key in _controllers.Keys)
            {
                if (!result.Contains((PersonalizedActor)key.SecondObject))
                {
                    result.Add((PersonalizedActor)key.SecondObject);
                }
            }
            return result;
        }

        /// <summary>
        /// Lists each master once, with no time filter; the hard cast throws if a key's first
        /// object is not a Character.
        /// </summary>
        public List<Character> GetMasterList()
        {
            List<Character> result = new List<Character>();
            foreach (MasterSlaveKey key in _controllers.Keys)
            {
                if (!result.Contains((Character)key.FirstObject))
                {
                    result.Add((Character)key.FirstObject);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the master of the first link found for the slave, or null when there is no link
        /// or the master is not a Character.
        /// </summary>
        public Character GetMaster(PersonalizedActor slave)
        {
            foreach (MasterSlaveKey key in _controllers.Keys)
            {
                if (key.SecondObject == slave)
                {
                    return key.FirstObject as Character;
                }
            }
            return null;
        }

        /// <summary>
        /// Compares against GetMaster, so a null master with an uncontrolled slave returns true.
        /// Expiry is not considered.
        /// </summary>
        public bool IsControlled(Character master, PersonalizedActor slave)
        {
            return GetMaster(slave) == master;
        }

        /// <summary>
        /// The slave's first link decides: true only if it has a duration condition that ends after
        /// time.
        /// </summary>
        public bool IsControlled(PersonalizedActor slave, GeneralTime time)
        {
            DurationCondition condition;
            foreach (KeyValuePair<MasterSlaveKey, ExistenceCondition> controller in _controllers)
            {
                if (controller.Key.SecondObject == slave)
                {
                    condition = GetDurationCondition(controller.Value);
                    if (condition == null || condition.EndHour <= (TimeBasePointer)time)
                    {
                        return false;
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Suppose a slave is held with power 5. If the same master calls again, its power and
        /// condition are replaced. Another master with power 5 or less fails, while one with power
        /// 8 takes over and the link keeps power 3.
        /// </summary>
        public SystemExecutionResult Control(Character master, PersonalizedActor slave, ExistenceCondition condition, int power)
        {
            foreach (KeyValuePair<MasterSlaveKey, ExistenceCondition> controller in _controllers)
            {
                if (controller.Key.SecondObject == slave)
                {
                    if (controller.Key.FirstObject == master)
                    {
                        // Each branch returns right after changing the dictionary, so the foreach
                        // never advances over a modified collection.
                        controller.Key.Power = power;
                        _controllers[controller.Key] = condition;
                        return SystemExecutionResult.Success;
                    }

                    if (power <= controller.Key.Power)
                    {
                        return SystemExecutionResult.DefaultFailure;
                    }

                    // The entry is removed before its key changes, since a key altered while
                    // stored may no longer be found for removal.
                    _controllers.Remove(controller.Key);
                    controller.Key.FirstObject = master;
                    controller.Key.Power = power - controller.Key.Power;
                    _controllers[controller.Key] = condition;
                    return SystemExecutionResult.Success;
                }
            }

            MasterSlaveKey newController = Repository.Game.RootDB.CreateAndSaveObject<MasterSlaveKey>();
            newController.FirstObject = master;
            newController.SecondObject = slave;
            newController.Power = power;

            _controllers[newController] = condition;

            return SystemExecutionResult.Success;
        }

        public void Update()
        {
            // Iterates over a copy of the keys so that entries can be removed during the loop.
            foreach (MasterSlaveKey key in new List<MasterSlaveKey>(_controllers.Keys))
            {
                ExistenceCondition condition = _controllers[key];
                if (condition.NeedCheck(Repository.Game.DateAndTimeSystem.CurrentTimer.CurrentTime)
                    && !condition.Check())
                {
                    _controllers.Remove(key);
                }
            }
        }
    }

    /// <summary>
    /// Master/slave pair whose Power records the strength of the current control; it is written
    /// after the base key data.
    /// </summary>
    public class MasterSlaveKey : TwoObjectKey
    {
        public int Power = 0;

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            PersistEntitySerializer.WriteInt32(Power, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            Power = PersistEntitySerializer.ReadInt32(stream);
        }
    }
}
