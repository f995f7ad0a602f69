/*
 * Effect subtype whose constructor presets the type to Favor and that appends one relationship
 * flag after everything Effect writes.
 */
using System;

namespace ContentModel
{
	[SerializableAttribute]
	public class FavorEffect : Effect 
	{
		public FavorEffect()
		{
			EffectType = ContentModel.EffectType.Favor;
		}

		private bool	_useRelationship;

		public		virtual bool UseRelationship
		{
			get { return _useRelationship; }
			set { _useRelationship = value;}
		}

		public override void SaveToStream(System.IO.Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WriteBoolean(_useRelationship, stream);
		}

		public override void LoadFromStream(System.IO.Stream stream)
		{
			base.LoadFromStream(stream);

			// Read last, matching the spot where SaveToStream appends it after the base Effect
			// fields.
			_useRelationship = PersistEntitySerializer.ReadBoolean(stream);
		}
	}
}
