// The start: does the host's part (builds the scene in code and runs it on the stand-in engine) and the
// including game's part (mg_mode, SetW, StartTimer), then plays commands read from standard input.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Scene
{
	/// <summary>
	/// Engine.Reset empties the shared scene, so each call drops every object of an earlier build.
	/// No frame runs here, so the behaviours' Start methods wait for the caller's first
	/// Engine.Frame.
	/// </summary>
	public static HOGGameController Build(bool showIcons, int rounds, bool miniGame)
	{
		Engine.Reset();
		// This is written after Engine.Reset, which clears PlayerPrefs; 1 selects mini-game mode
		// and 0 standalone.
		PlayerPrefs.SetInt("mg_mode", miniGame ? 1 : 0);
		// Each clip lasts 0.5 seconds and is shared by every item and screen.
		AnimationClip intro = Clip("Intro"), outro = Clip("Outro"), found = Clip("Found"), hint = Clip("Hint");
		// The controller's collider lies over the play area behind the items, to catch wrong clicks.
		Transform controller = Make("GameController", null, 0f, -0.5f, typeof(AudioSource), typeof(HOGShake), typeof(BoxCollider2D));
		// Engine.Click picks the hit with the lowest z, so at z 1 this collider takes a click only
		// when no item is under the cursor.
		controller.position.z = 1f;
		((BoxCollider2D)controller.GetComponent(typeof(BoxCollider2D))).size = new Vector2(9f, 6f);
		// HOGhiddenObject looks this object up by the name GameController, so that name must stay.
		HOGGameController game = (HOGGameController)controller.gameObject.AddComponent(typeof(HOGGameController));
		// The edges bound an 8 by 5 area; the look command and the tests read the level's items as
		// children of edgeTop.
		game.edgeTop = Make("EdgeTop", null, 0f, 2f);
		game.edgeBottom = Make("EdgeBottom", null, 0f, -3f);
		game.edgeLeft = Make("EdgeLeft", null, -4f, 0f);
		game.edgeRight = Make("EdgeRight", null, 4f, 0f);
		string[][] items = { new[] { "Key", "KEY", "A", "KEYS" }, new[] { "Coin", "COIN", "A", "COINS" }, new[] { "Ring", "RING", "A", "RINGS" }, new[] { "Apple", "APPLE", "AN", "APPLES" } };
		game.objectList = items.Select(i =>
		{
			Transform item = Make(i[0], null, 0f, 0f, typeof(Animation), typeof(HOGhiddenObject));
			HOGhiddenObject hidden = (HOGhiddenObject)item.GetComponent(typeof(HOGhiddenObject));
			(hidden.objectName, hidden.nameArticle, hidden.namePlural) = (i[1], i[2], i[3]);
			(hidden.introAnimation, hidden.iconAnimation, hidden.hintAnimation) = (intro, found, hint);
			// As prefabs, the originals sit at the origin, neither updating nor taking clicks.
			return Engine.Prefab(item.gameObject);
		}).ToArray();
		// False writes the objective as text; the tests then expect no HiddenIcon children and an
		// inactive GlassIcon.
		game.showIconsOnTop = showIcons;
		game.topBar = Make("TopBar", null, 0f, 4f, typeof(Animation));
		Transform topBase = Make("Base", game.topBar, 0f, 4f);
		Make("GlassIcon", topBase, -3f, 4f);
		// Text gives both FindObjectText and its Shadow child a TextMesh, and the tests read the
		// text from either one.
		Text(topBase, "FindObjectText");
		Text(topBase, "TimerText");
		Transform clock = Make("TimerClock", topBase, 3f, 4f, typeof(SpriteRenderer), typeof(HOGAnimateColors));
		((HOGAnimateColors)clock.GetComponent(typeof(HOGAnimateColors))).colorList = new[] { new Color(1f, 1f, 1f), new Color(1f, 0f, 0f) };
		game.scoreBar = Make("ScoreBar", null, 0f, 0f, typeof(Animation));
		Text(Make("Base", game.scoreBar, 0f, 0f), "RoundScore");
		Text(game.scoreBar.Find("Base"), "TotalScore");
		game.gameOverScreen = Make("GameOverScreen", null, 0f, 0f);
		Text(Make("Base", game.gameOverScreen, 0f, 0f), "TotalScore");
		// The options screen starts ten units below the board; the escape test expects it at (0,
		// 0) once paused.
		game.optionsScreen = Make("OptionsScreen", null, 0f, -10f, typeof(Animation));
		game.timeUpScreen = Make("TimeUpScreen", null, 0f, 0f);
		(game.screenIntroAnimation, game.screenOutroAnimation) = (intro, outro);
		(game.audioFind, game.audioError, game.audioWin) = (Sound("find"), Sound("error"), Sound("win"));
		(game.audioTimeup, game.audioHint) = (Sound("timeup"), Sound("hint"));
		game.victoryMessage = new[] { "WELL DONE!", "GREAT!", "EXCELLENT!" };
		game.SetW(rounds);
		game.StartTimer();
		return game;
	}

	static Transform Make(string name, Transform parent, float x, float y, params Type[] types)
	{
		GameObject g = new GameObject(name);
		foreach(Type type in types)
		{
			g.AddComponent(type);
		}
		g.transform.parent = parent;
		g.transform.position = new Vector3(x, y, 0f);
		return g.transform;
	}

	static void Text(Transform parent, string name) => Make("Shadow", Make(name, parent, 0f, 4f, typeof(TextMesh)), 0f, 4f, typeof(TextMesh));

	static AnimationClip Clip(string name) => new AnimationClip { name = name, length = 0.5f };

	static AudioClip Sound(string name) => new AudioClip { name = name };
}

