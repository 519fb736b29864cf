// The start: does the engine host's part and no more. It builds the scene in code (the engine's
// scenes are not written here and the art is blank), wakes it, and plays it from commands read on
// standard input, printing after each one line of what the screen shows.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the buttons the commands press. BuildScene must run before Command or Screen, because both
/// read MenuManager.env, which MenuManager's Awake sets once the scene is activated.
/// </summary>
public static class Game
{
    /// <summary>
    /// Set by BuildScene. Command checks each button's activeInHierarchy before calling its
    /// handler, so the command for a hidden button only lets time pass.
    /// </summary>
    static GameObject play, chance, leaderboard, restart, home;

    public static void Main()
    {
        // The data folder is football-game under local application data.
        // SpecialFolderOption.Create makes the base folder and CreateDirectory makes the
        // subfolder; BuildScene then hands the path to Application.persistentDataPath.
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "football-game");
        Directory.CreateDirectory(folder);
        BuildScene(folder);
        // One frame runs before the first screen, so the scripts' Start messages have been sent by
        // then.
        Host.Frame();
        Console.WriteLine(Screen());
        string line;
        // Reading stops at the end of input, when ReadLine gives null, or at a line that trims to
        // quit; either way Quit then sends OnApplicationQuit.
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            Command(line.Trim());
            Console.WriteLine(Screen());
        }
        Host.Quit();
    }

    // Each command presses its button only while it is on screen, then lets 0.5 s go by.
    public static void Command(string line)
    {
        // Runs of spaces give no empty words, so "  wait   2" becomes wait and 2. A blank line
        // gives no words, so FirstOrDefault gives null and the default case prints the help.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var menu = MenuManager.env;
        var gameOver = menu.gameOverMenu.GetComponent<GameOverMenuController>();
        switch (words.FirstOrDefault())
        {
            // The invariant culture reads the decimal point as a dot on any system. wait returns
            // here and skips the extra half second, so "wait 1" runs exactly 50 frames of 0.02 s.
            case "wait": Host.Frames(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture)); return;
            // A tap is only flagged here; the first of the 25 frames that follow sees it as
            // GetMouseButtonDown(0).
            case "tap": Host.Tap(); break;
            case "play": if (play.activeInHierarchy) menu.ClickOnPlay(); break;
            case "chance": if (chance.activeInHierarchy) gameOver.SecondChance(); break;
            case "restart": if (restart.activeInHierarchy) gameOver.ClickOnRestart(); break;
            case "home": if (home.activeInHierarchy) gameOver.ClickOnHome(); break;
            case "leaderboard": if (leaderboard.activeInHierarchy) gameOver.ClickOnLeaderBoard(); break;
            // An unknown word prints the help and returns before any time passes.
            default: Console.WriteLine("commands: play, tap, wait S, chance, restart, home, leaderboard, quit"); return;
        }
        // Half a second at 0.02 s a frame is 25 frames, which lets scripts and tweens act before
        // the screen is printed.
        Host.Frames(0.5f);
    }

    // Each panel on screen with its texts, ball icons and [buttons], then the diamonds.
    public static string Screen()
    {
        var menu = MenuManager.env;
        // Panels are listed in this fixed order and only while active; the skin menu is never
        // listed.
        var panels = new[] { menu.startMenu, menu.infosLevel, menu.gameOverMenu, menu.levelWon }.Where(p => p.activeInHierarchy);
        // With only the start menu up, this reads "Start: [Play] | diamonds " followed by
        // GameManager's count.
        return string.Join(" | ", panels.Select(p => p.name + ":" + Show(p.transform))) + " | diamonds " + GameManager.env.diamonds;
    }

    /// <summary>
    /// Walks the children depth first in child order, so items appear in the order BuildScene
    /// created them.
    /// </summary>
    static string Show(Transform parent)
    {
        var shown = "";
        for (int i = 0; i < parent.childCount; i++)
        {
            var child = parent.GetChild(i);
            // A child that is itself inactive is skipped along with its whole subtree. Its parent
            // is already known to be shown, so activeSelf is enough here.
            if (!child.gameObject.activeSelf)
                continue;
            var text = child.GetComponent<Text>();
            var image = child.GetComponent<Image>();
            // A label prints as name=text. A child named "Button X" prints as [X], with
            // Substring(7) dropping "Button ". Any other image that has a sprite prints the
            // sprite's name. Each child's own children follow it.
            if (text != null)
                shown += " " + child.gameObject.name + "=" + text.text;
            else if (child.gameObject.name.StartsWith("Button "))
                shown += " [" + child.gameObject.name.Substring(7) + "]";
            else if (image != null && image.sprite != null)
                shown += " " + image.sprite.name;
            shown += Show(child);
        }
        return shown;
    }

    /// <summary>
    /// Builds every object in code under two roots. Prefabs stays inactive, so its templates never
    /// run scripts. Scene is activated only at the end, so no script wakes before its fields are
    /// filled.
    /// </summary>
    public static void BuildScene(string dataPath)
    {
        // Set first, before any script can wake and read the data path.
        Application.persistentDataPath = dataPath;
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        var scene = new GameObject("Scene");
        scene.SetActive(false);
        var root = scene.transform;

        var fx = Make("Fx", prefabs.transform);
        // The names given to these sprites are what Screen prints for images showing them.
        var fired = new Sprite { name = "x" };
        var fireMaterial = new Material { name = "Fire" };
        // Makes a ball template with the given tag at z -8, 22 units in front of the cage at z 14.
        // Its Rigidbody is what makes the physics treat it as a moving body that receives
        // collision and trigger messages.
        GameObject Ball(string tag)
        {
            var ball = Make("Ball", prefabs.transform);
            ball.tag = tag;
            ball.transform.position = new Vector3(0, 0.35f, -8);
            ball.AddComponent<Collider>().radius = 0.25f;
            ball.AddComponent<Rigidbody>();
            ball.AddComponent<MeshRenderer>().material = new Material();
            var script = ball.AddComponent<BallController>();
            script.firedBallonSprite = fired;
            // One empty object serves as all five effects.
            script.ballBlockedFx = script.goalFx = script.goalWinFx = script.goalieExplosionFx = script.gemCollisionFx = fx;
            return ball;
        }
        var goalies = Make("Goalies", prefabs.transform);
        // Three goalies at x -1.5, 0 and 1.5 and a gem at x 0 sit under Goalies. Each has a
        // default collider and no Rigidbody, so only a ball touching them raises a message.
        foreach (var (name, x, tag) in new[] { ("goalie1", -1.5f, "Goalie"), ("goalie2", 0f, "Goalie"), ("goalie3", 1.5f, "Goalie"), ("gem", 0f, "Gem") })
        {
            var part = Make(name, goalies.transform);
            part.tag = tag;
            part.transform.localPosition = new Vector3(x, 0, 0);
            part.AddComponent<Collider>();
        }
        goalies.AddComponent<GoalieController>();
        var cage = Make("Cage", prefabs.transform);
        cage.tag = "Cage";
        cage.transform.position = new Vector3(0, 0, 14);
        var net = cage.AddComponent<Collider>();
        // As a trigger, the cage gives the ball OnTriggerEnter rather than a collision. With radii
        // of 1.5 and 0.25, they touch once the ball is within 1.75 of the cage in x-z.
        net.isTrigger = true;
        net.radius = 1.5f;
        // Sixty skin templates, Player0 to Player59, each with a Body child that holds an
        // Animator.
        var skins = Enumerable.Range(0, 60).Select(i =>
        {
            var skin = Make("Player" + i, prefabs.transform);
            Make("Body", skin.transform).AddComponent<Animator>();
            return skin;
        }).ToArray();
        var pop = Make("Pop", prefabs.transform);
        pop.AddComponent<TextMesh>();
        pop.AddComponent<MeshRenderer>().material = new Material();
        var icon = Make("Icon", prefabs.transform, true).AddComponent<Image>();
        icon.sprite = new Sprite { name = "o" };

        Make("BackupManager", root).AddComponent<BackupManager>();
        var game = Make("GameManager", root).AddComponent<GameManager>();
        game.ball = Ball("Ball");
        game.ballOnFire = Ball("BallonOnFire");
        game.goalie = goalies;
        game.cageGoal = cage;
        game.gameCamera = Make("Camera", root);
        game.fireworksFx = new[] { fx, fx };
        // An empty array, not null: there are no balloon prefabs.
        game.ballons = new GameObject[0];

        // UI objects are made with ui set, so they carry a RectTransform.
        var canvas = Make("Canvas", root, true);
        var menu = canvas.AddComponent<MenuManager>();
        menu.startMenu = Make("Start", canvas.transform, true);
        play = Make("Button Play", menu.startMenu.transform, true);
        menu.choiceOfSkinMenu = Make("Skins", canvas.transform, true);
        menu.choiceOfSkinMenu.SetActive(false);
        menu.choiceOfSkinMenu.AddComponent<SkinChoiceMenuController>().allOtherCharacter = skins;

        menu.infosLevel = Make("HUD", canvas.transform, true);
        menu.infosLevel.SetActive(false);
        var infos = menu.infosLevel.AddComponent<InfosLevelController>();
        // Set reaches only non-public instance fields, by name. A name that matches none gives a
        // null FieldInfo, and BuildScene throws.
        Set(infos, "level", Label("Level", menu.infosLevel));
        Set(infos, "score", Label("Score", menu.infosLevel));
        Set(infos, "butScore", pop);
        Set(infos, "ballonsEnumerator", Make("Balls", menu.infosLevel.transform, true));
        Set(infos, "infoFireBall", Make("FireBall", menu.infosLevel.transform, true));
        infos.ballonOnFireMat = fireMaterial;
        infos.ballonFireFx = fx;
        infos.baseImage = icon;

        menu.gameOverMenu = Make("GameOver", canvas.transform, true);
        menu.gameOverMenu.SetActive(false);
        // A fully transparent image on the game-over panel.
        menu.gameOverMenu.AddComponent<Image>().color = new Color(0, 0, 0, 0);
        var over = menu.gameOverMenu.AddComponent<GameOverMenuController>();
        foreach (var name in new[] { "level", "score", "highScore", "highLevel" })
            Set(over, name, Label(name, menu.gameOverMenu));
        // The Chance button shows whenever the game-over panel does, and its Ring child's Image is
        // the counter.
        chance = Make("Button Chance", menu.gameOverMenu.transform, true);
        Set(over, "counter", Make("Ring", chance.transform, true).AddComponent<Image>());
        Set(over, "buttonSecondChance", chance);
        // Leaderboard, restart and home start hidden, so their commands do nothing until something
        // activates them.
        leaderboard = Hidden("Button Leaderboard", menu.gameOverMenu);
        restart = Hidden("Button Restart", menu.gameOverMenu);
        home = Hidden("Button Home", menu.gameOverMenu);
        Set(over, "buttonLeaderBoard", leaderboard);
        Set(over, "buttonRestart", restart);
        Set(over, "buttonHome", home);

        menu.levelWon = Make("LevelWon", canvas.transform, true);
        menu.levelWon.SetActive(false);
        var won = menu.levelWon.AddComponent<LevelWonController>();
        var wipe = Make("Wipe", menu.levelWon.transform, true);
        // The wipe starts 1500 units to the left of the level-won panel.
        wipe.transform.localPosition = new Vector3(-1500, 0, 0);
        Set(won, "leftToRightAnim", wipe.transform);
        Set(won, "levelUpBg", Make("Background", wipe.transform, true).transform);
        var banner = Make("Banner", wipe.transform, true);
        Set(won, "levelUpTxt", banner.transform);
        Set(won, "levelUp", Label("LevelUp", banner));
        Set(won, "levelUpShadow", Label("Shadow", banner));

        var services = Make("Services", root);
        services.AddComponent<UnityManager>();
        services.AddComponent<FacebookManager>();
        services.AddComponent<GooglePlayServiceManager>();

        // Activating the root wakes every script below it, with all fields already set.
        scene.SetActive(true);
    }

    /// <summary>
    /// With ui set, the object gets a RectTransform in place of a plain Transform; it is parented
    /// at once.
    /// </summary>
    static GameObject Make(string name, Transform parent, bool ui = false)
    {
        var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        go.transform.SetParent(parent);
        return go;
    }

    /// <summary>
    /// A UI child of the panel that starts inactive.
    /// </summary>
    static GameObject Hidden(string name, GameObject panel)
    {
        var go = Make(name, panel.transform, true);
        go.SetActive(false);
        return go;
    }

    /// <summary>
    /// A UI child of the panel carrying a Text, which Screen prints as name=text.
    /// </summary>
    static Text Label(string name, GameObject panel) => Make(name, panel.transform, true).AddComponent<Text>();

    // What the engine does when it loads a scene: fills the scripts' serialized fields.
    static void Set(object script, string field, object value) =>
        script.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(script, value);
}
