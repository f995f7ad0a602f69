/*
 * Extends a special action with an Emotion and a list of emotion effects; only the emotion is
 * written to and read from the stream, after the base data.
 */
using System.Collections.Generic;
using System.IO;
using ContentModel;

namespace Telmero.Wrappers
{
    public class SpecialEmotionActionEx: SpecialActionBaseEx
    {
        private Emotion _emotion;
        private List<EffectEx> _emotionEffects;

        public Emotion Emotion
        {
            get
            {
                return _emotion;
            }
            set
            {
                _emotion = value;
            }
        }

        /// <summary>
        /// The getter creates an empty list on first access or after null was assigned, so it never
        /// returns null.
        /// </summary>
        public List<EffectEx> EmotionEffects
        {
            get {
                if (_emotionEffects == null)
                {
                    _emotionEffects = new List<EffectEx>();
                }
                return _emotionEffects;
            }
            set
            {
                _emotionEffects = value;
            }
        }

        /// <summary>
        /// Reads in the order SaveToStream writes: base data first, then the emotion.
        /// EmotionEffects is not read from the stream.
        /// </summary>
        public override void LoadFromStream(System.IO.Stream stream)
        {
            base.LoadFromStream(stream);
            _emotion = ContentModel.PersistEntitySerializer.ReadPersistEntity<Emotion>(stream);
        }

        public override void SaveToStream(System.IO.Stream stream)
        {
            base.SaveToStream(stream);
            ContentModel.PersistEntitySerializer.WritePersistEntity(_emotion, stream);
        }
    }
}
