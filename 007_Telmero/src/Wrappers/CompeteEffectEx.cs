/*
 * Effect wrapper for a compete effect that carries three integers: college totals, earned points
 * and a relationship level. They are persisted after the base wrapper's data.
 */
using System;
using System.IO;
using Telmero.Resolving;
using ContentModel;

namespace Telmero.Wrappers
{
    [Serializable]
    public class CompeteEffectEx : EffectEx
    {
        private int _collegeTotals;
        private int _earnedPoints;
        private int _relationshipLevel;

        public int CollegeTotals
        {
            get { return _collegeTotals; }
            set { _collegeTotals = value; }
        }

        public int EarnedPoints
        {
            get { return _earnedPoints; }
            set { _earnedPoints = value; }
        }

        public int RelationshipLevel
        {
            get { return _relationshipLevel; }
            set { _relationshipLevel = value; }
        }

        public override void SaveToStream(Stream stream)
        {
            base.SaveToStream(stream);

            // These are written in this order after the base data, and LoadFromStream reads them
            // back in the same order. A new field must go at the same position in both methods.
            PersistEntitySerializer.WriteInt32(_collegeTotals, stream);
            PersistEntitySerializer.WriteInt32(_earnedPoints, stream);
            PersistEntitySerializer.WriteInt32(_relationshipLevel, stream);
        }

        public override void LoadFromStream(Stream stream)
        {
            base.LoadFromStream(stream);

            _collegeTotals = PersistEntitySerializer.ReadInt32(stream);
            _earnedPoints = PersistEntitySerializer.ReadInt32(stream);
            _relationshipLevel = PersistEntitySerializer.ReadInt32(stream);
        }
    }
}
