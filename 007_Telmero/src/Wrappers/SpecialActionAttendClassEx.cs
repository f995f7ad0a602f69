/*
 * Wraps the special action of attending a scheduled class, giving it a fixed description and
 * holding lists of perk effects. SetPerksEffects stores a copy of the given list for each class
 * and replaces any earlier entry for that class. Only this per-class dictionary is written and
 * read by the stream methods, after the base data. PerkEffects is a separate list, created empty
 * on first read, and is not saved.
 */
using System;
using System.Collections.Generic;
using Telmero.GameSystems;
using Telmero.Storage;
using ContentModel;

#region Namespace Telmero.Wrappers

namespace Telmero.Wrappers
{
    [Serializable]
    public class SpecialActionAttendClassEx : SpecialActionBaseEx, IPerksEffectsWrapper
    {
		private readonly Dictionary<Clazz, List<EffectEx>> _clazzPerksEffects = new Dictionary<Clazz, List<EffectEx>>();

        #region Public Properties

        public override string Description
        {
            get
            {
				return "This Action allows you to attend a scheduled Class. As a Student at the Telmero, attending class is very important. Not only will you learn things from day to do, but you'll avoid Detention, too. You can skip class from time to time, but it's better not to be absent too much!";
            }
        }

		public Dictionary<Clazz, List<EffectEx>> ClazzPerksEffects
		{
			get{ return _clazzPerksEffects; }
		}

		public void SetPerksEffects(Clazz clazz, List<EffectEx> perksEffects)
		{
			_clazzPerksEffects[clazz] = new List<EffectEx>(perksEffects);
		}

		private List<EffectEx> _perkEffects;
		public List<EffectEx> PerkEffects
		{
			get
			{
				if(_perkEffects == null)
				{
					_perkEffects = new List<EffectEx>();
				}
				return _perkEffects;
			}
			set{ _perkEffects = value; }
		}

		public override void SaveToStream(System.IO.Stream stream)
		{
			base.SaveToStream (stream);
			
			// Save the effects for each class
			PersistEntitySerializer.WriteDictionaryList(_clazzPerksEffects,stream);
		}

		public override void LoadFromStream(System.IO.Stream stream)
		{
			base.LoadFromStream(stream);
			// Reads into the existing dictionary, since the field is readonly and cannot be
			// reassigned.
			PersistEntitySerializer.ReadDictionaryList(_clazzPerksEffects, stream);
		}

        #endregion
    }
}

#endregion
