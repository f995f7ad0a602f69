using ContentModel;
using Attribute = ContentModel.Attribute;

namespace ContentBuilder
{
    public partial class ContentSet
    {
        private static readonly AttributeType[] DuelRimbalAttributes =
        {
            AttributeType.Fitness, AttributeType.Finesse, AttributeType.Charm, AttributeType.Strength,
            AttributeType.Intelligence, AttributeType.Insight, AttributeType.Luck
        };

        private static readonly string[] RimbalSubskills =
        {
            "Move", "Score", "Cast", "Spell", "Strike", "Interfere", "Control", "Check", "Foul", "Guard", "Fatigue"
        };

        /// <summary>
        /// Duel and rimbal: the Rimbal skill with a subskill for each play, the Duel skill the combat
        /// rolls read, and two colleges of students, seven in the first (the player joins it as its
        /// eighth) and eight in the second, so each college fields a rimbal team of eight. The action
        /// "Play Rimbal" (taught by Boarding School) has a Rimbal effect: the player's own college
        /// (College/Own College) against Rimbal South (College/Specific College). Every skill here
        /// has Fitness as its dominant attribute. The duel is in AddDuel. Every skill of the set
        /// has the plain train modifier 1 (read as 100%), by which the steps of a level are counted.
        /// </summary>
        private void Add40DuelRimbalPart()
        {
            Skill rimbal = Add<Skill>("40.Skill.Rimbal", p => { p.Name = "Rimbal"; p.DominantAttribute = AttributeType.Fitness; p.TrainModifier = 1; });
            foreach (string name in RimbalSubskills)
            {
                Skill sub = Add<Skill>("40.Skill.Rimbal." + name, p => { p.Name = name; p.Parent = rimbal; p.DominantAttribute = AttributeType.Fitness; p.TrainModifier = 1; });
                rimbal.ChildSkills.Add(sub);
            }
            Skill duel = Add<Skill>("40.Skill.Duel", p => { p.Name = "Duel"; p.DominantAttribute = AttributeType.Fitness; p.TrainModifier = 1; });

            AddDuelRimbalCollege("Rimbal North", 7, rimbal, duel);
            AddDuelRimbalCollege("Rimbal South", 8, rimbal, duel);

            College south = Get<College>("40.College.Rimbal South");
            Teach(Add<Action>("40.PlayRimbal", p =>
            {
                p.Name = "Play Rimbal";
                p.Description = "A rimbal game against Rimbal South.";
                p.Duration = 1;
                p.DurationType = DurationType.OneTurn;
                p.Effects.Add(Add<Effect>("40.PlayRimbal.Effect", e =>
                {
                    e.Name = "Rimbal against Rimbal South";
                    e.EffectType = EffectType.Rimbal;
                    e.Subject = Add<SelectionItem>("40.PlayRimbal.Subject", i => { i.SelectionPath = "480001/480002"; });
                    e.Target = Add<SelectionItem>("40.PlayRimbal.Target", i => { i.SelectionPath = "480001/480003;" + south.Guid; });
                }));
            }));
            AddDuel();
        }