public static class Program
{
	public static void Main(string[] args)
	{
		// With the invariant culture, float.Parse reads 0.5 and output writes decimals with a
		// point on every machine.
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		// --rounds must be followed by an integer; a missing or non-numeric value throws here,
		// before any scene exists and without the help text.
		int rounds = args.Contains("--rounds") ? int.Parse(args[Array.IndexOf(args, "--rounds") + 1]) : 5;
		HOGGameController game = Scene.Build(!args.Contains("--text"), rounds, !args.Contains("--standalone"));
		// This one frame runs every behaviour's Start before the first report.
		Engine.Frame();
		Show(game);
		string line;
		while((line = Console.ReadLine()) != null)
		{
			// An empty line gives no words, so words[0] throws IndexOutOfRangeException and the
			// help text prints.
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			try
			{
				switch(words[0])
				{
					// Waiting runs seconds divided by 0.02 frames, rounded: 0.5 gives 25 frames,
					// and anything under 0.01 gives none.
					case "wait": Engine.Wait(float.Parse(words[1])); break;
					case "click": Engine.Click(float.Parse(words[1]), float.Parse(words[2])); break;
					case "escape": Engine.Press(KeyCode.Escape); break;
					// This lists each item under edgeTop with its position; continue skips the
					// report below.
					case "look":
						foreach(Transform item in game.edgeTop)
						{
							Console.WriteLine($"{item.name} {item.position.x:0.00} {item.position.y:0.00}");
						}
						continue;
					default: throw new FormatException();
				}
			}
			catch(Exception e) when (e is FormatException || e is IndexOutOfRangeException)
			{
				Console.WriteLine("commands: wait SECONDS, click X Y, escape, look");
				continue;
			}
			Show(game);
		}
	}

	// Prints what a player would see: the top bar, the screens showing and the mini-game flags.
	static void Show(HOGGameController game)
	{
		Transform top = game.topBar.Find("Base");
		string icons = string.Join(" ", game.topBar.Cast<Transform>().Where(t => t.name.StartsWith("HiddenIcon")).Select(t => ((HOGhiddenObject)t.GetComponent(typeof(HOGhiddenObject))).objectName));
		Console.WriteLine($"timer: {Text(top, "TimerText")}  clock: {((SpriteRenderer)top.Find("TimerClock").GetComponent(typeof(SpriteRenderer))).color}  objective: {Text(top, "FindObjectText")}  icons: {icons}");
		// One screen shows at a time, the topmost first; the score bar shows while the round is won.
		string screen = game.optionsScreen.gameObject.activeSelf ? "options (paused)"
			: game.gameOverScreen.gameObject.activeSelf ? "game over: " + Text(game.gameOverScreen, "Base/TotalScore")
			: game.timeUpScreen.gameObject.activeSelf ? "time up"
			: game.scoreBar.gameObject.activeSelf && game.isPaused ? "score bar: " + Text(game.scoreBar, "Base/TotalScore") : "the board";
		Console.WriteLine("showing: " + screen);
		Console.WriteLine($"flags: nails_mgDone={PlayerPrefs.GetInt("nails_mgDone")} nails_mgSucess={PlayerPrefs.GetInt("nails_mgSucess")}");
	}

	static string Text(Transform parent, string path) => ((TextMesh)parent.Find(path).GetComponent(typeof(TextMesh))).text;
}
