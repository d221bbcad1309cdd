/*
 * Sets up the Appodeal ad SDK once and gives game code show and hide calls for interstitial,
 * rewarded video and banner ads through AdManager.instance. Awake makes the first instance the
 * static singleton, initializes the SDK for interstitial, banner and rewarded types, and registers
 * this object for their callbacks. Interstitials are held back by level and by a cooldown measured
 * from interVideoShowTime. Rewarded-video shows also reset that timestamp, so a rewarded ad pushes
 * back the next interstitial. A finished rewarded video calls GameManager.instance.SecondChance,
 * and most other callbacks only log.
 */
using AppodealAds.Unity.Api;
using AppodealAds.Unity.Common;
using UnityEngine;
using UnityEngine.UI;

public class AdManager : MonoBehaviour, IInterstitialAdListener, IBannerAdListener
, INonSkippableVideoAdListener, IRewardedVideoAdListener, IPermissionGrantedListener
{
    /// <summary>
    /// The first instance to run Awake is kept here; later instances skip Init but are not
    /// destroyed.
    /// </summary>
    public static AdManager instance = null;
    /// <summary>
    /// Seconds timestamp, Time.time cast to int, of the last interstitial attempt or rewarded show;
    /// it starts from the inspector value.
    /// </summary>
    [SerializeField] private int interVideoShowTime;
    /// <summary>
    /// Minimum gap in seconds between interstitial attempts: with interVideoShowTime 40 and
    /// adShowTime 30, showInterstitial does nothing until Time.time passes 70.
    /// </summary>
    [SerializeField] private int adShowTime;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            Init();
        }
    }

    public void Init()
    {
        string appKey = "YOUR_APPODEAL_APP_KEY";


        // Location and storage permission checks are turned off before initialize, so the
        // permission response handlers below only log whatever result they get.
        Appodeal.disableLocationPermissionCheck();
        Appodeal.disableWriteExternalStoragePermissionCheck();
        Appodeal.setSmartBanners(true);
        // Only these three ad types are requested, and non-skippable video callbacks are never
        // registered, so those handlers are not wired to this setup.
        Appodeal.initialize(appKey, Appodeal.INTERSTITIAL | Appodeal.BANNER | Appodeal.REWARDED_VIDEO);
        Appodeal.setBannerCallbacks(this);
        Appodeal.setInterstitialCallbacks(this);
        Appodeal.setRewardedVideoCallbacks(this);
    }

    public void showInterstitial()
    {
        // Below level 6 the method returns before touching the timer, so early levels neither show
        // ads nor start the cooldown.
        if(GameManager.instance.Level < 6)
        {
            return;
        }
        
        if ((Time.time - interVideoShowTime) > adShowTime)
        {
            // The timestamp is taken before the load check, so an attempt that only triggers
            // caching still starts a new cooldown.
            interVideoShowTime = (int)Time.time;
            // A loaded, non-precache interstitial is shown; otherwise caching is requested so a
            // later call, after the cooldown, can show it.
            if (Appodeal.isLoaded(Appodeal.INTERSTITIAL) && !Appodeal.isPrecache(Appodeal.INTERSTITIAL))
            {
                Appodeal.show(Appodeal.INTERSTITIAL);
            }
            else
            {
                Appodeal.cache(Appodeal.INTERSTITIAL);
            }

        }
    }

    public void showRewardedVideo()
    {
        // When no rewarded video can be shown, the else branch calls RestartGame, so callers get
        // no SecondChance on that path.
        if (Appodeal.canShow(Appodeal.REWARDED_VIDEO))
        {
            Appodeal.show(Appodeal.REWARDED_VIDEO);
            interVideoShowTime = (int)Time.time;
        }
        else
        {
            GameManager.instance.RestartGame();
        }
    }

    /// <summary>
    /// Uses the same availability test as showRewardedVideo, so callers can check it first and
    /// avoid the RestartGame branch.
    /// </summary>
    public bool canShowRewardedVideo()
    {
        return Appodeal.canShow(Appodeal.REWARDED_VIDEO);
    }

    public void showBanner()
    {
        Appodeal.show(Appodeal.BANNER_BOTTOM);
    }

    public void showBannerView()
    {
        // The y position is the display height minus a tenth of it, e.g. 1920 gives 1728, taken
        // from the display resolution rather than the window size.
        Appodeal.showBannerView(Screen.currentResolution.height - (Screen.currentResolution.height / 10), Appodeal.BANNER_HORIZONTAL_CENTER, "banner_view");
    }
    public void hideBanner()
    {
        Appodeal.hide(Appodeal.BANNER_BOTTOM);
    }

    public void hideBannerView()
    {
        Appodeal.hideBannerView();
    }
    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            // Lets the SDK resume its work each time the app regains focus.
            Appodeal.onResume();
        }
    }
    #region BannerCallbacks
    public void onBannerLoaded(bool isPrecache)
    {
        Debug.Log("Banner loaded, isPrecache:" + isPrecache);
    }

    public void onBannerLoaded()
    {
    }

    public void onBannerFailedToLoad()
    {
        Debug.Log("Banner failed");
    }

    public void onBannerShown()
    {
        Debug.Log("Banner opened");
    }

    public void onBannerClicked()
    {
        Debug.Log("banner clicked");
    }

    public void onBannerExpired()
    {
    }
    #endregion
    #region Interstitial callback handlers

    public void onInterstitialLoaded(bool isPrecache)
    {
        Debug.Log("Interstitial loaded");
    }

    public void onInterstitialLoaded()
    {
    }

    public void onInterstitialFailedToLoad()
    {
        Debug.Log("Interstitial failed to load");
    }

    public void onInterstitialShown()
    {
        Debug.Log("Interstitial opened");
    }

    public void onInterstitialClicked()
    {
        Debug.Log("Interstitial clicked");
    }

    public void onInterstitialExpired()
    {
    }

    public void onInterstitialClosed()
    {
        Debug.Log("Interstitial closed");
    }

    #endregion

    #region NonSkippableVideo callback handlers

    public void onNonSkippableVideoLoaded()
    {
        Debug.Log("NonSkippable Video loaded");
    }
    public void onNonSkippableVideoLoaded(bool isPrecache)
    {
    }
    public void onNonSkippableVideoFailedToLoad()
    {
        Debug.Log("NonSkippable Video failed to load");
    }

    public void onNonSkippableVideoShown()
    {
        Debug.Log("NonSkippable Video opened");
    }

    public void onNonSkippableVideoClosed(bool isFinished)
    {
        Debug.Log("NonSkippable Video, finished:" + isFinished);
    }

    public void onNonSkippableVideoExpired()
    {
    }

    public void onNonSkippableVideoFinished()
    {
        Debug.Log("NonSkippable Video finished");
    }

    public void onNonSkippableVideoClosed()
    {
    }

    #endregion

    #region Video callback handlers

    public void onRewardedVideoLoaded()
    {
        Debug.Log("Rewarded Video loaded");
    }
    public void onRewardedVideoLoaded(bool precache)
    {
    }
    public void onRewardedVideoFailedToLoad()
    {
        Debug.Log("Rewarded Video failed to load");
    }

    public void onRewardedVideoShown()
    {
    }

    /// <summary>
    /// Of the two finished overloads, only this double-amount one acts; the int-amount overload is
    /// empty.
    /// </summary>
    public void onRewardedVideoFinished(double amount, string name)
    {
        GameManager.instance.SecondChance();
    }

    public void onRewardedVideoClosed(bool isFinished)
    {
        Debug.Log("Rewarded Video closed, finished:" + isFinished);
    }

    public void onRewardedVideoExpired()
    {
    }

    public void onRewardedVideoFinished(int amount, string name)
    {
    }

    public void onRewardedVideoClosed()
    {
    }

    #endregion

    #region Permission callback handlers

    public void writeExternalStorageResponse(int result)
    {
        // A result of 0 counts as granted and any other value as refused; the same rule holds for
        // the location response.
        if (result == 0)
        {
            Debug.Log("WRITE_EXTERNAL_STORAGE permission granted");
        }
        else
        {
            Debug.Log("WRITE_EXTERNAL_STORAGE permission grant refused");
        }
    }

    public void accessCoarseLocationResponse(int result)
    {
        if (result == 0)
        {
            Debug.Log("ACCESS_COARSE_LOCATION permission granted");
        }
        else
        {
            Debug.Log("ACCESS_COARSE_LOCATION permission grant refused");
        }
    }
    #endregion
}