        /// <summary>
        /// The duel: Boarding School leaves the player a rival, Rimbal South Student 1 (Add/Rivalry,
        /// target Relationship: the one who acts and the rival). "Challenge" (taught by Boarding
        /// School) initiates a duel with the rival (Initiate/Duel, target Initiate-Duel-Target: the
        /// one who acts as challenger, the rival as challenged), then sets its type, a long
        /// demi-tour to first blood, and its hour, at once (Set, subject the node of the
        /// Initiate-Duel-Target tree, target Character/Self, the challenger). "Strike" (taught,
        /// usable only in a duel) deals 1 damage to a random opponent, whom a combat narrows to
        /// the one fought.
        /// </summary>
        private void AddDuel()
        {
            Student rival = Get<Student>("40.Student.Rimbal South.1");
            string pair = "44001/44002/44003;" + rival.Guid;
            Get<Background>("PlayerCreation10.BoardingSchool").Effects.Add(Add<Effect>("40.Rivalry", e =>
            {
                e.Name = "Rivalry with " + rival.Name;
                e.EffectType = EffectType.Add;
                e.Subject = Add<SelectionItem>("40.Rivalry.Subject", i => { i.SelectionPath = "430001/430002/430004"; });
                e.Target = Add<SelectionItem>("40.Rivalry.Target", i => { i.SelectionPath = "42001/42002/42003;" + rival.Guid; });
            }));
            Teach(Add<Action>("40.Challenge", p =>
            {
                p.Name = "Challenge";
                p.Description = "A duel with the rival, to first blood, at once.";
                p.Duration = 1;
                p.DurationType = DurationType.OneTurn;
                p.Effects.Add(Add<Effect>("40.Challenge.Initiate", e =>
                {
                    e.Name = "Duel the rival";
                    e.EffectType = EffectType.Initiate;
                    e.Subject = Add<SelectionItem>("40.Challenge.Initiate.Subject", i => { i.SelectionPath = "470001/470003"; });
                    e.Target = Add<SelectionItem>("40.Challenge.Initiate.Target", i => { i.SelectionPath = pair; });
                }));
                p.Effects.Add(DuelSetting("40.Challenge.Type", "Long demi-tour to first blood", pair + "/44030/44031"));
                p.Effects.Add(DuelSetting("40.Challenge.Hour", "At once", pair + "/44010"));
            }));
            Teach(Add<Action>("40.Strike", p =>
            {
                p.Name = "Strike";
                p.Description = "A blow in a duel.";
                p.Duration = 1;
                p.DurationType = DurationType.Cast;
                p.DuelUse = true;
                p.DuelCost = 1;
                p.Effects.Add(Add<Effect>("40.Strike.Damage", e =>
                {
                    e.Name = "Strike damage";
                    e.EffectType = EffectType.Damage;
                    e.Magnitude = 1;
                    e.Target = Add<SelectionItem>("40.Strike.Target", i => { i.SelectionPath = "40001/40015/40016"; });
                    // A combat reads the effect's conditions, none here.
                    e.Condition = Add<EffectCondition>("40.Strike.Condition", null);
                }));
            }));
        }

        private Effect DuelSetting(string key, string name, string subjectPath)
        {
            return Add<Effect>(key, e =>
            {
                e.Name = name;
                e.EffectType = EffectType.Set;
                e.Subject = Add<SelectionItem>(key + ".Subject", i => { i.SelectionPath = subjectPath; });
                e.Target = Add<SelectionItem>(key + ".Target", i => { i.SelectionPath = "40001/40015/40136"; });
            });
        }

        private void AddDuelRimbalCollege(string name, int students, Skill rimbal, Skill duel)
        {
            // The students' AI tables, empty: their owners only play, they plan nothing.
            var personal = Add<PersonalAITable>("40.AI.Personal." + name, p => p.Name = name + " Personal");
            var studies = Add<StudiesAITable>("40.AI.Studies." + name, p => p.Name = name + " Studies");
            var interests = Add<InterestsAITable>("40.AI.Interests." + name, p => p.Name = name + " Interests");
            var vendetta = Add<VendettaAITable>("40.AI.Vendetta." + name, p => p.Name = name + " Vendetta");
            var goal = Add<GoalAITable>("40.AI.Goal." + name, p => p.Name = name + " Goal");
            College college = Add<College>("40.College." + name, p => p.Name = name);
            for (int i = 1; i <= students; i++)
            {
                string key = "40.Student." + name + "." + i;
                int number = i;
                Student student = Add<Student>(key, p =>
                {
                    p.Name = name + " Student " + number;
                    p.FirstName = "Student" + number;
                    p.Surname = name;
                    p.College = college;
                    p.Courage = number;
                    p.PersonalAI = personal;
                    p.StudiesAI = studies;
                    p.InterestsAI = interests;
                    p.VendettaAI = vendetta;
                    p.GoalAI = goal;
                });
                foreach (AttributeType type in DuelRimbalAttributes)
                {
                    AttributeType attributeType = type;
                    student.Attributes.Add(Add<Attribute>(key + ".Attribute." + type, p =>
                    {
                        p.Type = attributeType;
                        p.Value = 5;
                        p.Actor = student;
                    }));
                }
                // Power gives the vitality (twice its value) that injuries and combat wear down.
                student.Attributes.Add(Add<Attribute>(key + ".Attribute.Power", p =>
                {
                    p.Type = AttributeType.Power;
                    p.Value = 5;
                    p.Actor = student;
                }));
                student.Skills.Add(Add<MonsterSkill>(key + ".Skill.Rimbal", p => { p.Skill = rimbal; p.Value = 1; }));
                student.Skills.Add(Add<MonsterSkill>(key + ".Skill.Duel", p => { p.Skill = duel; p.Value = 1; }));
                college.Students.Add(student);
            }
        }
    }
}
