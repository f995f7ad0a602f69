using ContentModel;
using Action = ContentModel.Action;
using Attribute = ContentModel.Attribute;

namespace ContentBuilder
{
    public partial class ContentSet
    {
        /// <summary>
        /// For the roll rules: a townsman, Roller, whose only attributes are the roll attributes
        /// Channel 3 and Cunning 2 (no skill), and an Active roll of Fitness with the Duel skill on
        /// both sides. For the AI: a student, Planner, who knows "Study" (+2 stress on oneself)
        /// and "Tease" (+1 stress on someone chosen) and whose only weighted table, the personal
        /// one, wants at least +2 stress on anyone (no target: any target matches); Erraticity 0,
        /// so its choice takes no chance.
        /// </summary>
        private void Add50RulesPart()
        {
            var roller = Add<Character>("Rules50.Roller", p => { p.Name = "Roller"; p.FirstName = "Rob"; p.Surname = "Roller"; });
            roller.Attributes.Add(Add<Attribute>("Rules50.Roller.Channel", p => { p.Type = AttributeType.Channel; p.Value = 3; p.Actor = roller; }));
            roller.Attributes.Add(Add<Attribute>("Rules50.Roller.Cunning", p => { p.Type = AttributeType.Cunning; p.Value = 2; p.Actor = roller; }));

            var wish = Add<Effect>("Rules50.Planner.Wish", p =>
            {
                p.Name = "Planner wish";
                p.EffectType = EffectType.Increase;
                p.Magnitude = 2;
                p.Subject = Add<SelectionItem>("Rules50.Planner.Wish.Subject", i => { i.SelectionPath = "580001/580002/580042"; });
            });
            var personal = Add<PersonalAITable>("Rules50.Planner.Personal", p => p.Name = "Planner Personal");
            personal.Effects.Add(Add<AIEffect>("Rules50.Planner.Personal.Wish", p => { p.Effect = wish; p.AITable = personal; p.Value = 100; }));
            var planner = Add<Student>("Rules50.Planner", p =>
            {
                p.Name = "Planner";
                p.FirstName = "Pat";
                p.Surname = "Planner";
                p.Personality = Add<Personality>("Rules50.Planner.Personality", q => { q.Confidence = 5; q.Erraticity = 0; });
                p.PersonalAI = personal;
                p.PersonalMagnitude = 100;
                p.StudiesAI = Get<StudiesAITable>("40.AI.Studies.Rimbal North");
                p.InterestsAI = Get<InterestsAITable>("40.AI.Interests.Rimbal North");
                p.VendettaAI = Get<VendettaAITable>("40.AI.Vendetta.Rimbal North");
                p.GoalAI = Get<GoalAITable>("40.AI.Goal.Rimbal North");
            });
            planner.Actions.Add(Get<Action>("Days20.Study"));
            planner.Actions.Add(Get<Action>("Days20.Tease"));

            Skill duel = Get<Skill>("40.Skill.Duel");
            Add<Roll>("Rules50.DuelRoll", r =>
            {
                r.RollType = RollType.Active;
                r.Initiator = Add<RollInitiator>("Rules50.DuelRoll.Initiator", c => { c.Attribute = AttributeType.Fitness; c.Skill = duel; });
                r.Target = Add<RollTarget>("Rules50.DuelRoll.Target", c => { c.Attribute = AttributeType.Fitness; c.Skill = duel; });
            });
        }
    }
}
