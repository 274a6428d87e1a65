// Plays the Unity engine's part for the scripts in src/, on the stand-in in stubs/UnityEngine: builds
// each scene in code as its scene file would hold it (art is blank placeholders), runs the frames and
// feeds the keys, clicks and contacts read from standard input, then prints what a player would notice.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Holds the current scene's name map and the last printed values in static fields, so Load, Run
/// and Print all work on the same state. Build refills the map whenever any code loads a scene.
/// </summary>
public static class Game
{
    /// <summary>
    /// Seconds per frame: "wait 1" runs 50 frames, and every command without a wait runs one.
    /// </summary>
    public const float FrameLength = 0.02f;
    /// <summary>
    /// The five level scenes share one layout from BuildLevel; any name other than these and the
    /// title gives an error and an empty scene.
    /// </summary>
    static readonly string[] levels = { "SampleScene", "Level2Scene", "Level3Scene", "Level4Scene", "Level5Scene" };
    /// <summary>
    /// Names of the current scene's objects, emptied by Build. A name added twice keeps only the
    /// later object here, though both stay in the scene.
    /// </summary>
    static readonly Dictionary<string, GameObject> scene = new();
    /// <summary>
    /// The values printed after the last command, so that Print can show only what changed; it
    /// starts empty, so the first command prints every value.
    /// </summary>
    static Dictionary<string, string> noticed = new();
    static bool built; // A scene was built: its objects start with the next frame.

    public static void Main()
    {
        // The empty command runs the frame in which the title's behaviours start, and prints the
        // whole first state.
        Load("MainMenuScene");
        Run("");
        // Each line of input is one command, until input ends.
        for (string line; (line = Console.ReadLine()) != null;)
        {
            Run(line);
        }
    }

    /// <summary>
    /// Loads a scene as a script would; its objects start with the next frame.
    /// </summary>
    public static void Load(string sceneName)
    {
        // Scripts load scenes through SceneManager.LoadScene directly, so the hook must be in
        // place for their loads as well as this one. It is set before the first load so that load
        // is built too.
        SceneManager.builder = Build;
        SceneManager.LoadScene(sceneName);
    }

    /// <summary>
    /// The active object of that name in the current scene, else null.
    /// </summary>
    public static GameObject Find(string name) => scene.TryGetValue(name, out var go) && go.activeInHierarchy ? go : null;

    /// <summary>
    /// One command: keys held for one frame, "wait N" seconds, "click NAME", "touch NAME" or "land".
    /// A click or a contact happens within the frame that follows it, as in the engine, and a scene
    /// loaded in the last frame starts in one more.
    /// </summary>
    public static void Run(string line)
    {
        // Only a two-word line has a verb and a name. "click PlayButton" does, but "D Space" is
        // also two words: it fails every verb test below and is then held as two keys.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string verb = words.Length == 2 ? words[0] : line.Trim();
        // An unknown or hidden name gives a null target, so the command falls through to the key
        // test and is reported as unknown.
        GameObject player = Find("Player"), target = words.Length == 2 ? Find(words[1]) : null;
        KeyCode[] keys = Array.Empty<KeyCode>();
        int frames = 1;
        // The seconds are rounded to frames: "wait 1.9" gives 95 frames. "wait 0" or a negative
        // wait gives none, so only a pending scene start and the print remain.
        if (verb == "wait" && words.Length == 2 && float.TryParse(words[1], CultureInfo.InvariantCulture, out float seconds))
        {
            frames = (int)Math.Round(seconds / FrameLength);
        }
        else if (verb == "click" && target?.GetComponent<Button>() != null)
        {
            // The click runs its listeners at once, before the frame below, so a scene it loads is
            // already built and the one frame starts it.
            target.GetComponent<Button>().onClick.Invoke();
        }
        else if (verb == "touch" && player != null && target?.GetComponent<Collider2D>() != null)
        {
            // Only the player's behaviours get the message, with the target's collider; the
            // target's own scripts are not told.
            player.SendMessage("OnTriggerEnter2D", target.GetComponent<Collider2D>());
        }
        else if (verb == "land" && player != null)
        {
            // A contact normal pointing up is what the player's scripts take as ground; this
            // collision carries no gameObject.
            player.SendMessage("OnCollisionEnter2D", new Collision2D { contacts = new[] { new ContactPoint2D { normal = Vector2.up } } });
            var body = player.GetComponent<Rigidbody2D>();
            body.linearVelocity = new Vector2(body.linearVelocity.x, 0); // Le sol arrête la chute
        }
        else if (words.All(word => Enum.IsDefined(typeof(KeyCode), word)))
        {
            keys = words.Select(Enum.Parse<KeyCode>).ToArray();
        }
        else
        {
            Console.WriteLine("unknown command or name: " + line);
            return;
        }
        // Runs the frames asked for, then one more if the last frame loaded a scene, so that
        // scene's behaviours have started before Print.
        for (int i = 0; i < frames || built; i++)
        {
            built = false;
            Time.Frame(FrameLength, keys);
        }
        Print();
    }

