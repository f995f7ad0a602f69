/*
 * Holds one roll rule as an effect condition and persists it after the base condition's data, so
 * loading must read the base fields first and then the rule, in that order.
 */
using System;
using System.IO;

using Telmero.Roll;
using Telmero.Resolving;

using ContentModel;

namespace Telmero.Effects
{
	[Serializable]
	public class RollRuleCondition:EffectCondition
	{
		private BaseRollRule _rollRule;

		public BaseRollRule RollRule
		{
			get { return _rollRule; }
			set { _rollRule = value; }
		}

		public override void SaveToStream(Stream stream)
		{
			base.SaveToStream(stream);
			PersistEntitySerializer.WritePersistEntity(_rollRule, stream);
		}

		public override void LoadFromStream(Stream stream)
		{
			base.LoadFromStream(stream);
			_rollRule = PersistEntitySerializer.ReadPersistEntity<BaseRollRule>(stream);
		}
	}
}
