/*
 * Tracks the opponents a character has been paired with for duels, each with a vendetta status,
 * and persists them together with that character. SetOpponent registers an opponent,
 * SetVendettaStatus updates only registered ones, and DropOpponent removes them. The status map
 * drives the queries: opponents marked Looser, together with their cliques, are filtered out of
 * candidate lists, and opponents marked Winner are reported by GetWinners and CheckWinner.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ContentModel;
using Telmero.Storage;
using Common.Logger;

namespace Telmero.GameSystems
{
    internal class Rival : PersistEntity
    {
        /// <summary>
        /// Keys are opponents; being present in the map is what makes a character an opponent,
        /// whatever its status value.
        /// </summary>
        private Dictionary<Character, RivalVendettaStatus> _duelsStatus = new Dictionary<Character, RivalVendettaStatus>();
        public Character Character { get; private set; }

        /// <summary>
        /// The root database creates and saves the object first, and Character is then assigned on
        /// the returned instance.
        /// </summary>
        public static Rival Create(Character character)
        {
            var rival = Repository.Game.RootDB.CreateAndSaveObject<Rival>();
            rival.Character = character;
            return rival;
        }

        #region PersistEntityOverride

        /// <summary>
        /// The layout is base data, then the opponent count, then each opponent followed by its
        /// status as one byte, then Character; LoadFromStream must read in exactly this order.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            PersistEntitySerializer.WriteInt32(_duelsStatus.Count, stream);
            foreach (var keypair in _duelsStatus)
            {
                PersistEntitySerializer.WritePersistEntity(keypair.Key, stream);
                PersistEntitySerializer.WriteByte((byte)keypair.Value, stream);
            }
            PersistEntitySerializer.WritePersistEntity(Character, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);

            // Cleared first so that a reload replaces the in-memory entries instead of merging
            // with them.
            _duelsStatus.Clear();
            var statusCount = PersistEntitySerializer.ReadInt32(stream);
            for (int i = 0; i < statusCount; i++)
            {
                var character = PersistEntitySerializer.ReadPersistEntity<Character>(stream);
                var status    = (RivalVendettaStatus)PersistEntitySerializer.ReadByte(stream);
                _duelsStatus[character] = status;
            }
            Character = PersistEntitySerializer.ReadPersistEntity<Character>(stream);
        }

        #endregion

        #region Rival<-->Rival

        public RivalVendettaStatus GetVendettaStatus(Character character)
        {
            if (!_duelsStatus.ContainsKey(character))
                return RivalVendettaStatus.None;
            return _duelsStatus[character];
        }

        /// <summary>
        /// An unregistered character is ignored without error, so SetOpponent must come first for
        /// the status to be kept.
        /// </summary>
        public void SetVendettaStatus(Character character, RivalVendettaStatus status)
        {
            if (_duelsStatus.ContainsKey(character))
                _duelsStatus[character] = status;
        }

        #endregion

        //tells the rival who he is to have a duel with.
        public void SetOpponent(Character rival)
        {
            // An existing entry keeps its status, so calling this again does not reset a Winner or
            // Looser result to None.
            if (!_duelsStatus.ContainsKey(rival))
                _duelsStatus[rival] = RivalVendettaStatus.None;
        }

        public void DropOpponent(Character character)
        {
            if (_duelsStatus.ContainsKey(character))
                _duelsStatus.Remove(character);
        }

        //Used to determine list of Characters that we can have a duel against.
        //the list we get back represents the list of available opponents.
        public List<Character> ExtractUntouchableCharacters(List<Character> characterList)
        {
            // Keeps the characters that are not in the untouchable set, in input order, and keeps
            // duplicates. Example: if opponent A is a Looser and B is in A's clique, the input [A,
            // B, C] gives [C].
            var untouchableCharList = new List<Character>();
            var checkList = GetUntouchableCharacters();
            foreach (Character ch in characterList)
            {
                if (!checkList.ContainsKey(ch))
                    untouchableCharList.Add(ch);
            }
            return untouchableCharList;
        }

        public List<Character> GetWinners()
        {
            var allCharacters = new List<Character>();
            // The order follows the dictionary's enumeration, not any ranking.
            foreach (var keyPair in _duelsStatus.Where(p => p.Value == RivalVendettaStatus.Winner))
            {
                allCharacters.Add(keyPair.Key);
            }
            return allCharacters;
        }

        /// <summary>
        /// The untouchable set is every opponent marked Looser plus every member of that opponent's
        /// clique; the dictionary is used only as a set, and its values are always 0.
        /// </summary>
        private Dictionary<Character, long> GetUntouchableCharacters()
        {
            var characters = new Dictionary<Character, long>();
            foreach (var ch in _duelsStatus.Keys)
            {
                if (_duelsStatus[ch] == RivalVendettaStatus.Looser)
                {
                    //add if is'nt already there.
                    if (!characters.ContainsKey(ch))
                        characters[ch] = 0;

                    // Each Looser opponent's Clique is dereferenced here, so it must not be null.
                    foreach (var c in ch.Clique.Characters)
                    {
                        if (!characters.ContainsKey(c))
                            characters[c] = 0;
                    }
                }
            }
            return characters;
        }

        /// <summary>
        /// When the argument is recorded as a Winner, this returns this rival's own Character, not
        /// the argument; otherwise it returns null.
        /// </summary>
        public Character CheckWinner(Character character)
        {
            foreach (var ch in _duelsStatus)
            {
                if (ch.Key != null && ch.Key == character && ch.Value == RivalVendettaStatus.Winner)
                    return Character;
            }
            return null;
        }
    }
}