    /// <summary>
    /// Prints, one line each, what changed since the last command.
    /// </summary>
    static void Print()
    {
        // The scene name and time scale are always compared, so a pause or a scene change always
        // gets a line.
        var now = new Dictionary<string, string> { ["scene"] = SceneManager.GetActiveScene().name, ["timeScale"] = Number(Time.timeScale) };
        foreach (var (name, go) in scene)
        {
            string text = go.GetComponent<Text>()?.text;
            // Panels and every object with a Text are reported: "hidden" when inactive in the
            // hierarchy, "shown" for a panel, otherwise the first line of its text, so a many-line
            // credits text prints only its heading.
            if (name.EndsWith("Panel") || text != null)
            {
                now[name] = !go.activeInHierarchy ? "hidden" : text == null ? "shown" : text.Split('\n')[0];
            }
        }
        // The player's values exist only in a level; the camera, slider and wind lookups rest on
        // the objects that BuildLevel makes.
        if (Find("Player") is GameObject player)
        {
            now["player x"] = Number(player.transform.position.x);
            now["vertical speed"] = Number(player.GetComponent<Rigidbody2D>().linearVelocity.y);
            now["camera x"] = Number(scene["Main Camera"].transform.position.x);
            now["health"] = Number(scene["HealthSlider"].GetComponent<Slider>().value);
            // Only active objects count, so the inactive wind prefab is left out and only blown
            // copies are counted.
            now["winds"] = GameObject.FindGameObjectsWithTag("Wind").Length.ToString();
        }
        if (Find("EnemyPnj") is GameObject enemy)
        {
            now["enemy health"] = Number(enemy.GetComponent<PnjHealth>().health);
        }
        if (Find("CreditsContent") is GameObject credits)
        {
            now["credits y"] = Number(credits.GetComponent<RectTransform>().anchoredPosition.y);
        }
        // Only new or changed values print; a value that vanishes, as when the player is gone,
        // just stops being printed.
        foreach (var (key, value) in now.Where(pair => !noticed.TryGetValue(pair.Key, out var before) || before != pair.Value))
        {
            Console.WriteLine(key + ": " + value);
        }
        noticed = now;
    }

    /// <summary>
    /// Up to two decimals, in the invariant culture: 4.999 prints "5" and -479.6 prints "-479.6".
    /// </summary>
    static string Number(float value) => value.ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>
    /// Runs inside SceneManager.LoadScene after the old objects are marked destroyed and the new
    /// name is made active, so for an unknown name the scene name changes but nothing is built.
    /// </summary>
    static void Build(string sceneName)
    {
        scene.Clear();
        built = true;
        if (sceneName == "MainMenuScene")
        {
            BuildTitle();
        }
        else if (levels.Contains(sceneName))
        {
            BuildLevel();
        }
        else
        {
            Console.WriteLine("Error: no scene named " + sceneName + " in the build");
        }
    }

    /// <summary>
    /// Wires the title's references as the scene's Inspector would; these names are the ones that
    /// commands and Print use.
    /// </summary>
    static void BuildTitle()
    {
        var menu = Add<MainMenuManager>("MainMenuManager");
        menu.playButton = Add<Button>("PlayButton");
        menu.quitButton = Add<Button>("QuitButton");
        menu.creditsButton = Add<Button>("CreditsButton");
        menu.creditsPanel = Add<RectTransform>("CreditsPanel").gameObject;
        menu.closeCreditsButton = Add<Button>("CloseCreditsButton", menu.creditsPanel);
        var viewport = Add<RectTransform>("CreditsViewport", menu.creditsPanel);
        // The credits content, 800 high, starts at y -500 inside a 300-high viewport.
        viewport.size = new Vector2(600, 300);
        var scroll = viewport.gameObject.AddComponent<AutoScroll>();
        scroll.content = Add<RectTransform>("CreditsContent", viewport.gameObject);
        scroll.content.size = new Vector2(600, 800);
        scroll.content.anchoredPosition = new Vector2(0, -500);
        menu.creditsText = Add<Text>("CreditsText", scroll.content.gameObject);
        menu.backgroundMusic = Add<AudioSource>("BackgroundMusic");
        // Clip names are only printed, by AudioSource, as "♪ musique_menu", which is the text the
        // tests look for.
        menu.backgroundMusic.clip = new AudioClip { name = "musique_menu" };
        menu.buttonClickSound = new AudioClip { name = "clic" };
    }

