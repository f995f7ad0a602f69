using System;
using System.Collections.Generic;
using System.Linq;

using Telmero.AI;
using Telmero.Inventory;
using Telmero.Objects;
using Telmero.Resolving;
using Telmero.Statistic;
using Telmero.Storage;
using Telmero.Wrappers;
using ContentModel;
using Storage;
using Storage.Publish;

namespace Telmero.GameSystems
{
    using Roll = ContentModel.Roll;
    //
    // Требуемые параметры:
    // Персонаж, выполняющий крафт,
    // Предмет (recipe) для которого нужно создать другой предмет
    //
    [Serializable]
    [NonCustomSerialized]
    public class ArtificingSystem : BaseSystem
    {
        //
        // Найдем предметы, доступные персонажу при таких условиях:
        //      - информация как полной сущности 
        public IList<Item> GetItemsForArtifice(Character initiator)
        {
            // Repository.GetList keeps the entities the predicate accepts. An item qualifies only
            // when the character has full information on it, its recipe lists at least one
            // ingredient, and both the artificing and finishing rolls are set. Items that pass
            // here can still be dropped later by GetItemEx when no location meets the
            // prerequisite.
            IList<Item> items = Repository
                .GetList<Item>(
                    delegate(PersistEntity entity)
                    {
                        // игрок должен знать о предмете как минимум все
                        if (Repository.Game.InformationSystem.GetInformationLevel(initiator, entity) != InformationLevel.Full)
                        {
                            return false;
                        }
                        Item item = entity as Item;
                        // рецепт предмета должен содержать ингредиенты
                        if (item.Recipe.Ingredients.Count == 0)
                        {
                            return false;
                        }
                        // предмет должен содержать указатель на роль наделения
                        if (item.Recipe.ArtificingRoll == null)
                        {
                            return false;
                        }
                        // предмет должен содержать указатель на роль отделки
                        if (item.Recipe.FinishingRoll == null)
                        {
                            return false;
                        }
                        return true;
                    }
                );
            return items;
        }

        /// <summary>
        /// Получает коллекцию <see cref="ItemEx" />, которые доступны для изготовления
        /// </summary>
        public IList<ItemEx> GetItemExsForArtifice(Character initiator)
        {
            // Each item is wrapped by GetItemEx, which may visit and leave every visited location
            // to test the prerequisite. Items with no working location come back null and are
            // filtered out, so this list can be shorter than GetItemsForArtifice.
            return GetItemsForArtifice(initiator)
                .Select(item => GetItemEx(initiator, item))
                .Where(itemEx => itemEx != null)
                .ToList();
        }

        /// <summary>
        /// Возвращает коллекцию подходящих для выбора предметов
        /// </summary>
        /// <param name="initiator">Персонаж</param>
        /// <param name="selectedItem"></param>
        /// <returns></returns>
        public IList<ItemInstance> GetItemInstancesForIngredients(Character initiator, ItemEx selectedItem)
        {
            
            // Candidates come from the backpack, then the paperdoll, then either the wardrobe or
            // the item location's inventory. These are the same sources CheckIngredients accepts
            // later. CanBeIngredient tests only the type match, so instances already chosen for
            // other slots still appear in the list.
            Inventory.Inventory inventory = Repository.Game.InventorySystem.GetInventory(initiator);

            List<ItemInstance> instances = inventory.Backpack.Where(
                delegate(ItemInstance itemInstance)
                {
                    return CanBeIngredient(selectedItem, itemInstance);
                }
            ).ToList();
            instances.AddRange(
                inventory.Paperdoll.Where(
                    delegate(ItemInstance itemInstance)
                    {
                        return CanBeIngredient(selectedItem, itemInstance);
                    }
                ).ToList()
            );
            
            // Проверяем, находится ли выбранный предмет для наделения в доме
            if (selectedItem.Location == Repository.Game.VisitSystem.GetOwnerLocation(initiator) || selectedItem.Location== null)
            {
                // Персонаж - владелец, то можно использовать вещи из шкафа
                instances.AddRange(inventory.Wardrobe.Where(
                    delegate(ItemInstance itemInstance)
                    {
                        // This wardrobe branch is taken when the selected item's location is the
                        // owner's home or is null; GetItemEx sets the home location when the
                        // prerequisite already holds where the character is.
                        return CanBeIngredient(selectedItem, itemInstance);
                    }
                ));
            }
            else
            {
                // Используем вещи текущей локации
                instances.AddRange(selectedItem.Location.Inventory.Where(
                    delegate(ItemInstance itemInstance)
                    {
                        // Otherwise that location's own Inventory is searched; GetItemEx stores
                        // such a location when the prerequisite only holds away from home.
                        return CanBeIngredient(selectedItem, itemInstance);
                    }
                ).ToList()
                );
            }
            return instances;
        }

        /// <summary>
        /// Может ли данный предмет-ингредиент, подходящий к данному предмету для наделения, быть выбран
        /// </summary>
        /// <param name="itemEx"></param>
        /// <param name="itemInstance"></param>
        /// <returns></returns>
        public bool CanSelectIngredient(ItemEx itemEx, ItemInstance itemInstance)
        {
            // Ingredients holds the instances already selected, so picking the same instance twice
            // is refused before any slot lookup.
            if (itemEx.Ingredients.Contains(itemInstance))
            {
                return false;
            }

            // The result is true only if some still-empty recipe slot accepts the instance. For
            // example, with two slots of the same ItemType and the first one filled, the second
            // slot still makes a matching instance selectable.
            Ingredient ingredient = GetIngredientRequirement(itemEx, itemInstance);
            if (ingredient != null)
            {
                return true;
            }

            return false;
        }

        public void SelectIngredient(ItemEx itemEx, ItemInstance itemInstance)
        {
            // The instance goes into the first unfilled slot it matches, in recipe order; with no
            // match nothing changes. Unlike CanSelectIngredient, this does not test whether the
            // instance is already in Ingredients.
            Ingredient ingredient = GetIngredientRequirement(itemEx, itemInstance);
            if (ingredient != null)
            {
                itemEx.AddIngredient(ingredient, itemInstance);
            }
            return;
        }

        public void DeselectIngredient(ItemEx itemEx, ItemInstance itemInstance)
        {
            itemEx.RemoveIngredient(itemInstance);
            return;
        }

