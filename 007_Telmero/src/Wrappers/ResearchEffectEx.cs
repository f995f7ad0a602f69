/*
 * Effect record for research, holding the points needed, whether a level was gained, and the perk
 * effects it carries. After the base effect data it writes the points, the flag and the perk list,
 * and loading reads them in that order.
 */
namespace Telmero.Wrappers {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using ContentModel;

	[Serializable]
	public class ResearchEffectEx : EffectEx, IPerksEffectsWrapper {
		private List<EffectEx> _perksEffects;

		private int _necessaryPoints;
		public int NecessaryPoints {
			get { return _necessaryPoints; }
			set { _necessaryPoints = value; }
		}

		private bool _isGainedLevel;
		public bool IsGainedLevel {
			get { return _isGainedLevel; }
			set { _isGainedLevel = value; }
		}

		/// <summary>
		/// Creates an empty list on first read, so callers never get null from this getter.
		/// </summary>
		public List<EffectEx> PerkEffects {
			get {
				if( _perksEffects == null )
					_perksEffects = new List<EffectEx>();
				return _perksEffects;
			}
			set {
				_perksEffects = value;
			}
		}

		public override void SaveToStream( Stream stream ) {
			base.SaveToStream( stream );

			PersistEntitySerializer.WriteInt32( _necessaryPoints, stream );
			PersistEntitySerializer.WriteBoolean( _isGainedLevel, stream );

			// Writes the backing field directly, so the getter's empty list is not created here.
			PersistEntitySerializer.WritePersistEntityList( _perksEffects, stream );
		}

		public override void LoadFromStream( Stream stream ) {
			base.LoadFromStream( stream );

			_necessaryPoints = PersistEntitySerializer.ReadInt32( stream );
			_isGainedLevel = PersistEntitySerializer.ReadBoolean( stream );

			// Replaces the list with the one read from the stream.
			_perksEffects = PersistEntitySerializer.ReadPersistEntityList<EffectEx>( stream );
		}
	}
}
