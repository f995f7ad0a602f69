using System;
using System.Collections.Generic;
using System.IO;
using ContentModel;

namespace Telmero.Wrappers
{
	/// <summary>
	/// Увеличивающий эффект
	/// </summary>
	[Serializable]
	public class IncreaseEffectEx : EffectEx, IPerksEffectsWrapper
	{
		/// <summary>
		/// Наборы временных эффектов для каждого перка
		/// </summary>
		private List<EffectEx> _perksEffects;

		#region public properties

		/// <summary>
		/// Эффекты перков
		/// </summary>
		public List<EffectEx> PerkEffects
		{
			get
			{
				// Created on first read, so the getter never returns null even if nothing was ever
				// assigned.
				if (_perksEffects == null)
				{
					_perksEffects = new List<EffectEx>();
				}
				return _perksEffects;
			}
			set
			{
				_perksEffects = value;
			}
		}

		#endregion


        /// <summary>
        /// Записываем в поток данные класса
        /// </summary>
        /// <param name="stream">Поток</param>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            // Writes the field directly, so the list may be null when the getter was never called.
            PersistEntitySerializer.WritePersistEntityList(_perksEffects, stream);
        }

        /// <summary>
        /// Читаем из потока данные класса
        /// </summary>
        /// <param name="stream">Поток</param>
        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            _perksEffects = PersistEntitySerializer.ReadPersistEntityList<EffectEx>(stream);
        }
	}
}
