/*
 * Holds a saved game's descriptive data: name, description, location, an id sequence, the official
 * content GUID string, mod GUIDs, mod info and a last-write time. There are two persistence forms,
 * an object array for binary serialization and a stream format. Both carry only the id sequence,
 * name, description, official content GUID and mod GUID list, in that order. Clone copies the data
 * into a new instance, and AreEquals compares content identity rather than names.
 */
using System;
using System.Collections.Generic;
using System.IO;

using ContentModel;

namespace RepositoryCache
{
	public class GameInfo
	{
		private String _name;
		private String _description;
		private String _location;
		private Int64 _idSequence;

		private String _officialContentGuid = String.Empty;
		private List<Guid> _modGuids = new List<Guid>();
		private GameModsInfo _modsInfo = new GameModsInfo();

		/// <summary>
		/// Initialised from DateTime.Now, which is local time, and neither persistence path saves
		/// it.
		/// </summary>
		private DateTime _lastWriteDateUtc = DateTime.Now;

		public GameModsInfo ModsInfo
		{
			get { return _modsInfo; }
			set { _modsInfo = value; }
		}

		public Int64 IdSequence
		{
			get { return _idSequence; }
			set { _idSequence = value; }
		}

		public String Name
		{
			get { return _name; }
			set	{ _name = value; }
		}
		public String Description
		{
			get { return _description; }
			set { _description = value; }
		}
		public String Location
		{
			get { return _location; }
			set { _location = value; }
		}
		public String OfficialContentGuid
		{
			get{ return _officialContentGuid; }
			set{ _officialContentGuid = value; }
		}
		/// <summary>
		/// There is no setter, but the live list is exposed, so callers change mods by editing it
		/// in place.
		/// </summary>
		public List<Guid> ModGuids
		{
			get
			{
				return _modGuids;
			}
		}

		public DateTime LastWriteDateUtc
		{
			get { return _lastWriteDateUtc; }
			set { _lastWriteDateUtc = value; }
		}

		// Это для binary serialization
		public Object[] GetSerializationData()
		{
			// The array order is the contract with LoadSerializationData, and the mod GUIDs travel
			// as a copied Guid array.
			return new Object[]{ _idSequence, _name, _description, _officialContentGuid, _modGuids.ToArray()};
		}
		public void LoadSerializationData(Object[] data)
		{
			_idSequence = (Int64)data[0];
			_name = (String)data[1];
			_description = (String)data[2];
			_officialContentGuid = (String)data[3];
			// Clears and refills the existing list, keeping the same list instance.
			_modGuids.Clear();
			_modGuids.AddRange((Guid[])data[4]);
		}

		#region ISaveLoadPersist members

		public void SaveToStream(Stream stream)
		{
			PersistEntitySerializer.WriteInt64(_idSequence, stream);
			PersistEntitySerializer.WriteString(_name, stream);
			PersistEntitySerializer.WriteString(_description, stream);
			PersistEntitySerializer.WriteString(_officialContentGuid, stream);
			PersistEntitySerializer.WriteGuidList(_modGuids, stream);
		}

		public void LoadFromStream(Stream stream)
		{
			_idSequence = PersistEntitySerializer.ReadInt64(stream);
			_name = PersistEntitySerializer.ReadString(stream);
			_description = PersistEntitySerializer.ReadString(stream);
			_officialContentGuid = PersistEntitySerializer.ReadString(stream);
			// Replaces the list with the one read, unlike LoadSerializationData, which refills the
			// existing list.
			_modGuids = PersistEntitySerializer.ReadGuidList(stream);
		}
		
		#endregion

		public GameInfo Clone()
		{
			GameInfo gameInfo = new GameInfo();
			gameInfo.IdSequence = IdSequence;
			gameInfo.Name = Name;
			gameInfo.Description = Description;
			gameInfo.OfficialContentGuid = OfficialContentGuid;
			// GUID values go into the clone's own list, so later edits to either list do not
			// affect the other.
			gameInfo.ModGuids.AddRange(ModGuids);
			gameInfo.LastWriteDateUtc = LastWriteDateUtc;
			// Mods are copied only when there are some; otherwise the clone keeps its own fresh,
			// empty GameModsInfo.
			if(_modsInfo != null && _modsInfo.Mods.Count > 0)
			{
				gameInfo.ModsInfo = new GameModsInfo();
				gameInfo.ModsInfo.Mods.AddRange(_modsInfo.Mods);
			}
			return gameInfo;
		}

		public Boolean AreEquals(GameInfo gameInfo)
		{
			// Mod GUIDs must match in the same order, so the same mods listed in a different order
			// count as different.
			if(_officialContentGuid != gameInfo._officialContentGuid || _modGuids.Count != gameInfo._modGuids.Count)
			{
				return false;
			}
			for(int i=0; i<_modGuids.Count; i++)
			{
				if(_modGuids[i] != gameInfo._modGuids[i])
				{
					return false;
				}
			}
			// A null ModsInfo on either side skips the mods comparison and counts as equal.
			return _modsInfo == null || gameInfo.ModsInfo == null || _modsInfo.AreEquals(gameInfo.ModsInfo);
		}
	}
}