        //
        // Наделить или создать новый предмет
        // На входе:
        //      - персонаж, который создает
        //      - рецепт, по которому создается
        // На выходе: 
        //      - предмет, который был созданнм
        //      или
        //      - null, если произошла какая-то ошибка процесса создания (например, не хватает каких-то материалов или распределение бюджета не может быть выполнено)
        public ItemInstance ArtificeItem(Character initiator, ItemEx itemEx)
        {
            // A missing wrapper or template ends the call before any location change, so no
            // LeaveLocation is needed on this exit.
            if (itemEx == null || itemEx.Item == null)
            {
                return null;
            }

            // The starting location is remembered so that LeaveLocation can later tell whether the
            // character began at home. Only then was a visit attempted, and only then is it
            // undone; every exit below passes this value.
            Location oldLocation = Repository.Game.VisitSystem.GetCurrentLocation(initiator);
            // Если персонаж дома, попытаемся посетить локацию предмета
            if (oldLocation == Repository.Game.VisitSystem.GetOwnerLocation(initiator) &&
                Repository.Game.VisitSystem.Visit(itemEx.Location, initiator, false) != SystemExecutionResult.Success)
            {
                // The visit failed, yet LeaveLocation still runs; because oldLocation is home on
                // this path, it calls VisitSystem.Leave.
                LeaveLocation(initiator, oldLocation);
                return null;
            }
            
            // Проверяем предварительные условия
            if (itemEx.HasSuccessPrerequisite == false)
            {
                // HasSuccessPrerequisite is the flag GetItemEx set when it built the wrapper; it
                // is not re-evaluated here.
                LeaveLocation(initiator, oldLocation);
                return null;
            }
            // Проверяем наличие всех ингредиентов
            if (CheckIngredients(initiator, itemEx) == false)
            {
                // CheckIngredients runs after the visit, so its location lookups search the item's
                // location rather than the home wardrobe when the two differ.
                LeaveLocation(initiator, oldLocation);
                return null;
            }
            // Без места в рюкзаке созданный предмет некуда положить
            if (itemEx.HasFreeSizeInBackpack == false)
            {
                LeaveLocation(initiator, oldLocation);
                return null;
            }

            // The selected instances are read once; this same list feeds the quality sum and is
            // later destroyed.
            IList<ItemInstance> ingredients = itemEx.Ingredients;
            // Quality is the plain sum of the ingredient qualities. For example, ingredients of
            // quality 3 and 4 give 7.
            int quality = ingredients.Sum(
                delegate(ItemInstance ingredient) { return ingredient.Quality; }
            );
            // The modifier is that sum minus the template's quality. With the sum of 7 against an
            // item quality of 5 it is +2, while a single quality-2 ingredient against the same
            // item gives -3.
            int qualityModifier = quality - itemEx.Item.Quality;

            // Абстрактный предмет баланса не имеет, поэтому в случае его отсутствия (нет возможности создать предмет),
            // будем его считать равным 1
            int balance = 1;
            // With no artificing roll the balance stays at the default of 1; otherwise the roll's
            // Power replaces it.
            if (itemEx.Item.Recipe.ArtificingRoll != null)
            {
                balance = Repository.Game.RollSystem.CalculateRoll(initiator, null, itemEx.Item.Recipe.ArtificingRoll).Power;
            }

            // Рассчитываем баланс с помощью качества ингредиентов
            int modifiedBalance = balance + qualityModifier;
            
            // Предмет не был создан, так как бюджет не распределен
            ItemInstance itemInstance = null;

            // Continuing the example, a roll power of 4 with modifier +2 gives a modifiedBalance
            // of 6 and a normal item. A power of 1 with modifier -3 gives -2, which takes this
            // branch and yields the recipe's FailureItem, or null when none is set.
            if (modifiedBalance <= 0) // В особо трагичных случаях, мы можем создать испорченный предмет, предусмотренный в рецепте как FailureItem
            {
                // Создавать испорченный предмет будем только если он предусмотрен в рецепте, иначе вернем null, как бюджет не распределен
                if (itemEx.Item.Recipe.FailureItem != null)
                {
                    // The failure item is built here rather than through CreateItemInstance. It
                    // receives only its template, its registration in the template's Instances and
                    // its name, then InitializeItem, before being saved. No quality, worth or
                    // abilities are set in this method.
                    itemInstance = Repository.Game.RootDB.CreateObject<ItemInstance>();

                    itemInstance.Template = itemEx.Item.Recipe.FailureItem;
                    itemEx.Item.Recipe.FailureItem.Instances.Add(itemInstance);

                    itemInstance.Name = itemInstance.Template.Name;

                    // InitializeItem runs before SaveObject, so the saved state includes whatever
                    // initialisation sets.
                    Repository.Game.InventorySystem.InitializeItem(itemInstance);
                    Repository.Game.RootDB.SaveObject(itemInstance);
                }
            }
            else
            {
                // бюджет распределен
                // Получаем значения полезных: стоимости и <отделки>
                int worth = itemEx.Item.Worth;
                int finishingPower = 1; // если нет необходимости отделки, выбираем минимальное значение (1)
                if (itemEx.Item.Recipe.FinishingRoll != null)
                {
                    // The finishing roll's Power replaces the default of 1 only when the recipe
                    // defines that roll.
                    finishingPower = Repository.Game.RollSystem.CalculateRoll(initiator, null, itemEx.Item.Recipe.FinishingRoll).Power;
                }
                // Integer arithmetic is used here. A worth of 40 with finishing power 7 gives
                // 280/10 = 28, and power 1 gives 4. For a positive worth, powers below 10 lower
                // the value and powers above 10 raise it. A negative power gives a negative
                // product, which the next line clamps to 0.
                int modifiedWorth = worth*finishingPower/10;
                if (modifiedWorth < 0) modifiedWorth = 0;

                // Создаем "наделенный" экземпляр предмета с помощью помощника
                itemInstance = CreateItemInstance(itemEx.Item, balance, modifiedBalance, finishingPower, modifiedWorth);
            }



            ////////////////////////////////////////////////////////////////////
            // Предмет создан 
            ////////////////////////////////////////////////////////////////////
            if (itemInstance != null)
            {
                Inventory.Inventory inventory = Repository.Game.InventorySystem.GetInventory(initiator);

                // Пробуем разместить предмет в рюкзаке персонажа
                if (itemEx.HasFreeSizeInBackpack)
                {
                    // Backpack space was already required above, and the flag is tested again
                    // before the item is added.
                    inventory.AddItemToBackpack(itemInstance);
                }

                // Убираем ингредиенты наделения из того, где они были
                foreach (ItemInstance ingredient in ingredients)
                {
                    // Ingredients are destroyed only when something was created, a failure item
                    // included. When modifiedBalance is not positive and the recipe has no
                    // FailureItem, they stay where they were.
                    Repository.Game.RootDB.DestroyObject(ingredient);
                }

                LeaveLocation(initiator, oldLocation);

                // Возвращаем результат работы системы: созданный предмет
                return itemInstance;
            }
            
            // Функия: если ничего не было создано - вернем персонажа туда, откуда его перебрасывали и выйдем с пустыми руками

            LeaveLocation(initiator, oldLocation);
            return null;
        }