    /// <summary>
    /// Positions are world positions. A parent here only decides whether its children are active,
    /// so hiding a panel hides its buttons.
    /// </summary>
    static void BuildLevel()
    {
        // The player stands at y 1, above the ground's top at y 0.
        var player = Add<PlayerMovements>("Player", y: 1);
        player.gameObject.AddComponent<Rigidbody2D>();
        player.gameObject.AddComponent<SpriteRenderer>();
        player.gameObject.AddComponent<AudioSource>();
        // The spawn point is 1.5 ahead of the player's start, where the tests expect a thrown nut
        // to appear.
        player.nutSpawnPoint = Add<Transform>("NutSpawnPoint", player.gameObject, 1.5f, 1);
        player.mainCamera = Add<Camera>("Main Camera");
        player.mainCamera.transform.position = new Vector3(0, 0, -10);
        player.backgrounds = new[] { Add<SpriteRenderer>("Background").gameObject };
        player.pnj = Touchable("CaptivePnj", "PNJ", 20);
        player.pnj.AddComponent<SpriteRenderer>().sprite = new Sprite { name = "pnj_en_prison" };
        player.pnjNewSprite = new Sprite { name = "pnj_libre" };
        for (int i = 1; i <= 3; i++)
        {
            // Items at x 5, 10 and 15, all tagged Collectible, lie between the player's start and
            // the captive at 20.
            Touchable("Item" + i, "Collectible", 5 * i);
        }
        Touchable("HealingItem", "healingItem", 8);
        // The ground's box, centred at y -0.5, 200 wide and 1 high, spans x -100 to 100 and y -1
        // to 0.
        var ground = Touchable("Ground", "Untagged", 0, -0.5f);
        ground.GetComponent<Collider2D>().size = new Vector2(200, 1);
        ground.layer = 6;
        // Layer 6 gives the mask 1 << 6 = 64, so only the ground lies on a layer in the player's
        // ground mask.
        player.groundLayer = 1 << ground.layer;

        // The enemy carries the PNJ tag, like the captive, and stands ten further on at x 30.
        var enemy = Touchable("EnemyPnj", "PNJ", 30);
        enemy.AddComponent<PnjHealth>();
        var attack = enemy.AddComponent<PnjAttack>();
        // The wind prefab stays in the scene but inactive, so only the active copies made by
        // Instantiate act and are counted.
        attack.ventPrefab = Add<SpriteRenderer>("Wind").gameObject;
        attack.ventPrefab.tag = "Wind";
        attack.ventPrefab.SetActive(false); // Prefab: seules ses copies jouent
        attack.ventSpawnPoint = Add<Transform>("WindSpawnPoint", enemy, 29, 1);
        // The same holds for the nut prefab: its Nut tag lets a count of active Nut objects see
        // only thrown nuts.
        player.nutPrefab = Add<Rigidbody2D>("Nut").gameObject;
        player.nutPrefab.tag = "Nut";
        player.nutPrefab.SetActive(false);

        player.scoreText = Add<Text>("ScoreText");
        player.winText = Add<Text>("WinText");
        player.exchangeOfferText = Add<Text>("ExchangeOfferText");
        player.healthSlider = Add<Slider>("HealthSlider");
        // The fill child's Image holds the health bar's colour that the tests read.
        player.healthSlider.fillRect = Add<RectTransform>("HealthFill", player.healthSlider.gameObject);
        player.healthSlider.fillRect.gameObject.AddComponent<Image>();
        player.jumpSound = new AudioClip { name = "saut" };
        player.collectSound = new AudioClip { name = "collecte" };
        player.winSound = new AudioClip { name = "victoire" };
        player.landSound = new AudioClip { name = "atterrissage" };
        player.throwNutsSound = new AudioClip { name = "noisette" };
        player.healingSound = new AudioClip { name = "soin" };

        // The pause, help and victory panels end in "Panel", so Print reports whether each one is
        // shown.
        var menu = Add<MainMenu>("MainMenu");
        menu.menuPanel = Add<RectTransform>("MenuPanel").gameObject;
        menu.playButton = Add<Button>("PlayButton", menu.menuPanel);
        menu.replayButton = Add<Button>("ReplayButton", menu.menuPanel);
        menu.quitButton = Add<Button>("QuitButton", menu.menuPanel);
        menu.helpButton = Add<Button>("HelpButton", menu.menuPanel);
        menu.helpPanel = Add<RectTransform>("HelpPanel").gameObject;
        menu.instructionsText = Add<Text>("InstructionsText", menu.helpPanel);
        menu.closeHelpButton = Add<Button>("CloseHelpButton", menu.helpPanel);
        menu.victoryPanel = Add<RectTransform>("VictoryPanel").gameObject;
        menu.victoryMessageText = Add<Text>("VictoryMessageText", menu.victoryPanel);
        menu.victoryRestartButton = Add<Button>("VictoryRestartButton", menu.victoryPanel);
        menu.victoryQuitButton = Add<Button>("VictoryQuitButton", menu.victoryPanel);
    }

    static T Add<T>(string name, GameObject parent = null, float x = 0, float y = 0) where T : Component, new()
    {
        var go = new GameObject(name);
        // A RectTransform added here replaces the object's transform, so the parent and position
        // must be set after this line or they would go to the discarded one.
        T component = go.AddComponent<T>();
        go.transform.parent = parent?.transform;
        go.transform.position = new Vector3(x, y, 0);
        // New objects join SceneManager.objects in their constructor; this map only adds lookup by
        // name.
        scene[name] = go;
        return component;
    }

    /// <summary>
    /// A 1 by 1 box at the player's height unless y is given, tagged for the player's trigger code.
    /// </summary>
    static GameObject Touchable(string name, string tag, float x, float y = 1)
    {
        var go = Add<Collider2D>(name, x: x, y: y).gameObject;
        go.tag = tag;
        return go;
    }
}
