// The console player: launches the game, runs frames at 60 a second of real time, reads one
// command a line from standard input and prints the screen after each.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        Host.Launch();
        Stopwatch clock = Stopwatch.StartNew();
        long frames = 0;
        // Runs the frames for the real time that has passed, and at least one when asked, so a
        // click is seen before the screen is printed.
        void RunFrames(bool atLeastOne)
        {
            while (atLeastOne || frames * Host.Frame < clock.Elapsed.TotalSeconds)
            {
                Engine.Step(Host.Frame);
                frames++;
                atLeastOne = false;
            }
        }

        Console.WriteLine(Host.Render());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            RunFrames(false);
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 2 && words[0] == "wait"
                && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds) && seconds >= 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(seconds));
            }
            else if (!Host.Do(line))
            {
                Console.WriteLine("commands: start, ok, tap ROW COL, retry, rate, wait SECONDS (a button works only while it shows)");
            }
            RunFrames(true);
            Console.WriteLine(Host.Render());
        }
    }
}
