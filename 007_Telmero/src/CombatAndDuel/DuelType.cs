/*
 * Describes a duel's rules as four choices (preliminary, precedence, condition and exit) plus a
 * flag saying whether all four were set. A type is created and saved through the game's root
 * database and may then be filled from a chain of selection terminal nodes by SetConditions.
 * Persistence writes the four choices and the flag after the base entity's data, as one byte per
 * enum and then a boolean, and reads them back in the same order.
 */
using System;
using System.IO;
using Storage;
using ContentModel;
using Telmero.Storage;

namespace Telmero.CombatAndDuel
{
    [Serializable]
    public class DuelType : PersistEntity
    {
        /// <summary>
        /// These defaults remain when a type is created without terminal nodes, or when the chain
        /// names no value for a category.
        /// </summary>
        private CombatPreliminaryType _preliminary = CombatPreliminaryType.ChanceEncounter;
        private CombatPrecedenceType _precedence = CombatPrecedenceType.Initiative;
        private CombatConditionType _condition = CombatConditionType.NoProhibitions;
        private CombatExitType _exit = CombatExitType.Quietus;
        /// <summary>
        /// True by default. SetConditions clears it and sets it again only when none of the four
        /// values is None.
        /// </summary>
        private bool _isCorrect = true;

        public CombatPreliminaryType Preliminary
        {
            get { return _preliminary; }
        }

        public CombatPrecedenceType Precedence
        {
            get { return _precedence; }
        }

        public CombatConditionType Condition
        {
            get { return _condition; }
        }

        public CombatExitType Exit
        {
            get { return _exit; }
        }
        
        public bool IsCorrect
        {
            get { return _isCorrect; }
        }

        #region Serializable Members

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            // Each enum is stored as a single byte, so its values must fit in 0-255. This write
            // order must match LoadFromStream exactly.
            PersistEntitySerializer.WriteByte((byte)_preliminary, stream);
            PersistEntitySerializer.WriteByte((byte)_precedence, stream);
            PersistEntitySerializer.WriteByte((byte)_condition, stream);
            PersistEntitySerializer.WriteByte((byte)_exit, stream);
            PersistEntitySerializer.WriteBoolean(_isCorrect, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            // Base data is read first, mirroring SaveToStream.
            base.LoadFromStream(stream);

            _preliminary = (CombatPreliminaryType)PersistEntitySerializer.ReadByte(stream);
            _precedence = (CombatPrecedenceType)PersistEntitySerializer.ReadByte(stream);   
            _condition = (CombatConditionType)PersistEntitySerializer.ReadByte(stream);
            _exit = (CombatExitType)PersistEntitySerializer.ReadByte(stream);
            _isCorrect = PersistEntitySerializer.ReadBoolean(stream);
        }

        #endregion

        public static DuelType Create()
        {
            // The new type keeps every default and IsCorrect true.
            return Repository.Game.RootDB.CreateAndSaveObject<DuelType>();
        }

        public static DuelType Create(ISelectionTerminalNode typeTerminalNode)
        {
            DuelType type = Repository.Game.RootDB.CreateAndSaveObject<DuelType>();
            // SetConditions runs on the object after it has already been created and saved.
            type.SetConditions(typeTerminalNode);

            return type;
        }
        /// <summary>
        /// Returns the enum value named by terminalType, or null when Enum.Parse throws because
        /// enumType has no such name.
        /// </summary>
        private Enum ParseEnum(string terminalType, Type enumType)
        {
            try
            {
                return (Enum)Enum.Parse(enumType, terminalType);
            }
            catch 
            {
            }

            return null;
        }

        /// <summary>
        /// Walks from the given node back through PreviousTerminalNode, setting the category each
        /// terminal type names. Types not listed are ignored. Later visits overwrite earlier ones,
        /// so when the chain holds two values of one category, the node nearest the start of the
        /// chain wins. For example, for a chain Wound then FirstBlood, starting from FirstBlood
        /// leaves Exit as Wound.
        /// </summary>
        private void SetConditions(ISelectionTerminalNode terminalNode)
        {
            _isCorrect = false;

            while (terminalNode != null)
            {
                switch (terminalNode.TerminalType)
                {

                   // CombatExitType
                    case "FirstBlood":
                    case "Quietus":
                    case "Wound":
                        _exit = (CombatExitType)ParseEnum(terminalNode.TerminalType, typeof(CombatExitType));
                        break;
                    // CombatConditionType
                    case "SchoolOnly":
                    case "SchoolProhibition":
                    case "PhemeMaximum":
                    case "PhemeMinimum":
                    case "NoProhibitions":
                        _condition = (CombatConditionType)ParseEnum(terminalNode.TerminalType, typeof(CombatConditionType));
                        break;
                    // CombatPrecedenceType
                    case "Initiative":
                    case "InitiativeRounds":
                    case "InitiativeChallengedFirst":
                    case "InitiativeChallengerFirst":
                    case "ReplyInitiative":
                    case "ReplyChallengedFirst":
                    case "ReplyChallengerFirst":
                        _precedence = (CombatPrecedenceType)ParseEnum(terminalNode.TerminalType, typeof(CombatPrecedenceType));
                        break;
                    // CombatPreliminaryType
                    case "AuMouchoir":
                    case "DemiTourShort":
                    case "DemiTourLong":
                    case "SaluteShort":
                    case "SaluteStandard":
                    case "SetTo":
                    case "ChanceEncounter":
                        _preliminary = (CombatPreliminaryType)ParseEnum(terminalNode.TerminalType, typeof(CombatPreliminaryType));
                        break;
                }

                terminalNode = terminalNode.PreviousTerminalNode;
            }

            // Any category still None leaves IsCorrect false.
            if (_exit == CombatExitType.None || _condition == CombatConditionType.None || _precedence == CombatPrecedenceType.None || _preliminary == CombatPreliminaryType.None)
                return;

            _isCorrect = true;
        }

        protected override string GetDisplayName()
        {
            // With the defaults this reads "ChanceEncounter; Initiative; NoProhibitions; Quietus
            // Combat Type".
            return String.Format("{0}; {1}; {2}; {3} Combat Type", _preliminary, _precedence, _condition, _exit);
        }
    }
}
