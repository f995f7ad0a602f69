/*
 * Display row for one relationship. College turns the optional CollegeValue into its name, or an
 * empty string when no college is set.
 */
using ContentModel;

namespace Telmero.Core.Data
{
    public class RelationshipDescription
    {
        public string Name { get; set; }

        public College CollegeValue { get; set; }
            

        public string College
        {
            get
            {
                if (CollegeValue != null)
                    return CollegeValue.Name;
                return string.Empty;
            }
        }

        public int Level { get; set; }

        public Actor Person { get; set; }

        public bool IsPlayer { get; set; }

        public bool IsInstructor { get; set; }
    }
}
