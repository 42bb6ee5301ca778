/*
 * Adds hunger and thirst meters to the player, with a per-tick drain, on-screen bars,
 * convenience-store blips where food and drink can be bought, and an inventory menu for consuming
 * them. The constructor loads saved state first, then builds the inventory and store menus and
 * places one blip per store location. Each tick drains both meters at a rate chosen by in-game
 * hour and player movement, draws the bars, applies damage while either meter is empty and sets
 * the near-store flag that the key handler reads. Buying or using an item changes the shared
 * inventory dictionary, refreshes the menu titles and rewrites the JSON save file that loading
 * reads back.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using LemonUI;
using LemonUI.Menus;
using Newtonsoft.Json;

public class Hunger_ThirstV : Script
{
    /// <summary>
    /// Holds both menus; its Process call each tick is what draws them and handles their input.
    /// </summary>
    private ObjectPool pool;
    private NativeMenu inventoryMenu;
    private NativeMenu storeMenu;
    private Blip storeBlip;
    private List<Blip> storeBlips = new List<Blip>();
    /// <summary>
    /// Both meters run from 0 (empty, causing damage) to 100 (full, blocking further eating or
    /// drinking of that kind).
    /// </summary>
    private float hunger = 100f;
    private float thirst = 100f;
    /// <summary>
    /// Item name to count owned, shared by buying, using, saving and the menu titles; a missing key
    /// means zero.
    /// </summary>
    private Dictionary<string, int> inventory = new Dictionary<string, int>();
    /// <summary>
    /// Set by OnTick from the player's distance to the stores and read by OnKeyDown, so the store
    /// key only works within 3 units of a store.
    /// </summary>
    private bool isPlayerNearStore = false;
    private string saveFilePath = "scripts/Hunger&ThirstV.json";
    private Keys inventoryKey = Keys.I;
    private Keys storeKey = Keys.E;
    private float barX = 0.18f;
    private float hungerY = 0.96f;
    private float thirstY = 0.98f;
    /// <summary>
    /// Remembers a death across ticks so the meters are refilled once, on the first tick after the
    /// player is alive again.
    /// </summary>
    private bool wasDead = false;
    /// <summary>
    /// Drain rates are in meter points per real minute; OnTick scales them by frame time.
    /// </summary>
    private float DefaultHungerDecrease = 0.8f;
    private float DefaultThirstDecrease = 1.5f;
    private float AfternoonHungerDecrease = 2.5f;
    private float AfternoonThirstDecrease = 4.5f;
    private float NightHungerDecrease = 0.8f;
    private float NightThirstDecrease = 0.8f;
    private float hungerFrameDecrease = 0f;
    private float thirstFrameDecrease = 0f;
    /// <summary>
    /// Movement multipliers apply on top of the time-of-day rate; running takes precedence over
    /// swimming when both are true.
    /// </summary>
    private float RunningHungerMultiplier = 2f;
    private float RunningThirstMultiplier = 3.5f;
    private float SwimmingHungerMultiplier = 1.5f;
    private float SwimmingThirstMultiplier = 4.5f;
    /// <summary>
    /// Lets UpdateInventoryMenu retitle the existing menu entries in place instead of rebuilding
    /// the menu.
    /// </summary>
    private Dictionary<string, NativeItem> inventoryItems = new Dictionary<string, NativeItem>();
    private Vector3[] storeLocations = new Vector3[]
    {
        new Vector3(373.875f, 325.896f, 103.566f),
        new Vector3(-47.522f, -1756.857f, 29.421f),
        new Vector3(1164.76f, -323.78f, 69.21f),
        new Vector3(-1487.37f, -378.65f, 40.16f),
        new Vector3(-2967.79f, 390.92f, 15.04f),
        new Vector3(2678.93f, 3280.67f, 55.24f),
        new Vector3(1961.24f, 3740.64f, 32.34f),
        new Vector3(1729.54f, 6415.73f, 35.04f),
        new Vector3(25.63f, -1346.89f, 29.49f),
        new Vector3(1135.8f, -982.28f, 46.41f),
        new Vector3(1698.15f, 4924.42f, 42.06f),
        new Vector3(-3039.1f, 586.48f, 7.9f)
    };

    public Hunger_ThirstV()
    {
        // Both handlers are attached before the menus exist, so the first tick or key press must
        // not happen before the constructor finishes.
        Tick += OnTick;
        KeyDown += OnKeyDown;
        // Deleting the blips on abort keeps store markers from staying on the map after the script
        // is unloaded.
        Aborted += (sender, e) => storeBlips.ForEach(blip => blip.Delete());
        // Loading runs before the menu items are created, so each item title is built with the
        // saved quantity.
        LoadInventory();
        Notification.Show("~g~Hunger & Thirst V~s~ loaded!\n~g~v1.0\n~b~Developed by sample_modder");

        pool = new ObjectPool();

        inventoryMenu = new NativeMenu("Inventory", "Select an item to use");
        storeMenu = new NativeMenu("Convenience Store", "Feel Free to Buy Food and Drinks!");

        AddInventoryItem("Burger", "Eat to restore hunger.");
        AddInventoryItem("Pizza", "Eat to restore hunger.");
        AddInventoryItem("Sandwich", "Eat to restore hunger.");
        AddInventoryItem("Water", "Drink to restore thirst.");
        AddInventoryItem("Soda", "Drink to restore thirst.");
        AddInventoryItem("Coffee", "Drink to restore thirst.");

        AddStoreItem("Burger", 15);
        AddStoreItem("Pizza", 20);
        AddStoreItem("Sandwich", 10);
        AddStoreItem("Water", 5);
        AddStoreItem("Soda", 8);
        AddStoreItem("Coffee", 12);

        // Menus must be registered with the pool, or Process will neither draw nor update them.
        pool.Add(inventoryMenu);
        pool.Add(storeMenu);

        foreach (Vector3 location in storeLocations)
        {
            Blip blip = World.CreateBlip(location);
            blip.Sprite = BlipSprite.Store;
            blip.Color = BlipColor.Green;
            blip.Name = "Convenience Store";
            storeBlips.Add(blip);
        }

        UpdateInventoryMenu();
    }

    private void OnTick(object sender, EventArgs e)
    {
        Ped player = Game.Player.Character;
        if (player != null)
        {
            // A death sets the flag; the next tick that finds the player alive restores both
            // meters to 100 and clears it.
            if (player.IsDead)
            {
                wasDead = true;
            }
            else if (wasDead)
            {
                hunger = 100f;
                thirst = 100f;
                wasDead = false;
                Notification.Show("~g~You have been treated at the hospital. Hunger and Thirst restored!");
            }
        }

        pool.Process();

        // Hours 12 to 17 use the afternoon rates, 0 to 5 the night rates, and 6 to 11 and 18 to 23
        // the default rates.
        int currentHour = Function.Call<int>(Hash.GET_CLOCK_HOURS);

        float hungerDecreaseRate = DefaultHungerDecrease;
        float thirstDecreaseRate = DefaultThirstDecrease;

        if (currentHour >= 12 && currentHour < 18)
        {
            hungerDecreaseRate = AfternoonHungerDecrease;
            thirstDecreaseRate = AfternoonThirstDecrease;
        }
        else if (currentHour >= 0 && currentHour < 6)
        {
            hungerDecreaseRate = NightHungerDecrease;
            thirstDecreaseRate = NightThirstDecrease;
        }

        if (Game.Player.Character.IsRunning || Game.Player.Character.IsSprinting)
        {
            hungerDecreaseRate *= RunningHungerMultiplier;
            thirstDecreaseRate *= RunningThirstMultiplier;
        }
        else if (Game.Player.Character.IsSwimming || Game.Player.Character.IsInWater)
        {
            hungerDecreaseRate *= SwimmingHungerMultiplier;
            thirstDecreaseRate *= SwimmingThirstMultiplier;
        }

        // With a 60 fps frame of about 0.0167 s, minuteFraction is about 0.000278, so the default
        // thirst rate of 1.5 takes about 0.0004 off per frame, or 1.5 points per real minute. In
        // the afternoon while running, thirst drains at 4.5 × 3.5 = 15.75 per minute, emptying a
        // full meter in about 6.3 minutes.
        float deltaTime = Game.LastFrameTime;
        float minuteFraction = deltaTime / 60f;

        hungerFrameDecrease = hungerDecreaseRate * minuteFraction;
        thirstFrameDecrease = thirstDecreaseRate * minuteFraction;

        // Clamping at zero keeps the meters from going negative, so one eaten item always lifts an
        // empty meter above zero.
        hunger = Math.Max(0, hunger - hungerFrameDecrease);
        thirst = Math.Max(0, thirst - thirstFrameDecrease);

        DrawBar(barX, hungerY, hunger / 100f, Color.OrangeRed);
        DrawBar(barX, thirstY, thirst / 100f, Color.DeepSkyBlue);

        // Damage is applied once per tick rather than per second, so how fast health drops while a
        // meter is empty depends on the frame rate.
        if (hunger <= 0 || thirst <= 0)
        {
            Game.Player.Character.ApplyDamage(5);
        }

        DrawBar(barX, hungerY, hunger / 100f, Color.OrangeRed);
        DrawBar(barX, thirstY, thirst / 100f, Color.DeepSkyBlue);

        // Stops at the first store found within 3 units, so only one help prompt is shown even if
        // stores are close together.
        isPlayerNearStore = false;
        foreach (Vector3 storeLocation in storeLocations)
        {
            if (Game.Player.Character.Position.DistanceTo(storeLocation) < 3f)
            {
                isPlayerNearStore = true;
                Function.Call(Hash.BEGIN_TEXT_COMMAND_DISPLAY_HELP, "STRING");
                Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, "~w~Press ~INPUT_CONTEXT~ ~w~to shop.");
                Function.Call(Hash.END_TEXT_COMMAND_DISPLAY_HELP, 0, false, true, -1);
                break;
            }
        }

        // Disabling a control lasts only one frame, so this call must repeat every tick near a
        // store. It stops the game's own context action on that key while the store is opened
        // through KeyDown.
        if (isPlayerNearStore)
            Function.Call(Hash.DISABLE_CONTROL_ACTION, 0, (int)GTA.Control.Context, true);

        DrawBar(barX, hungerY, hunger / 100f, Color.OrangeRed);
        DrawBar(barX, thirstY, thirst / 100f, Color.DeepSkyBlue);

        isPlayerNearStore = false;
        foreach (Vector3 storeLocation in storeLocations)
        {
            if (Game.Player.Character.Position.DistanceTo(storeLocation) < 3f)
            {
                isPlayerNearStore = true;
                Function.Call(Hash.BEGIN_TEXT_COMMAND_DISPLAY_HELP, "STRING");
                Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, "~w~Press ~INPUT_CONTEXT~ ~w~to shop.");
                Function.Call(Hash.END_TEXT_COMMAND_DISPLAY_HELP, 0, false, true, -1);
                Function.Call(Hash.DISPLAY_HELP_TEXT_THIS_FRAME, "STRING", false);
                break;
            }
        }
    }

    /// <summary>
    /// The inventory key toggles its menu, while the store key only opens the store, and only when
    /// the last tick found the player near a store.
    /// </summary>
    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode == inventoryKey)
        {
            inventoryMenu.Visible = !inventoryMenu.Visible;
        }
        else if (e.KeyCode == storeKey && isPlayerNearStore)
        {
            storeMenu.Visible = true;
        }
    }

    /// <summary>
    /// The title is first built from the current inventory count and later rewritten by
    /// UpdateInventoryMenu after each purchase or use.
    /// </summary>
    private void AddInventoryItem(string itemName, string description)
    {
        var item = new NativeItem($"{itemName} (x{GetItemQuantity(itemName)})", description);
        item.Activated += (sender, args) => UseItem(itemName);
        inventoryMenu.Add(item);
        inventoryItems[itemName] = item;
    }

    /// <summary>
    /// Price is captured by the Activated lambda, so each store entry always charges the amount it
    /// was created with.
    /// </summary>
    private void AddStoreItem(string itemName, int price)
    {
        var item = new NativeItem($"Buy {itemName} (${price})", $"Purchase {itemName} to restore hunger/thirst.");
        item.Activated += (sender, args) => BuyItem(itemName, price);
        storeMenu.Add(item);
    }

    /// <summary>
    /// Consumes one unit only when the player owns one and the matching meter is below 100. Food
    /// adds 20 hunger and drinks add 25 thirst, capped at 100; for example, hunger at 90 plus a
    /// burger becomes 100. The save file is rewritten after every use.
    /// </summary>
    private void UseItem(string itemName)
    {
        if (!inventory.ContainsKey(itemName) || inventory[itemName] <= 0)
        {
            Notification.Show($"No {itemName} left!");
            return;
        }

        if ((itemName == "Burger" || itemName == "Pizza" || itemName == "Sandwich") && hunger >= 100)
        {
            Notification.Show("~r~You are already full!");
            return;
        }

        if ((itemName == "Water" || itemName == "Soda" || itemName == "Coffee") && thirst >= 100)
        {
            Notification.Show("~r~You are not thirsty!");
            return;
        }

        inventory[itemName]--;

        if (itemName == "Burger" || itemName == "Pizza" || itemName == "Sandwich")
        {
            hunger = Math.Min(100f, hunger + 20);
        }

        if (itemName == "Water" || itemName == "Soda" || itemName == "Coffee")
        {
            thirst = Math.Min(100f, thirst + 25);
        }

        Notification.Show($"~g~Used {itemName}. Remaining: {inventory[itemName]}");
        UpdateInventoryMenu();
        SaveInventory();
    }

    private void BuyItem(string itemName, int price)
    {
        // Money is checked and deducted before the count rises, so a failed purchase changes
        // neither money nor inventory.
        if (Game.Player.Money >= price)
        {
            Game.Player.Money -= price;
            // Creates the entry at zero on a first purchase so the increment below has a key to
            // work on.
            if (!inventory.ContainsKey(itemName))
                inventory[itemName] = 0;

            inventory[itemName]++;
            Notification.Show($"Purchased {itemName} for ${price}. Now you have {inventory[itemName]}.");
            UpdateInventoryMenu();

            SaveInventory();
        }
        else
        {
            Notification.Show("Not enough money!");
        }
    }

    /// <summary>
    /// Only names registered through AddInventoryItem get a title refresh; other names in the saved
    /// inventory have no menu entry.
    /// </summary>
    private void UpdateInventoryMenu()
    {
        foreach (var item in inventoryItems)
        {
            item.Value.Title = $"{item.Key} (x{GetItemQuantity(item.Key)})";
        }
    }

    private int GetItemQuantity(string itemName)
    {
        return inventory.ContainsKey(itemName) ? inventory[itemName] : 0;
    }

    /// <summary>
    /// DRAW_RECT takes the rectangle's center, so x is the bar's left edge. The background is
    /// centered at x + 0.04 and is 0.005 wider and taller than the bar. For a half-full bar, the
    /// fill is 0.04 wide and centered at x + 0.02, covering x to x + 0.04.
    /// </summary>
    private void DrawBar(float x, float y, float percentage, Color barColor)
    {
        float barWidth = 0.08f;
        float barHeight = 0.008f;

        Function.Call(Hash.DRAW_RECT, x + barWidth / 2, y, barWidth + 0.005f, barHeight + 0.005f, 0, 0, 0, 60);

        Function.Call(Hash.DRAW_RECT, x + (barWidth * percentage) / 2, y, barWidth * percentage, barHeight, barColor.R, barColor.G, barColor.B, 200);
    }

    /// <summary>
    /// Writes inventory, meters, key bindings, bar position and drain settings as indented JSON in
    /// the layout LoadInventory reads. The meters are stored only when this runs, after a purchase,
    /// a use or a reset, not on every tick.
    /// </summary>
    private void SaveInventory()
    {
        var saveData = new
        {
            Inventory = inventory,
            Hunger = hunger,
            Thirst = thirst,
            KeyBindings = new
            {
                Inventory = inventoryKey.ToString(),
                Store = storeKey.ToString()
            },
            BarPosition = new
            {
                X = barX,
                HungerY = hungerY,
                ThirstY = thirstY
            },
            Config = new
            {
                DefaultHungerDecrease = DefaultHungerDecrease,
                DefaultThirstDecrease = DefaultThirstDecrease,
                AfternoonHungerDecrease = AfternoonHungerDecrease,
                AfternoonThirstDecrease = AfternoonThirstDecrease,
                NightHungerDecrease = NightHungerDecrease,
                NightThirstDecrease = NightThirstDecrease,
                RunningHungerMultiplier = RunningHungerMultiplier,
                RunningThirstMultiplier = RunningThirstMultiplier,
                SwimmingHungerMultiplier = SwimmingHungerMultiplier,
                SwimmingThirstMultiplier = SwimmingThirstMultiplier
            }
        };

        File.WriteAllText(saveFilePath, JsonConvert.SerializeObject(saveData, Formatting.Indented));
    }

    private void LoadInventory()
    {
        try
        {
            // When no save file exists, defaults are applied and then written to disk, creating
            // the file.
            if (File.Exists(saveFilePath))
            {
                var data = JsonConvert.DeserializeObject<dynamic>(File.ReadAllText(saveFilePath));

                // Inventory is re-read from its JSON text so the dynamic value becomes a typed
                // dictionary.
                inventory = JsonConvert.DeserializeObject<Dictionary<string, int>>(data.Inventory.ToString());
                hunger = Convert.ToSingle(data.Hunger);
                thirst = Convert.ToSingle(data.Thirst);

                inventoryKey = data.KeyBindings?.Inventory != null ? (Keys)Enum.Parse(typeof(Keys), (string)data.KeyBindings.Inventory) : Keys.I;
                storeKey = data.KeyBindings?.Store != null ? (Keys)Enum.Parse(typeof(Keys), (string)data.KeyBindings.Store) : Keys.E;

                // If BarPosition or Config is absent, the field initializers stay in effect.
                if (data.BarPosition != null)
                {
                    barX = Convert.ToSingle(data.BarPosition.X);
                    hungerY = Convert.ToSingle(data.BarPosition.HungerY);
                    thirstY = Convert.ToSingle(data.BarPosition.ThirstY);
                }

                if (data.Config != null)
                {
                    DefaultHungerDecrease = Convert.ToSingle(data.Config.DefaultHungerDecrease);
                    DefaultThirstDecrease = Convert.ToSingle(data.Config.DefaultThirstDecrease);
                    AfternoonHungerDecrease = Convert.ToSingle(data.Config.AfternoonHungerDecrease);
                    AfternoonThirstDecrease = Convert.ToSingle(data.Config.AfternoonThirstDecrease);
                    NightHungerDecrease = Convert.ToSingle(data.Config.NightHungerDecrease);
                    NightThirstDecrease = Convert.ToSingle(data.Config.NightThirstDecrease);

                    RunningHungerMultiplier = Convert.ToSingle(data.Config.RunningHungerMultiplier);
                    RunningThirstMultiplier = Convert.ToSingle(data.Config.RunningThirstMultiplier);
                    SwimmingHungerMultiplier = Convert.ToSingle(data.Config.SwimmingHungerMultiplier);
                    SwimmingThirstMultiplier = Convert.ToSingle(data.Config.SwimmingThirstMultiplier);
                }
            }
            else
            {
                CreateDefaultSettings();
            }
        }
        catch (Exception ex)
        {
            Notification.Show("Error loading settings: " + ex.Message + "\nCreating default settings.");
            CreateDefaultSettings();
        }
    }

    /// <summary>
    /// Mirrors the field initializers, then saves, so after this runs the file on disk matches the
    /// in-memory defaults.
    /// </summary>
    private void CreateDefaultSettings()
    {
        inventory = new Dictionary<string, int>();
        hunger = 100f;
        thirst = 100f;
        inventoryKey = Keys.I;
        storeKey = Keys.E;
        barX = 0.18f;
        hungerY = 0.96f;
        thirstY = 0.98f;

        DefaultHungerDecrease = 0.8f;
        DefaultThirstDecrease = 1.5f;
        AfternoonHungerDecrease = 2.5f;
        AfternoonThirstDecrease = 4.5f;
        NightHungerDecrease = 0.8f;
        NightThirstDecrease = 0.8f;

        RunningHungerMultiplier = 2f;
        RunningThirstMultiplier = 3.5f;
        SwimmingHungerMultiplier = 1.5f;
        SwimmingThirstMultiplier = 4.5f;

        SaveInventory();
    }
}
