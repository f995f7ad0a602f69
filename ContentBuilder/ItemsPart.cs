using System.Collections.Generic;
using ContentModel;

namespace ContentBuilder
{
    public partial class ContentSet
    {
        /// <summary>
        /// Items: a merchant selling a ring and a silver wire, an amulet artificed from the wire, the
        /// Enchant skill and a spell of one pheme to enchant the ring with. Items have durability
        /// 10, as one at 0 is destroyed when the inventories are updated. Boarding School teaches
        /// the actions that open the screens: "Visit the merchant" (Purchase, subject the merchant,
        /// Catalog/Specific Catalog, target Character/Self), "Artifice" and "Enchant" (Artifice
        /// and Enchant effects, which the player answers on the screen they open); it tells the
        /// player of the amulet, the Glow pheme and the Shine spell, so the screens list them.
        /// </summary>
        private void Add30ItemsPart()
        {
            var jewel = Add<ItemType>("Items30.Jewel", p => { p.Name = "Jewel"; p.Magnitude = 1; });
            var material = Add<ItemType>("Items30.Material", p => { p.Name = "Material"; });
            var enchant = Add<Skill>("Items30.Enchant", p => { p.Name = "Enchant"; p.Description = "Binding phemes into items."; p.DominantAttribute = AttributeType.Cunning; p.TrainModifier = 1; });
            var light = Add<SpellType>("Items30.LightType", p => { p.Name = "Light"; });
            var glowPheme = Add<Pheme>("Items30.Glow", p => { p.Name = "Glow"; p.Description = "A faint light."; });
            glowPheme.SpellTypes.Add(Add<PhemeSpellType>("Items30.GlowLight", p => { p.SpellType = light; p.Magnitude = 1; }));
            var shine = Add<Spell>("Items30.Shine", p => { p.Name = "Shine"; p.Description = "The item shines."; });
            shine.Phemes.Add(glowPheme);
            shine.Types.Add(light);
            // The type's lists are read through filtered copies, so they are set whole.
            light.Spells = new List<Spell> { shine };

            var ring = Add<Item>("Items30.Ring", p =>
            {
                p.Name = "Ring"; p.Description = "A plain ring."; p.ItemType = jewel;
                p.Size = 1; p.Quality = 3; p.Worth = 10; p.EnchantSkill = enchant;
                p.DurabilityMagnitude = 10; p.DurabilityMaximum = 10;
            });
            var wire = Add<Item>("Items30.Wire", p =>
            {
                p.Name = "Silver wire"; p.Description = "A coil of silver wire."; p.ItemType = material;
                p.Size = 1; p.Quality = 2; p.Worth = 5; p.DurabilityMagnitude = 10; p.DurabilityMaximum = 10;
            });
            var amulet = Add<Item>("Items30.Amulet", p =>
            {
                p.Name = "Amulet"; p.Description = "A silver amulet."; p.ItemType = jewel;
                p.Size = 1; p.Quality = 1; p.Worth = 20; p.DurabilityMagnitude = 10; p.DurabilityMaximum = 10;
            });
            amulet.Recipe = Add<Recipe>("Items30.AmuletRecipe", p =>
            {
                p.Ingredients.Add(Add<Ingredient>("Items30.AmuletWire", i => { i.IngredientType = IngredientType.Item; i.Item = wire; }));
                p.ArtificingRoll = Add<Roll>("Items30.ArtificingRoll", r => { r.RollType = RollType.Fixed; r.Power = 6; r.Threshold = 3; r.Initiator = Add<RollInitiator>("Items30.ArtificingBy", null); });
                p.FinishingRoll = Add<Roll>("Items30.FinishingRoll", r => { r.RollType = RollType.Fixed; r.Power = 13; r.Threshold = 3; r.Initiator = Add<RollInitiator>("Items30.FinishingBy", null); });
            });
            // The artificing screen reads the recipe of every item the player knows, so an item
            // that cannot be made has an empty one.
            ring.Recipe = Add<Recipe>("Items30.RingRecipe", null);
            wire.Recipe = Add<Recipe>("Items30.WireRecipe", null);
            jewel.Items = new List<Item> { ring, amulet };
            material.Items = new List<Item> { wire };

            var merchant = Add<Catalog>("Items30.Merchant", p => { p.Name = "Merchant"; p.Type = CatalogType.Merchant; p.Description = "A pedlar."; });
            var stock = new List<ItemInstance>();
            foreach (string key in new[] { "Ring", "Wire" })
            {
                Item template = Get<Item>("Items30." + key);
                stock.Add(Add<ItemInstance>("Items30." + key + "ForSale", p =>
                {
                    p.Template = template; p.Name = template.Name; p.Size = template.Size;
                    p.Quality = template.Quality; p.Worth = template.Worth;
                    p.DurabilityMagnitude = template.DurabilityMagnitude; p.DurabilityMaximum = template.DurabilityMaximum;
                    template.Instances.Add(p);
                }));
            }
            merchant.Items = stock;

            Teach(ItemsAction("Visit the merchant", "The student goes shopping.", EffectType.Purchase, e =>
            {
                e.Subject = Add<SelectionItem>("Items30.VisitTheMerchant.Subject", i => { i.SelectionPath = "490001/490002;" + merchant.Guid; });
                e.Target = Add<SelectionItem>("Items30.VisitTheMerchant.Target", i => { i.SelectionPath = "40001/40015/40136"; });
            }));
            Teach(ItemsAction("Artifice", "The student makes an item.", EffectType.Artifice, null));
            Teach(ItemsAction("Enchant", "The student enchants an item.", EffectType.Enchant, null));
            Inform("510002", amulet);
            Inform("510003", glowPheme);
            Inform("510004", shine);
        }

        private Action ItemsAction(string name, string description, EffectType effectType, System.Action<Effect> sections)
        {
            string key = "Items30.Action." + name.Replace(" ", "");
            return Add<Action>(key, p =>
            {
                p.Name = name;
                p.Description = description;
                p.Duration = 1;
                p.DurationType = DurationType.OneTurn;
                p.Effects.Add(Add<Effect>(key + ".Effect", e =>
                {
                    e.Name = name;
                    e.EffectType = effectType;
                    if (sections != null)
                    {
                        sections(e);
                    }
                }));
            });
        }
    }
}