        /// <summary>
        /// confidenceValue ends as -2 when either roll is missing or is not of Section type, and -1
        /// when a skill still below its maximum should be trained. It is 0 otherwise, including
        /// every null return before EvaluateDifficulty runs.
        /// </summary>
        public ItemEx GetItemSelectByAI(Character initiator, out int confidenceValue)
        {
            confidenceValue = 0;
            ICollection<Item> items = GetItemsForArtifice(initiator);
            if (items.Count == 0)
            {
                return null;
            }

            List<Item> sortedItems = new List<Item>(items);
            // ItemAIComparier sorts in ascending order by combined skill level, then by
            // attributes. The last element is the item the character is best suited for, and it is
            // the only item tried.
            sortedItems.Sort(new ItemAIComparier(initiator));

            // если возможно создать лучший запрос, то он в конце
            ItemEx itemEx = GetItemEx(initiator, sortedItems[sortedItems.Count - 1]);
            // GetItemEx returns null when the prerequisite fails both in the current situation and
            // at every visited location.
            if (itemEx == null)
            {
                return null;
            }
            if (itemEx.HasIngredients == false)
            {
                // ObtainIngredients does not add anything to itemEx itself. It triggers at most
                // one AI action toward one missing ingredient.
                ObtainIngredients(initiator, itemEx);
            }

            // EvaluateDifficulty may itself run a skill-expanding action and return false, in
            // which case nothing is offered this time.
            if (EvaluateDifficulty(initiator, itemEx, out confidenceValue) == false)
            {
                return null;
            }

            // Even with an acceptable difficulty, the item is returned only when HasIngredients
            // holds.
            if (itemEx.HasIngredients == false)
            {
                return null;
            }

            return itemEx;
        }

    #region private members

        /// <summary>
        /// Holds the instances claimed during one ingredient search. GetIngredientByItem and
        /// GetIngredientByItemType skip anything listed here and add what they return, so within a
        /// FindIngredients pass two slots never receive the same instance.
        /// </summary>
        private readonly List<ItemInstance> _usedItemInstances = new List<ItemInstance>();
        // Check if item can be an ingredient and if so can be selected for current item's artifice 
        private Ingredient GetIngredientRequirement(ItemEx itemEx, ItemInstance itemInstance)
        {
            // Slots are scanned in recipe order, and the first unfilled one that accepts the
            // instance wins.
            foreach (Ingredient ingredient in itemEx.Item.Recipe.Ingredients)
            {
                // не подходит те, которые ингредиенты уже подобраны
                if (itemEx.GetIngredientItem(ingredient) != null)
                {
                    continue;
                }
                // и не подходит предмет, не того типа
                if (ingredient.IngredientType == IngredientType.Item)
                {
                    // An Item slot needs the exact template; on a mismatch the loop moves on to
                    // the next slot without trying the ItemType rule.
                    if (ingredient.Item != itemInstance.Template)
                    {
                        continue;
                    }
                    return ingredient;
                }
                // An ItemType slot accepts any instance whose template has that type, so different
                // templates of one type all fit the same slot.
                if (ingredient.IngredientType == IngredientType.ItemType && ingredient.ItemType == itemInstance.Template.ItemType)
                {
                    return ingredient;
                }
            }
            return null;
        }

        private bool CanBeIngredient(ItemEx itemEx, ItemInstance itemInstance)
        {
            // This uses the same matching as GetIngredientRequirement but ignores whether a slot
            // is already filled, so it only answers whether the instance fits the recipe at all.
            foreach (Ingredient ingredient in itemEx.Item.Recipe.Ingredients)
            {
                if (ingredient.IngredientType == IngredientType.Item)
                {
                    if (ingredient.Item != itemInstance.Template)
                    {
                        continue;
                    }
                    return true;
                }
                if (ingredient.IngredientType == IngredientType.ItemType && ingredient.ItemType == itemInstance.Template.ItemType)
                {
                    return true;
                }
            }
            return false;
        }

        [Serializable]
        private class ItemInstanceWorthComparer : IComparer<ItemInstance>
        {
            /// <summary>
            /// Sorts in ascending order of Worth; GetIngredientByItemType takes the last element,
            /// which is the most valuable match.
            /// </summary>
            public int Compare(ItemInstance x, ItemInstance y)
            {
                return x.Worth.CompareTo(y.Worth);
            }
        }

