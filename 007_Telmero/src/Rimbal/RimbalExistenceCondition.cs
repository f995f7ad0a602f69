using System;
using Telmero.Statistic;
using System.IO;
using ContentModel;
using Telmero.Storage;

namespace Telmero.Rimbal
{
	/// <summary>
	/// Условие существования, связанное с игрой в Римбаль
	/// </summary>
	[Serializable]
	public class RimbalExistenceCondition : ExistenceCondition
	{
        #region private fields

		/// <summary>
		/// The game this condition is bound to; it is saved and restored as a persistent entity
		/// reference.
		/// </summary>
		private RimbalGame _game = null;

        #endregion

        #region public methods

        /// <summary>
        /// Создаем условие
        /// </summary>
        /// <param name="game"></param>
        /// <returns></returns>
        public static RimbalExistenceCondition Create(RimbalGame game)
        {
            RimbalExistenceCondition result = Repository.Game.RootDB.CreateAndSaveObject<RimbalExistenceCondition>();
            result._game = game;
            return result;
        }



        /// <summary>
        /// Проверка на прекращение существования
        /// </summary>
        /// <returns></returns>
        public override bool Check()
        {
            // The condition holds only while the game is still being played and its spells are
            // valid; once either fails, the owning dictionary removes it.
            return Repository.Game.RimbalSystem.IsGamePlay(_game) && _game.IsValidSpells();
        }



        /// <summary>
        /// Записываем в поток данные класса
        /// </summary>
        /// <param name="stream">Поток</param>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            // Written after the base data, so LoadFromStream must read the base part first, then
            // the game, in the same order.
            PersistEntitySerializer.WritePersistEntity(_game, stream);
		}

        /// <summary>
        /// Читаем из потока данные класса
        /// </summary>
        /// <param name="stream">Поток</param>
        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            _game = PersistEntitySerializer.ReadPersistEntity<RimbalGame>(stream);
        }

        #endregion

    }
}
