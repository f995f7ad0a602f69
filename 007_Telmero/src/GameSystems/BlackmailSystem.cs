/*
 * Counts how often one character has blackmailed another, keyed by the ordered pair (who, about),
 * and persists the counts along with the system's base state. Reading and resetting build a new
 * key from the pair, so they match a stored entry only when TwoObjectKey equality treats keys with
 * the same characters as equal.
 */
using System;
using System.IO;
using System.Collections.Generic;
using ContentModel;
using Telmero.Storage;
using Telmero.Wrappers;

namespace Telmero.GameSystems
{
	[Serializable]
	public class BlackmailSystem : BaseSystem
	{
		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WriteDictionary<TwoObjectKey>(_blackmails, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			PersistEntitySerializer.ReadDictionary<TwoObjectKey>(_blackmails, stream);
		}

		#region Blackmail
		private Dictionary<TwoObjectKey, int> _blackmails = new Dictionary<TwoObjectKey, int>();
		public void InformBlackmail(Character who, Character about)
		{
			TwoObjectKey key = Repository.Game.RootDB.CreateAndSaveObject<TwoObjectKey>();
			key.FirstObject = who;
			key.SecondObject = about;

			// The first report for a pair stores 1, and each later report adds 1.
			if (_blackmails.ContainsKey(key))
			{
				_blackmails[key]++;
				return;
			}
			_blackmails[key] = 1;
		}

		public int GetBlackmailCount(Character who, Character about)
		{
			TwoObjectKey key = new TwoObjectKey(who, about);
			int blackmailCount;
			if (_blackmails.TryGetValue(key, out blackmailCount))
			{
				return blackmailCount;
			}
			return 0;
		}

		public void ResetBlackmail(Character who, Character about)
		{
			TwoObjectKey key = new TwoObjectKey(who, about);
			// Removing a pair also lowers the relationship between the two characters by one
			// level; a pair with no count changes nothing.
			if (_blackmails.ContainsKey(key))
			{
				_blackmails.Remove(key);
				Repository.Game.RelationshipSystem.ExpandRelationshipLevel(
					who,
					about,
					-1);
			}
		}

		public void Reset()
		{
			_blackmails.Clear();
		}
		#endregion
	}
}
