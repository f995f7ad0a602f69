namespace Telmero.Statistic
{
    /// <summary>
    /// Допустимые статы для всего движка.
    /// </summary>
    public enum StatisticKey : byte
    {
        /// <summary>
        /// Values are bytes, so they range from 0 to 255. Unknown is zero, so an unset key is
        /// Unknown.
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// Scalar stats run from 1 through 50, ending at MeritTotal. Values 51 to 127 are unused,
        /// so new scalar keys can be added here without renumbering.
        /// </summary>
        Strength,
        Fitness,
        Finesse,
        Charm,
        Intelligence,
        Insight,
        Luck,
        Courage,
        SkillLevel,
        SkillLevelMaximum,
        SkillLevelMinimum,
        SkillStep,
        SkillTrainModifier,
        StressLevel,
        StressMaximum,
        StressMinimum,
        RelationshipLevel,
        RelationshipMaximum,
        RelationshipMinimum,
        Size,
        Concealability,
        Durability,
        DurabilityMaximum,
        Worth,
        Gender,
        Money,
        Duration,
        DurationType,
        Friendship,
        Rivalry,
        ChanceOfDiscovery,
        ChanceOfFailure,
        ChanceOfSticky,
        ChanceOfSuccess,
        DeceptionChance,
        ProsecutionChance,
        RandomEventChance,
        Glory,
        ParentalApproval,
        StudyLevel,
        Charge,
        ChargeMaximum,
        VitalityLevel,
        VitalityMaximum,
        Bond,
        BondMaximum,
        Bonus,
        Range,
        ExtraCredit,
        MeritTotal,
        /// <summary>
        /// This explicit 128 starts a second block. The following members count up from it, ending
        /// with Location at 174.
        /// </summary>
        Abilities = 128,
        Actions,
        Charges,
        DuelLocation,
        Target,
        Weather,
        DuelChallengedSecond,
        DuelChallengerSecond,
        DuelHour,
        Instructors,
        Classes,
        Colleges,
        Spells,
        Cliques,
        Characters,
        VisitationRights,
        Relationships,
        Skills,
        Stresses,
        Memories,
        Nicknames, //прозвище
        ItemTemplates,
        ItemInstances,
        AITables,
        AIPersonalTables,
        AIInterestsTables,
        AIStudiesTables,
        AIVendettaTables,
        AIEffects,
        AIGoalTables,
        Phemes,
        Palettes,
        Studies,
        Rimbals,
        Monsters,
        AIGoals,
        AllCliquesExcludeSelf,
        RivalCliques,
        Rivals, //соперничество
        Familiars,
        Merits,
        Emotions,
        Investitures,
        DuelCombatType,
        AIOptions,
        Attributes,
        /// <summary>
        /// Anything appended after Location must stay at or below 255, which is the byte limit.
        /// </summary>
        Location
    }
}
