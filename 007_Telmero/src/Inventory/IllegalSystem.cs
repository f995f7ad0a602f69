/*
 * On each Update, checks every Character in RootDB. When the concealability of a character's
 * inventory exceeds its limit, a chance roll may trigger a consequence. The consequence is either
 * another random character being told through the blackmail system, or a conduct reprimand with
 * player feedback.
 */
using System;
using System.Collections.Generic;
using Telmero.Effects;
using Telmero.Feedback;
using Telmero.Storage;
using ContentModel;
using Storage;

namespace Telmero.Inventory
{
    [Serializable()]
    public class IllegalSystem : GameSystems.BaseSystem
    {
        public void Update()
        {
            foreach (ContentModel.Character character in Storage.Repository.Game.RootDB.GetList(typeof(ContentModel.Character)))
            {
                ConfiscateByConcealability(character);
            }
        }

        private void ConfiscateByConcealability(Character character)
        {
            Inventory inventory = Storage.Repository.Game.InventorySystem.GetInventory(character);
            int concealability = inventory.GetConcealability();
            int concealabilityLimit = inventory.ConcealabilityLimit;
            if (concealability > concealabilityLimit)
            {
                // Ten percentage points per unit over the limit; for example concealability 13
                // against limit 10 gives 30. At ten or more units over, the chance reaches 100 and
                // the roll is skipped.
                int chance = (concealability - concealabilityLimit)*10;
                if (chance >= 100 || ChanceGenerator.ChanceMoreOrEqualRealized(chance))
                {
                    ConfiscateItems(character);
                }
            }
        }

        private void ConfiscateItems(Character character)
        {
            // A roll against 75 decides between informing a random other character for blackmail
            // and issuing a reprimand.
            if (ChanceGenerator.ChanceLessOrEqualRealized(75))
            {
                Character characterInformed = GetRandomCharacterExcludeThis(character);
                Storage.Repository.Game.InformationSystem.BlackmailSystem.InformBlackmail(characterInformed, character);
            }
            else
            {
                // Feedback goes to the second section only for the player, and only when
                // ReprimandConduct returns true.
                if (Storage.Repository.Game.ReprimandSystem.ReprimandConduct(character, null, 1))
                {
                    if (character is Player)
                    {
                        FeedbackRecord record = FeedbackRecordFactory.GetReprimandFeedbackRecord(ReprimandFeedbackType.BrinningTooManyThings);
                        Storage.Repository.Game.FeedbackSystem.SetSystemFeedbackToSecondSection(record);
                    }
                }
            }
        }

        private Character GetRandomCharacterExcludeThis(Character character)
        {
            // Collects every Character except this one and picks one at random from that list.
            List<Character> characters = Storage.Repository.Game.RootDB.GetList<Character>(
                delegate(PersistEntity entity)
                {
                    return entity != character;
                }
                ) as List<Character>;

            Character characterInformed = (Character)RootDB.GetRandomObject(characters);
            return characterInformed;
        }
    }
}
