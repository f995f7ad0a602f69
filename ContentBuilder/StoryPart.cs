using ContentModel;

namespace ContentBuilder
{
    public partial class ContentSet
    {
        /// <summary>
        /// The story: the adventure "The Old Well" in the courtyard with two exits, neither with
        /// a roll. "Climb down" brings 3 stress as its benefit, "Walk away" 1 stress as its drawback.
        /// An adventure without exits, "A Quiet Evening", ends as soon as it is told.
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
                p.Drawbacks.Add(StressEffect("Story20.Well.WalkAway", 1));
            }));
            Add<Adventure>("Story20.QuietEvening", p =>
            {
                p.Name = "A Quiet Evening";
                p.Title = "A Quiet Evening";
                p.Text = "Nothing happens this evening.";
                p.Location = courtyard;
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
