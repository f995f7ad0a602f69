/*
 * Maps effect types to resolve rules read once from an embedded XML resource when the class is
 * first used, with a shared default rule for types that have no entry.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

using ContentModel;

namespace Telmero.Resolving.Rules
{
	[Serializable]
	public class ResolveRuleProvider
	{
		private static Dictionary<EffectType, ResolveRule> _rules;
		private static ResolveRule _defaultRule;

		static ResolveRuleProvider()
		{
			_rules = new Dictionary<EffectType, ResolveRule>();
			_defaultRule = new DefaultResolveRule();
			Initialize();
		}

		private static void Initialize()
		{
			// The resource is looked up in the assembly of the method that called Initialize,
			// which here is the static constructor.
			Assembly assembly = Assembly.GetCallingAssembly();

			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.Load(assembly.GetManifestResourceStream("Telmero.Resolving.Rules.rules.xml"));

			foreach(XmlElement ruleElement in xmlDocument.DocumentElement.SelectNodes("Rule"))
			{
				ParseRule(ruleElement);
			}
		}

		private static void ParseRule(XmlElement element)
		{
			ResolveRule rule = new ResolveRule(element);
			// A later Rule element for the same effect type overwrites an earlier one.
			_rules[rule.EffectType] = rule;
		}

		public static ResolveRule GetRule(EffectType effectType)
		{
			if (_rules.ContainsKey(effectType))
			{
				return _rules[effectType];
			}
			return _defaultRule;
		}
	}
}
