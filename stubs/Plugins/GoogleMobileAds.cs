// Stand-in for the mobile ads plug-in (an ad service, not rebuilt): banners load, show, hide and are
// destroyed with nothing visible; each call is logged. Compiled into the game's assembly, as the
// plug-in's scripts were.
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize(320, 50);
        public static readonly AdSize MediumRectangle = new AdSize(300, 250);

        public int Width { get; }
        public int Height { get; }

        public AdSize(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class BannerView
    {
        readonly string description;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
            description = "banner " + adSize.Width + "x" + adSize.Height + " at " + position;
            Debug.Log("Ads: new " + description);
        }

        public void LoadAd(AdRequest request)
        {
            Debug.Log("Ads: load " + description);
        }

        public void Show()
        {
            Debug.Log("Ads: show " + description);
        }

        public void Hide()
        {
            Debug.Log("Ads: hide " + description);
        }

        public void Destroy()
        {
            Debug.Log("Ads: destroy " + description);
        }
    }
}
