// Stand-in for the Appodeal ad SDK: no ad network; initialized types count as loaded and show calls the listeners.
using AppodealAds.Unity.Common;
using UnityEngine;

namespace AppodealAds.Unity.Api
{
    public static class Appodeal
    {
        public const int INTERSTITIAL = 1;
        public const int BANNER = 2;
        public const int REWARDED_VIDEO = 4;
        public const int BANNER_BOTTOM = BANNER | 8;
        public const int BANNER_HORIZONTAL_CENTER = -1;

        static int initialized, loaded;
        static bool noFill, bannerShown, bannerViewShown;
        static IInterstitialAdListener interstitialListener;
        static IBannerAdListener bannerListener;
        static IRewardedVideoAdListener rewardedListener;

        /// <summary>Test hook: with noFill set nothing loads, and what was loaded is dropped.</summary>
        public static void SetNoFill(bool value)
        {
            noFill = value;
            if (value) loaded = 0;
        }

        public static bool isBannerShown => bannerShown;
        public static bool isBannerViewShown => bannerViewShown;

        static int Kind(int adTypes) => adTypes & (INTERSTITIAL | BANNER | REWARDED_VIDEO);

        public static void disableLocationPermissionCheck() { }
        public static void disableWriteExternalStoragePermissionCheck() { }
        public static void setSmartBanners(bool value) { }

        public static void initialize(string appKey, int adTypes)
        {
            initialized = Kind(adTypes);
            loaded = 0;
            bannerShown = bannerViewShown = false;
            Load(initialized);
        }

        public static void setInterstitialCallbacks(IInterstitialAdListener listener) => interstitialListener = listener;
        public static void setBannerCallbacks(IBannerAdListener listener) => bannerListener = listener;
        public static void setRewardedVideoCallbacks(IRewardedVideoAdListener listener) => rewardedListener = listener;

        public static bool isLoaded(int adTypes) => (loaded & Kind(adTypes)) != 0;
        public static bool isPrecache(int adTypes) => false;
        public static bool canShow(int adTypes) => isLoaded(adTypes);

        public static void cache(int adTypes) => Load(Kind(adTypes) & initialized);

        static void Load(int types)
        {
            foreach (int type in new[] { INTERSTITIAL, BANNER, REWARDED_VIDEO })
            {
                if ((types & type) == 0) continue;
                if (!noFill) loaded |= type;
                switch (type)
                {
                    case INTERSTITIAL when noFill: interstitialListener?.onInterstitialFailedToLoad(); break;
                    case INTERSTITIAL: interstitialListener?.onInterstitialLoaded(false); break;
                    case BANNER when noFill: bannerListener?.onBannerFailedToLoad(); break;
                    case BANNER: bannerListener?.onBannerLoaded(false); break;
                    case REWARDED_VIDEO when noFill: rewardedListener?.onRewardedVideoFailedToLoad(); break;
                    case REWARDED_VIDEO: rewardedListener?.onRewardedVideoLoaded(false); break;
                }
            }
        }

        /// <summary>Shows a loaded ad through its callbacks, then loads that type again.</summary>
        public static bool show(int adTypes)
        {
            int type = Kind(adTypes);
            if (!isLoaded(type)) return false;
            loaded &= ~type;
            switch (type)
            {
                case INTERSTITIAL:
                    interstitialListener?.onInterstitialShown();
                    interstitialListener?.onInterstitialClosed();
                    break;
                case BANNER:
                    bannerShown = true;
                    bannerListener?.onBannerShown();
                    break;
                case REWARDED_VIDEO:
                    rewardedListener?.onRewardedVideoShown();
                    rewardedListener?.onRewardedVideoFinished(1.0, "second chance");
                    rewardedListener?.onRewardedVideoClosed(true);
                    break;
            }
            Load(type);
            return true;
        }

        public static void hide(int adTypes)
        {
            if ((Kind(adTypes) & BANNER) != 0) bannerShown = false;
        }

        public static bool showBannerView(int yAxis, int xGravity, string placement)
        {
            if (!isLoaded(BANNER)) return false;
            bannerViewShown = true;
            bannerListener?.onBannerShown();
            return true;
        }

        public static void hideBannerView() => bannerViewShown = false;

        public static void onResume() => Debug.Log("Ads resumed");
    }
}
