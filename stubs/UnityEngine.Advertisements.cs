// Stand-in for Unity Ads (UnityEngine.Advertisements), an ad service that is not rebuilt: no
// network; it keeps whether it is initialized and prints the video ad it would show.
using System;

namespace UnityEngine.Advertisements
{
    public static class Advertisement
    {
        public static bool isSupported => true;
        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId, bool testMode)
        {
            isInitialized = true;
        }

        public static bool IsReady() => isInitialized;

        public static void Show()
        {
            if (IsReady())
            {
                Console.WriteLine("ad: video ad shown");
            }
        }
    }
}
