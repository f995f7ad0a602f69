using ContentModel;

namespace ContentBuilder
{
    public partial class ContentSet
    {
        /// <summary>
        /// What the player wizard lists: two background types with their backgrounds (a free, a
        /// paid and a negative-cost one), the default college Vernin with its class and one class
        /// more (with their exam dates), and the "School Survival" skill with one child skill,
        /// which a new player learns. The free background "Boarding School" gives 20 money (an
        /// Expand effect on Expand/Money, target Character/Self, raises the player's money for
        /// good), teaches the actions of the days (see Teach) and tells what they need (see Inform).
        /// </summary>
        private void Add10PlayerCreationPart()
        {
            var origin = Add<BackgroundType>("PlayerCreation10.Origin", p => { p.Name = "Origin"; });
            var family = Add<BackgroundType>("PlayerCreation10.Family", p => { p.Name = "Family"; });
            Add<Background>("PlayerCreation10.Farmland", p => { p.Name = "Farmland"; p.Description = "Grown up on a farm."; p.BackgroundType = origin; p.BackgroundCost = 0; });
            Add<Background>("PlayerCreation10.BoardingSchool", p => { p.Name = "Boarding School"; p.Description = "Schooled before the college."; p.BackgroundType = origin; p.BackgroundCost = 0; });
            Add<Background>("PlayerCreation10.Harbour", p => { p.Name = "Harbour"; p.Description = "Grown up by the sea."; p.BackgroundType = origin; p.BackgroundCost = 0; });
            Add<Background>("PlayerCreation10.Nobility", p => { p.Name = "Nobility"; p.Description = "Born to a noble house."; p.BackgroundType = origin; p.BackgroundCost = 6; });
            Get<Background>("PlayerCreation10.BoardingSchool").Effects.Add(Add<Effect>("PlayerCreation10.BoardingSchool.PocketMoney", p =>
            {
                p.Name = "Pocket money";
                p.EffectType = EffectType.Expand;
                p.Subject = Add<SelectionItem>("PlayerCreation10.BoardingSchool.PocketMoney.Subject", i => { i.SelectionPath = "880001/880002/880042"; });
                p.Target = Add<SelectionItem>("PlayerCreation10.BoardingSchool.PocketMoney.Target", i => { i.SelectionPath = "40001/40015/40136"; });
                p.Magnitude = 20;
            }));
            Add<Background>("PlayerCreation10.Merchants", p => { p.Name = "Merchants"; p.Description = "A family of traders."; p.BackgroundType = family; p.BackgroundCost = 2; });
            Add<Background>("PlayerCreation10.Debts", p => { p.Name = "Debts"; p.Description = "The family owes much."; p.BackgroundType = family; p.BackgroundCost = -2; });

            // A class needs its exam dates: the exam calendar is made from them.
            DateAM midterm = Get<DateAM>("Date.4.1");
            DateAM final = Get<DateAM>("Date.8.1");
            var vernin = Add<College>("PlayerCreation10.Vernin", p => { p.Name = "Vernin"; p.Description = "The college of the north tower."; });
            vernin.Classes.Add(Add<Clazz>("PlayerCreation10.Basics", p => { p.Name = "Basics"; p.Description = "What every first year learns."; p.MidtermDate = midterm; p.FinalDate = final; }));
            Add<Clazz>("PlayerCreation10.Herbs", p => { p.Name = "Herbs"; p.Description = "Plants and their uses."; p.MidtermDate = midterm; p.FinalDate = final; });

            var survival = Add<Skill>("PlayerCreation10.SchoolSurvival", p => { p.Name = "School Survival"; p.Description = "Getting by at school."; p.DominantAttribute = AttributeType.Luck; p.TrainModifier = 1; });
            var sneaking = Add<Skill>("PlayerCreation10.Sneaking", p => { p.Name = "Sneaking"; p.Description = "Moving unseen."; p.Parent = survival; p.DominantAttribute = AttributeType.Finesse; p.TrainModifier = 1; });
            survival.ChildSkills.Add(sneaking);
        }

        /// <summary>
        /// The Boarding School background teaches the action: the background runs as an ability
        /// when the game starts, and its Add effect (subject Add/Action, target Character/Self)
        /// gives the player the action, fully known.
        /// </summary>
        private void Teach(Action action)
        {
            string key = "PlayerCreation10.BoardingSchool.Teach." + action.Name;
            Get<Background>("PlayerCreation10.BoardingSchool").Effects.Add(Add<Effect>(key, p =>
            {
                p.Name = "Teach " + action.Name;
                p.EffectType = EffectType.Add;
                p.Subject = Add<SelectionItem>(key + ".Subject", i => { i.SelectionPath = "430001/430002/430003;" + action.Guid; });
                p.Target = Add<SelectionItem>(key + ".Target", i => { i.SelectionPath = "40001/40015/40136"; });
            }));
        }

        /// <summary>
        /// The Boarding School background tells the player of the entity: its Inform effect
        /// (subject Inform/Item, Pheme or Spell, the node given, target Character/Self) makes it
        /// fully known, and a pheme or spell the player's own.
        /// </summary>
        private void Inform(string node, NamedEntity entity)
        {
            string key = "PlayerCreation10.BoardingSchool.Inform." + entity.Name;
            Get<Background>("PlayerCreation10.BoardingSchool").Effects.Add(Add<Effect>(key, p =>
            {
                p.Name = "Inform " + entity.Name;
                p.EffectType = EffectType.Inform;
                p.Subject = Add<SelectionItem>(key + ".Subject", i => { i.SelectionPath = "510001/" + node + ";" + entity.Guid; });
                p.Target = Add<SelectionItem>(key + ".Target", i => { i.SelectionPath = "40001/40015/40136"; });
            }));
        }
    }
}
