/*
 * Plays the example game through Game.Load and Game.Run, one command per line, then checks the
 * scene objects found by name together with the console output captured in a StringWriter. Each
 * load clears the previous scene's objects and pending Invokes, but the time scale and the static
 * PlayerStats powers carry over, so the constructor resets them. Start runs one empty frame after
 * the load so the scene's Start methods run before the given commands, and Play feeds further
 * commands in order. A key counts as pressed only in a frame where it was not held the frame
 * before, which is why empty commands sit between repeated presses.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The engine's state is static, as in the engine: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each job played through the scenes and the frame loop of the example, then the rules they rest on.
/// </summary>
public class GameTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test reads only its own output.
    /// </summary>
    readonly StringWriter output = new();

    public GameTests()
    {
        Console.SetOut(output);
        Time.timeScale = 1f;
        // These powers are static and kept from one level to the next, so a power granted in one
        // test would otherwise reach the next.
        PlayerStats.hasQuickFallPower = PlayerStats.hasDoubleJump = PlayerStats.hasWeapon = PlayerStats.hasHealingPower = false;
    }

    /// <summary>
    /// The empty command is the frame in which the loaded scene's behaviours start.
    /// </summary>
    static void Start(string scene, params string[] lines)
    {
        Game.Load(scene);
        Play(lines.Prepend("").ToArray());
    }

    static void Play(params string[] lines) => Array.ForEach(lines, Game.Run);

    static void FreeCaptive() => Play("touch Item1", "touch Item2", "touch Item3");

    /// <summary>
    /// Throws when the object is hidden or absent, since Find then gives null.
    /// </summary>
    static T Get<T>(string name) => Game.Find(name).GetComponent<T>();

    /// <summary>
    /// Null when the object is hidden, which lets tests check that a text is not shown.
    /// </summary>
    static string Text(string name) => Game.Find(name)?.GetComponent<Text>().text;

    static string Scene => SceneManager.GetActiveScene().name;

    static PlayerMovements Player => Get<PlayerMovements>("Player");

    static float Speed => Get<Rigidbody2D>("Player").linearVelocity.y;

    static float Health => Get<Slider>("HealthSlider").value;

    static int Count(string tag) => GameObject.FindGameObjectsWithTag(tag).Length;

    [Fact]
    public void TitlePlayClicksAndStartsLevelOne()
    {
        Start("MainMenuScene", "click PlayButton");
        Assert.Equal("SampleScene", Scene);
        Assert.Contains("♪ musique_menu\n", output.ToString());
        Assert.Contains("♪ clic\nLancement du jeu...", output.ToString());
    }

    [Fact]
    public void TitleQuitClosesTheGame()
    {
        Start("MainMenuScene", "click QuitButton");
        Assert.Contains("Quitter le jeu...\nApplication.Quit", output.ToString());
    }

    [Fact]
    public void CreditsOpenAndClose()
    {
        Start("MainMenuScene", "click CreditsButton");
        Assert.StartsWith("Crédits du jeu :", Text("CreditsText"));
        Play("click CloseCreditsButton");
        Assert.Null(Game.Find("CreditsPanel"));
    }

    [Fact]
    public void CreditsScrollUpThenStartAgainFromTheBottom()
    {
        Start("MainMenuScene", "wait 1", "click CreditsButton", "wait 1");
        // The click's own frame plus the 50 frames of "wait 1" make 51 frames, or 1.02 s, and
        // -479.6 lies 20.4 above the start at -500.
        Assert.Equal(-479.6f, Get<RectTransform>("CreditsContent").anchoredPosition.y, 0.1f);
        Play("wait 25");
        // After 25 more seconds the content has started again from near its starting height.
        Assert.InRange(Get<RectTransform>("CreditsContent").anchoredPosition.y, -500f, -470f);
    }

    [Fact]
    public void EscapePausesAndResumes()
    {
        // Escape sets the time scale to 0, so the D frame after it has a deltaTime of 0.02 × 0 and
        // the player stays at x 0.
        Start("SampleScene", "Escape", "D");
        Assert.NotNull(Game.Find("MenuPanel"));
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(0f, Player.transform.position.x);
        // The empty frame releases Escape, so the next Escape is a new press.
        Play("", "Escape");
        Assert.Null(Game.Find("MenuPanel"));
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void PauseMenuReplaysTheLevelOrQuitsToTheTitle()
    {
        Start("Level2Scene", "D", "Escape", "click ReplayButton");
        // Replaying reloads the same level with time running and the player back at its start.
        Assert.Equal(("Level2Scene", 1f, 0f), (Scene, Time.timeScale, Player.transform.position.x));
        Play("Escape", "click QuitButton");
        Assert.Equal(("MainMenuScene", 1f), (Scene, Time.timeScale));
        Assert.Contains("Retour au menu principal", output.ToString());
    }

    [Fact]
    public void PauseMenuPlayResumesTimeInLevelOne()
    {
        Start("Level3Scene", "Escape", "click PlayButton");
        Assert.Equal(("SampleScene", 1f), (Scene, Time.timeScale));
    }

    [Fact]
    public void HelpOpensWithTheControlsAndCloses()
    {
        Start("SampleScene", "Escape", "click HelpButton");
        Assert.StartsWith("Commandes du jeu :", Text("InstructionsText"));
        Play("click CloseHelpButton");
        Assert.Null(Game.Find("HelpPanel"));
    }

    [Fact]
    public void PlayerMovesAndTheCameraFollows()
    {
        Start("SampleScene");
        Play(Enumerable.Repeat("D", 50).ToArray());
        // 50 frames of D, one second, carry the player 5 along; the camera trails behind, short of
        // 5.
        Assert.Equal(5f, Player.transform.position.x, 0.01f);
        Assert.InRange(Player.mainCamera.transform.position.x, 3f, 4.99f);
    }

    [Fact]
    public void JumpOnlyFromTheGround()
    {
        Start("SampleScene", "Space");
        // Space before any landing gives no jump.
        Assert.Equal(0f, Speed);
        Play("land", "Space");
        // From the ground, the jump impulse of 10 is added to a vertical speed of 0, with a mass
        // of 1.
        Assert.Equal(10f, Speed);
        Assert.Contains("♪ saut", output.ToString());
        Play("", "Space");
        // Without the double jump, a second Space in the air adds no impulse.
        Assert.True(Speed < 10f);
        Play("land");
        // Leaving the ground's contact clears the landing, so the Space after it gives no jump
        // from the 0 that "land" left.
        Game.Find("Player").SendMessage("OnCollisionExit2D", new Collision2D { gameObject = Game.Find("Ground") });
        Play("Space");
        Assert.Equal(0f, Speed);
    }

    [Fact]
    public void DoubleJumpOnceUntilLanding()
    {
        PlayerStats.hasDoubleJump = true;
        // Land, jump, two frames in the air, then the double jump brings the speed back to 10.
        Start("SampleScene", "land", "Space", "", "", "Space");
        Assert.Equal(10f, Speed);
        Play("", "Space");
        Assert.True(Speed < 10f);
        // Landing restores the double jump: the press after the first jump again gives 10.
        Play("land", "Space", "", "Space");
        Assert.Equal(10f, Speed);
    }

    [Fact]
    public void QuickFallStopsNearTheGroundAndLandsWithASound()
    {
        PlayerStats.hasQuickFallPower = true;
        Start("Level3Scene", "land", "Space", "S");
        // With the power, S sets the fall speed to -15.
        Assert.Equal(-15f, Speed);
        Player.transform.position = new Vector3(0, 0.3f, 0);
        // At y 0.3 the player is near the ground's top at 0, so S stops the fall.
        Play("S");
        Assert.Equal(0f, Speed);
        Play("land");
        Assert.Contains("♪ atterrissage", output.ToString());
    }

    [Fact]
    public void NutsAreThrownAheadAtMostFivePerLevel()
    {
        PlayerStats.hasWeapon = true;
        Start("Level3Scene", "F");
        var nut = GameObject.FindGameObjectsWithTag("Nut").Single();
        // The nut appears at the spawn point, x 1.5, moving at 10 across and 5 up.
        Assert.Equal((1.5f, new Vector2(10, 5)), (nut.transform.position.x, nut.GetComponent<Rigidbody2D>().linearVelocity));
        Assert.Contains("♪ noisette", output.ToString());
        // Five more presses follow, each after a release, yet only five nuts exist at the end.
        Play("", "F", "", "F", "", "F", "", "F", "", "F");
        Assert.Equal(5, Count("Nut"));
    }

    [Fact]
    public void CaptiveIsFreedOnlyWhenEveryItemIsCollected()
    {
        Start("SampleScene", "touch Item1", "touch Item2");
        // Two items score 20, and the captive stays hidden until the third.
        Assert.Equal("Score : 20", Text("ScoreText"));
        Assert.Null(Game.Find("CaptivePnj"));
        Play("touch Item3");
        Assert.NotNull(Game.Find("CaptivePnj"));
        Assert.Equal(0, Count("Collectible"));
        Assert.StartsWith("Appuyez sur 'E'", Text("ExchangeOfferText"));
    }

    [Fact]
    public void PowerTakenWithEIsKeptInTheNextLevel()
    {
        Start("SampleScene", "land", "Space", "S");
        // Without the power S changes nothing: 9.8 is 10 less one frame at Physics2D.gravity, 9.81
        // × 0.02 ≈ 0.2.
        Assert.Equal(9.8f, Speed, 0.01f);
        FreeCaptive();
        Play("E");
        Assert.Equal("Descente rapide acquise !", Text("ExchangeOfferText"));
        Start("Level2Scene", "land", "Space", "S");
        // The power taken in SampleScene still works in Level2Scene.
        Assert.Equal(-15f, Speed);
    }

    [Fact]
    public void EachLevelGrantsItsPowerInOrder()
    {
        string[] granted =
        {
            "Descente rapide acquise !", "Double saut acquis !", "Lancer de noisettes acquis !", "Pouvoir de guérison acquis !",
        };
        for (int level = 1; level <= 4; level++)
        {
            Start(level == 1 ? "SampleScene" : "Level" + level + "Scene");
            FreeCaptive();
            // A second press after a release leaves the granted message in place.
            Play("E", "", "E");
            Assert.Equal(granted[level - 1], Text("ExchangeOfferText"));
        }
        Assert.True(PlayerStats.hasDoubleJump && PlayerStats.hasQuickFallPower && PlayerStats.hasWeapon && PlayerStats.hasHealingPower);
    }

    [Fact]
    public void TouchingTheFreedCaptiveWinsAndLoadsTheNextLevelAfterTwoSeconds()
    {
        Start("SampleScene", "touch CaptivePnj");
        // Touching the captive before it is freed does not win.
        Assert.Null(Game.Find("WinText"));
        FreeCaptive();
        // The touch frame plus 95 more make 1.92 s, still short of the two seconds before the next
        // level.
        Play("touch CaptivePnj", "wait 1.9");
        Assert.Equal("Bravo, Vous avez gagné !", Text("WinText"));
        Assert.Equal("pnj_libre", Get<SpriteRenderer>("CaptivePnj").sprite.name);
        Assert.Contains("♪ victoire", output.ToString());
        // Ten more frames bring the total to 2.12 s, past the load.
        Play("wait 0.2");
        Assert.Equal("Level2Scene", Scene);
    }

    [Fact]
    public void WinningTheLastLevelShowsTheVictoryScreen()
    {
        Start("Level5Scene");
        FreeCaptive();
        Play("touch CaptivePnj", "wait 2.1");
        Assert.StartsWith("Félicitations !", Text("VictoryMessageText"));
        // The victory screen stops time.
        Assert.Equal(0f, Time.timeScale);
        Play("click VictoryRestartButton");
        Assert.Equal(("Level5Scene", 1f), (Scene, Time.timeScale));
        Assert.Null(Game.Find("VictoryPanel"));
        Game.Load("Level5Scene");
        // With its message text removed, the victory panel still shows and time still stops.
        Get<MainMenu>("MainMenu").victoryMessageText = null;
        Play("");
        FreeCaptive();
        Play("touch CaptivePnj", "wait 2.1");
        Assert.Equal((0f, true), (Time.timeScale, Game.Find("VictoryPanel") != null));
    }

    [Fact]
    public void HealingItemHeals()
    {
        PlayerStats.hasHealingPower = true;
        Start("Level4Scene");
        Player.TakeDamage(30);
        Play("touch HealingItem");
        // Damage of 30 leaves 70, and one healing item restores 20.
        Assert.Equal(90f, Health);
        Assert.Contains("♪ soin", output.ToString());
    }

    [Fact]
    public void HealingNeedsItsPowerAndLevelFour()
    {
        Start("Level4Scene");
        Player.TakeDamage(30);
        Play("touch HealingItem");
        // Without the power the item does nothing, and with the power Level3Scene still gives no
        // healing.
        Assert.Equal(70f, Health);
        PlayerStats.hasHealingPower = true;
        Start("Level3Scene");
        Player.TakeDamage(30);
        Play("touch HealingItem");
        Assert.Equal(70f, Health);
    }

    [Fact]
    public void DamageDownToZeroLoses()
    {
        Start("SampleScene");
        Player.TakeDamage(60);
        Play("");
        // At 40 health no loss message shows.
        Assert.Null(Game.Find("WinText"));
        Player.TakeDamage(60);
        Play("");
        // Two hits of 60 would give -20, but the bar stops at 0 and the loss message shows.
        Assert.Equal(0f, Health);
        Assert.Equal("Vous avez perdu !", Text("WinText"));
    }

    [Fact]
    public void HealthBarColoursAndHealingCap()
    {
        PlayerStats.hasHealingPower = true;
        Start("Level4Scene");
        var fill = Get<Image>("HealthFill");
        Assert.Equal(Color.green, fill.color);
        Player.TakeDamage(10);
        Play("");
        // At 90 the bar turns yellow, and at 50 it turns red.
        Assert.Equal(Color.yellow, fill.color);
        Player.TakeDamage(40);
        Play("");
        Assert.Equal(Color.red, fill.color);
        Play("touch HealingItem", "touch HealingItem", "touch HealingItem");
        // Three heals of 20 give 70, 90 and then 100, not 110, and the bar is green again.
        Assert.Equal((100f, Color.green), (Health, fill.color));
    }

    [Fact]
    public void EnemyPnjIsHurtAfterANutAndGoneAfterFiveHits()
    {
        PlayerStats.hasWeapon = true;
        Start("Level3Scene", "touch EnemyPnj");
        // A touch before any nut is thrown does no damage.
        Assert.Equal(100f, Get<PnjHealth>("EnemyPnj").health);
        Play("F", "touch EnemyPnj", "touch EnemyPnj", "touch EnemyPnj", "touch EnemyPnj");
        // After F, four touches take 100 down to 20, or 20 each.
        Assert.Equal(20f, Get<PnjHealth>("EnemyPnj").health);
        Play("touch EnemyPnj", "wait 4");
        Assert.Null(Game.Find("EnemyPnj"));
        Assert.Contains("Le PNJ ennemi est vaincu !", output.ToString());
        // The fifth hit removes the enemy; the wind already blown stays and no new one follows.
        Assert.Equal(1, Count("Wind"));
    }

    [Fact]
    public void EnemyBlowsWindEveryCooldownExceptWhilePaused()
    {
        Start("SampleScene");
        // The enemy blows one wind when it starts and another after its cooldown.
        Assert.Equal(1, Count("Wind"));
        Play("wait 2.1");
        Assert.Equal(2, Count("Wind"));
        Play("Escape", "wait 5");
        // While paused, no wind is added, even over five seconds.
        Assert.Equal(2, Count("Wind"));
    }

    [Fact]
    public void OnlyAnUpwardContactCountsAsLanding()
    {
        Start("SampleScene");
        // A sideways normal, (1, 0), is not taken as landing.
        Game.Find("Player").SendMessage("OnCollisionEnter2D", new Collision2D { contacts = new[] { new ContactPoint2D { normal = new Vector2(1, 0) } } });
        Play("Space");
        Assert.Equal(0f, Speed);
    }

    [Fact]
    public void MissingInspectorReferenceIsLoggedAsAnError()
    {
        // Without the usual empty frame, the reference can be cleared before Start runs.
        Game.Load("SampleScene");
        Player.nutPrefab = null;
        Play("");
        // The missing reference is reported through Debug.LogError, hence the "Error: " prefix.
        Assert.Contains("Error: Assignez tous les composants nécessaires dans l'Inspector !", output.ToString());
    }
}
