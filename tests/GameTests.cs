/*
 * Drives the game through scripted text commands and checks screens, sprites, texts, saved data
 * and console output after each step. The constructor gives every test its own data folder and
 * console capture, then builds the scene. Named-object helpers keep the assertions short. Tests
 * that call Scene.Build again mid-test check what a restart keeps: the data folder is unchanged,
 * so only the save carries state across.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The engine stand-in is one static world.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays the scene that example/ builds, with its commands, from a fresh save.
public class GameTests
{
	/// <summary>
	/// Receives all console writes, so tests can search for vibration, link and share messages.
	/// </summary>
	readonly StringWriter output = new StringWriter();

	public GameTests()
	{
		// xUnit makes a new instance per test, so each test gets an empty temp folder and starts
		// without a save.
		Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
		// Redirected before Scene.Build so anything written while the scene is built is captured
		// too.
		System.Console.SetOut(output);
		Scene.Build();
	}

	/// <summary>
	/// Runs commands strictly in order; the tests use click, down, up, wait, tilt, back and menu
	/// commands.
	/// </summary>
	static void Do(params string[] commands) { foreach (var c in commands) Scene.Run(c); }
	static bool Shown(string name) => GameObject.Find(name) != null;
	/// <summary>
	/// Text and Sprite dereference the Find result, so they throw when the named object is not
	/// found.
	/// </summary>
	static string Text(string name) => GameObject.Find(name).GetComponent<Text>().text;
	static string Sprite(string name) => GameObject.Find(name).GetComponent<Image>().sprite.name;
	/// <summary>
	/// Searches under the button's transform, so Mark can read activeSelf of a hidden child that
	/// Shown would not report.
	/// </summary>
	static GameObject Child(string button, string name) => VLab.findChildObj(GameObject.Find(button).transform, name);
	static bool Mark(string button, string mark) => Child(button, mark).activeSelf;
	/// <summary>
	/// Loads the "data" key on every access, so each assertion sees the latest write.
	/// </summary>
	static DataSave Saved => (DataSave)PlayerPrefsSerializer.Load("data");
	static int Drops => Object.FindObjectsOfType<LiquidParticle>().Length;
	static int Fruit => Object.FindObjectsOfType<FruitParticle>().Length;
	static bool SoundPlays => Object.FindObjectsOfType<AudioSource>().Any(a => a.isPlaying);

	[Fact]
	public void FirstStartSavesLocksByCostAndChooseShowsThem()
	{
		// At first start, drinks 2 and 3 and fruit 3 are locked.
		Assert.Equal(new[] { false, false, true, true }, Saved.drinksLockL);
		Assert.Equal(new[] { false, false, false, true }, Saved.fruitLockL);
		Assert.True(Shown("menu"));
		Do("click play");
		// A free drink shows no marks, a priced drink shows its cost, and an ad-only drink shows
		// the lock instead.
		Assert.False(Mark("drink0", "icon") || Mark("drink0", "cost") || Mark("drink0", "lock"));
		Assert.True(Mark("drink2", "cost") && !Mark("drink2", "lock"));
		Assert.Equal("25", Child("drink2", "cost").GetComponent<Text>().text);
		Assert.True(Mark("drink3", "lock") && !Mark("drink3", "cost"));
	}

	[Fact]
	public void ScreensAndTheBackKey()
	{
		Do("click play", "wait 0.5");
		Assert.True(Shown("choose") && !Shown("menu"));
		Do("click back2", "wait 0.5");
		Assert.True(Shown("menu") && !Shown("choose"));
		// The back key closes an open popup and the choose screen together, returning to the menu.
		Do("click play", "wait 0.5", "click drink2", "back", "wait 0.5");
		Assert.True(Shown("menu") && !Shown("choose") && !Shown("popup"));
		Do("click play", "wait 0.5", "click drink0", "wait 0.5", "back", "wait 0.5");
		Assert.True(Shown("menu") && !Shown("game"));
		Do("click play", "wait 0.5", "click drink0", "wait 0.5", "click back", "wait 0.5");
		// Leaving the game with the back button must not quit; only back pressed on the menu does.
		Assert.True(Shown("menu") && !Shown("game") && !Application.hasQuit);
		Do("back");
		Assert.True(Application.hasQuit);
	}

	[Fact]
	public void PlayOpensOneOrTwoSources()
	{
		// Drink 0 opens one source and drink 1 opens two.
		Do("click play", "click drink0", "wait 0.5");
		Assert.True(Shown("game") && Shown("pour1") && !Shown("pour2"));
		Do("click back", "wait 0.5", "click play", "click drink1", "wait 0.5");
		Assert.True(Shown("pour1") && Shown("pour2"));
		Assert.Equal("cherry_full", Sprite("fruitImage2"));
	}

	[Fact]
	public void BuyADrink()
	{
		// The ad pays 30 coins, so buying drink 2 for 25 leaves 5.
		Do("click play", "click showAds", "click watchAd", "click drink2");
		Assert.True(Shown("panel2") && Shown("ok"));
		Assert.Equal("25", Text("popupCost"));
		Do("click ok");
		Assert.Equal("5", Text("chooseCoin"));
		Assert.False(Shown("popup"));
		Assert.False(Saved.drinksLockL[2]);
		Do("click drink2", "wait 0.5");
		Assert.True(Shown("game"));
	}

	[Fact]
	public void AdOnlyDrinkUnlocksByAWatchedAd()
	{
		// An ad-only drink opens panel 3, and a watched ad both unlocks and closes it.
		Do("click play", "click drink3");
		Assert.True(Shown("panel3") && Shown("watchAd"));
		Do("click watchAd");
		Assert.False(Saved.drinksLockL[3]);
		Assert.False(Shown("popup") || Mark("drink3", "lock"));
		Do("click drink3", "wait 0.5");
		Assert.True(Shown("game"));
	}

	[Fact]
	public void TooFewCoinsForADrinkAnAdPays()
	{
		// Drink 2 costs 25 and the player starts with 0 coins, so the short-of-coins panel opens.
		// The ad pays coins but leaves the drink locked.
		Do("click play", "click drink2");
		Assert.True(Shown("panel1"));
		Do("click watchAd");
		Assert.Equal("30", Text("chooseCoin"));
		Assert.Equal(30, Saved.coin);
		Assert.True(Saved.drinksLockL[2]);
		Do("click drink2");
		Assert.True(Shown("panel2"));
	}

	[Fact]
	public void CoinsForAnAd()
	{
		Do("click play", "click showAds");
		Assert.True(Shown("panel0"));
		Do("click watchAd");
		Assert.Equal("30", Text("chooseCoin"));
		Assert.False(Shown("popup"));
	}

	[Fact]
	public void SkippedAdPaysAndUnlocksNothing()
	{
		// With every ad skipped, no coins and no unlocks result, in the menu or in the game.
		Advertisement.result = ShowResult.Skipped;
		Do("click play", "click showAds", "click watchAd", "click drink2", "click watchAd", "click drink3", "click watchAd");
		Assert.True(Shown("panel3"));
		Do("click close", "click drink0", "wait 0.5", "click addFruit", "click fruit3", "click watchAd");
		Assert.Equal("0", Text("gameCoin"));
		Assert.Equal(new[] { false, false, true, true }, Saved.drinksLockL);
		Assert.True(Saved.fruitLockL[3]);
	}

	[Fact]
	public void PourChangesTheSourceAndRefillsIt()
	{
		// A 0.1 s pour leaves drops and keeps "why" hidden. The drop count must then stay fixed
		// once the source is released.
		Do("click play", "click drink0", "wait 0.5", "down pour1", "wait 0.1", "up pour1");
		int drops = Drops;
		Assert.True(drops > 0 && !Shown("why"));
		Assert.Equal("orange_full", Sprite("fruitImage1"));
		Do("wait 0.2");
		Assert.Equal(drops, Drops);
		// Held down, the source goes full, then half after 0.25 s and low after 0.5 s. It is
		// hidden after 1 s and full again 1 s after release.
		Do("down pour1", "wait 0.25");
		Assert.Equal("orange_half", Sprite("fruitImage1"));
		Do("wait 0.25");
		Assert.Equal("orange_low", Sprite("fruitImage1"));
		Do("wait 0.5", "up pour1");
		Assert.False(Shown("fruitImage1"));
		Do("wait 1");
		Assert.Equal("orange_full", Sprite("fruitImage1"));
		// Leaving the game in mid-pour must leave no drops for the next round.
		Do("down pour1", "click back", "wait 0.5", "click play", "click drink0", "wait 0.5");
		Assert.Equal(0, Drops);
	}

	[Fact]
	public void AnEmptiedFullGlassPaysAndStartsAgain()
	{
		// A 1 s pour tipped out pays 3 coins and empties the glass. A tilt of (0.5, -0.5) sets
		// gravity to (5, -5).
		Do("click play", "click drink0", "wait 0.5", "down pour1", "wait 1", "up pour1", "tilt 0.5 -0.5", "wait 3");
		Assert.Equal("3", Text("gameCoin"));
		Assert.True(Shown("why") && Drops == 0);
		Assert.Equal(new Vector2(5, -5), Physics2D.gravity);
	}

	[Fact]
	public void PayOutIsOneAfterAFruitPaidAndNoneBelow80Percent()
	{
		// A 0.9 s pour with a fruit pays 2 coins. A later 0.5 s pour adds nothing, yet its drops
		// are still cleared.
		Do("click play", "click drink0", "wait 0.5", "down pour1", "wait 0.9", "click addFruit", "click fruit0", "wait 0.2", "up pour1", "wait 3");
		Assert.Equal("2", Text("gameCoin"));
		Do("down pour1", "wait 0.5", "up pour1", "wait 3");
		Assert.Equal("2", Text("gameCoin"));
		Assert.Equal(0, Drops);
	}

	[Fact]
	public void FruitPadDropsAtMostEightFruit()
	{
		Do("click play", "click drink0", "wait 0.5", "click addFruit");
		Assert.True(Shown("fruitsPad"));
		Assert.Equal("addFruit_on", Sprite("addFruit"));
		Do("click fruit0");
		Assert.Equal(1, Fruit);
		// One fruit plus eight more clicks gives 8 in all, not 9.
		Do(Enumerable.Repeat("click fruit1", 8).ToArray());
		Assert.Equal(8, Fruit);
		Do("click addFruit");
		Assert.False(Shown("fruitsPad"));
		Assert.Equal("addFruit_off", Sprite("addFruit"));
	}

	[Fact]
	public void BuyAFruit()
	{
		// The ad brings the game coins to 30, and fruit 3 then costs 10, leaving 20.
		Do("click play", "click drink0", "wait 0.5", "click addFruit", "click fruit3");
		Assert.True(Shown("panel1"));
		Do("click watchAd", "click fruit3");
		Assert.True(Shown("panel2"));
		Do("click ok");
		Assert.Equal("20", Text("gameCoin"));
		Assert.False(Saved.fruitLockL[3] || Mark("fruit3", "cost"));
		Do("click fruit3");
		Assert.Equal(1, Fruit);
	}

	[Fact]
	public void RestartEmptiesTheGlass()
	{
		// Restart clears drops and fruit and refills the source.
		Do("click play", "click drink0", "wait 0.5", "down pour1", "wait 0.5", "up pour1", "click addFruit", "click fruit0", "click restart");
		Assert.True(Drops == 0 && Fruit == 0 && Shown("why"));
		Assert.Equal("orange_full", Sprite("fruitImage1"));
	}

	[Fact]
	public void CameraIsToggledAndKept()
	{
		Do("click play", "click drink0", "wait 0.5");
		Assert.False(Shown("webCam"));
		Do("click camera");
		Assert.Equal("camera_on", Sprite("camera"));
		Assert.True(((WebCamTexture)GameObject.Find("webCam").GetComponent<RawImage>().texture).isPlaying);
		// After a rebuild the camera is shown again, so its on state came from the save.
		Scene.Build();
		Do("click play", "click drink0", "wait 0.5");
		Assert.True(Shown("webCam"));
	}

	[Fact]
	public void SoundAndVibrationAreToggledAndKept()
	{
		// Sound and vibration are on at first start. Switching them off on the menu must outlast a
		// rebuild.
		Do("click play");
		Assert.True(SoundPlays && output.ToString().Contains("vibrates"));
		Do("wait 0.5", "click back2", "wait 0.5", "click sound", "click vibro");
		Scene.Build();
		// Cleared so vibration text from the first run is not counted again.
		output.GetStringBuilder().Clear();
		Do("click play");
		Assert.False(SoundPlays || output.ToString().Contains("vibrates"));
	}

	[Fact]
	public void LinksOpenTheirUrls()
	{
		Do("click moreGames", "click policy");
		Assert.Contains("Opens http://share.example/games", output.ToString());
		Assert.Contains("Opens http://share.example/policy", output.ToString());
	}

	[Fact]
	public void ShareAndSaveWriteScreenshots()
	{
		// Share and save each write one img_*.png, save into a subfolder. The share bar is fully
		// visible again 0.1 s later.
		Do("click play", "click drink0", "wait 0.5", "click share", "click save");
		Assert.Contains("\"I play in Juice Glass #lanberex http://share.example/app\"", output.ToString());
		Assert.Single(Directory.GetFiles(Application.persistentDataPath, "img_*.png"));
		Assert.Single(Directory.GetFiles(Path.Combine(Application.persistentDataPath, "Juice Glass"), "img_*.png"));
		Do("wait 0.1");
		Assert.Equal(1, GameObject.Find("shareBar").GetComponent<CanvasGroup>().alpha);
	}

	[Fact]
	public void CoinsAreSavedOnReturnToTheMenuAndFoundAtTheNextStart()
	{
		// Coins from a full glass are saved when returning to the menu.
		Do("click play", "click drink0", "wait 0.5", "down pour1", "wait 1", "up pour1", "wait 3", "click back", "wait 0.5");
		Scene.Build();
		Do("click play");
		Assert.Equal("3", Text("chooseCoin"));
	}

	[Fact]
	public void HoldingTheCheatFiveSecondsUnlocksEveryDrink()
	{
		// The cheat button is held 5.2 s, just over the five seconds, before drink 3 is opened.
		Do("down cheatBtn", "wait 5.2", "up cheatBtn", "click play", "click drink3", "wait 0.5");
		Assert.True(Shown("game"));
	}

	[Fact]
	public void DeletePrefsWipesTheSave()
	{
		// The menu command removes the save, so the 30 ad coins are gone after the rebuild.
		Do("click play", "click showAds", "click watchAd", "menu Delete Prefs");
		Assert.False(PlayerPrefs.HasKey("data"));
		Scene.Build();
		Do("click play");
		Assert.Equal("0", Text("chooseCoin"));
	}
}
