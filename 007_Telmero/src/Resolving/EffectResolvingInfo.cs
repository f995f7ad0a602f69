/*
 * Persisted record of how one effect was resolved: its type, status, the three selection results
 * and two condition results. Meta information is not stored; after loading it is fetched again
 * from the effect type on first access.
 */
using System;
using System.IO;

using ContentModel;
using Storage;

namespace Telmero.Resolving
{
	[Serializable]
	public class EffectResolvingInfo : PersistEntity
	{
		
		private EffectType _effectType;
		/// <summary>
		/// Filled lazily by MetaInfo and not serialized, so a loaded record rebuilds it from
		/// _effectType.
		/// </summary>
		private EffectMetaInfo _metaInfo;
		
		private ResolveStatus _status;
		
		private SelectionItemResolveInfo _subject;
		private SelectionItemResolveInfo _object;
		private SelectionItemResolveInfo _target;
		
		private SelectionItemResolveInfo _subjectCondition;
		private SelectionItemResolveInfo _targetCondition;

		
		
		public EffectType EffectType
		{
			get { return _effectType; }
			set { _effectType = value; }
		}
		
		public EffectMetaInfo MetaInfo
		{			
			get
			{
				// If the setter assigns null, the next read fetches fresh meta info for the
				// current effect type.
				if (_metaInfo == null) _metaInfo = EffectMetaInfoProvider.GetEffectMetaInfo (_effectType);
				return _metaInfo;
			}
			set { _metaInfo = value; }
		}
		
		public ResolveStatus Status
		{
			get { return _status; }
			set { _status = value; }
		}
		
		public SelectionItemResolveInfo Subject
		{
			get { return _subject; }
			set { _subject = value; }
		}
		public SelectionItemResolveInfo Object
		{
			get { return _object; }
			set { _object = value; }
		}
		public SelectionItemResolveInfo Target
		{
			get { return _target; }
			set { _target = value; }
		}
		
		
		public SelectionItemResolveInfo SubjectCondition
		{
			get { return _subjectCondition; }
			set { _subjectCondition = value; }
		}
		
		public SelectionItemResolveInfo TargetCondition
		{
			get { return _targetCondition; }
			set { _targetCondition = value; }
		}
		
		
		
		
		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			// Effect type and status are each stored as one byte through a cast, so only values
			// that fit in a byte round-trip.
			PersistEntitySerializer.WriteByte((byte)_effectType, stream);
			PersistEntitySerializer.WriteByte((byte)_status, stream);
			
			// Selection results are written in the order subject, object, target, subject
			// condition, target condition, and LoadFromStream reads them back in that same order.
			PersistEntitySerializer.WritePersistEntity(_subject, stream);
			PersistEntitySerializer.WritePersistEntity(_object, stream);
			PersistEntitySerializer.WritePersistEntity(_target, stream);
			
			PersistEntitySerializer.WritePersistEntity(_subjectCondition, stream);
			PersistEntitySerializer.WritePersistEntity(_targetCondition, stream);
		}
		
		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_effectType = (EffectType) PersistEntitySerializer.ReadByte(stream);
			_status = (ResolveStatus) PersistEntitySerializer.ReadByte(stream);
			
			_subject = PersistEntitySerializer.ReadPersistEntity<SelectionItemResolveInfo>(stream);
			_object = PersistEntitySerializer.ReadPersistEntity<SelectionItemResolveInfo>(stream);
			_target = PersistEntitySerializer.ReadPersistEntity<SelectionItemResolveInfo>(stream);
			
			_subjectCondition = PersistEntitySerializer.ReadPersistEntity<SelectionItemResolveInfo>(stream);
			_targetCondition = PersistEntitySerializer.ReadPersistEntity<SelectionItemResolveInfo>(stream);
		}
	}
}
