/*
 * Holds one rule that links an effect type to an information level, with per-node overrides keyed
 * by node id. A rule is built either with fixed defaults or from an XML element: its effect and
 * informationLevel attributes and its Exclusion/Item children are parsed.
 * GetInformationLevel(SelectionNode) walks from a node up through its parents and returns the
 * first override it finds, falling back to the default.
 */
using System;
using ContentModel;
using Storage;
using System.Collections.Generic;
using System.Xml;

namespace Telmero.Resolving.Rules
{
    [Serializable]
    public class ResolveRule
    {
        private EffectType _effectType;
        private EffectInformationLevel _defaultInformationLevel;

        /// <summary>
        /// Keys are SelectionNode ids. A later Item with the same key overwrites an earlier one.
        /// </summary>
        private Dictionary<long, EffectInformationLevel> _exclusions = new Dictionary<long, EffectInformationLevel>();

        public ResolveRule()
        {
            _effectType = EffectType.AllCombat;
            _defaultInformationLevel = EffectInformationLevel.None;
        }

        public ResolveRule(XmlElement element)
        {
            // A missing attribute reads as an empty string, which Enum.Parse rejects, so
            // construction then fails.
            _effectType = GetEffectType(element.GetAttribute("effect"));
            // A missing informationLevel attribute yields None rather than an error.
            _defaultInformationLevel = GetInformationLevel(element.GetAttribute("informationLevel"));
            ParseExclusions(element.SelectNodes("Exclusion/Item"));
        }

        public EffectType EffectType
        {
            get { return _effectType; }
            set { _effectType = value; }
        }

        public EffectInformationLevel DefaultInformationLevel
        {
            get { return _defaultInformationLevel; }
        }

        public Dictionary<long, EffectInformationLevel> Exclusions
        {
            get { return _exclusions; }
        }

        /// <summary>
        /// The nearest override wins. For example, with exclusions {5: L}, a node 9 whose parent is
        /// 5 returns L, while a node with no listed ancestor returns the default.
        /// </summary>
        public EffectInformationLevel GetInformationLevel(SelectionNode selectionNode)
        {
            // With no overrides, the default is returned without walking the parents.
            if (_exclusions.Count == 0)
            {
                return _defaultInformationLevel;
            }
            var parentNode = selectionNode;
            // The do-while checks the given node before its ancestors, so selectionNode must not
            // be null.
            do
            {
                if (_exclusions.ContainsKey(parentNode.Id))
                {
                    return _exclusions[parentNode.Id];
                }
                parentNode = parentNode.ParentNode;
            } while (parentNode != null);
            return _defaultInformationLevel;
        }

        private void ParseExclusions(XmlNodeList list)
        {
            foreach (XmlElement element in list)
            {
                // XmlConvert.ToInt64 throws on an empty or non-numeric key. An empty value maps to
                // None.
                _exclusions[XmlConvert.ToInt64(element.GetAttribute("key"))] = GetInformationLevel(element.GetAttribute("value"));
            }
        }

        private EffectType GetEffectType(string val)
        {
            try
            {
                return (EffectType)Enum.Parse(typeof(EffectType), val);
            }
            catch
            {
                // The parse error is replaced, so only this message reaches the caller.
                throw new Exception("Unknown type of Effect");
            }
        }

        private EffectInformationLevel GetInformationLevel(string val)
        {
            if (val == string.Empty)
            {
                return EffectInformationLevel.None;
            }
            try
            {
                return (EffectInformationLevel)Enum.Parse(typeof(EffectInformationLevel), val);
            }
            catch
            {
                throw new Exception("Unknown information level of Effect");
            }
        }
    }
}
