// The host's part, which Unity does for a real build: the two scenes as their scene files would
// hold them, the buttons and taps a person makes, and the screen read from the scene as text.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Host
{
    public const float Frame = 1f / 60f;

    /// <summary>
    /// A fresh launch: an empty engine, the scenes registered, StartScene loaded and its first
    /// frame run.
    /// </summary>
    public static void Launch()
    {
        // Reset comes first so an earlier launch leaves nothing behind. The scenes must be
        // registered before LoadScene, which looks the name up. The single Step then runs Start on
        // the new StartScene objects.
        Engine.Reset();
        Engine.RegisterScene("StartScene", BuildStartScene);
        Engine.RegisterScene("GameScene", BuildGameScene);
        SceneManager.LoadScene("StartScene");
        Engine.Step(Frame);
    }

    private static void BuildStartScene()
    {
        NewCamera();
        GameObject audio = new GameObject("AudioPlay");
        audio.AddComponent<AudioSource>();
        AudioPlay play = audio.AddComponent<AudioPlay>();
        // Each name gives a private field: click gives clickClip, and so on. If AudioPlay has no
        // field of that name, GetField returns null and this scene build fails.
        foreach (string clip in new[] { "click", "right", "wrong" })
        {
            // Unity's loader sets [SerializeField] fields, private ones too.
            typeof(AudioPlay).GetField(clip + "Clip", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(play, new AudioClip(clip));
        }
        new GameObject("Ads").AddComponent<Ads>();
        new GameObject("StartScene").AddComponent<StartScene>();
    }

    private static void BuildGameScene()
    {
        NewCamera();
        GameScene game = new GameObject("GameScene").AddComponent<GameScene>();
        // Prefab takes the template out of the live list, so neither FindObjectsOfType nor the
        // raycast ever sees it; only copies made by Instantiate take part.
        game.letterPrefab = Engine.Prefab(Letter());
        game.alertNextPrefab = Engine.Prefab(Sprited("alertNext", 400, 200));
        game.alertRetryPrefab = Engine.Prefab(Sprited("alertRetry", 400, 200));
        game.texAsset = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "words.txt")));
        game.textScore = Label("Score", "0", null);
        game.textTime = Label("Time", "15", null);
        // The canvas is made before its two labels so they can be parented to it, and it is hidden
        // after them. Being its children, the labels then count as inactive too.
        game.canvasGameOver = new GameObject("CanvasGameOver");
        game.textResultBest = Label("ResultBest", "", game.canvasGameOver);
        game.textResultScore = Label("ResultScore", "", game.canvasGameOver);
        game.canvasGameOver.SetActive(false);
        game.canvasGUIDE = new GameObject("CanvasGUIDE");
        game.canvasGUIDE.SetActive(false);
    }

    private static void NewCamera()
    {
        new GameObject("Main Camera").AddComponent<Camera>();
    }

    /// <summary>
    /// The tile: a blank sprite with the collider; child 0 the fill that is highlighted, and its
    /// child the word.
    /// </summary>
    private static GameObject Letter()
    {
        // Word and Marked reach the fill as GetChild(0), so the fill must stay the tile's first
        // child. The collider shares the tile with its SpriteRenderer because the raycast measures
        // the hit area from that sprite.
        GameObject tile = Sprited("letter", 288, 96);
        tile.AddComponent<BoxCollider2D>();
        GameObject fill = Sprited("fill", 288, 96);
        fill.transform.SetParent(tile.transform);
        GameObject word = new GameObject("word");
        word.AddComponent<TextMeshPro>();
        word.transform.SetParent(fill.transform);
        return tile;
    }

    private static GameObject Sprited(string name, float width, float height)
    {
        GameObject go = new GameObject(name);
        go.AddComponent<SpriteRenderer>().sprite = new Sprite(width, height);
        return go;
    }

    private static Text Label(string name, string text, GameObject parent)
    {
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            go.transform.SetParent(parent.transform);
        }
        Text label = go.AddComponent<Text>();
        label.text = text;
        return label;
    }

    /// <summary>
    /// Matches the name prefix row_col_, so row 1 and column 0 give "1_0_"; the trailing underscore
    /// keeps 1_1 from matching a name starting 1_10_. Null when no active tile has such a name.
    /// </summary>
    public static GameObject Tile(int row, int col)
    {
        return Object.FindObjectsOfType<BoxCollider2D>().Select(b => b.gameObject)
            .FirstOrDefault(g => g.name.StartsWith(row + "_" + col + "_"));
    }

    public static string Word(int row, int col)
    {
        // With no matching tile, Tile's null makes this throw; Render asks for rows 0 to 2 and
        // columns 0 and 1.
        return Tile(row, col).transform.GetChild(0).GetComponentInChildren<TextMeshPro>().text;
    }

    public static bool Marked(int row, int col)
    {
        return Tile(row, col).transform.GetChild(0).GetComponent<SpriteRenderer>().color.Equals(Common.cHL);
    }

    /// <summary>
    /// Does one command; a button works only while its screen or panel shows. False when the
    /// command can't be done now.
    /// </summary>
    public static bool Do(string command)
    {
        string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        StartScene start = Object.FindObjectsOfType<StartScene>().FirstOrDefault();
        GameScene game = Object.FindObjectsOfType<GameScene>().FirstOrDefault();
        bool over = game != null && game.canvasGameOver.activeSelf;
        // A tile is looked up only for three words whose last two parse as integers, such as "tap
        // 2 1"; otherwise tile is null and the tap case cannot match.
        GameObject tile = words.Length == 3 && int.TryParse(words[1], out int row) && int.TryParse(words[2], out int col)
            ? Tile(row, col) : null;
        // An empty line gives null here and matches no case. A known command whose when guard
        // fails also falls through, so both report false.
        switch (words.FirstOrDefault())
        {
            case "start" when start != null:
                start.BtnStart();
                return true;
            case "ok" when game != null && game.canvasGUIDE.activeSelf:
                game.BtnOK();
                return true;
            case "tap" when tile != null:
                // The tap goes through the engine like a real touch: the tile's world position
                // becomes a screen pixel, and the click takes effect only in the next Engine.Step.
                Engine.Click(Camera.main.WorldToScreenPoint(tile.transform.position));
                return true;
            case "retry" when over:
                game.BtnRetryOnClick();
                return true;
            case "rate" when over:
                game.BtnRateOnClick();
                return true;
        }
        return false;
    }

    public static string Render()
    {
        GameScene game = Object.FindObjectsOfType<GameScene>().FirstOrDefault();
        if (game == null)
        {
            return "[ START ]  type start";
        }
        StringBuilder screen = new StringBuilder();
        screen.AppendLine("TIME " + game.textTime.text + "   SCORE " + game.textScore.text);
        for (int row = 0; row < 3; row++)
        {
            // A marked word is bracketed and an unmarked one gets a leading space, so words in a
            // column line up. For example, a marked "cat" becomes "[cat]", padded to 16 characters
            // before the right cell.
            screen.AppendLine(row + "  " + Cell(row, 0).PadRight(16) + Cell(row, 1));
        }
        if (game.canvasGUIDE.activeSelf)
        {
            screen.AppendLine("[ GUIDE: tap a left word, then the right word it goes with ]  type ok");
        }
        if (game.canvasGameOver.activeSelf)
        {
            screen.AppendLine("[ " + game.textResultBest.text + " | " + game.textResultScore.text + " ]  type retry or rate");
        }
        // TrimEnd drops the last line break so the caller's WriteLine adds just one.
        return screen.ToString().TrimEnd();
    }

    private static string Cell(int row, int col)
    {
        string word = Word(row, col);
        return Marked(row, col) ? "[" + word + "]" : " " + word;
    }
}
