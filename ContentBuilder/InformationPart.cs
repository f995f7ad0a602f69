using ContentModel;

namespace ContentBuilder
{
    public partial class ContentSet
    {
        /// <summary>
        /// What the information views show: a college with an instructor, a character of the town
        /// with a clique name, a location, a skill, the Bond skill and a familiar. Each skill has the
        /// attribute its level steps are counted from.
        /// </summary>
        private void Add30InformationPart()
        {
            var college = Add<College>("Information30.College", p => { p.Name = "Stone College"; p.Description = "The college by the gate."; });
            var instructor = Add<Instructor>("Information30.Instructor", p =>
            {
                p.Name = "Ada Quill"; p.Description = "The instructor of lore."; p.College = college;
            });
            college.Instructors.Add(instructor);
            var townsman = Add<Character>("Information30.Character", p =>
            {
                p.FirstName = "Tom"; p.Surname = "Reed"; p.Description = "A boy of the town."; p.College = college;
            });
            townsman.CliqueNames.Add(Add<CliqueName>("Information30.Ravens", p => { p.Name = "Ravens"; }));

            Add<Location>("Information30.Library", p =>
            {
                p.Name = "Library"; p.Description = "Shelves of old books.";
                p.LocationType = Add<LocationType>("Information30.Hall", t => { t.Name = "Hall"; });
            });
            Add<Skill>("Information30.Lore", p => { p.Name = "Lore"; p.Description = "Knowing old things."; p.DominantAttribute = AttributeType.Intelligence; p.TrainModifier = 1; });
            Add<Skill>("Information30.Bond", p => { p.Name = "Bond"; p.Description = "The tie to a familiar."; p.SkillType = SkillType.Bond; p.DominantAttribute = AttributeType.Insight; p.TrainModifier = 1; });
            Add<Familiar>("Information30.Familiar", p =>
            {
                p.Name = "Mittens"; p.Description = "A grey cat.";
                p.Type = Add<FamiliarType>("Information30.Cat", t => { t.Name = "Cat"; });
                p.BreedType = Add<BreedType>("Information30.Grey", t => { t.Name = "Grey"; });
            });
        }
    }
}
