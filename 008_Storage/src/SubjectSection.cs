/*
 * Declares a Section subtype with no members of its own; both constructors pass their arguments
 * unchanged to Section.
 */
using Common;
using ContentModel;

namespace Storage
{
    public class SubjectSection : Section
    {
        public SubjectSection(SectionType sectionType, bool isEnable) : base(sectionType, isEnable)
        {
        }

        public SubjectSection(SectionType sectionType) : base(sectionType)
        {
        }
    }
}
