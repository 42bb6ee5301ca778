using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using Newtonsoft.Json.Linq;
using Xunit;
using Control = GTA.Control;
using Screen = GTA.UI.Screen;

// The game stand-in's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test creates the script as the host does and plays it through the game stand-in.
public class ScriptTests
{
    /// <summary>
    /// Relative to the working directory; Start deletes or overwrites it before each script is
    /// created, so every test begins from known settings.
    /// </summary>
    private const string SaveFile = "scripts/Hunger&ThirstV.json";
    private const string HungerFill = "colour 255, 69, 0, 200";
    private const string ThirstFill = "colour 0, 191, 255, 200";
    private static readonly Vector3 Store = new Vector3(25.63f, -1346.89f, 29.49f);
    private readonly StringWriter notifications = new StringWriter();
    private Hunger_ThirstV script;

    private void Start(string settings = null)
    {
        Directory.CreateDirectory("scripts");
        if (settings == null)
            File.Delete(SaveFile);
        else
            File.WriteAllText(SaveFile, settings);
        Game.Player = new Player();
        World.Blips.Clear();
        World.ClockHours = 8;
        Console.SetOut(notifications);
        script = new Hunger_ThirstV();
    }

    // A settings file as the script saves it; the rates that Config leaves out read as 0.
    private static string Settings(string inventory, int hunger, int thirst, string more = ", \"Config\": {}") =>
        $"{{\"Inventory\": {inventory}, \"Hunger\": {hunger}, \"Thirst\": {thirst}{more}}}";

    private void Frame(params Control[] pressed) => script.RunFrame(1f / 60, pressed);

    private void Press(Keys key)
    {
        script.PressKey(key);
        Frame();
    }

    /// <summary>
    /// Splitting on the text gives one more piece than it has occurrences: two notifications give
    /// three pieces and a count of 2.
    /// </summary>
    private int Count(string notification) => notifications.ToString().Split(new[] { notification }, StringSplitOptions.None).Length - 1;

    private static JObject Saved() => JObject.Parse(File.ReadAllText(SaveFile));

    // Centre x, centre y and width of the last rectangle drawn in that colour.
    private static float[] Rect(string colour)
    {
        // With commas removed the line reads rect, at, x, y, size, width, x, height, so indices 2,
        // 3 and 5 hold centre x, centre y and width.
        string[] words = Screen.Lines.Last(line => line.EndsWith(colour)).Replace(",", "").Split(' ');
        return new[] { words[2], words[3], words[5] }.Select(word => float.Parse(word, CultureInfo.InvariantCulture)).ToArray();
    }

    private static float Width(string colour) => Rect(colour)[2];

    private static bool MenuShown(string title) => Screen.Lines.Any(line => line.StartsWith("menu: " + title));

    [Fact]
    public void StartWritesDefaultsPlacesStoresAndListsTheInventory()
    {
        Start();
        Assert.Equal(1, Count("Hunger & Thirst V~s~ loaded!"));
        JObject saved = Saved();
        Assert.Equal(100f, (float)saved["Hunger"]);
        Assert.Equal("I", (string)saved["KeyBindings"]["Inventory"]);
        Assert.Equal(4.5f, (float)saved["Config"]["AfternoonThirstDecrease"]);
        Assert.Equal(12, World.Blips.Count(blip => blip.Sprite == BlipSprite.Store && blip.Color == BlipColor.Green && blip.Name == "Convenience Store"));

        Press(Keys.I);
        string[] items = Screen.Lines.SkipWhile(line => line != "menu: Inventory - Select an item to use").Skip(1).Take(6).ToArray();
        Assert.Equal(new[] { "> Burger (x0)", "  Pizza (x0)", "  Sandwich (x0)", "  Water (x0)", "  Soda (x0)", "  Coffee (x0)" }, items);
    }

    // How far both bars shrink over 90 one-second frames from full.
    private float[] Drop(int hour, bool running, bool swimming)
    {
        Start();
        World.ClockHours = hour;
        Game.Player.Character.IsSprinting = running;
        Game.Player.Character.IsInWater = swimming;
        for (int i = 0; i < 90; i++)
            script.RunFrame(1f);
        // A full bar is 0.08 wide, so the drop is that width less what is drawn after the 90
        // frames.
        return new[] { 0.08f - Width(HungerFill), 0.08f - Width(ThirstFill) };
    }

