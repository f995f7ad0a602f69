namespace Telmero.GameSystems
{
    /// <summary>
    /// Представляет делегат для получения значения навыка.
    /// </summary>
    public delegate int GetSkillLevel(ContentModel.AttributedActor actor, ContentModel.Skill skill);
}
