namespace Telmero.Resolving
{
    /// <summary>
    /// Представляет механизм выбора элементов для ChoiceOf из сформированного списка сущностей по
    /// результатам ограничения объектов разрешения.<br/>
    /// Для каждого контекста разрешения может иметь свой метод выбора.<br/>
    /// </summary>
    public interface IResolverChoiceSelector
    {
        /// <summary>
        /// Осуществляет вывод требуемых сущностей из заданного контекста.<br/>
        /// Может выполнять логику для выбора.<br/>
        /// </summary>
        /// <param name="context">Контекст.</param>
        /// <returns>Выбранная сущность.</returns>
        ContentModel.PersistEntity Choice (ChoiceOfContext context);
    }
}
