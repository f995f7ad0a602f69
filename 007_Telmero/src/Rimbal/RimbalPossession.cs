using System;
using System.IO;
using ContentModel;

namespace Telmero.Rimbal
{
	/// <summary>
	/// Обладатель розыгрыша
	/// </summary>
	[Serializable]
    public class RimbalPossession : PersistEntity
	{
		/// <summary>
		/// Тип обладателя розыгрыша
		/// </summary>
        public RimbalPossessionType PossessionType;

		/// <summary>
		/// Команда.
		/// </summary>
        public RimbalTeam Team;

        /// <summary>
        /// Записываем в поток данные класса
        /// </summary>
        /// <param name="stream">Поток</param>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            // The possession type is stored as a single byte, so the enum values must fit in
            // 0..255 to round-trip.
            PersistEntitySerializer.WriteByte((byte)PossessionType, stream);
            PersistEntitySerializer.WritePersistEntity(Team, stream);
        }

        /// <summary>
        /// Читаем из потока данные класса
        /// </summary>
        /// <param name="stream">Поток</param>
        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            // Reads the fields in the order they were written: base data, then the type byte, then
            // the team.
            PossessionType = (RimbalPossessionType)PersistEntitySerializer.ReadByte(stream);
            Team = PersistEntitySerializer.ReadPersistEntity<RimbalTeam>(stream);
        }
	}
}
