/*
 * Plays whole games on the scene from Scene.Build, driving time, clicks and the escape key through
 * Engine. Results are checked only from outside: the item and icon transforms, TextMesh texts, the
 * screens' active flags, PlayerPrefs and the lines printed for sounds, animations and warnings.
 * Start builds a scene and runs one frame so every behaviour's Start has run. A second Start in
 * one test replaces the whole scene, since Build resets the engine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// One class, so the tests run one at a time over the stand-in engine's single scene.
public class GameTests
{
	/// <summary>
	/// Setting both ends of hiddenObjectsRange to copies makes the level hide exactly that many, as
	/// long as it is set before this first frame.
	/// </summary>
	static HOGGameController Start(bool showIcons = true, int rounds = 5, bool miniGame = true, int copies = 0)
	{
		HOGGameController game = Scene.Build(showIcons, rounds, miniGame);
		if(copies > 0)
		{
			game.hiddenObjectsRange = new Vector2(copies, copies);
		}
		Engine.Frame();
		return game;
	}

	static string Output(Action action)
	{
		// Console.Out is restored in finally, so a throw inside the action does not leave later
		// output captured.
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		try
		{
			action();
		}
		finally
		{
			Console.SetOut(console);
		}
		return output.ToString();
	}

	static HOGhiddenObject Item(Transform t) => (HOGhiddenObject)t.GetComponent(typeof(HOGhiddenObject));

	/// <summary>
	/// A found copy is destroyed with no delay, so the engine kills it at the end of the click's
	/// frame and it drops out of this list.
	/// </summary>
	static List<Transform> Copies(HOGGameController game) => game.edgeTop.Cast<Transform>().Where(t => Item(t).isHidden).ToList();

	static List<Transform> Icons(HOGGameController game) => game.topBar.Cast<Transform>().Where(t => t.name.StartsWith("HiddenIcon")).ToList();

	static string Text(Transform parent, string path) => ((TextMesh)parent.Find(path).GetComponent(typeof(TextMesh))).text;

	static void Click(Transform t) => Engine.Click(t.position.x, t.position.y);

	static Color Clock(HOGGameController game) => ((SpriteRenderer)game.topBar.Find("Base/TimerClock").GetComponent(typeof(SpriteRenderer))).color;

	[Fact]
	public void LevelFillsTheAreaAndHidesCopiesOfTheTargetWithIcons()
	{
		HOGGameController game = Start();
		Assert.False(game.scoreBar.gameObject.activeSelf || game.optionsScreen.gameObject.activeSelf || game.timeUpScreen.gameObject.activeSelf || game.gameOverScreen.gameObject.activeSelf);
		List<Transform> copies = Copies(game);
		string target = copies[0].name;
		// Without copies set, the level is expected to hide between one and three copies.
		Assert.InRange(copies.Count, 1, 3);
		Assert.All(copies, c => Assert.Equal((target, -1f), (c.name, c.position.z)));
		Assert.All(copies, c => Assert.NotNull(c.GetComponent(typeof(CircleCollider2D))));
		List<Transform> grid = game.edgeTop.Cast<Transform>().Except(copies).ToList();
		// The 8 by 5 area between the edges holds 9 by 6 items one unit apart.
		Assert.Equal(9 * 6, grid.Count);
		// Only copies carry the target's name and a CircleCollider2D, so no grid item can be the
		// target.
		Assert.DoesNotContain(grid, t => t.name == target || t.GetComponent(typeof(CircleCollider2D)));
		Assert.Equal(Enumerable.Range(0, copies.Count).Select(i => "HiddenIcon" + i), Icons(game).Select(t => t.name));
		Assert.Equal("", Text(game.topBar, "Base/FindObjectText"));
	}

	[Fact]
	public void TextObjectiveNamesTheTargetAndHowMany()
	{
		HOGGameController game = Start(showIcons: false, copies: 1);
		HOGhiddenObject item = Item(Copies(game)[0]);
		Assert.Equal("FIND " + item.nameArticle + " " + item.objectName, Text(game.topBar, "Base/FindObjectText/Shadow"));
		Assert.Empty(Icons(game));
		Assert.False(game.topBar.Find("Base/GlassIcon").gameObject.activeSelf);
		game = Start(showIcons: false, copies: 3);
		Assert.Equal("FIND 3 " + Item(Copies(game)[0]).namePlural, Text(game.topBar, "Base/FindObjectText"));
	}

	[Fact]
	public void ClockCountsDownAndFlashesInTheLastFiveSeconds()
	{
		HOGGameController game = Start();
		// The clock is expected to start at 30 seconds: 10 seconds later the text reads 20.
		Engine.Wait(10f);
		Assert.Equal("20", Text(game.topBar, "Base/TimerText/Shadow"));
		Assert.Equal(new Color(1f, 1f, 1f), Clock(game));
		// At 25.5 seconds in, 4.5 remain; the 20 frames below span 0.4 seconds, long enough for
		// the clock to show both colours.
		Engine.Wait(15.5f);
		HashSet<Color> colors = new HashSet<Color>();
		for(int i = 0; i < 20; i++)
		{
			Engine.Frame();
			colors.Add(Clock(game));
		}
		Assert.Equal(2, colors.Count);
	}

	[Fact]
	public void TimeUpDropsTheItemsThenTheGameIsLost()
	{
		HOGGameController game = Start();
		string output = Output(() => Engine.Wait(30.1f));
		Assert.True(game.timeUpScreen.gameObject.activeSelf);
		Assert.Contains("sound: timeup", output);
		Assert.Equal("00", Text(game.topBar, "Base/TimerText"));
		Assert.Equal(new Color(1f, 1f, 1f), Clock(game));
		Assert.All(game.edgeTop.Cast<Transform>(), t => Assert.NotNull(t.GetComponent(typeof(Rigidbody2D))));
		// Two seconds after time up, the game-over screen reports the loss; the dropped items are
		// gone only a second later.
		Engine.Wait(2.1f);
		Assert.Empty(Icons(game));
		Assert.Equal("You lost!", Text(game.gameOverScreen, "Base/TotalScore/Shadow"));
		Engine.Wait(1f);
		Assert.Empty(game.edgeTop);
	}

	[Fact]
	public void HintPlaysOnAHiddenCopyAfterHintTimeWithoutAFind()
	{
		HOGGameController game = Start(copies: 2);
		// There is no hint by 4.5 seconds but there is one by 5.5 seconds, on the first copy still
		// hidden.
		Assert.DoesNotContain("hint", Output(() => Engine.Wait(4.5f)));
		string output = Output(() => Engine.Wait(1f));
		Assert.Contains("sound: hint", output);
		Assert.Contains("animation: " + Copies(game)[0].name + " Hint", output);
	}

	[Fact]
	public void FindingACopyRemovesItAndItsIcon()
	{
		HOGGameController game = Start(copies: 2);
		string output = Output(() => Click(Copies(game)[0]));
		// Icons are used from the highest index down: the first find animates HiddenIcon1 at once,
		// and that icon is gone within 0.2 seconds.
		Assert.Contains("animation: HiddenIcon1 Found", output);
		Assert.Single(game.edgeTop.Cast<Transform>(), t => t.GetComponent(typeof(CircleCollider2D)));
		Assert.Contains("sound: find", Output(() => Engine.Wait(0.2f)));
		Assert.Equal(new[] { "HiddenIcon0" }, Icons(game).Select(t => t.name));
	}

	[Fact]
	public void TwoFindsWithinTheIconWaitEachTakeTheirOwnIcon()
	{
		HOGGameController game = Start(copies: 3);
		List<Transform> copies = Copies(game);
		// The two clicks fall in consecutive frames, before the first icon is removed, yet each
		// must claim a different icon.
		string output = Output(() => { Click(copies[0]); Click(copies[1]); Engine.Wait(0.2f); });
		Assert.Contains("animation: HiddenIcon2 Found", output);
		Assert.Contains("animation: HiddenIcon1 Found", output);
		Assert.Equal(new[] { "HiddenIcon0" }, Icons(game).Select(t => t.name));
	}

	[Fact]
	public void WinningEveryRoundShowsTheScoreBarBuildsSmallerLevelsThenWins()
	{
		HOGGameController game = Start(rounds: 2, copies: 1);
		string output = Output(() => Click(Copies(game)[0]));
		output += Output(() => Engine.Wait(0.2f));
		Assert.Contains("sound: win", output);
		Assert.True(game.scoreBar.gameObject.activeSelf && game.isPaused);
		Assert.Contains(Text(game.scoreBar, "Base/TotalScore"), game.victoryMessage);
		Assert.Matches("^[0-9]{2} \\+5$", Text(game.topBar, "Base/TimerText"));
		Assert.All(game.edgeTop.Cast<Transform>(), t => Assert.NotNull(t.GetComponent(typeof(Rigidbody2D))));
		float timeLeft = game.timeLeft;
		Engine.Wait(4f);
		// After the 4-second wait the clock is 4.8 to 5 seconds higher, matching the +5 on the bar
		// less at most 0.2 seconds of running time.
		Assert.InRange(game.timeLeft, timeLeft + 4.8f, timeLeft + 5f);
		// The next level's gap and item scale drop from 1 to 0.95.
		Assert.Equal(0.95f, game.objectGap, 0.001f);
		Assert.False(game.isPaused);
		Assert.Equal(0.95f, Copies(game)[0].localScale.x, 0.001f);
		Click(Copies(game)[0]);
		Engine.Wait(5f);
		Assert.Equal("You won!", Text(game.gameOverScreen, "Base/TotalScore"));
	}

	[Fact]
	public void ItemsShrinkNoFurtherThanGapMinimum()
	{
		HOGGameController game = Start(copies: 1);
		game.objectGap = 0.22f;
		Click(Copies(game)[0]);
		Engine.Wait(4.2f);
		// Either a 5 percent or a 0.05 shrink from 0.22 would go below 0.2, where the gap is
		// expected to stop.
		Assert.Equal(0.2f, game.objectGap);
	}

	[Fact]
	public void EscapePausesWithTheOptionsScreenAndResumesAfterTheOutro()
	{
		HOGGameController game = Start();
		Engine.Press(KeyCode.Escape);
		Assert.True(game.isPaused && game.optionsScreen.gameObject.activeSelf);
		Assert.Equal((0f, 0f), (game.optionsScreen.position.x, game.optionsScreen.position.y));
		string timer = Text(game.topBar, "Base/TimerText");
		Engine.Wait(2f);
		Assert.Equal(timer, Text(game.topBar, "Base/TimerText"));
		Engine.Press(KeyCode.Escape);
		Assert.False(game.isPaused);
		Assert.True(game.optionsScreen.gameObject.activeSelf);
		// The second escape unpauses at once, but the screen hides only after its 0.5-second outro
		// clip.
		Engine.Wait(0.6f);
		Assert.False(game.optionsScreen.gameObject.activeSelf);
		game = Start();
		game.optionsScreen = null;
		Assert.Contains("warning: You must assign a game options screen", Output(() => Engine.Press(KeyCode.Escape)));
	}

	[Fact]
	public void MiniGameFlagsAreSetOnlyInMiniGameMode()
	{
		HOGGameController game = Start(copies: 2);
		// In mini-game mode nails_mgDone is 1 after the first frame, and a find sets
		// nails_mgSucess.
		Assert.Equal((1, 0), (PlayerPrefs.GetInt("nails_mgDone"), PlayerPrefs.GetInt("nails_mgSucess")));
		Click(Copies(game)[0]);
		Engine.Wait(0.2f);
		Assert.Equal(1, PlayerPrefs.GetInt("nails_mgSucess"));
		game = Start(miniGame: false, copies: 2);
		Click(Copies(game)[0]);
		Engine.Wait(0.2f);
		Assert.Equal((0, 1), (PlayerPrefs.GetInt("nails_mgDone"), PlayerPrefs.GetInt("nails_mgSucess")));
	}

	[Fact]
	public void ClicksCountOnlyOnHiddenCopiesWhileTheClockRuns()
	{
		HOGGameController game = Start(copies: 1);
		Engine.Press(KeyCode.Escape);
		Click(Copies(game)[0]);
		Assert.Single(Copies(game));
		game = Start(copies: 2);
		HOGhiddenObject copy = Item(Copies(game)[0]);
		// OnMouseDown is called directly twice; the first call clears isHidden, so the second is
		// ignored and one of two icons remains.
		copy.OnMouseDown();
		copy.OnMouseDown();
		Engine.Wait(0.2f);
		Assert.Single(Icons(game));
		Assert.False(game.isPaused);
	}

	[Fact]
	public void AWrongClickWhileTheClockRunsCostsTimeAndShakes()
	{
		HOGGameController game = Start(copies: 1);
		Transform copy = Copies(game)[0];
		// This point is on the far side of the board from the copy, inside the controller's
		// collider but on no copy.
		float x = copy.position.x > 0f ? -3.5f : 3.5f;
		Vector3 start = game.transform.position;
		string output = Output(() => Engine.Click(x, 0f));
		Assert.Contains("sound: error", output);
		// Expected time left is 30 seconds, less one second for the wrong click, less the two
		// frames run so far.
		Assert.Equal(30f - 1f - 2 * Engine.frameTime, game.timeLeft, 0.001f);
		Assert.NotEqual(start, game.transform.position);
		Engine.Wait(0.5f);
		Assert.Equal(start, game.transform.position);
		Engine.Press(KeyCode.Escape);
		float timeLeft = game.timeLeft;
		Assert.DoesNotContain("error", Output(() => Engine.Click(x, 0f)));
		Assert.Equal(timeLeft, game.timeLeft);
	}

	[Fact]
	public void RunningOutOfTimeBeforeTheLastRoundLoses()
	{
		HOGGameController game = Start(rounds: 8);
		game.pointsW = 5;
		Engine.Wait(33f);
		Assert.Equal("You lost!", Text(game.gameOverScreen, "Base/TotalScore"));
	}

	[Fact]
	public void EscapeAfterTimeUpDoesNothingWithATextObjective()
	{
		HOGGameController game = Start(showIcons: false);
		Engine.Wait(33f);
		string output = Output(() =>
		{
			Engine.Press(KeyCode.Escape);
			Engine.Wait(1f);
		});
		// After time up with a text objective, escape opens no options screen and the time-up
		// sound does not replay.
		Assert.False(game.optionsScreen.gameObject.activeSelf);
		Assert.DoesNotContain("timeup", output);
	}
}
