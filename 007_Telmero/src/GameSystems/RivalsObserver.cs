/*
 * Keeps a list of Rival records, one per character, and updates both sides of every rivalry
 * together. SetRivals creates records as needed and links each character to the other.
 * RemoveRivals and SetStatus change only records that already exist; SetStatus gives the opponent
 * the mirrored status. The list is saved and loaded as a list of persisted entities. Winner
 * lookups combine the character's own record with the other records that report the character
 * through CheckWinner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Telmero.DateAndTime;
using Telmero.Storage;
using ContentModel;

namespace Telmero.GameSystems
{
    [Serializable]
    public class RivalsObserver : PersistEntity
    {
        /// <summary>
        /// Created through the game database, so the new observer is saved there as well.
        /// </summary>
        public static RivalsObserver Create()
        {
            return Repository.Game.RootDB.CreateAndSaveObject<RivalsObserver>();
        }

        /// <summary>
        /// SetRivals looks for an existing record before adding one, so it never adds a second
        /// record for a character it already tracks.
        /// </summary>
        private List<Rival> _rivals = new List<Rival>();

        /// <summary>
        /// Because both sides are created if missing and each gets the other as opponent,
        /// SetRivals(a, b) and SetRivals(b, a) produce the same links.
        /// </summary>
        public void SetRivals(Character character, Character rival)
        {
            var characterRival = _rivals.Where(p => p.Character == character).FirstOrDefault();

            if (characterRival == null)
            {
                characterRival = Rival.Create(character);
                _rivals.Add(characterRival);
            }

            characterRival.SetOpponent(rival);

            var rivalCharacter = _rivals.Where(p => p.Character == rival).FirstOrDefault();

            if (rivalCharacter == null)
            {
                rivalCharacter = Rival.Create(rival);
                _rivals.Add(rivalCharacter);
            }

            rivalCharacter.SetOpponent(character);
        }

        /// <summary>
        /// Creates no records. A side without a record is skipped, and the records stay in the list
        /// even when they have no opponents left.
        /// </summary>
        public void RemoveRivals(Character character, Character rival)
        {
            var characterRival = _rivals.Where(p => p.Character == character).FirstOrDefault();

            if (characterRival != null)
                characterRival.DropOpponent(rival);

            var rivalCharacter = _rivals.Where(p => p.Character == rival).FirstOrDefault();

            if (rivalCharacter != null)
                rivalCharacter.DropOpponent(character);
        }

        public List<Character> ExtractUntouchableCharacters(Character character, List<Character> characterList)
        {
            var characterRival = _rivals.Where(p => p.Character == character).FirstOrDefault();

            // A character with no record gets back the same list instance it passed in,
            // unfiltered.
            if (characterRival == null)
                return characterList;

            return characterRival.ExtractUntouchableCharacters(characterList);
        }


        /// <summary>
        /// The opponent gets the mirrored status: Winner maps to Looser and Looser to Winner;
        /// Process and None stay as they are.
        /// </summary>
        public void SetStatus(Character character, Character rival, RivalVendettaStatus status)
        {
            // If either side has no record, that side is skipped and no record is created for it.
            var characterRival = _rivals.Where(p => p.Character == character).FirstOrDefault();

            if (characterRival != null)
                characterRival.SetVendettaStatus(rival, status);

            var rivalCharacter = _rivals.Where(p => p.Character == rival).FirstOrDefault();

            if (rivalCharacter != null)
                rivalCharacter.SetVendettaStatus(character, status == RivalVendettaStatus.Winner ? RivalVendettaStatus.Looser : status == RivalVendettaStatus.Looser ? RivalVendettaStatus.Winner : status);
        }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            PersistEntitySerializer.WritePersistEntityList<Rival>(_rivals, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);

            _rivals = PersistEntitySerializer.ReadPersistEntityList<Rival>(stream);
        }

        /// <summary>
        /// Every call with a null character returns this same shared instance.
        /// </summary>
        public static List<Character> Empty = new List<Character>();
        public List<Character> GetWinners(Character character)
        {
            if (character == null)
                return Empty;

            return GetWinners(_rivals, character);
        }

        /// <summary>
        /// The character's own record adds all its winners as they are. Every other record is asked
        /// through CheckWinner, and a non-null answer is added only if it is not already in the
        /// result.
        /// </summary>
        private List<Character> GetWinners(List<Rival> rivals, Character character)
        {
            var charList = new List<Character>();
            foreach (var rival in _rivals)
            {
                if (rival.Character == character)
                {
                    charList.AddRange(rival.GetWinners());
                }
                else
                {
                    var res = rival.CheckWinner(character);
                    if (res != null && !charList.Contains(res))
                    {
                        charList.Add(res);
                    }
                }
            }

            return charList;
        }
    }
}
