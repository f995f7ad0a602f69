/*
 * Holds one candidate option for AI decision making, along with where it came from: the effect,
 * the goal and the AI effect behind it, plus a source kind. The base PersistEntity stream methods
 * persist this state. The fields are written and read in a fixed order after the base class data.
 * PossibleRival is an auto-property that neither stream method touches, so it is not part of the
 * stored format.
 */
namespace Telmero.AI
{
    using ContentModel;
    using System.IO;

    public class AIOptionSource : PersistEntity
    {
        private ContentModel.AIEffect _aiEffect;
        private ContentModel.AIGoal _goal;
        private ActionEntityBase _option;
        private Effect _sourceEffect;
        private AISourceType _sourceType;

        /// <summary>
        /// The order here must match LoadFromStream exactly: base data, source effect, option,
        /// goal, AI effect, then the source type as one byte. Reordering either side shifts every
        /// later field.
        /// </summary>
        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);
            PersistEntitySerializer.WritePersistEntity(this._sourceEffect, stream);
            PersistEntitySerializer.WritePersistEntity(this._option, stream);
            PersistEntitySerializer.WritePersistEntity(this._goal, stream);
            PersistEntitySerializer.WritePersistEntity(this._aiEffect, stream);
            // The enum is narrowed to a single byte, so the stored form holds only AISourceType
            // values from 0 to 255.
            PersistEntitySerializer.WriteByte((byte) this._sourceType, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);
            this._sourceEffect = PersistEntitySerializer.ReadPersistEntity<Effect>(stream);
            this._option = PersistEntitySerializer.ReadPersistEntity<ActionEntityBase>(stream);
            this._goal = PersistEntitySerializer.ReadPersistEntity<ContentModel.AIGoal>(stream);
            this._aiEffect = PersistEntitySerializer.ReadPersistEntity<ContentModel.AIEffect>(stream);
            // This casts back from the single byte that SaveToStream wrote. A byte with no
            // matching member still casts without error, giving an undefined enum value.
            this._sourceType = (AISourceType) PersistEntitySerializer.ReadByte(stream);
        }

        public AISourceType SourceType
        {
            get
            {
                return this._sourceType;
            }
            set
            {
                this._sourceType = value;
            }
        }

        public Effect SourceEffect
        {
            get
            {
                return this._sourceEffect;
            }
            set
            {
                this._sourceEffect = value;
            }
        }

        /// <summary>
        /// SaveToStream does not write this property, so a freshly loaded instance has it as null.
        /// </summary>
        public Character PossibleRival { get; set; }

        public ActionEntityBase Option
        {
            get
            {
                return this._option;
            }
            set
            {
                this._option = value;
            }
        }

        public ContentModel.AIGoal AIGoal
        {
            get
            {
                return this._goal;
            }
            set
            {
                this._goal = value;
            }
        }

        public ContentModel.AIEffect AIEffect
        {
            get
            {
                return this._aiEffect;
            }
            set
            {
                this._aiEffect = value;
            }
        }
    }
}
