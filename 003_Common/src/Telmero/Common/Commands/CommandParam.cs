/*
 * A string-keyed bag of values carried by commands. The constants name the keys that callers use.
 * SetValue creates the dictionary on first use and overwrites existing keys, GetValue returns null
 * for an absent key, and the typed getters cast that result directly. Identity is a separate
 * string carried with the values.
 */
using System;
using System.Collections.Generic;

namespace Telmero.Common.Commands
{
    public class CommandParam : ICommandParam
    {
        public const string TextKey = "Text";
        public const string MusicKey = "Music";
        public const string MusicDurationKey = "MusicDuration";
        public const string MusicEndCallback = "MusicEndCallback";
        public const string PurchaseModeKey = "Mode";
        public const string PurchaseMerchantKey = "Merchant";
        public const string ArtificeItemKey = "Artifice";
        public const string GeneralTimeKey = "GeneralTime";
        public const string PurchaseSellItemsKey = "SellItems";
        public const string PurchaseBuyItemsKey = "BuyItems";
        public const string EnchantItemKey = "EnchantItem";
        public const string EnchantAbilitiesKey = "EnchantAbilities";
        public const string StoryKey = "Story";
        public const string StoryResultKey = "StoryResult";
        public const string StoryExitsKey = "StoryExits";
        public const string StorySelectedExitKey = "StorySelectedExit";
        public const string StorySacrificeKey = "StorySacrifice";
        public const string FirstCharacterKey = "FirstCharacter";
        public const string SecondCharacterKey = "SecondCharacter";
        public const string FirstCharacterSideKey = "FirstCharacterSide";
        public const string SecondCharacterSideKey = "SecondCharacterSide";
        public const string NeutralCharactersKey = "NeutralCharacters";
        public const string SelectedSideKey = "SelectedSide";
        public const string ConfirmSecondKey = "ConfirmSecond";
        public const string DuelCharacterKey = "DuelCharacter";
        public const string ShowWaitWindowKey = "ShowWaitWindow";
        public const string EndDuelKey = "EndDuel";
        public const string DuelKey = "Duel";
        public const string WinnerDuelKey = "WinnerDuel";
        public const string DuelGiftKey = "DuelGift";
        public const string FamilarNameKey = "FamilarName";
        public const string CliqueNameKey = "CliqueName";
        public const string ItemsListKey = "ItemsList";

        /// <summary>
        /// Null until the first SetValue; ContainValue and GetValue treat null as empty.
        /// </summary>
        private Dictionary<string, object> _values;

        public string Identity
        {
            get;
            set;
        }

        public bool ContainValue(string key)
        {
            return _values != null && _values.ContainsKey(key);
        }

        public void SetValue(string key, object value)
        {
            // Rejects an empty key as well as null, both with ArgumentNullException.
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key");
            }

            if (_values == null)
            {
                _values = new Dictionary<string, object>();
            }

            // Indexer assignment replaces an existing value, where Add would throw.
            _values[key] = value;
        }

        public object GetValue(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentNullException("key");
            }

            // An absent key and a key stored with null both return null.
            if (_values == null || !_values.ContainsKey(key))
            {
                return null;
            }

            return _values[key];
        }

        /// <summary>
        /// A missing key gives null here, since the string cast accepts null.
        /// </summary>
        public string GetStringValue(string key)
        {
            return (string)GetValue(key);
        }

        /// <summary>
        /// Unboxing needs a stored int: a missing key throws NullReferenceException, and a boxed
        /// long or any other type throws InvalidCastException.
        /// </summary>
        public int GetIntValue(string key)
        {
            return (int)GetValue(key);
        }

        /// <summary>
        /// Same unboxing rule: the stored value must be a boxed long, so a boxed int fails.
        /// </summary>
        public long GetLongValue(string key)
        {
            return (long)GetValue(key);
        }

        public byte[] GetByteArrayValue(string key)
        {
            return (byte[])GetValue(key);
        }

        /// <summary>
        /// A missing key throws here, as in the other value-type getters.
        /// </summary>
        public bool GetBoolValue(string key)
        {
            return (bool)GetValue(key);
        }
    }
}
