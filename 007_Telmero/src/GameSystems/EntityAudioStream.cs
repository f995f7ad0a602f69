/*
 * Presents a persisted entity as an audio stream. It is named by Name when it is a NamedEntity and
 * by its Guid otherwise. Its content bytes are returned when it is Music or Sound.
 */
#region

using Telmero.Storage;
using ContentModel;

#endregion

namespace Telmero.GameSystems
{
    public class EntityAudioStream : AudioStream
    {
        private PersistEntity _mediaEntity;

        public EntityAudioStream(PersistEntity mediaEntity)
        {
            if (mediaEntity != null)
            {
                _mediaEntity = mediaEntity;
            }
        }

        #region Overrides of AudioStream

        /// <summary>
        /// Name
        /// </summary>
        public override string Name
        {
            get
            {
                if (_mediaEntity is NamedEntity)
                {
                    return ((NamedEntity) _mediaEntity).Name;
                }
                // An entity without a name falls back to the text form of its Guid.
                return _mediaEntity.Guid.ToString();
            }
        }

        #endregion

        /// <summary>
        /// Gets the bit stream.
        /// </summary>
        /// <returns></returns>
        public byte[] GetBitStream()
        {
            if (_mediaEntity is Music)
            {
                return ((Music) _mediaEntity).Content;
            }

            if (_mediaEntity is ContentModel.Sound)
            {
                return ((ContentModel.Sound) _mediaEntity).Content;
            }

            // Any other kind of entity gives null instead of bytes.
            return null;
        }
    }
}