        //
        // Создает экземпляр нового предмета, максимально используя функции наделения или создаения
        //
        private ItemInstance CreateItemInstance(Item item, int artificingPower, int quality, int finishingPower, int worth)
        {
            if (item == null)
            {
                return null;
            }
            
            // создаем объект
            ItemInstance itemInstance = Repository.Game.RootDB.CreateAndSaveObject<ItemInstance>();

            // заполняем его нужной информацией ИМЕННО образца предметов, так как ничего не известно из другого
            itemInstance.Template = item;
            // The new instance points to its template and is also registered in the template's
            // Instances list.
            item.Instances.Add(itemInstance);

            itemInstance.Name = itemInstance.Template.Name;
            // Size, concealability, legality and durability magnitude are copied from the
            // template, while quality and worth come from the values computed in ArtificeItem.
            itemInstance.Size = itemInstance.Template.Size;
            itemInstance.Concealability = itemInstance.Template.Concealability;
            itemInstance.Illegal = itemInstance.Template.Illegal;
            itemInstance.DurabilityMagnitude = itemInstance.Template.DurabilityMagnitude;
            // On the ArtificeItem path this is modifiedBalance, which is always positive here
            // because the else-branch requires it.
            itemInstance.Quality = quality;
            itemInstance.Worth = worth;

            // Добавляю аффинити, пока не будет либо превышено качество, либо количество аффинити в системе
            foreach (Affinity itemAffinity in itemInstance.Template.Affinities)
            {
                // The count is tested before each add, so the loop stops once the list holds more
                // than quality entries. With quality 2 and five template affinities, three are
                // added.
                if (itemInstance.Affinities.Count > quality) break;
                itemInstance.Affinities.Add(itemAffinity);
            }

            // Добавляем в экземпляр способности только отвечающие порогу наделения способности
            foreach (ItemAbility ability in itemInstance.Template.Abilities)
            {
                // Template abilities are attached as the same objects when the raw artificing
                // power reaches their Threshold. For example, power 4 keeps thresholds up to 4 and
                // drops 5 and above.
                if (artificingPower >= ability.Threshold)
                {
                    itemInstance.Abilities.Add(ability);
                }
            }

            // Добавляем в экземпляр способности только отвечающие порогу отделка способности
            foreach (Enchantment enchantment in itemInstance.Template.Enchantments)
            {
                foreach (EnchantmentAbility ability in enchantment.Abilities)
                {
                    // Enchantment abilities are tested against finishing power instead. Each one
                    // that passes becomes a newly created and saved ItemAbility, carrying the
                    // ability, its threshold and the enchantment's item.
                    if (finishingPower >= ability.Threshold)
                    {
                        ItemAbility itemAbility = Repository.Game.RootDB.CreateAndSaveObject<ItemAbility>();
                        itemAbility.Ability = ability.Ability;
                        itemAbility.Item = ability.Enchantment.Item;
                        itemAbility.Threshold = ability.Threshold;
                        itemInstance.Abilities.Add(itemAbility);  
                    }
                }
            }
            return itemInstance;
        }

        /// <summary>
        /// Undoes the visit made in ArtificeItem: Leave is called only when the remembered start
        /// location is the owner's home, since only then was a Visit attempted.
        /// </summary>
        private void LeaveLocation(Character initiator, Location location)
        {
            // если исходная локация - дом, покидаем посещенную локацию
            if (location == Repository.Game.VisitSystem.GetOwnerLocation(initiator))
            {
                Repository.Game.VisitSystem.Leave(initiator);
            }
        }

        /// <summary>
        /// Takes at most one step per call toward one missing ingredient. In order, it tries an
        /// action that adds the ingredient, then a purchase, then a transfer from another
        /// character, and finally any action that raises money.
        /// </summary>
        private void ObtainIngredients(Character initiator, ItemEx itemEx)
        {
            // пытаемся что-то сделать чтобы отсутствующие ингредиенты появились
            // выбираем ингредиент из отсутствующеих
            List<Ingredient> missedIngredients = itemEx.Item.Recipe.Ingredients.Where(
                delegate(Ingredient ingredient) { return itemEx.GetIngredientItem(ingredient) == null; }
            ).ToList();
            // RandomGenerator.Next with the list's count picks an index among the slots that still
            // lack an instance.
            Ingredient requiredIngredient = missedIngredients[RandomGenerator.Next(missedIngredients.Count)];

            // первая попытка - добавить ингредиент - через действия добавления ингредиента
            if (ExecuteAddIngredient(initiator, requiredIngredient))
            {
                return;
            }
            // вторая попытка - купить ингредиент - через действия покупки ингредиента
            if (ExecutePurchaseIngredient(initiator, requiredIngredient))
            {
                return;
            }
            // третья попытка - похитить ингредиент - через действия передачи предмета
            if (ExecuteTransferIngredient(initiator, requiredIngredient))
            {
                return;
            }
            // четвертая попытка - получить деньги - через действия увеличения денег
            ExecuteExpandMoney(initiator);
        }

        private bool EvaluateDifficulty(Character initiator, ItemEx itemEx, out int confidenceValue)
        {
            confidenceValue = 0;
            Roll artificingRoll = itemEx.Item.Recipe.ArtificingRoll;
            Roll finishingRoll = itemEx.Item.Recipe.FinishingRoll;

            // Difficulty is estimated only for Section rolls. Anything else returns true with -2,
            // so the AI proceeds without an estimate.
            if (artificingRoll == null || finishingRoll == null || artificingRoll.RollType != RollType.Section || finishingRoll.RollType != RollType.Section)
            {
                confidenceValue = -2;
                return true;
            }

            // The success and failure chances of both rolls are compared below against a bar of 50
            // plus the character's Courage.
            int artificingSuccessChance = Repository.Game.RollSystem.GetProbabilitySuccessChance(
                initiator, artificingRoll.Threshold, artificingRoll.Initiator);
            int artificingFailureChance = Repository.Game.RollSystem.GetProbabilityFailureChance(
                initiator, artificingRoll.Threshold, artificingRoll.Initiator);
            int finishingSuccessChance = Repository.Game.RollSystem.GetProbabilitySuccessChance(
                initiator, finishingRoll.Threshold, finishingRoll.Initiator);
            int finishingFailureChance = Repository.Game.RollSystem.GetProbabilityFailureChance(
                initiator, finishingRoll.Threshold, finishingRoll.Initiator);

            int courage = Repository.Game.CharacterSystem.GetValue(initiator, StatisticKey.Courage);

            // если есть высокая вероятность неуспеха наделения или малая вероятность успеха, то
            // есть смысл тренировать скилл
            if (artificingFailureChance > 50 + courage || artificingSuccessChance < 50 + courage)
            {
                // Example: a courage of 10 sets the bar at 60, so an artificing failure chance of
                // 65 or a success chance of 55 enters this branch. When the roll has no skill, the
                // branch does nothing and the finishing roll is checked next.
                if (artificingRoll.Initiator.Skill != null)
                {
                    // если скилл еще не максмимальный, то 
                    if (Repository.Game.SkillSystem.GetActorSkillLevel(initiator, artificingRoll.Initiator.Skill)
                        < Repository.Game.SkillSystem.GetActorSkillMaximum(initiator, artificingRoll.Initiator.Skill))
                    {
                        // A skill below its maximum gives -1 and true, so crafting proceeds with
                        // low confidence rather than being dropped.
                        confidenceValue = -1;
                        return true;
                    }

                    // как скилл стал максимальным, пробуем его улучшить
                    AIHelper.ExecuteExpandSkill(initiator, artificingRoll.Initiator.Skill);
                    // At maximum skill, ExecuteExpandSkill is run instead, and false makes
                    // GetItemSelectByAI return null.
                    return false;
                }
            }
            // The finishing roll gets the same treatment, and this check is reached only when the
            // artificing check did not return.
            if (finishingFailureChance > 50 + courage || finishingSuccessChance < 50 + courage)
            {
                if (finishingRoll.Initiator.Skill != null)
                {
                    // если скилл еще не максмимальный, то 
                    if (Repository.Game.SkillSystem.GetActorSkillLevel(initiator, finishingRoll.Initiator.Skill)
                        < Repository.Game.SkillSystem.GetActorSkillMaximum(initiator, finishingRoll.Initiator.Skill))
                    {
                        confidenceValue = -1;
                        return true;
                    }

                    // как скилл стал максимальным, пробуем его улучшить
                    AIHelper.ExecuteExpandSkill(initiator, finishingRoll.Initiator.Skill);
                    return false;
                }
            }

            // Both rolls clear the courage bar or have no skill, so the confidence value stays 0.
            return true;
        }

