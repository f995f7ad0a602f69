/*
 * Keeps a private template copy of every monster found in the repository and stamps new monster
 * instances from those templates. Initialize must run first: it clones each original into a
 * template and writes the template's Guid back onto the original. CreateMonster later uses that
 * Guid to find the template. Each new instance is cloned from its template, given vitality and
 * skills, added to its monster type and saved. GetAIOptions separately lists the actions a monster
 * can currently use, together with its abilities.
 */
using ContentModel;
using System;
using System.Collections.Generic;
using Telmero.Storage;
using Telmero.Statistic;
using System.IO;

namespace Telmero.GameSystems
{
    using Ability = ContentModel.Ability;
  [Serializable]
  public class MonsterSystem : BaseSystem
  {
    #region Fields
    /// <summary>
    /// Maps each template Guid to its template. Initialize fills it and LoadFromStream restores it;
    /// originals and instances hold these keys in TemplateGuid.
    /// </summary>
    Dictionary<Guid, Monster> _monsterTemplates = new Dictionary<Guid, Monster>();
    #endregion Fields

    #region Instance Methods

    public void InitializeMonster(Monster monster)
    {
      Repository.Game.StatisticSystem.InitializeVitality(monster);

      Repository.Game.SkillSystem.InitializeMonster(monster);
    }

    public Monster CreateMonster(Monster source)
    {
      // The indexer throws KeyNotFoundException when source.TemplateGuid has no registered
      // template, for instance if Initialize has not run.
      Monster template = _monsterTemplates[source.TemplateGuid];
      Monster result = CreateMonsterByTemplate(template);

      InitializeMonster(result);

      result.MonsterType.Monsters.Add(result);

      Repository.Game.RootDB.SaveObject(result);

      return result;
    }

    public List<PersistEntity> GetAIOptions(Monster monster)
    {
      List<PersistEntity> abilities = new List<PersistEntity>();

      List<PersistEntity> actions =
        new List<PersistEntity>(Repository.Game.StatisticSystem.GetEntityStatistic(monster).GetValues(StatisticKey.Actions));

      // Walks backwards so RemoveAt does not shift elements that have not been visited yet. Each
      // action is cast to ContentModel.Action, which throws if the statistic holds anything else.
      for (int i = actions.Count - 1; i >= 0; i--)
        if (Repository.Game.ActionSystem.IsActionInUse(monster, (ContentModel.Action)actions[i]))
          actions.RemoveAt(i);

      abilities.AddRange(actions);

      // Abilities are appended after the remaining actions, without any in-use filtering.
      List<PersistEntity> pureAbilities = Repository.Game.StatisticSystem.GetEntityStatistic(monster).GetValues(StatisticKey.Abilities);

      abilities.AddRange(pureAbilities);

      return abilities;
    }

    #endregion

    #region BaseSystem

    public override void Initialize()
    {
      foreach (Monster original in Repository.GetList(typeof(Monster)))
      {
        Monster template = CreateMonsterTemplate(original);
        _monsterTemplates[template.Guid] = template;
      }
    }

    private Monster CreateMonsterTemplate(Monster monster)
    {
      Monster template = Repository.Game.RootDB.CreateObject<Monster>();
      CloneMonster(template, monster);
      // Links the repository original to its template so that CreateMonster can later find the
      // template.
      monster.TemplateGuid = template.Guid;
      return template;
    }

    private Monster CreateMonsterByTemplate(Monster template)
    {
      Monster monster = Repository.Game.RootDB.CreateObject<Monster>();
      CloneMonster(monster, template);
      monster.TemplateGuid = template.Guid;
      return monster;
    }

    private void CloneMonster(Monster targetMonster, Monster forClone)
    {
      // Abilities, gift preferences, rumor descriptions and skills are copied by reference into
      // cleared lists, so the target and the source share those objects.
      targetMonster.Abilities.Clear();
      foreach (Ability ability in forClone.Abilities)
        targetMonster.Abilities.Add(ability);

      targetMonster.Attributes.Clear();
      foreach (ContentModel.Attribute forCloneAttribute in forClone.Attributes)
      {
        // Attributes are the exception: each one gets a new saved Attribute owned by the target
        // through Actor, so changing one monster's attribute value leaves the other's unchanged.
        ContentModel.Attribute attr = Repository.Game.RootDB.CreateAndSaveObject<ContentModel.Attribute>();
        attr.Value = forCloneAttribute.Value;
        attr.Type = forCloneAttribute.Type;
        attr.Actor = targetMonster;
        foreach (RumorDescription forCloneRumorDesc in forCloneAttribute.RumorDescriptions)
          attr.RumorDescriptions.Add(forCloneRumorDesc);
        attr.Visualization = forCloneAttribute.Visualization;
        targetMonster.Attributes.Add(attr);
      }

      targetMonster.GiftPreferences.Clear();
      foreach (GiftPreference giftPref in forClone.GiftPreferences)
        targetMonster.GiftPreferences.Add(giftPref);

      targetMonster.Memory = forClone.Memory;
      targetMonster.Money = forClone.Money;
      targetMonster.MonsterType = forClone.MonsterType;
      targetMonster.Name = forClone.Name;

      targetMonster.RumorDescriptions.Clear();
      foreach (RumorDescription descr in forClone.RumorDescriptions)
        targetMonster.RumorDescriptions.Add(descr);

      targetMonster.Skills.Clear();
      foreach (MonsterSkill skill in forClone.Skills)
        targetMonster.Skills.Add(skill);

      targetMonster.Visualization = forClone.Visualization;
      targetMonster.VitalityLevel = forClone.VitalityLevel;
      targetMonster.VitalityMaximum = forClone.VitalityMaximum;
    }

    /// <summary>
    /// Templates are written after base state, and LoadFromStream reads them back into
    /// _monsterTemplates in the same order.
    /// </summary>
    public override void SaveToStream(Stream stream)
    {
      base.SaveToStream(stream);
      PersistEntitySerializer.WriteDictionary(_monsterTemplates, stream);
    }

    public override void LoadFromStream(Stream stream)
    {
      base.LoadFromStream(stream);
      PersistEntitySerializer.ReadDictionary(_monsterTemplates, stream);
    }


    #endregion
  }
}
