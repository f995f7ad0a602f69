/*
 * An effect record that carries the outcome of a Rimbal contest: the result, the rival college,
 * both scores and whether the player declined. These are written after the base effect data in a
 * fixed order, and LoadFromStream reads them back in that same order.
 */
using ContentModel;
using Telmero.Rimbal;
using System;
using System.IO;

namespace Telmero.Wrappers
{
    [Serializable]
    public class RimbalEffectEx : EffectEx
    {
        public RimbalEffectEx()
        {
        }

        private RimbalResult _rimbalResult;
        public RimbalResult RimbalResult { get { return _rimbalResult; } set { _rimbalResult = value; } }

        private College _rivalCollege;
        public College RivalCollege { get { return _rivalCollege; } set { _rivalCollege = value; } }

        private int _playerScore;
        public int PlayerScore { get { return _playerScore; } set { _playerScore = value; } }

        private int _aiScore;
        public int AiScore { get { return _aiScore; } set { _aiScore = value; } }

		/// <summary>
		/// Starts as true, so a new effect counts as declined until the flag is set to false.
		/// </summary>
		private bool _isPlayerDeclined = true;
		public bool IsPlayerDeclined { get { return _isPlayerDeclined; }  set { _isPlayerDeclined = value; } }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            // The result is stored as a single byte and cast back on load, so only enum values
            // from 0 to 255 come back unchanged.
            ContentModel.PersistEntitySerializer.WriteByte((byte)_rimbalResult, stream);
            // The college is written with WritePersistEntity and read back as
            // ContentModel.College.
            ContentModel.PersistEntitySerializer.WritePersistEntity(_rivalCollege, stream);
            ContentModel.PersistEntitySerializer.WriteInt32(_playerScore, stream);
            ContentModel.PersistEntitySerializer.WriteInt32(_aiScore, stream);
            ContentModel.PersistEntitySerializer.WriteBoolean(_isPlayerDeclined, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);

            _rimbalResult = (RimbalResult)ContentModel.PersistEntitySerializer.ReadByte(stream);
            _rivalCollege = ContentModel.PersistEntitySerializer.ReadPersistEntity<ContentModel.College>(stream);
            _playerScore = ContentModel.PersistEntitySerializer.ReadInt32(stream);
            _aiScore = ContentModel.PersistEntitySerializer.ReadInt32(stream);
            _isPlayerDeclined = ContentModel.PersistEntitySerializer.ReadBoolean(stream);
        }
    }
}
