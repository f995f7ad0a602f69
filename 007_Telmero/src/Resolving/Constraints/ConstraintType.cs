namespace Telmero.Resolving.Constraints
{
    /// <summary>
    /// Представляет все возможные типы ограничений и право использования сущностей
    /// для разрешения.
    /// </summary>
    public enum ConstraintType : byte
    {
        /// <summary>
        /// None is zero. The Combat variants sit right after their base kinds.
        /// </summary>
        None = 0,
        Owned,
        OwnedCombat,
        OwnedInformed,
        Informed,
        InformedCombat,
        Any,
        AnyCombat,
        AnyRival,
        AnyPositive,
        RandomOrNothing
    }
}