    [Theory]
    [InlineData(12, false, false, 2.5 / 0.8, 4.5 / 1.5)]
    [InlineData(17, false, false, 2.5 / 0.8, 4.5 / 1.5)]
    [InlineData(18, false, false, 1, 1)]
    [InlineData(5, false, false, 1, 0.8 / 1.5)]
    [InlineData(6, false, false, 1, 1)]
    [InlineData(8, true, false, 2, 3.5)]
    [InlineData(8, false, true, 1.5, 4.5)]
    [InlineData(8, true, true, 2, 3.5)]
    public void BarsShrinkByTheHoursRateTimesTheActivity(int hour, bool running, bool swimming, double hungerRatio, double thirstRatio)
    {
        // Ratios are taken against a morning run at hour 8. At hour 12, hunger should drop 2.5 /
        // 0.8 = 3.125 times and thirst 4.5 / 1.5 = 3 times as much as in the morning, each within
        // 2 percent.
        float[] baseline = Drop(8, false, false);
        // 90 s at the morning's 0.8 a minute is 1.2 of the bar's 100.
        Assert.Equal(0.08f * 1.2f / 100, baseline[0], 6);
        // Drop calls Start again, so this run also begins full; running with swimming expects the
        // same ratios as running alone.
        float[] drop = Drop(hour, running, swimming);
        Assert.InRange(drop[0] / baseline[0], hungerRatio * 0.98, hungerRatio * 1.02);
        Assert.InRange(drop[1] / baseline[1], thirstRatio * 0.98, thirstRatio * 1.02);
    }

    /// <summary>
    /// Either meter at 0 costs 5 health a frame; both at 1 cost nothing over two frames.
    /// </summary>
    [Theory]
    [InlineData(0, 100, 5)]
    [InlineData(100, 0, 5)]
    [InlineData(1, 1, 0)]
    public void AnEmptyMeterTakesFiveHealthEveryFrame(int hunger, int thirst, int damage)
    {
        Start(Settings("{}", hunger, thirst));
        Frame();
        Assert.Equal(200 - damage, Game.Player.Character.Health);
        Frame();
        Assert.Equal(200 - 2 * damage, Game.Player.Character.Health);
    }

    [Fact]
    public void TheFirstLivingFrameAfterDeathRefillsBothMetersOnce()
    {
        Start(Settings("{}", 10, 20));
        Game.Player.Character.Health = 0;
        Frame();
        // While the player is dead, hunger 10 is still drawn as 0.08 × 10 / 100 = 0.008, so no
        // refill happens on a dead frame.
        Assert.Equal(0.008f, Width(HungerFill), 4);

        Game.Player.Character.Health = 200;
        Frame();
        Frame();
        Assert.Equal(0.08f, Width(HungerFill), 4);
        Assert.Equal(0.08f, Width(ThirstFill), 4);
        Assert.Equal(1, Count("You have been treated at the hospital."));
    }

    [Theory]
    [InlineData(2.9f, true)]
    [InlineData(3.1f, false)]
    public void TheShopPromptShowsAndTheContextActionIsHeldBackWithinThreeUnitsOfAStore(float distance, bool shown)
    {
        Start();
        // The offset is along Y only, so the distance to the store is exactly the given value: 2.9
        // is inside three units, 3.1 outside.
        Game.Player.Character.Position = new Vector3(Store.X, Store.Y + distance, Store.Z);
        // Context is held in this frame, and Game.Disabled keeps what the script disabled until
        // the next RunFrame, so the last assert can still read it.
        Frame(Control.Context);
        Assert.Equal(shown, Screen.Lines.Contains("help: ~w~Press ~INPUT_CONTEXT~ ~w~to shop."));
        // Only there is the game's own context action held back.
        Assert.Equal(!shown, Game.IsControlJustPressed(Control.Context));
    }

