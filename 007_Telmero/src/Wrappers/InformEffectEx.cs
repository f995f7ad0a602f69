/*
 * Extends the effect wrapper with a blackmail flag. The flag is saved and loaded after the base
 * data, and both methods must keep that position.
 */
using System;
using System.IO;

using Storage;


namespace Telmero.Wrappers
{
    [Serializable]
    public class InformEffectEx : EffectEx
    {
        private bool _isBlackmail;

        public bool IsBlackmail { get { return _isBlackmail; } set { _isBlackmail = value; } }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            ContentModel.PersistEntitySerializer.WriteBoolean(_isBlackmail, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);   
            _isBlackmail = ContentModel.PersistEntitySerializer.ReadBoolean(stream);
        }
    }
}