        [Serializable]
        class ItemAIComparier : IComparer<Item>
        {
            /// <summary>
            /// The character whose skill levels and attribute values drive every comparison made by
            /// this comparer.
            /// </summary>
            private readonly Character _character;

            public ItemAIComparier(Character character)
            {
                _character = character;
            }
            
            public int Compare(Item x, Item y)
            {
                // The skill total adds the character's level in each roll's initiator skill; a
                // missing roll or a missing skill adds nothing.
                int skillX = 0;
                if (x.Recipe.ArtificingRoll != null && x.Recipe.ArtificingRoll.Initiator.Skill != null)
                {
                    skillX += Repository.Game.SkillSystem.GetActorSkillLevel(_character, x.Recipe.ArtificingRoll.Initiator.Skill);
                }
                if (x.Recipe.FinishingRoll != null && x.Recipe.FinishingRoll.Initiator.Skill != null)
                {
                    skillX += Repository.Game.SkillSystem.GetActorSkillLevel(_character, x.Recipe.FinishingRoll.Initiator.Skill);
                }

                int skillY = 0;
                if (y.Recipe.ArtificingRoll != null && y.Recipe.ArtificingRoll.Initiator.Skill != null)
                {
                    skillY += Repository.Game.SkillSystem.GetActorSkillLevel(_character, y.Recipe.ArtificingRoll.Initiator.Skill);
                }
                if (y.Recipe.FinishingRoll != null && y.Recipe.FinishingRoll.Initiator.Skill != null)
                {
                    skillY += Repository.Game.SkillSystem.GetActorSkillLevel(_character, y.Recipe.FinishingRoll.Initiator.Skill);
                }


                // The attribute total adds the character's value for each existing roll's
                // initiator attribute and is used only to break ties in skill.
                int attributeX = 0;

                if (x.Recipe.ArtificingRoll != null)
                {
                    attributeX += Repository.Game.CharacterSystem.GetValue(_character,
                        StatisticKeyHelper.GetAttributeStatisticKey(x.Recipe.ArtificingRoll.Initiator.Attribute));
                }
                if (x.Recipe.FinishingRoll != null)
                {
                    attributeX += Repository.Game.CharacterSystem.GetValue(_character,
                        StatisticKeyHelper.GetAttributeStatisticKey(x.Recipe.FinishingRoll.Initiator.Attribute));
                }

                int attributeY = 0;

                if (y.Recipe.ArtificingRoll != null)
                {
                    attributeY += Repository.Game.CharacterSystem.GetValue(_character,
                        StatisticKeyHelper.GetAttributeStatisticKey(y.Recipe.ArtificingRoll.Initiator.Attribute));
                }
                if (y.Recipe.FinishingRoll != null)
                {
                    attributeY += Repository.Game.CharacterSystem.GetValue(_character,
                        StatisticKeyHelper.GetAttributeStatisticKey(y.Recipe.FinishingRoll.Initiator.Attribute));
                }


                // Example: skill totals of 5 and 4 rank X above Y whatever the attributes are.
                // Totals of 4 and 4 with attributes of 12 and 15 rank Y above X.
                if (skillX == skillY)
                {
                    return attributeX.CompareTo(attributeY);
                }
                return skillX.CompareTo(skillY);
            }
        }

        private IEnumerable<PrerequisiteWrapperBase> GetAvailableOptions(Character initiator)
        {
            // The cast to Student throws InvalidCastException for any other kind of Character.
            return Repository.Game.AISystem.GetAvailableAIOptions((Student)initiator);
        }

