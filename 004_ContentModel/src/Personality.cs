using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// A student's character as the AI reads it: how confident and how erratic the student is,
	/// the chances to prosecute and to blackmail, the bonus that reinforces a repeated choice, and
	/// the effects the student prefers.
	/// </summary>
	[SerializableAttribute]
	public class Personality : PersistEntity
	{
		private IList<PersonalityPreference>	_preferences;
		private int								_confidence;
		private int								_erraticity;
		private int								_prosecutionChance;
		private int								_blackmailChance;
		private int								_reinforcementBonus;

		public virtual IList<PersonalityPreference> Preferences
		{
			get
			{
				if (_preferences == null)
				{
					_preferences = new List<PersonalityPreference>();
				}
				return _preferences;
			}
			set { _preferences = value; }
		}

		/// <summary>
		/// From 0 to 10.
		/// </summary>
		public virtual int Confidence
		{
			get { return _confidence; }
			set { _confidence = value; }
		}

		/// <summary>
		/// The chance, in percent, that the student picks an option at random.
		/// </summary>
		public virtual int Erraticity
		{
			get { return _erraticity; }
			set { _erraticity = value; }
		}

		public virtual int ProsecutionChance
		{
			get { return _prosecutionChance; }
			set { _prosecutionChance = value; }
		}

		public virtual int BlackmailChance
		{
			get { return _blackmailChance; }
			set { _blackmailChance = value; }
		}

		public virtual int ReinforcementBonus
		{
			get { return _reinforcementBonus; }
			set { _reinforcementBonus = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WritePersistEntityList<PersonalityPreference>(_preferences, stream);
			PersistEntitySerializer.WriteInt32(_confidence, stream);
			PersistEntitySerializer.WriteInt32(_erraticity, stream);
			PersistEntitySerializer.WriteInt32(_prosecutionChance, stream);
			PersistEntitySerializer.WriteInt32(_blackmailChance, stream);
			PersistEntitySerializer.WriteInt32(_reinforcementBonus, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_preferences = PersistEntitySerializer.ReadPersistEntityList<PersonalityPreference>(stream);
			_confidence = PersistEntitySerializer.ReadInt32(stream);
			_erraticity = PersistEntitySerializer.ReadInt32(stream);
			_prosecutionChance = PersistEntitySerializer.ReadInt32(stream);
			_blackmailChance = PersistEntitySerializer.ReadInt32(stream);
			_reinforcementBonus = PersistEntitySerializer.ReadInt32(stream);
		}
	}
}
