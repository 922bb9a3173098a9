/*
 * Defines the game's fixed catalogue of item kinds and temperature levels as nested classes with
 * private constructors, so the only instances are the static fields. Each ItemType records a
 * display name, a temperature, optional cooking and freezing results, an ingredient list for
 * crafting and a sprite loaded from Resources by name. A static registry keyed by display name
 * turns saved names back into instances, with a fallback table for older names. Crafting searches
 * every item for one whose ingredient list matches the given items, and falls back to MUSH.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class ItemManager
{
    [System.Serializable]
    public class ItemType
    {
        // item types with corresponding crafting and cooking results
        public static ItemType WATERMELON = new ItemType("Watermelon", Temperature.ROOM);

        /// <summary>
        /// Burnt items come first because static fields initialise in text order. SUSHI and the
        /// fields below read these as cooking results, and would get null if they were declared
        /// above them.
        /// </summary>
        public static ItemType BURNT_SUSHI = new ItemType("Burnt Sushi", Temperature.HOT, null, null, true);
        public static ItemType BURNT_NIGIRI = new ItemType("Burnt Nigiri", Temperature.HOT, null, null, true);
        public static ItemType BURNT_RICE = new ItemType("Burnt Rice", Temperature.HOT, null, null, true);
        public static ItemType BURNT_SASHIMI = new ItemType("Burnt Sashimi", Temperature.HOT, null, null, true);

        public static ItemType SUSHI = new ItemType("Sushi", Temperature.ROOM, BURNT_SUSHI);
        public static ItemType PIZZA = new ItemType("Pizza", Temperature.HOT, BURNT_SASHIMI);
        public static ItemType COOKED_SASHIMI = new ItemType("Cooked Sashimi", Temperature.HOT, BURNT_SASHIMI);
        public static ItemType RAW_SASHIMI = new ItemType("Raw Sashimi", Temperature.ROOM, COOKED_SASHIMI);
        public static ItemType FROZEN_SASHIMI = new ItemType("Frozen Sashimi", Temperature.COLD, RAW_SASHIMI);
        public static ItemType RICE = new ItemType("Rice", Temperature.ROOM, BURNT_SASHIMI);
        public static ItemType NIGIRI = new ItemType("Nigiri", Temperature.ROOM, BURNT_SASHIMI, new List<ItemType>() {RAW_SASHIMI, RICE});
        public static ItemType MUSH = new ItemType("Mush", Temperature.ROOM);
        public static ItemType GELATO = new ItemType("Gelato", Temperature.COLD);

        /// <summary>
        /// ALL must follow every item field so that it holds constructed instances rather than
        /// nulls. The static constructor builds the name registry from it.
        /// </summary>
        public static List<ItemType> ALL = new List<ItemType>()
        {
            SUSHI,
            WATERMELON,
            BURNT_SUSHI,
            BURNT_NIGIRI,
            BURNT_RICE,
            BURNT_SASHIMI,
            PIZZA,
            COOKED_SASHIMI,
            RAW_SASHIMI,
            FROZEN_SASHIMI,
            RICE,
            NIGIRI,
            MUSH,
            GELATO
        };

        /// <summary>
        /// Filled once by the static constructor, with display names such as "Raw Sashimi" as keys.
        /// </summary>
        public static Dictionary<string, ItemType> itemTypes;

        // Legacy alias map: older item names and the display names they now map to.
        // Anything not listed here is looked up by its current display name directly.
        private static readonly Dictionary<string, string> legacyNameAliases = new Dictionary<string, string>()
        {
            { "Apple", "Sushi" },
            { "Coal", "Burnt Sashimi" },
            { "Sashimi", "Nigiri" },
            { "Fish", "Raw Sashimi" },
            { "Raw Patty", "Raw Sashimi" },
            { "Cooked Patty", "Cooked Sashimi" },
            { "Frozen Patty", "Frozen Sashimi" },
        };

        private readonly string name;
        private readonly Temperature temperature;
        private readonly ItemType cookingResult = null;
        /// <summary>
        /// Not readonly because it is assigned after construction, in the static constructor.
        /// </summary>
        private ItemType freezingResult = null;
        private readonly Sprite sprite;
        private readonly List<ItemType> ingredients;
        private readonly bool isBurnt;

        static ItemType()
        {
            // Set here rather than in RAW_SASHIMI's constructor call because FROZEN_SASHIMI is
            // declared later and would still be null at that point. The static constructor runs
            // after all field initialisers.
            RAW_SASHIMI.freezingResult = FROZEN_SASHIMI;

            itemTypes = new Dictionary<string, ItemType>();

            foreach (ItemType it in ALL)
            {
                // Dictionary.Add throws on a duplicate key, so two items with the same display
                // name would make the type fail to initialise.
                itemTypes.Add(it.name, it);
            }
        }

        public static ItemType FromString(string name)
        {
            // A dispenser or customer with no item is saved with a null name.
            if (name == null)
            {
                return null;
            }

            if (itemTypes.TryGetValue(name, out ItemType found))
            {
                return found;
            }

            // Current names are checked before aliases. An alias such as "Fish" maps to "Raw
            // Sashimi", which the registry then resolves to RAW_SASHIMI.
            if (legacyNameAliases.TryGetValue(name, out string displayName))
            {
                return itemTypes[displayName];
            }

            // Unknown names throw instead of returning null, so a null result from this method
            // only ever means the saved name was null.
            throw new KeyNotFoundException($"ItemType.FromString(): \"{name}\" is not a known item, and no legacy alias is registered for it.");
        }

        private ItemType(string name, Temperature temperature, ItemType cookingResult = null, List<ItemType> ingredients = null, bool isBurnt = false)
        {
            this.name = name;
            this.temperature = temperature;
            this.cookingResult = cookingResult;
            this.freezingResult = null;
            // The sprite path drops spaces from the display name, so "Burnt Sushi" loads
            // "2D/ItemArt/BurntSushi". If no asset is found there, the sprite stays null.
            string file = "2D/ItemArt/" + this.name.Replace(" ", "");
            this.sprite = Resources.Load<Sprite>(file);
            // Items without a recipe get an empty list, and GetCraftingResult treats that as not
            // craftable.
            this.ingredients = ingredients ?? new List<ItemType>();
            this.isBurnt = isBurnt;
        }


        public string GetName()
        {
            return this.name;
        }
        public Temperature GetTemperature()
        {
            return this.temperature;
        }
        public ItemType GetCookingResult()
        {
            return this.cookingResult;
        }
        public ItemType GetFreezingResult()
        {
            return this.freezingResult;
        }
        public Sprite GetSprite()
        {
            return this.sprite;
        }

        /// <summary>
        /// Returns the stored list itself, so edits made through it change the recipe that
        /// GetCraftingResult checks.
        /// </summary>
        public List<ItemType> GetIngredients()
        {
            return this.ingredients;
        }

        public bool GetIsBurnt()
        {
            return this.isBurnt;
        }

        /// <summary>
        /// Builds a new array on each call, in the same order as ALL. That order decides which
        /// recipe GetCraftingResult tries first.
        /// </summary>
        public static ItemType[] GetAll()
        {
            return new ItemType[] { SUSHI, WATERMELON, BURNT_SUSHI, BURNT_NIGIRI, BURNT_RICE, BURNT_SASHIMI, PIZZA, COOKED_SASHIMI, RAW_SASHIMI, FROZEN_SASHIMI, RICE, NIGIRI, MUSH, GELATO };
        }

        public static ItemType GetCraftingResult(List<ItemType> ingredients)
        {
            foreach (ItemType recipe in GetAll())
            {
                // A recipe must need exactly as many ingredients as were supplied, but their order
                // does not matter. For example, [RICE, RAW_SASHIMI] passes the count check against
                // NIGIRI's two ingredients, both required items are then found, and NIGIRI is
                // returned.
                if (recipe.GetIngredients().Count == 0 || ingredients.Count != recipe.GetIngredients().Count)
                {
                    continue;
                }

                bool allIngredientsMatch = true;
                foreach (ItemType required in recipe.GetIngredients())
                {
                    // Only presence is checked. [RAW_SASHIMI, RAW_SASHIMI] has the right count for
                    // NIGIRI but fails here because RICE is missing.
                    if (!ingredients.Contains(required))
                    {
                        allIngredientsMatch = false;
                        break;
                    }
                }

                if (allIngredientsMatch)
                {
                    return recipe;
                }
            }

            // default crafting result
            return MUSH;
        }
    }

    public class Temperature
    {
        /// <summary>
        /// Values rank temperatures from cold (0) to hot (2). Each one loads its icon from
        /// "2D/IconArt/" plus its file name.
        /// </summary>
        public static readonly Temperature COLD = new Temperature("Cold", 0, "SorterCold");
        public static readonly Temperature ROOM = new Temperature("Room Temperature", 1, "SorterRoom");
        public static readonly Temperature HOT = new Temperature("Hot", 2, "SorterHot");
        /// <summary>
        /// NULL has no file name, so no asset is loaded and its sprite stays null.
        /// </summary>
        public static readonly Temperature NULL = new Temperature("Null", -1, null);

        private readonly string name;
        private readonly int value;
        private readonly string fileName;
        private readonly Sprite sprite;

        private Temperature(string name, int value, string fileName)
        {
            this.name = name;
            this.value = value;
            this.fileName = fileName;
            if (this.fileName != null)
            {
                string file = "2D/IconArt/" + this.fileName;
                this.sprite = Resources.Load<Sprite>(file);
            } else
            {
                this.sprite = null;
            }
        }

        public string GetName()
        {
            return this.name;
        }
        public int GetValue()
        {
            return this.value;
        }

        public string GetFileName()
        {
            return this.fileName;
        }

        public Sprite GetSprite()
        {
            return this.sprite;
        }
    }
}
