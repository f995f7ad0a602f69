using System;
using System.Collections.Generic;
using System.IO;

namespace ContentModel
{
	/// <summary>
	/// Emotional state a character can enter: it starts when its prerequisite holds, ends when
	/// its exit prerequisite holds, and applies its effects meanwhile.
	/// </summary>
	[SerializableAttribute]
	public class Emotion : NamedEntity
	{
		private string								_description;
		private Prerequisite						_prerequisite;
		private Prerequisite						_exit;
		private IList<Effect>						_effects;

		public virtual string Description
		{
			get
			{
				if (PersistentRepository.UseStringCache)
					return GetFileText("Description");
				else
					return _description;
			}
			set { _description = value; }
		}

		public virtual Prerequisite Prerequisite
		{
			get { return _prerequisite; }
			set { _prerequisite = value; }
		}

		public virtual Prerequisite Exit
		{
			get { return _exit; }
			set { _exit = value; }
		}

		public virtual IList<Effect> Effects
		{
			get
			{
				if (_effects == null)
				{
					_effects = new List<Effect>();
				}
				return _effects;
			}
			set { _effects = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			if (!PersistentRepository.UseStringCache)
				PersistEntitySerializer.WriteString(_description, stream);
			PersistEntitySerializer.WritePersistEntity(_prerequisite, stream);
			PersistEntitySerializer.WritePersistEntity(_exit, stream);
			PersistEntitySerializer.WritePersistEntityList<Effect>(_effects, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			if (!PersistentRepository.UseStringCache)
				_description = PersistEntitySerializer.ReadString(stream);
			_prerequisite = PersistEntitySerializer.ReadPersistEntity<Prerequisite>(stream);
			_exit = PersistEntitySerializer.ReadPersistEntity<Prerequisite>(stream);
			_effects = PersistEntitySerializer.ReadPersistEntityList<Effect>(stream);
		}

		/// <summary>
		/// With the cache on, long texts are saved to the cache here instead of into the stream.
		/// </summary>
		public override void Serialize(Stream stream)
		{
			base.Serialize(stream);

			if (PersistentRepository.UseStringCache)
			{
				SaveFileText(ref _description, "Description");
			}
		}
	}
}
