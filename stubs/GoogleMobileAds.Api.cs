// Stand-in for Google Mobile Ads (GoogleMobileAds.Api), an ad service that is not rebuilt: no
// network; a request loads at once, and what a user would see of the banner and the interstitial
// is printed.
using System;

namespace GoogleMobileAds.Api
{
    public enum AdPosition
    {
        Top,
        Bottom
    }

    public class AdSize
    {
        public static readonly AdSize SmartBanner = new AdSize();
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class BannerView
    {
        private readonly AdPosition position;
        private bool loaded;
        private bool visible;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
            this.position = position;
        }

        public void LoadAd(AdRequest request)
        {
            loaded = true;
        }

        public void Show()
        {
            if (loaded && !visible)
            {
                visible = true;
                Console.WriteLine("ad: banner shown at the " + position.ToString().ToLower());
            }
        }

        public void Hide()
        {
            if (visible)
            {
                visible = false;
                Console.WriteLine("ad: banner hidden");
            }
        }
    }

    public class InterstitialAd
    {
        private bool loaded;

        public InterstitialAd(string adUnitId)
        {
        }

        public void LoadAd(AdRequest request)
        {
            loaded = true;
        }

        public bool IsLoaded() => loaded;

        /// <summary>
        /// An interstitial shows once; another must be loaded for the next.
        /// </summary>
        public void Show()
        {
            if (loaded)
            {
                loaded = false;
                Console.WriteLine("ad: interstitial shown");
            }
        }

        /// <summary>
        /// Releases the ad; it can't be shown after.
        /// </summary>
        public void Destroy()
        {
            loaded = false;
        }
    }
}
