/*
 * Section subclass that adds no members; its constructors only forward their arguments to the
 * base.
 */
namespace Storage
{
    /// <summary>
    /// Предметная область Объект
    /// </summary>
    public class ObjectSection : Section
    {
        public ObjectSection(SectionType sectionType, bool isEnable)
            : base(sectionType, isEnable) { }
        /// <summary>
        /// The enable state is left to the one-argument base constructor.
        /// </summary>
        public ObjectSection(SectionType sectionType)
            : base(sectionType) { }
    }
}
