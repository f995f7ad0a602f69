using System;

namespace ContentModel
{
	/// <summary>
	/// Content-side condition of an effect: optional selections for the subject and the target,
	/// each resolved only when set.
	/// </summary>
	[SerializableAttribute]
	public class EffectCondition : PersistEntity
	{
		private SelectionItem	_subject;
		private SelectionItem	_target;

		public	virtual SelectionItem Subject
		{
			get { return _subject; }
			set { _subject = value;}
		}

		public	virtual SelectionItem Target
		{
			get { return _target; }
			set { _target = value;}
		}

		public override void SaveToStream(System.IO.Stream stream)
		{
			base.SaveToStream(stream);

			PersistEntitySerializer.WritePersistEntity(_subject, stream);
			PersistEntitySerializer.WritePersistEntity(_target, stream);
		}

		public override void LoadFromStream(System.IO.Stream stream)
		{
			base.LoadFromStream(stream);

			_subject		= PersistEntitySerializer.ReadPersistEntity<SelectionItem>(stream);
			_target			= PersistEntitySerializer.ReadPersistEntity<SelectionItem>(stream);
		}
	}
}
