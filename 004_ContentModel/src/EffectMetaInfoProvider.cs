using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using Storage;

namespace ContentModel
{
	/// <summary>
	/// The meta info of each effect type, read once from the embedded EffectMetaInfo.xml: which of
	/// the subject, object and target sections the type resolves and, per group, the selection
	/// trees each section may use. A type the file does not list takes the file's default.
	/// </summary>
	public static class EffectMetaInfoProvider
	{
		private const string ResourceName = "ContentModel.EffectMetaInfo.xml";

		private static readonly Dictionary<EffectType, XmlElement> _elements = new Dictionary<EffectType, XmlElement>();
		private static readonly XmlElement _defaultElement;

		static EffectMetaInfoProvider()
		{
			XmlDocument document = new XmlDocument();
			using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourceName))
			{
				document.Load(stream);
			}
			_defaultElement = (XmlElement)document.DocumentElement.SelectSingleNode("default");
			foreach (XmlElement element in document.DocumentElement.SelectNodes("effect"))
			{
				_elements[(EffectType)Enum.Parse(typeof(EffectType), element.GetAttribute("type"))] = element;
			}
		}

		/// <summary>
		/// A new object each call, as callers keep it with their resolving info.
		/// </summary>
		public static EffectMetaInfo GetEffectMetaInfo(EffectType effectType)
		{
			XmlElement element;
			if (!_elements.TryGetValue(effectType, out element))
			{
				element = _defaultElement;
			}
			EffectMetaInfo info = new EffectMetaInfo();
			info.EffectType = effectType;
			info.SubjectSection = new SubjectSection(default(SectionType), IsEnabled(element, "subject"));
			info.ObjectSection = new ObjectSection(default(SectionType), IsEnabled(element, "object"));
			info.TargetSection = new Section(default(SectionType), IsEnabled(element, "target"));
			ReadTreeNames(element, "subject", info.SubjectSection);
			ReadTreeNames(element, "object", info.ObjectSection);
			ReadTreeNames(element, "target", info.TargetSection);
			return info;
		}

		private static bool IsEnabled(XmlElement element, string section)
		{
			return element.SelectSingleNode(section) != null;
		}

		/// <summary>
		/// &lt;target group="Character"&gt;&lt;tree&gt;Character&lt;/tree&gt;&lt;/target&gt;; a section
		/// element without a group fills the group "default".
		/// </summary>
		private static void ReadTreeNames(XmlElement element, string sectionName, Section section)
		{
			foreach (XmlElement sectionElement in element.SelectNodes(sectionName))
			{
				string group = sectionElement.HasAttribute("group") ? sectionElement.GetAttribute("group") : "default";
				List<string> names = new List<string>();
				foreach (XmlElement tree in sectionElement.SelectNodes("tree"))
				{
					names.Add(tree.InnerText);
				}
				section.TreeNames[group] = names;
			}
		}
	}
}
