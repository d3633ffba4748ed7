// The host's part of the scene, as Unity's editor and player do it: builds the objects under an
// inactive root, sets the fields as the Inspector would, wires the buttons, wakes the scene, and
// turns typed commands into touches, tilt, the back key and frames.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Scene
{
	/// <summary>
	/// The Game that the last Build made; the menu command invokes methods on this instance, so
	/// Build has to run before Run.
	/// </summary>
	static Game game;

	static GameObject Obj(string name, GameObject parent, bool active = true)
	{
		var g = new GameObject(name);
		g.SetActive(active);
		g.transform.SetParent(parent?.transform);
		return g;
	}

	static T Add<T>(string name, GameObject parent) where T : Component, new() => Obj(name, parent).AddComponent<T>();
	/// <summary>
	/// Each sprite is named after its asset, and Show prints that name for an Image, so the sprite
	/// a field holds can be read off the screen dump.
	/// </summary>
	static List<Sprite> Art(params string[] names) => names.Select(n => new Sprite { name = n }).ToList();

	static Image Img(string name, GameObject parent)
	{
		var image = Add<Image>(name, parent);
		image.sprite = Art(name)[0];
		return image;
	}

	static Text Label(string name, GameObject parent, string text = "")
	{
		var label = Add<Text>(name, parent);
		label.text = text;
		return label;
	}

	static Button Btn(string name, GameObject parent, UnityAction onClick = null)
	{
		// The Button goes on the Image's object, so each button shows the sprite named after it; a
		// listener given here takes the place of the Inspector's OnClick list, and buttons built
		// without one get no listener here.
		var button = Img(name, parent).gameObject.AddComponent<Button>();
		if (onClick != null) button.onClick.AddListener(onClick);
		return button;
	}

	// A button with a cost text and the marks that the game shows or hides.
	static Button Item(string name, GameObject parent, params string[] marks)
	{
		// The label is named cost and each mark is named by the mark itself, so every item has
		// children with the same names and only the parent tells them apart.
		var button = Btn(name, parent);
		Label("cost", button.gameObject);
		foreach (var mark in marks) Img(mark, button.gameObject);
		return button;
	}

	static Transform Point(string name, GameObject parent, float x, float y)
	{
		// The world position is set after parenting; with the parents at the origin, as here, the
		// local position is (x, y, 0), e.g. liquidStart at (-1.5, 5, 0).
		var t = Obj(name, parent).transform;
		t.position = new Vector3(x, y, 0);
		return t;
	}

	static RectTransform Rect(string name, GameObject parent)
	{
		// A RectTransform added with AddComponent takes the Transform's slot, so rect is also the
		// object's transform.
		var rect = new GameObject(name).AddComponent<RectTransform>();
		rect.SetParent(parent.transform);
		return rect;
	}

	/// <summary>
	/// isTwoFruit is true only when a second fruit is given; for a one-fruit drink fruitSpriteL2 is
	/// null and color2 keeps its default.
	/// </summary>
	static DataBase.Drink Drink(string name, int cost, string fruit, Color color, string fruit2 = null, Color color2 = default) => new DataBase.Drink
	{
		name = name, cost = cost, color = color, color2 = color2, isTwoFruit = fruit2 != null,
		fruitSpriteL = Levels(fruit), fruitSpriteL2 = Levels(fruit2)
	};

	// A source's sprites at 75, 50 and 25%.
	static List<Sprite> Levels(string fruit) => fruit == null ? null : Art(fruit + "_full", fruit + "_half", fruit + "_low");

	static DataBase.Fruit Fruit(string name, int cost, int coin, GameObject prefabs)
	{
		// The prefab sits under the inactive prefabs object, so it neither falls nor wakes; its
		// clones carry a Rigidbody2D, which the engine pulls down each frame, and a FruitParticle
		// holding the coin count given.
		var prefab = Obj(name, prefabs);
		prefab.AddComponent<Rigidbody2D>();
		prefab.AddComponent<FruitParticle>().coin = coin;
		return new DataBase.Fruit { name = name, cost = cost, prefabObj = prefab };
	}

	// Loads the scene afresh; the save is read from Application.persistentDataPath.
	public static Game Build()
	{
		// Reset destroys the earlier scene's objects and clears coroutines, tweens, clocks, input
		// and the quit flag, so Build can run again for a fresh start on the same save.
		Engine.Reset();
		// The root starts inactive so that no Awake or OnEnable runs while fields are still unset;
		// the SetActive(true) at the end wakes everything under active parents in one pass, each
		// object's components before its children.
		var root = Obj("scene", null, false);
		var prefabs = Obj("prefabs", root, false);
		var g = Obj("Game", root);
		game = g.AddComponent<Game>();
		game.preferences = g.AddComponent<VSharedPreferences>();
		var db = game.db = g.AddComponent<DataBase>();
		g.AddComponent<Share>();
		db.drinks = new List<DataBase.Drink>
		{
			Drink("orange juice", 0, "orange", new Color(1, 0.6f, 0)),
			Drink("apple cherry juice", 0, "apple", new Color(0.6f, 0.9f, 0.2f), "cherry", new Color(0.7f, 0, 0.1f)),
			Drink("lemonade", 25, "lemon", new Color(1, 1, 0.4f)),
			Drink("kiwi juice", -1, "kiwi", new Color(0.4f, 0.8f, 0.1f))
		};
		db.fruit = new List<DataBase.Fruit>
		{
			Fruit("ice_1", 0, 1, prefabs), Fruit("ice_2", 0, 1, prefabs), Fruit("ice_3", 0, 1, prefabs), Fruit("strawberry", 10, 2, prefabs)
		};
		game.urlMoreGames = "http://share.example/games";
		game.urlPolicy = "http://share.example/policy";
		game.fpsText = Label("fps", root);

		// Each screen's CanvasGroup goes into the game's field, and its object is the parent of
		// that screen's controls; only the menu starts active.
		var menu = (game.menuCanvasGroup = Obj("menu", root).AddComponent<CanvasGroup>()).gameObject;
		Btn("play", menu, game.btnPlay);
		Btn("moreGames", menu, game.btnMoreGames);
		Btn("policy", menu, game.btnPolicy);
		Btn("sound", menu, game.btnSound);
		Btn("vibro", menu, game.btnVibro);
		Img("cheatBtn", menu);

		var choose = (game.chooseCanvasGroup = Obj("choose", root, false).AddComponent<CanvasGroup>()).gameObject;
		game.btnChooseL = Enumerable.Range(0, 4).Select(i => Item("drink" + i, choose, "icon", "lock")).ToList();
		Btn("showAds", choose, game.btnShowAds);
		Btn("back2", choose, game.btnBack2);
		game.coinText = Label("chooseCoin", choose);

		var screen = (game.gameCanvasGroup = Obj("game", root, false).AddComponent<CanvasGroup>()).gameObject;
		var gm = game.gameMode = screen.AddComponent<GameMode>();
		gm.game = game;
		gm.liquidBtnImage = Img("pour1", screen);
		gm.liquidBtnImage2 = Img("pour2", screen);
		gm.fruitImage = Img("fruitImage1", gm.liquidBtnImage.gameObject);
		gm.fruitImage2 = Img("fruitImage2", gm.liquidBtnImage2.gameObject);
		gm.cameraBtn = Btn("camera", screen);
		gm.restartBtn = Btn("restart", screen);
		gm.addFruitBtn = Btn("addFruit", screen);
		gm.coinText = Label("gameCoin", screen);
		gm.whyText = Label("why", screen, "Hold to pour");
		// The camera object starts inactive, so WebCamera's OnEnable, which starts the texture,
		// runs only once the game activates it.
		var cam = Obj("webCam", screen, false);
		cam.AddComponent<RawImage>();
		gm.webCam = cam.AddComponent<WebCamera>();
		gm.liquidTrans = Obj("liquid", screen).transform;
		gm.fruitsTrans = Obj("fruits", screen).transform;
		gm.liquidStartTrans = Point("liquidStart", screen, -1.5f, 5);
		gm.liquidStartTrans2 = Point("liquidStart2", screen, 1.5f, 5);
		gm.fruitStartTrans = Point("fruitStart", screen, 0, 4);
		gm.fruitsPadRect = Rect("fruitsPad", screen);
		gm.fruitPadItemBtnL = Enumerable.Range(0, 4).Select(i => Item("fruit" + i, gm.fruitsPadRect.gameObject, "lock", "coin")).ToList();
		gm.cameraSpriteL = Art("camera_off", "camera_on");
		gm.addFruitSpriteL = Art("addFruit_off", "addFruit_on");
		var shareBar = (game.shareCanvasGroup = Obj("shareBar", screen).AddComponent<CanvasGroup>()).gameObject;
		Btn("share", shareBar, game.btnShare);
		Btn("save", shareBar, game.btnSaveImage);
		Btn("back", shareBar, game.btnBack);
		// Share writes the shared picture at this rect's size, so a share gives a 1080 by 1400
		// PNG.
		game.shareRect = Rect("glass", screen);
		game.shareRect.rect = new UnityEngine.Rect { width = 1080, height = 1400 };

		var drop = Obj("drop", prefabs);
		// The drop prefab's fields point at its own components, as the Inspector would set them;
		// Instantiate repoints such fields, so each clone's fields point at the clone's own parts.
		var particle = gm.liquidParticlePrefab = drop.AddComponent<LiquidParticle>();
		particle.rigid = drop.AddComponent<Rigidbody2D>();
		particle.particleTrans = drop.transform;
		particle.renderer = drop.AddComponent<MeshRenderer>();
		particle.sprite = drop.AddComponent<SpriteRenderer>();

		var popup = game.rxPopup = Obj("popup", root, false).AddComponent<RxPopup>();
		string[] texts = { "Watch an ad for 30 coins", "Not enough coins: watch an ad for 30 coins", "Buy for", "Watch an ad to unlock" };
		// Panel i holds texts[i], in the order of the popup's mode numbers; Label returns the
		// text, and its parent is the panel object that goes into panelL.
		popup.panelL = Enumerable.Range(0, 4).Select(i => Label("text", Obj("panel" + i, popup.gameObject), texts[i]).transform.parent.gameObject).ToList();
		popup.costText = Label("popupCost", popup.gameObject);
		popup.okBtn = Btn("ok", popup.gameObject, popup.btnOk).gameObject;
		popup.watchAdBtn = Btn("watchAd", popup.gameObject, popup.btnWatchAd).gameObject;
		Btn("close", popup.gameObject, popup.btnClose);

		root.SetActive(true);
		return game;
	}

	static void Touch<T>(string name, Action<T> touch)
	{
		// Find sees only objects active in the hierarchy, so a hidden or missing control, or one
		// without a handler of type T, prints a message instead of being touched.
		var g = GameObject.Find(name);
		var handler = g == null ? default : g.GetComponent<T>();
		if (handler == null) Console.WriteLine("No active " + name + " to touch");
		else touch(handler);
	}

	static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

	// One command, then one frame, as a touch is handled within a frame.
	public static void Run(string line)
	{
		// Splits at the first space only, so the argument keeps its own spaces, as tilt's two
		// numbers and multi-word menu items need; an empty line gives an empty command, reported
		// as unknown.
		var words = line.Split(' ', 2);
		string arg = words.Length > 1 ? words[1] : "";
		switch (words[0])
		{
			case "click": Touch<IPointerClickHandler>(arg, h => h.OnPointerClick(new PointerEventData())); break;
			case "down": Touch<IPointerDownHandler>(arg, h => h.OnPointerDown(new PointerEventData())); break;
			case "up": Touch<IPointerUpHandler>(arg, h => h.OnPointerUp(new PointerEventData())); break;
			// Numbers parse in the invariant culture, so a decimal point is always a dot, whatever
			// the machine's locale.
			case "tilt": var xy = arg.Split(' '); Input.acceleration = new Vector3(Number(xy[0]), Number(xy[1]), 0); break;
			// The key stays down only for the frame this command steps, since each step clears
			// pressed keys at its end.
			case "back": Engine.Press(KeyCode.Escape); break;
			// Seconds round to whole 60 Hz frames: wait 0.5 runs 30 steps, wait 0.01 rounds to 1,
			// and the command's own step adds one more.
			case "wait": for (int i = (int)Math.Round(60 * Number(arg)); i > 0; i--) Engine.Step(1 / 60f); break;
			case "screen": Console.Write(Show()); break;
			case "menu":
				// Matches the method whose ContextMenu item name equals the whole argument, public
				// or not, and calls it on the game with no arguments.
				var item = typeof(Game).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
					.FirstOrDefault(m => m.GetCustomAttribute<ContextMenuAttribute>()?.menuItem == arg);
				if (item == null) Console.WriteLine("No menu item " + arg);
				else item.Invoke(game, null);
				break;
			default: Console.WriteLine("Unknown command: " + line); break;
		}
		// Every command, unknown ones too, ends with one 1/60 s frame, so a touch's effects show
		// in the next screen command.
		Engine.Step(1 / 60f);
	}

	// What the screen shows: active objects with a text or an image, the screens' alphas, the glass
	// and the sounds that play.
	public static string Show()
	{
		var s = new StringBuilder();
		// Only objects active in the hierarchy are listed, in creation order; an object with
		// several of these parts gives a line for each, and a disabled Text is left out.
		foreach (var t in Object.FindObjectsOfType<Transform>())
		{
			var g = t.gameObject;
			var text = g.GetComponent<Text>();
			if (g.GetComponent<CanvasGroup>() is CanvasGroup c) s.AppendLine($"[{g.name} alpha {c.alpha}]");
			if (text != null && text.enabled) s.AppendLine($"{g.name}: {text.text}");
			if (g.GetComponent<Image>() is Image image) s.AppendLine($"{g.name}: <{image.sprite?.name}>");
			if (g.GetComponent<RawImage>() != null) s.AppendLine($"{g.name}: <camera>");
		}
		// Counts only active objects, so the prefabs under the inactive prefabs object never add
		// to the glass.
		s.AppendLine($"glass: {Object.FindObjectsOfType<LiquidParticle>().Length} drops, {Object.FindObjectsOfType<FruitParticle>().Length} fruit");
		foreach (var a in Object.FindObjectsOfType<AudioSource>()) if (a.isPlaying) s.AppendLine("sound: " + a.clip.name);
		return s.ToString();
	}
}