        #region addingredient
        // add ingredient
        private bool ExecuteAddIngredient(Character initiator, Ingredient ingredient)
        {
            // An option qualifies when its action carries an inventory-add effect for this
            // ingredient. One qualifying option is chosen with RootDB.GetRandomObject and
            // executed.
            List<PrerequisiteWrapperBase> options = GetAvailableOptions(initiator).Where(
                delegate(PrerequisiteWrapperBase option)
                {
                    return IsAddIngredientAction(initiator, option.ActionEntity, ingredient);
                }
            ).ToList();
            if (options.Count == 0)
            {
                return false;
            }
            AIHelper.ExecuteAction(initiator, RootDB.GetRandomObject(options) as PrerequisiteWrapperBase);
            return true;
        }
        private bool IsAddIngredientAction(Character initiator, ActionEntityBase action, Ingredient ingredient)
        {
            // Direct effects are checked first, then the effects of every roll; the first match
            // ends the search.
            for (int j = 0; j < action.Effects.Count; ++j)
            {
                if (IsAddEffect(initiator, action.Effects[j], ingredient)) return true;
            }
            for (int i = 0; i < action.Rolls.Count; ++i)
            {
                for (int j = 0; j < action.Rolls[i].Effects.Count; ++j)
                {
                    if (IsAddEffect(initiator, action.Rolls[i].Effects[j], ingredient)) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// An effect counts when its subject path leads to this ingredient, CombatAIHelper.IsMatch
        /// accepts it for the initiator, and its Magnitude is positive.
        /// </summary>
        private bool IsAddEffect(Character initiator, Effect effect, Ingredient ingredient)
        {
            // Нужно проверить третью категорию, а именно - тот-ли обьект у сабьекта из нашего наделяемого предмета
            if (IsEffectSubjectContainsAddIngredient(effect, ingredient) &&
                CombatAIHelper.IsMatch(effect, initiator.Guid, initiator) && effect.Magnitude > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// The prefix that every accepted inventory-add subject path must start with; the longer
        /// arrays below begin with the same three values.
        /// </summary>
        private readonly int[] s_path_1 = { 430001, 430002, 430017 };
        private bool IsEffectSubjectContainsAddIngredient(Effect effect, Ingredient ingredient)
        {
            if (effect.EffectType != EffectType.InventoryCollectionAdd)
            {
                return false;
            }
            if (effect.Subject == null)
            {
                return false;
            }
            SelectionPath subjectPath = new SelectionPath(effect.Subject);
            if (subjectPath.StartsWith(s_path_1) == false)
            {
                return false;
            }
            if (ingredient.IngredientType == IngredientType.Item)
            {
                // For an Item slot the path must also match the longer prefix, carrying the guids
                // of the item's type and of the item itself, so the effect adds exactly this
                // template.
                if (subjectPath.StartsWith(
                    new int[] { 430001, 430002, 430017, 860017, 860018, 0, 860019, -1 },
                    new Guid[] {ingredient.Item.ItemType.Guid, ingredient.Item.Guid})
                )
                {
                    return true;
                }
                return false;
            }
            // For an ItemType slot a different continuation is required, carrying only the type's
            // guid.
            if (subjectPath.StartsWith(
                new int[] { 430001, 430002, 430017, 860020, 860025, 860026, 0 },
                new Guid[] {ingredient.ItemType.Guid})
            )
            {
                return true;
            }
            return false;
        }
        #endregion addingredient
            
        #region purchaseingredient
        // purchase ingredient
        private bool ExecutePurchaseIngredient(Character initiator, Ingredient ingredient)
        {
            // Catalogs are computed once, before the options are filtered, so every option is
            // tested against the same list.
            List<Catalog> catalogList = GetCatalogs(initiator, ingredient);

            IEnumerable<PrerequisiteWrapperBase> options = GetAvailableOptions(initiator);
            List<PrerequisiteWrapperBase> purchaseActions = 
                options.Where((entity) => IsPurchaseAction(initiator, entity.ActionEntity, catalogList)).ToList();
            if (purchaseActions.Count == 0)
            {
                return false;
            }
            AIHelper.ExecuteAction(initiator, RootDB.GetRandomObject(purchaseActions) as PrerequisiteWrapperBase);
            return true;
        }
        private bool IsPurchaseAction(Character initiator, ActionEntityBase action, List<Catalog> catalogList)
        {
            for (int j = 0; j < action.Effects.Count; ++j)
            {
                if (IsPurchaseEffect(initiator, action.Effects[j], catalogList)) return true;
            }
            for (int i = 0; i < action.Rolls.Count; ++i)
            {
                for (int j = 0; j < action.Rolls[i].Effects.Count; ++j)
                {
                    if (IsPurchaseEffect(initiator, action.Rolls[i].Effects[j], catalogList)) return true;
                }
            }
            return false;
        }
        private bool IsPurchaseEffect(Character initiator, Effect effect, List<Catalog> catalogList)
        {
            // Unlike the add and money effects, a purchase effect needs no positive Magnitude.
            if (IsEffectSubjectContainsPurchase(effect, catalogList) &&
                CombatAIHelper.IsMatch(effect, initiator.Guid, initiator))
            {
                return true;
            }
            return false;
        }
        private bool IsEffectSubjectContainsPurchase(Effect effect, List<Catalog> catalogList)
        {
            if (effect.EffectType != EffectType.CatalogPurchase)
            {
                return false;
            }
            // A missing subject or an empty path disqualifies the effect before any guid
            // comparison.
            if (effect.Subject == null || effect.Subject.Path.Count == 0)
            {
                return false;
            }
            // The effect matches when any guid of its subject equals the guid of any catalog found
            // for the ingredient; an empty catalog list gives false.
            List<Guid> subjectGuids = effect.Subject.Guids;
            if (subjectGuids.Count > 0)
            {
                for (int i = 0; i < catalogList.Count; ++i)
                {
                    if (subjectGuids.Contains(catalogList[i].Guid))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        private List<Catalog> GetCatalogs(Character initiator, Ingredient ingredient)
        {
            // Ordinary catalogs are collected first, then merchants. The break after the first
            // matching item adds each catalog at most once per source list.
            List<Catalog> catalogs = new List<Catalog>();

            PurchaseSystem purchaseSystem = Repository.Game.PurchaseSystem;

            List<Catalog> usualCatalogList = purchaseSystem.GetAvailiableCatalogs(initiator);
            for (int i = 0; i < usualCatalogList.Count; ++i)
            {
                List<ItemInstance> itemInstances = purchaseSystem.GetAvailiableItems(usualCatalogList[i]);
                for (int k = 0; k < itemInstances.Count; ++k)
                {
                    if (IsCatalogItemAsIngridient(ingredient, itemInstances[k]))
                    {
                        catalogs.Add(usualCatalogList[i]);
                        break;
                    }
                }
            }
            List<Catalog> merchantCatalogList = purchaseSystem.GetAvailiableMerchants(initiator);
            for (int j = 0; j < merchantCatalogList.Count; ++j)
            {
                List<ItemInstance> merchantInstances = purchaseSystem.GetAvailiableItems(merchantCatalogList[j]);
                for (int k = 0; k < merchantInstances.Count; ++k)
                {
                    if (IsCatalogItemAsIngridient(ingredient, merchantInstances[k]))
                    {
                        catalogs.Add(merchantCatalogList[j]);
                        break;
                    }
                }
            }
            return catalogs;
        }
        private bool IsCatalogItemAsIngridient(Ingredient ingredient, ItemInstance instance)
        {
            // Same rule as CanBeIngredient: an exact template for Item slots, the template's type
            // otherwise.
            if (ingredient.IngredientType == IngredientType.Item)
            {
                return ingredient.Item == instance.Template;
            }
            else
            {
                return ingredient.ItemType == instance.Template.ItemType;
            }
        }
        #endregion purchaseingredient

        #region transferingredient
        // transfer ingredient
        private bool ExecuteTransferIngredient(Character initiator, Ingredient ingredient)
        {
            // The attempt is made only when ChanceGenerator.ChanceLessRealized accepts 5 plus the
            // character's DeceptionChance; otherwise the method returns false at once.
            if (ChanceGenerator.ChanceLessRealized(5 + Repository.Game.CharacterSystem.GetValue(
                initiator, StatisticKey.DeceptionChance)))
            {
                // Only characters about whom the initiator has full information are searched, in
                // the order returned.
                IList<Character> establishedCharacters = Repository.Game.InformationSystem
                    .GetFullInformationLevelEntities<Character>(initiator);
                foreach (Character character in establishedCharacters)
                {
                    // GetIngredient runs with the other character as the initiator, so it searches
                    // that character's backpack, then their wardrobe or current location, then
                    // their paperdoll. Any instance it finds is also added to _usedItemInstances
                    // and stays there until the next FindIngredients clears the list.
                    ItemInstance itemInstance = ingredient.IngredientType == IngredientType.Item
                        ? GetIngredient(character, ingredient.Item)
                        : GetIngredient(character, ingredient.ItemType);
                    if (itemInstance != null)
                    {
                        // The loop stops at the first character holding a match and returns the
                        // transfer's result.
                        return ExecuteTransferItem(initiator, character, itemInstance);
                    }
                }
            }
            return false;
        }
        private bool ExecuteTransferItem(Character initiator, Character ownerOfItem, ItemInstance itemInstance)
        {
            return false;
        }
        #endregion transferingredient

        #region expandmoney
        // expand money
        private void ExecuteExpandMoney(Character initiator)
        {
            // Options whose action raises money, through a ComplexModifier effect on the matching
            // subject path with positive magnitude, are collected, and one is executed at random.
            // When there are none, nothing happens.
            IEnumerable<PrerequisiteWrapperBase> options = GetAvailableOptions(initiator);
            List<PrerequisiteWrapperBase> purchaseActions = options.Where(
                (entity) => IsExpandMoneyAction(initiator, entity.ActionEntity)).ToList();
            if (purchaseActions.Count == 0)
            {
                return;
            }
            AIHelper.ExecuteAction(initiator, RootDB.GetRandomObject(purchaseActions) as PrerequisiteWrapperBase);
        }
        private bool IsExpandMoneyAction(Character initiator, ActionEntityBase entity)
        {
            for (int j = 0; j < entity.Effects.Count; ++j)
            {
                if (IsExpandMoneyEffect(initiator, entity.Effects[j])) return true;
            }
            for (int i = 0; i < entity.Rolls.Count; ++i)
            {
                for (int j = 0; j < entity.Rolls[i].Effects.Count; ++j)
                {
                    if (IsExpandMoneyEffect(initiator, entity.Rolls[i].Effects[j])) return true;
                }
            }
            return false;
        }
        private bool IsExpandMoneyEffect(Character initiator, Effect effect)
        {
            if (IsEffectSubjectContainsExpandMoney(effect) &&
                CombatAIHelper.IsMatch(effect, initiator.Guid, initiator) && effect.Magnitude > 0)
            {
                return true;
            }
            return false;
        }
        private bool IsEffectSubjectContainsExpandMoney(Effect effect)
        {
            if (effect.EffectType != EffectType.ComplexModifier)
            {
                return false;
            }
            // A null subject is rejected before a SelectionPath is built from it.
            return effect.Subject != null && (new SelectionPath(effect.Subject)).StartsWith(
                new int[] { 880001, 880002, 880024 }
            );
        }
        #endregion

        private ItemEx GetItemEx(Character initiator, Item knownItem)
        {
            // The wrapper is first tested in the character's current situation. On success,
            // ingredients are picked and the location is set to the owner's home.
            ItemEx itemEx = WrapperProvider.WrapOtherEntity<ItemEx>(initiator, knownItem);
            itemEx.HasSuccessPrerequisite = Repository.Game.PrerequisiteSystem.CheckPrerequisite(initiator,
                itemEx.Prerequisite);
            // Если проверка успешная, то далнейшие действия выполнять бессмысленно
            if (itemEx.HasSuccessPrerequisite)
            {
                FindIngredients(initiator, itemEx, knownItem);

                itemEx.Location = Repository.Game.VisitSystem.GetOwnerLocation(initiator);
                // Ингредиенты могут отсутствовать, но возможно создать "могущий" случиться запрос
                return itemEx;
            }
            // Если ситуация до сих пор соответствует невыполненным условиям, то нужно узнать - а может всетаки можно что-то сделать

            // Проверка - не может ли выполниться Prerequisite в других локациях?
            List<ItemEx> variantsResult = new List<ItemEx>();
            // Otherwise each visited location is visited with the flag true, and a separate saved
            // ItemEx is built and tested there. Ingredients are picked while that visit is active,
            // so the location's own inventory is the one searched.
            foreach (Location location in Repository.Game.VisitSystem.GetVisitedLocationList(initiator))
            {
                if (Repository.Game.VisitSystem.Visit(location, initiator, true) == SystemExecutionResult.Success)
                {
                    ItemEx itemExWithLocation = Repository.Game.RootDB.CreateAndSaveObject<ItemEx>();
                    itemExWithLocation.Entity = itemEx.Entity;
                    itemExWithLocation.Prerequisite = itemEx.Prerequisite;
                    itemExWithLocation.Location = location;
                    itemExWithLocation.Initiator = initiator;
                    if (Repository.Game.PrerequisiteSystem.CheckPrerequisite(initiator,
                                                                             itemExWithLocation.Prerequisite))
                    {
                        FindIngredients(initiator, itemExWithLocation, knownItem);

                        variantsResult.Add(itemExWithLocation);  
                    }
                }
                // Leave runs after every location, whether or not its visit succeeded.
                Repository.Game.VisitSystem.Leave(initiator);
            }
            if (variantsResult.Count > 0)
            {
                // The comparer sorts in ascending order of ChanceOfDiscovery, so the location with
                // the lowest value is chosen.
                variantsResult.Sort(new ItemExLocationComparier());
                return variantsResult[0];
            }

            return null;
        }
        [Serializable]
        private class ItemExLocationComparier : IComparer<ItemEx>
        {
            public int Compare(ItemEx x, ItemEx y)
            {
                // Null wrappers compare as equal, and a wrapper without a location sorts after any
                // wrapper that has one.
                if (x == null || y == null)
                {
                    return 0;
                }
                if (x.Location == null && y.Location == null)
                {
                    return 0;
                }
                if (x.Location == null)
                {
                    return 1;
                }
                if (y.Location == null)
                {
                    return -1;
                }
                // Example: discovery values of 20 and 35 put the location with 20 first.
                int valueX = Repository.Game.StatisticSystem.GetEntityValue(x.Location, StatisticKey.ChanceOfDiscovery);
                int valueY = Repository.Game.StatisticSystem.GetEntityValue(y.Location, StatisticKey.ChanceOfDiscovery);
                return valueX.CompareTo(valueY);
            }
        }


        private bool CheckIngredients(Character initiator, ItemEx itemEx)
        {
            // Without HasIngredients the selected instances are not examined at all.
            if (itemEx.HasIngredients == false)
            {
                return false;
            }

            Inventory.Inventory inventory = Repository.Game.InventorySystem.GetInventory(initiator);

            // Each selected instance must still be in the backpack, or in the wardrobe when the
            // current location is home, or otherwise in the current location's inventory, or in
            // the paperdoll. The first instance found nowhere fails the whole check.
            foreach (ItemInstance instance in itemEx.Ingredients)
            {
                // ингредиент в рюкзаке - хорошо
                bool found = inventory.Backpack.Contains(instance);
                if (found == false)
                {
                    Location currentLocation = Repository.Game.VisitSystem.GetCurrentLocation(initiator);
                    // если дома, поиск в шкафу, то в локации
                    found = Repository.Game.VisitSystem.GetOwnerLocation(initiator) == currentLocation
                                ? inventory.Wardrobe.Contains(instance)
                                : currentLocation.Inventory.Contains(instance);

                    if (found == false)
                    {
                        // ингредиент надет - хорошо
                        found = inventory.Paperdoll.Contains(instance);
                        // ингредиент пропал
                        if (found == false)
                        {
                            return false;
                        }
                    }
                }
                continue;
            }
            return true;
        }

        //
        // Помощник-функция подбирает экземпляр предмета - ингредиент, 
        // который будет использован для удовлетворения ингредиент-требования рецепта
        //
        private void FindIngredients(Character initiator, ItemEx itemEx, Item item)
        {
            // Clearing before the pass keeps claims from earlier searches out, and clearing after
            // it leaves nothing claimed between calls.
            _usedItemInstances.Clear();
            IList<Ingredient> ingredients = item.Recipe.Ingredients;
            // Slots are filled in recipe order, so an earlier ItemType slot takes the most
            // valuable match and later slots get what remains. Slots with no match are left empty.
            foreach (Ingredient ingredient in ingredients)
            {
                ItemInstance instance = null;
                if (ingredient.IngredientType == IngredientType.Item)
                {
                    instance = GetIngredient(initiator, ingredient.Item);
                }
                else if (ingredient.IngredientType == IngredientType.ItemType)
                {
                    instance = GetIngredient(initiator, ingredient.ItemType);
                }
                if (instance != null)
                {
                    itemEx.AddIngredient(ingredient, instance);
                }
            }
            _usedItemInstances.Clear();
        }

        //
        // Помощник-функция получает предмет, указанный в параметре
        // Определяя, есть ли в наличии у персонажа указанного типа
        //
        private ItemInstance GetIngredient(Character initiator, PersistEntity entity)
        {
            Inventory.Inventory inventory = Repository.Game.InventorySystem.GetInventory(initiator);
            // The backpack is searched first. Only when it has no match is the wardrobe (at home)
            // or the current location searched, with the paperdoll last through the ?? fallback.
            ItemInstance instance = GetIngredientFromCollection(entity, inventory.Backpack);
            if (instance == null)
            {
                Location location = Repository.Game.VisitSystem.GetCurrentLocation(initiator);

                instance = (Repository.Game.VisitSystem.GetOwnerLocation(initiator) == location
                                 ? GetIngredientFromCollection(entity, inventory.Wardrobe)
                                 : GetIngredientFromCollection(entity, location.Inventory))
                                ?? GetIngredientFromCollection(entity, inventory.Paperdoll);
            }
            return instance;
        }

        //
        // Ищет ингредиент в коллекции
        //
        private ItemInstance GetIngredientFromCollection(PersistEntity entity, IEnumerable<ItemInstance> collection)
        {
            // Any entity that is neither an Item nor an ItemType yields null.
            if (entity is Item)
            {
                return GetIngredientByItem((Item) entity, collection);
            }
            if (entity is ItemType)
            {
                return GetIngredientByItemType((ItemType) entity, collection);
            }
            return null;
        }

        //
        // Ищет ингредиент по его точной конкретизации
        //
        private ItemInstance GetIngredientByItem(Item item, IEnumerable<ItemInstance> collection)
        {
            // The first unclaimed instance with this exact template, in collection order, is
            // claimed and returned.
            foreach (ItemInstance instance in collection)
            {
                if ((instance.Template == item) && _usedItemInstances.Contains(instance) == false)
                {
                    _usedItemInstances.Add(instance);
                    return instance;
                }
            }
            return null;
        }

        //
        // Ищет ингредиент по его типу
        //
        private ItemInstance GetIngredientByItemType(ItemType itemType, IEnumerable<ItemInstance> collection)
        {
            // Among the unclaimed instances of the type, the one with the highest Worth is
            // claimed. For example, worths of 3, 9 and 5 pick the 9.
            List<ItemInstance> instances = new List<ItemInstance>();
            foreach (ItemInstance instance in collection)
            {
                if ((instance.Template.ItemType == itemType) && _usedItemInstances.Contains(instance) == false)
                {
                    instances.Add(instance);
                }
            }
            instances.Sort(new ItemInstanceWorthComparer());
            if (instances.Count > 0)
            {
                _usedItemInstances.Add(instances[instances.Count - 1]);
                return instances[instances.Count - 1];
            }
            return null;
        }
        #endregion private members
    }
}
