/*
 * Links one enchantment to one ability with a threshold value, persisting the threshold, the
 * enchantment and the ability after the base entity data. LoadFromStream reads them back in that
 * same order.
 */
using System;
using System.ComponentModel;

using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;

namespace ContentModel
{
	[SerializableAttribute]
	public class EnchantmentAbility : PersistEntity
	{
		private Enchantment			_enchantment;
		private Ability				_ability;
		private int					_threshold;

		public virtual Enchantment Enchantment
		{
			get { return _enchantment; }
			set { _enchantment = value;}
		}

		public virtual Ability Ability
		{
			get { return _ability; }
			set { _ability = value;}
		}

		public	virtual int Threshold
		{
			get { return _threshold; }
			set { _threshold = value;}
		}

		protected override string GetDisplayName()
		{
			// Requires Ability to be set; for threshold 5, the text is the ability's display name
			// followed by " (Threshold = 5)".
			return string.Format("{0} (Threshold = {1})", this.Ability.DisplayName, Threshold);
		}

		public override void SaveToStream(System.IO.Stream stream)
		{
			base.SaveToStream(stream);
			// The threshold is stored as a full 32-bit integer, unlike the 16-bit numbers in
			// Effect and Roll.
			PersistEntitySerializer.WriteInt32(_threshold, stream);
			PersistEntitySerializer.WritePersistEntity(_enchantment, stream);
			PersistEntitySerializer.WritePersistEntity(_ability, stream);
		}

		public override void LoadFromStream(System.IO.Stream stream)
		{
			base.LoadFromStream(stream);

			_threshold		= PersistEntitySerializer.ReadInt32(stream);
			_enchantment	= PersistEntitySerializer.ReadPersistEntity<Enchantment>(stream);
			_ability		= PersistEntitySerializer.ReadPersistEntity<Ability>(stream);
		}
	}
}
