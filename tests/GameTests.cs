// The game played through the player's scenes on the stand-in engine, its clock stepped.
// One class, so the tests run one at a time: the engine and the singletons are static.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class GameTests
{
    /// <summary>
    /// Collects every line printed to the console during a test, so the tests can match the
    /// "sound:", "ad:" and "open:" lines.
    /// </summary>
    private readonly StringWriter output = new StringWriter();

    /// <summary>
    /// Each test starts like a fresh launch, with empty PlayerPrefs; the lines the stand-ins
    /// print are kept.
    /// </summary>
    public GameTests()
    {
        Console.SetOut(output);
        // With PlayerPrefs emptied, Common.KEY_FIRST and Common.KEY_BEST start unset, so the guide
        // appears and the best score begins at nothing saved.
        PlayerPrefs.DeleteAll();
    }

    private static void Run(float seconds)
    {
        // Time advances in whole Host.Frame steps until the total reaches seconds, so
        // Run(Host.Frame) takes exactly one step.
        for (float t = 0; t < seconds; t += Host.Frame)
        {
            Engine.Step(Host.Frame);
        }
    }

    private static void Play()
    {
        Host.Launch();
        Assert.True(Host.Do("start"));
        // One frame lets the scene act on "start" before the test reads its state.
        Run(Host.Frame);
    }

    private static void Tap(int row, int col)
    {
        // A rejected command fails the test here instead of leaving a later assertion to fail
        // without a clear cause.
        Assert.True(Host.Do("tap " + row + " " + col));
        Run(Host.Frame);
    }

    private static string Key()
    {
        // currKey is private, so it is read by reflection; its form is "left-right", which callers
        // split on '-'.
        return (string)typeof(GameScene).GetField("currKey", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(GameScene.Inst);
    }

    private static string[] Column(int col)
    {
        // Rows 0 to 2 of one column, top to bottom.
        return Enumerable.Range(0, 3).Select(row => Host.Word(row, col)).ToArray();
    }

    /// <summary>
    /// Taps the key's left word, then its right word or another one.
    /// </summary>
    private static void TapPair(bool real)
    {
        string[] key = Key().Split('-');
        Tap(Array.IndexOf(Column(0), key[0]), 0);
        // With real true this finds the key's right word; with false it finds the first other word
        // in that column.
        Tap(Array.FindIndex(Column(1), word => (word == key[1]) == real), 1);
    }

    private static bool AnyMarked()
    {
        // Each i from 0 to 5 maps to one cell: row i/2, column i%2. For example, i=5 checks row 2,
        // column 1.
        return Enumerable.Range(0, 6).Any(i => Host.Marked(i / 2, i % 2));
    }

    [Fact]
    public void StartDealsThreePairsFromTheWordListAndShowsTheBanner()
    {
        Play();

        string[] lines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "words.txt"));
        Assert.Contains(Key(), lines);
        Assert.Contains(Key().Split('-')[0], Column(0));
        Assert.Contains(Key().Split('-')[1], Column(1));
        // Each dealt word must be the left or right half of some line, so decoy words also come
        // from the list.
        Assert.All(Column(0), word => Assert.Contains(lines, line => line.StartsWith(word + "-")));
        Assert.All(Column(1), word => Assert.Contains(lines, line => line.EndsWith("-" + word)));
        Assert.Contains("ad: banner shown", output.ToString());

        // A word list that ends with a newline deals only its pairs, through every key.
        Host.Launch();
        Host.Do("start");
        // The list is swapped after start, and the trailing newline adds an empty entry after the
        // split; every key dealt must still be a real line.
        GameScene.Inst.texAsset = new TextAsset(string.Join("\n", lines) + "\n");
        Run(Host.Frame);
        for (int round = 0; round < lines.Length; round++)
        {
            Assert.Contains(Key(), lines);
            TapPair(true);
            // 1.7 seconds outlasts the pause before a new board is dealt, which the scoring test
            // shows happens within 1.65 seconds.
            Run(1.7f);
        }
    }

    [Fact]
    public void TheGuideShowsOnFirstLaunchOnlyAndHoldsTheClockUntilOk()
    {
        Play();
        Assert.True(GameScene.Inst.canvasGUIDE.activeSelf);
        // While the guide is open the clock holds at 15.
        Run(2);
        Assert.Equal("15", GameScene.Inst.textTime.text);
        Assert.True(Host.Do("ok"));
        Run(1.1f);
        Assert.Equal("14", GameScene.Inst.textTime.text);

        Play();
        // Common.KEY_FIRST is now saved, so no guide opens and "ok" is refused; the clock runs
        // straight away.
        Assert.False(Host.Do("ok"));
        Run(1.1f);
        Assert.Equal("14", GameScene.Inst.textTime.text);
    }

    [Fact]
    public void ARealPairScoresResetsTheTimeAndDealsANewBoard()
    {
        Play();
        Host.Do("ok");
        // After 2.1 seconds, two whole seconds have been taken off 15.
        Run(2.1f);
        Assert.Equal("13", GameScene.Inst.textTime.text);
        string key = Key();

        TapPair(true);
        Run(0.35f);
        Assert.Equal("1", GameScene.Inst.textScore.text);
        // A real pair sets the time back to 15, even though it stood at 13.
        Assert.Equal("15", GameScene.Inst.textTime.text);

        Run(1.3f);
        Assert.NotEqual(key, Key());
        Assert.Contains(Key().Split('-')[0], Column(0));
        Assert.False(AnyMarked());
    }

    [Fact]
    public void AWrongPairTakesFourSecondsOffAndClearsTheSelection()
    {
        Play();
        Host.Do("ok");

        TapPair(false);
        Run(0.35f);
        // The wrong pair drops 15 by 4, so the clock reads 11.
        Assert.Equal("11", GameScene.Inst.textTime.text);
        Assert.Contains("sound: wrong", output.ToString());
        Assert.DoesNotContain("sound: right", output.ToString());

        // After about 1.55 seconds in total, the marks are cleared and the score is unchanged.
        Run(1.2f);
        Assert.False(AnyMarked());
        Assert.Equal("0", GameScene.Inst.textScore.text);
        Tap(0, 0);
        Assert.True(Host.Marked(0, 0));
    }

    [Fact]
    public void ASecondTapInTheSameColumnMovesTheSelectionAndChecksNothing()
    {
        Play();

        Tap(0, 0);
        Tap(1, 0);
        Assert.False(Host.Marked(0, 0));
        Assert.True(Host.Marked(1, 0));
        Run(1);
        // Two taps in column 0 only move the mark, so no sound plays even after a second.
        Assert.DoesNotMatch("sound: (right|wrong)", output.ToString());

        Tap(2, 1);
        Run(0.35f);
        // Row 2 may or may not hold the key's word, so either sound is accepted.
        Assert.Matches("sound: (right|wrong)", output.ToString());
    }

    [Fact]
    public void WhenTimeRunsOutTheResultShowsAndTheBestIsSavedTheBannerHidesAndAnAdShows()
    {
        // Marking the first launch as done skips the guide, so the clock runs from the start.
        Common.SetInt(Common.KEY_FIRST, 1);
        Play();
        TapPair(true);

        // 17 seconds outlasts the 15 that the score's reset restored.
        Run(17);
        Assert.True(GameScene.Inst.canvasGameOver.activeSelf);
        Assert.Equal("BEST 1", GameScene.Inst.textResultBest.text);
        Assert.Equal("CURRENT SCORE 1", GameScene.Inst.textResultScore.text);
        Assert.Equal(1, Common.GetInt(Common.KEY_BEST));
        Assert.Contains("ad: banner hidden", output.ToString());
        Assert.Matches("ad: (interstitial|video ad) shown", output.ToString());
    }

    [Fact]
    public void RetryStartsAFreshGameWhoseClockRunsAndAWorseScoreKeepsTheBest()
    {
        Common.SetInt(Common.KEY_FIRST, 1);
        Play();
        TapPair(true);
        Run(17);

        Assert.True(Host.Do("retry"));
        Run(Host.Frame);
        Assert.False(GameScene.Inst.canvasGameOver.activeSelf);
        Assert.Equal("0", GameScene.Inst.textScore.text);
        Run(1.1f);
        Assert.Equal("14", GameScene.Inst.textTime.text);

        // Another 16 seconds brings the time since retry to 17.1, past 15, so the game ends with 0
        // and the saved best of 1 is kept.
        Run(16);
        Assert.Equal("BEST 1", GameScene.Inst.textResultBest.text);
        Assert.Equal("CURRENT SCORE 0", GameScene.Inst.textResultScore.text);
        Assert.Equal(1, Common.GetInt(Common.KEY_BEST));
    }

    [Fact]
    public void RateOpensTheStoreAddress()
    {
        Common.SetInt(Common.KEY_FIRST, 1);
        Play();
        // Before game over, "rate" is refused.
        Assert.False(Host.Do("rate"));

        Run(17);
        Assert.True(Host.Do("rate"));
        Assert.Contains("open: " + Common.androidUrl, output.ToString());
    }
}