    [Fact]
    public void UsingAnItemRaisesItsMeterUpToFullAndIsRefusedWhenFull()
    {
        // The menu lists Burger, Pizza, Sandwich and Water in that order, so the selection starts
        // on Burger, with hunger at 90 and thirst at 80.
        Start(Settings("{\"Burger\": 2, \"Water\": 2}", 90, 80));
        Press(Keys.I);
        Assert.Contains("> Burger (x2)", Screen.Lines);

        Frame(Control.FrontendAccept);
        Assert.Equal(0.08f, Width(HungerFill), 4);
        Assert.Contains("> Burger (x1)", Screen.Lines);
        Assert.Equal(1, (int)Saved()["Inventory"]["Burger"]);
        Frame(Control.FrontendAccept);
        Assert.Equal(1, Count("You are already full!"));
        Assert.Contains("> Burger (x1)", Screen.Lines);

        // Two steps down from Burger reach Sandwich, of which the file holds none; one more step
        // reaches Water.
        Frame(Control.FrontendDown);
        Frame(Control.FrontendDown);
        Frame(Control.FrontendAccept);
        Assert.Equal(1, Count("No Sandwich left!"));

        Frame(Control.FrontendDown);
        Frame(Control.FrontendAccept);
        Assert.Equal(0.08f, Width(ThirstFill), 4);
        Frame(Control.FrontendAccept);
        Assert.Equal(1, Count("You are not thirsty!"));
        Assert.Contains("> Water (x1)", Screen.Lines);
        Assert.Equal(100f, (float)Saved()["Thirst"]);

        Press(Keys.I);
        Assert.False(MenuShown("Inventory"));
    }

    [Fact]
    public void BuyingAtAStoreTakesThePriceAndAddsTheItem()
    {
        Start();
        // 25 covers one Pizza at $20 but not a second: 25 − 20 leaves 5.
        Game.Player.Money = 25;
        Press(Keys.E);
        Assert.False(MenuShown("Convenience Store"));

        Game.Player.Character.Position = Store;
        Frame();
        Press(Keys.E);
        Frame(Control.FrontendDown);
        Frame(Control.FrontendAccept);
        Assert.Equal(5, Game.Player.Money);
        Assert.Equal(1, Count("Purchased Pizza for $20. Now you have 1."));
        Assert.Equal(1, (int)Saved()["Inventory"]["Pizza"]);

        Frame(Control.FrontendAccept);
        Assert.Equal(1, Count("Not enough money!"));
        Assert.Equal(5, Game.Player.Money);
        Assert.Equal(1, (int)Saved()["Inventory"]["Pizza"]);

        Press(Keys.I);
        Assert.Contains("  Pizza (x1)", Screen.Lines);
    }

    [Fact]
    public void SavedKeysBarsAndRatesAreUsed()
    {
        // The inventory and store keys move to F5 and G, the bars to X 0.5 with their own Y
        // values, and the hunger rate to 60, with no thirst rate.
        Start(Settings("{\"Soda\": 3}", 40, 60, ", \"KeyBindings\": {\"Inventory\": \"F5\", \"Store\": \"G\"}, " +
            "\"BarPosition\": {\"X\": 0.5, \"HungerY\": 0.1, \"ThirstY\": 0.2}, \"Config\": {\"DefaultHungerDecrease\": 60}"));
        script.RunFrame(10f);
        float[] hunger = Rect(HungerFill);
        // 10 s at 60 a minute takes hunger from 40 to 30, a bar 0.024 wide. Its centre, 0.512, is
        // 0.5 plus half that width, so X is the left edge. Thirst stays at 60 (0.048 wide) because
        // no thirst rate is set.
        Assert.Equal(new[] { 0.512f, 0.1f, 0.024f }, hunger.Select(value => (float)Math.Round(value, 4)));
        Assert.Equal(0.2f, Rect(ThirstFill)[1]);
        Assert.Equal(0.048f, Width(ThirstFill), 4);

        Press(Keys.I);
        Assert.False(MenuShown("Inventory"));
        Press(Keys.F5);
        Assert.Contains("  Soda (x3)", Screen.Lines);

        Game.Player.Character.Position = Store;
        Frame();
        Press(Keys.G);
        Assert.True(MenuShown("Convenience Store"));
    }

    /// <summary>
    /// One file names an inventory key that is not a Keys name, and the other leaves out the
    /// inventory. Each gives one error notification, and the defaults are written over the file.
    /// </summary>
    [Theory]
    [InlineData("{\"Inventory\": {\"Soda\": 3}, \"Hunger\": 40, \"Thirst\": 60, \"KeyBindings\": {\"Inventory\": \"Nope\"}}")]
    [InlineData("{\"Hunger\": 40, \"Thirst\": 60}")]
    public void ABrokenSettingsFileIsReplacedByTheDefaults(string settings)
    {
        Start(settings);
        Assert.Equal(1, Count("Error loading settings: "));
        JObject saved = Saved();
        Assert.Empty((JObject)saved["Inventory"]);
        Assert.Equal(100f, (float)saved["Hunger"]);
        Assert.Equal("I", (string)saved["KeyBindings"]["Inventory"]);
    }
}
