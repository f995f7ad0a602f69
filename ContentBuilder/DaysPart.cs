using ContentModel;

namespace ContentBuilder
{
    public partial class ContentSet
    {
        /// <summary>
        /// The days: a location, the action "Study", whose one effect raises the stress of the one
        /// who studies by 2 (Increase, subject Increase/Stress, target Character/Self), and the
        /// action "Tease", which raises by 1 the stress of a character the player chooses
        /// (target Character/Choice of Opponent), with the classmate Cole (fitness 1, so stress
        /// up to 2 is within his bounds) to choose. The Boarding School background teaches both.
        /// </summary>
        private void Add20DaysPart()
        {
            Add<Location>("Days20.Courtyard", p =>
            {
                p.Name = "Courtyard";
                p.Description = "An open courtyard.";
            });
            var subject = Add<SelectionItem>("Days20.Study.Subject", p => { p.SelectionPath = "580001/580002/580042"; });
            var target = Add<SelectionItem>("Days20.Study.Target", p => { p.SelectionPath = "40001/40015/40136"; });
            var effect = Add<Effect>("Days20.Study.Effect", p =>
            {
                p.Name = "Study stress";
                p.EffectType = EffectType.Increase;
                p.Subject = subject;
                p.Target = target;
                p.Magnitude = 2;
            });
            var study = Add<Action>("Days20.Study", p =>
            {
                p.Name = "Study";
                p.Description = "The student studies.";
                p.Duration = 1;
                p.DurationType = DurationType.OneTurn;
                p.Effects.Add(effect);
            });
            var cole = Add<Character>("Days20.Classmate", p => { p.Name = "Cole"; p.FirstName = "Cole"; p.Surname = "Marsh"; });
            cole.Attributes.Add(Add<Attribute>("Days20.Classmate.Fitness", p => { p.Type = AttributeType.Fitness; p.Value = 1; p.Actor = cole; }));
            var chosen = Add<SelectionItem>("Days20.Tease.Target", p => { p.SelectionPath = "40001/40015/40017"; });
            var tease = Add<Effect>("Days20.Tease.Effect", p =>
            {
                p.Name = "Tease stress";
                p.EffectType = EffectType.Increase;
                p.Subject = subject;
                p.Target = chosen;
                p.Magnitude = 1;
            });
            var teaseAction = Add<Action>("Days20.Tease", p =>
            {
                p.Name = "Tease";
                p.Description = "The student teases someone of his choice.";
                p.Duration = 1;
                p.DurationType = DurationType.OneTurn;
                p.Effects.Add(tease);
            });
            Teach(study);
            Teach(teaseAction);
        }
    }
}
