/*
 * Holds when the character set in Character currently has the emotion set in EmotionState, asking
 * the game's emotion system on each Check. It reports itself initialized and due for checking at
 * every hour, so it needs no Initialize call and ignores the start date.
 */
using System;
using System.IO;
using Telmero.Storage;
using ContentModel;

namespace Telmero.Statistic
{
	/// <summary>
	/// Условие расчитаное на определенный эмоциональный статус.
	/// </summary>
	[Serializable]
	public class EmotionalStateCondition : ExistenceCondition
	{

		private ContentModel.Character _character;
		
		private ContentModel.Emotion _emotionState;

		public EmotionalStateCondition() { }

		public override bool Initialized
		{
			get { return true; }
		}

		/// <summary>
		/// Целевой персонаж.
		/// </summary>
		public ContentModel.Character Character
		{
			get { return _character; }
			set { _character = value; }
		}


		/// <summary>
		/// Эмоциональное состояние которое требуется проверить.
		/// </summary>
		public ContentModel.Emotion EmotionState
		{
			get { return _emotionState; }
			set { _emotionState = value; }
		}


		public override bool NeedCheck(Telmero.DateAndTime.TimeBasePointer checkHour)
		{
			return true;
		}

		public override bool Check()
		{
			// Check does not call the base Check, so the destroyed flag does not affect the
			// result.
			var emotionalStates =
				Repository.Game.EmotionSystem.GetEmotionalStates(_character);

			return emotionalStates.Contains(_emotionState);
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);

			// Written after the base fields and read back in this same order in LoadFromStream.
			PersistEntitySerializer.WritePersistEntity(_character, stream);
			PersistEntitySerializer.WritePersistEntity(_emotionState, stream);

		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_character = PersistEntitySerializer.ReadPersistEntity<Character>(stream);
			_emotionState = PersistEntitySerializer.ReadPersistEntity<Emotion>(stream);
		}



	}
}
