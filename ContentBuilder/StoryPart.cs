using ContentModel;

namespace ContentBuilder
{
    public partial class ContentSet
    {
        /// <summary>
        /// The story: the adventure "The Old Well" in the courtyard with two exits, neither with
        /// a roll, so either succeeds and brings its benefit: "Climb down" 3 stress, "Walk away" 1.
        /// The action "Explore the well" (taught by Boarding School) starts it: its Initiate effect
        /// has the adventure as its subject (Initiate/Adventure) and the one who acts as its target.
        /// "Arrival", the initiate adventure a new game starts with, has no exits, so it ends as
        /// soon as it is told.
        /// </summary>
        private void Add20StoryPart()
        {
            var courtyard = Get<Location>("Days20.Courtyard");
            var well = Add<Adventure>("Story20.Well", p =>
            {
                p.Name = "The Old Well";
                p.Title = "The Old Well";
                p.Text = "An old well stands in the courtyard.";
                p.Location = courtyard;
            });
            well.Exits.Add(Add<Exit>("Story20.Well.ClimbDown", p =>
            {
                p.Name = "Climb down";
                p.Description = "Climb down into the well.";
                p.Text = "You climb down.";
                p.Adventure = well;
                p.Benefits.Add(Add<Benefit>("Story20.Well.ClimbDown.Benefit", b => b.Effect = StressEffect("Story20.Well.ClimbDown", 3)));
            }));
            well.Exits.Add(Add<Exit>("Story20.Well.WalkAway", p =>
            {
                p.Name = "Walk away";
                p.Description = "Leave the well alone.";
                p.Text = "You walk away.";
                p.Adventure = well;
                p.Benefits.Add(Add<Benefit>("Story20.Well.WalkAway.Benefit", b => b.Effect = StressEffect("Story20.Well.WalkAway", 1)));
            }));
            Teach(Add<Action>("Story20.ExploreWell", p =>
            {
                p.Name = "Explore the well";
                p.Description = "The student goes to the old well.";
                p.Duration = 1;
                p.DurationType = DurationType.OneTurn;
                p.Effects.Add(Add<Effect>("Story20.ExploreWell.Effect", e =>
                {
                    e.Name = "Initiate the well";
                    e.EffectType = EffectType.Initiate;
                    e.Subject = Add<SelectionItem>("Story20.ExploreWell.Subject", i => { i.SelectionPath = "470001/470002;" + well.Guid; });
                    e.Target = Add<SelectionItem>("Story20.ExploreWell.Target", i => { i.SelectionPath = "40001/40015/40136"; });
                }));
            }));
            Add<Adventure>("Story20.Arrival", p =>
            {
                p.Name = "Arrival";
                p.Title = "Arrival";
                p.Text = "You arrive at the college.";
                p.Location = courtyard;
                p.AdventureType = AdventureType.Initiate;
            });
        }

        /// <summary>
        /// An Increase effect that adds the given stress to the one it falls on.
        /// </summary>
        private Effect StressEffect(string key, int magnitude)
        {
            var subject = Add<SelectionItem>(key + ".Subject", p => { p.SelectionPath = "580001/580002/580042"; });
            var target = Add<SelectionItem>(key + ".Target", p => { p.SelectionPath = "40001/40015/40136"; });
            return Add<Effect>(key + ".Effect", p =>
            {
                p.Name = key;
                p.EffectType = EffectType.Increase;
                p.Subject = subject;
                p.Target = target;
                p.Magnitude = magnitude;
            });
        }
    }
}
