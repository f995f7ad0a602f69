using ContentModel;
using System.IO;

namespace Telmero.Reprimand
{
    /// <summary>
    /// Представляет класс, описывающий событие начала урока.
    /// </summary>
    [System.Serializable]
    public class HallSession : PersistEntity
    {
        private Instructor _instructor;

        /// <summary>
        /// Возвращает или задает учителя, начавшего урок.
        /// </summary>
        public Instructor Instructor
        {
            get { return _instructor; }
            set { _instructor = value; }
        }
        
        /// <summary>
        /// Освобождает ресурсы, используемые данным объектом.
        /// </summary>
        public override void Dispose()
        {
            // Only the reference is released; the instructor itself is not disposed here.
            _instructor = null;
        }

        /// <summary>
        /// Сохраняет данные о событии в байтовый поток.
        /// </summary>
        /// <param name="stream">Байтовый поток для записи.</param>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            // Must stay in step with LoadFromStream: base data first, then the instructor.
            PersistEntitySerializer.WritePersistEntity(_instructor, stream);
        }

        /// <summary>
        /// Загружает данные из потока.
        /// </summary>
        /// <param name="stream">Байтовый поток для чтения.</param>
        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            _instructor = PersistEntitySerializer.ReadPersistEntity<Instructor>(stream);
        }
    }
}
