using System.Linq;
using ContentModel;
using Telmero.DateAndTime;
using Telmero.GameSystems;
using Telmero.Scheduler;
using Telmero.Statistic;
using Telmero.Storage;
using Telmero.Wrappers;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Items: the player's actions that open the Shop, Artificing and Enchant screens, then
    /// the calls those screens and the Inventory make for the player, with the merchant, ring,
    /// silver wire, amulet and Shine spell of the content.
    /// </summary>
    public class ItemTests
    {
        private static Catalog Merchant(RootObject game)
        {
            return game.PurchaseSystem.GetAvailiableMerchants(game.SystemObjects.Player).Single(p => p.Name == "Merchant");
        }

        private static ItemInstance OnSale(RootObject game, string name)
        {
            return game.PurchaseSystem.GetAvailiableItems(Merchant(game)).Single(p => p.Name == name);
        }

        private static void SetMoney(RootObject game, int money)
        {
            game.StatisticSystem.GetEntityStatistic(game.SystemObjects.Player).SetValue(StatisticKey.Money, money);
        }

        private static ActionEx Known(RootObject game, ActionScheduleDay day, PhaseAM phase, string name)
        {
            return game.ActionScheduler.GetAvaliableActions(game.SystemObjects.Player, day, phase).Single(p => p.Action.Name == name);
        }

        /// <summary>
        /// The player (Boarding School) visits the merchant in the morning, artifices in the
        /// afternoon and enchants in the evening. Each effect opens its screen, which answers for
        /// the player through the window: here no window answers, so the visit leaves its merchant
        /// to the Shop and artificing and enchanting make nothing, and the test then makes the
        /// screens' calls.
        /// </summary>
        [Fact]
        public void ItemIsBoughtMovedArtificedAndEnchanted()
        {
            RootObject game = DayTests.StartedGame();
            Player player = game.SystemObjects.Player;
            var inventory = game.InventorySystem.GetInventory(player);
            ActionScheduleDay day = game.ActionScheduler.GetDaySchedule(player, game.NowDateTime.AddDays(1));
            day.MorningAction.Action = Known(game, day, PhaseAM.Morning, "Visit the merchant");
            day.AfternoonAction.Action = Known(game, day, PhaseAM.Afternoon, "Artifice");
            day.EveningAction.Action = Known(game, day, PhaseAM.Evening, "Enchant");

            GameController.ResolveNextDay();
            GameController.NextDay();
            DayTests.WaitForAI();

            EffectEx visit = day.MorningAction.Action.Effects.Single();
            Assert.Equal(ExecutionStatus.Success, visit.ExecutionStatus);
            Catalog merchant = (Catalog)visit.Subjects.Single();
            Assert.Same(Merchant(game), merchant);
            Assert.Equal(ExecutionStatus.Failure, day.AfternoonAction.Action.Effects.Single().ExecutionStatus);
            Assert.Equal(ExecutionStatus.Failure, day.EveningAction.Action.Effects.Single().ExecutionStatus);

            // Shop: buy the ring and the wire with the 20 Boarding School gives.
            ItemInstance ring = OnSale(game, "Ring");
            ItemInstance wire = OnSale(game, "Silver wire");
            Assert.True(game.PurchaseSystem.CanBuyItem(player, ring));
            game.PurchaseSystem.BuyItem(merchant, player, ring);
            game.PurchaseSystem.BuyItem(merchant, player, wire);
            Assert.Equal(5, game.StatisticSystem.GetEntityValue(player, StatisticKey.Money));
            Assert.Equal(new[] { ring }, inventory.Paperdoll);
            Assert.Equal(new[] { wire }, inventory.Backpack);
            Assert.DoesNotContain(ring, game.PurchaseSystem.GetAvailiableItems(merchant));
            // The size the status panel weighs against the limit is what the inventory carries.
            game.StatisticSystem.Update();
            Assert.Equal(2, game.StatisticSystem.GetEntityValue(player, StatisticKey.Size));

            // Artificing: the amulet, which Boarding School tells of, is made from the wire. Strength 1 carries a size
            // of 2, which the ring and the wire fill: the amulet takes the wire's room.
            game.StatisticSystem.GetEntityStatistic(player).SetValue(StatisticKey.Strength, 1);
            var amulet = game.ArtificingSystem.GetItemExsForArtifice(player).Single();
            // The wire in the backpack is chosen as the ingredient when the list is built.
            Assert.Equal(new[] { wire }, game.ArtificingSystem.GetItemInstancesForIngredients(player, amulet));
            Assert.Equal(new[] { wire }, amulet.Ingredients);
            Assert.False(game.ArtificingSystem.CanSelectIngredient(amulet, wire));
            ItemInstance made = game.ArtificingSystem.ArtificeItem(player, amulet);
            Assert.Equal("Amulet", made.Name);
            // Quality: the roll's margin 3 plus the wire's quality 2 less the amulet's 1; worth:
            // 20 times the finishing margin 10, over 10.
            Assert.Equal(4, made.Quality);
            Assert.Equal(20, made.Worth);
            Assert.Equal(new[] { made }, inventory.Backpack);
            Assert.True(wire.IsDestroyed, "wire destroyed");

            // Inventory: the ring goes from the paperdoll to the wardrobe, as a drag does.
            inventory.RemoveItemFromPaperdoll(ring);
            inventory.AddItemToWardrobe(ring);
            Assert.Empty(inventory.Paperdoll);
            Assert.Equal(new[] { ring }, inventory.Wardrobe);

            // Enchanting: the ring takes the Glow pheme and then the Shine spell made of it, both
            // the player's from Boarding School. A failed roll puts in a known pheme of the same
            // spell type, and Glow is the only one.
            Pheme glow = Repository.GetList<Pheme>().Single(p => p.Name == "Glow");
            Spell shine = Repository.GetList<Spell>().Single(p => p.Name == "Shine");
            Assert.Contains(glow, game.EnchantSystem.GetPhemesForEnchant(player));
            game.EnchantSystem.AddPotentialPheme(glow, ring);
            Assert.Equal(new[] { glow }, game.EnchantSystem.EnchantPhemes(player, ring));
            Assert.Equal(new[] { shine }, game.EnchantSystem.GetPotentiallySpells(player, ring));
            Ability ability = game.EnchantSystem.EnchantSpell(player, ring, shine);
            Assert.Equal("Shine", ability.Name);
            Assert.Equal(3, ability.Charge);
            Assert.Contains(ring.Abilities, p => p.Ability == ability);
        }

        [Fact]
        public void AnItemCostingAllTheMoneyCannotBeBought()
        {
            RootObject game = NewGame.Create();
            ItemInstance ring = OnSale(game, "Ring");

            SetMoney(game, 10);
            Assert.False(game.PurchaseSystem.CanBuyItem(game.SystemObjects.Player, ring));
            SetMoney(game, 11);
            Assert.True(game.PurchaseSystem.CanBuyItem(game.SystemObjects.Player, ring));
        }

        /// <summary>
        /// The merchant's catalog gives up what it sells and takes in what it buys, and its stock
        /// follows it at the restock; the screens tell merchants from mail catalogs by their type.
        /// </summary>
        [Fact]
        public void ABoughtItemIsNotRestockedAndASoldOneIs()
        {
            RootObject game = DayTests.StartedGame();
            ItemInstance ring = OnSale(game, "Ring");
            ItemInstance wire = OnSale(game, "Silver wire");
            game.PurchaseSystem.BuyItem(Merchant(game), game.SystemObjects.Player, ring);
            game.PurchaseSystem.BuyItem(Merchant(game), game.SystemObjects.Player, wire);
            int money = game.StatisticSystem.GetEntityValue(game.SystemObjects.Player, StatisticKey.Money);
            game.PurchaseSystem.SellItem(Merchant(game), game.SystemObjects.Player, wire);
            Assert.True(game.StatisticSystem.GetEntityValue(game.SystemObjects.Player, StatisticKey.Money) > money);
            // The merchant's catalog takes the sold item in and gives the bought one up.
            Assert.Contains(wire, Merchant(game).Items);
            Assert.DoesNotContain(ring, Merchant(game).Items);
            // The merchant buys: the Shop screen shows its sell area for SELL, the Inventory
            // marks items for sale for Buy.
            Assert.Equal(CatalogType.SELL, Merchant(game).Type);
            Assert.Equal(CatalogType.Buy, Merchant(game).Type);

            // The morning restock tops the merchant up from its catalog.
            game.PurchaseSystem.Initialize();

            Assert.DoesNotContain(ring, game.PurchaseSystem.GetAvailiableItems(Merchant(game)));
            Assert.Contains(wire, game.PurchaseSystem.GetAvailiableItems(Merchant(game)));
        }

        [Fact]
        public void AnItemHoldsNoMorePhemesThanItsQuality()
        {
            RootObject game = NewGame.Create();
            ItemInstance ring = OnSale(game, "Ring");
            Pheme glow = Repository.GetList<Pheme>().Single(p => p.Name == "Glow");

            for (int i = 0; i < 4; i++)
            {
                game.EnchantSystem.AddPotentialPheme(glow, ring);
            }

            Assert.Equal(3, game.EnchantSystem.GetPotentialPhemes(ring).Count);
        }
    }
}
