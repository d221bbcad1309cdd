/*
 * Checks the rules behind the job tests: tap strips and border lanes, swipe clamping, fire only on
 * a short still tap, the safe zone during arrow rain, pool lookup and growth, replay of the last
 * level, and when second chances and interstitials appear. The network test points
 * IE_DataServices.s_ApiUri at Responder, a local listener that answers with fixed status codes and
 * records each request. Another test points it at an unreachable port. Static settings changed for
 * one case are put back in finally blocks so later tests see the defaults.
 */
using System.Collections.Generic;
using System.Linq;
using AppodealAds.Unity.Api;
using BayatGames.SaveGameFree;
using UnityEngine;
using Xunit;
using Lane = CharacterControllerScript.Lane;

/// <summary>The rules and error paths the jobs rest on.</summary>
public class RuleTests
{
    [Fact]
    public void TapsHoldAtTheBorderLaneAndIgnoreTheBottomCentreAndTopStrips()
    {
        // Taps at x 540 y 100 and at y 1850 fall in ignored strips. A tap at x 1000 y 100 still
        // moves the player right.
        var s = Play.Start(control: 1);
        s.Tap(540, 100);
        s.Tap(1000, 1850);
        Assert.Equal(Lane.MiddleLeft, Play.Player.lane);
        s.Tap(1000, 100);
        Assert.Equal(Lane.Middle, Play.Player.lane);
        s.Wait(0.5f);
        // Left taps from Middle step to MiddleLeft, then LeftBorder, and the third holds at x
        // -2.25.
        foreach (var expected in new[] { Lane.MiddleLeft, Lane.LeftBorder, Lane.LeftBorder })
        {
            s.Tap(20, 1000);
            s.Wait(0.5f);
            Assert.Equal(expected, Play.Player.lane);
        }
        Assert.Equal(-2.25f, s.At().x, 3);
    }

    [Fact]
    public void SwipeIsClampedToTheOuterLanesAndOnlyAShortStillTapFires()
    {
        var s = Play.Start();
        // A swipe across the full 1080-pixel width stops at the right border, x 2.25.
        s.Drag(0, 800, 1080, 800);
        Assert.Equal(2.25f, s.At().x, 3);
        Play.Player.fireballNumber = 3;
        // A short tap in place uses one fireball (3 to 2). A press held half a second and then
        // released at the same point fires none.
        s.Tap(540, 800);
        Assert.Equal(2, Play.Player.fireballNumber);
        Input.Set(new Vector3(540, 800), true, true, false);
        s.Frames(1);
        Input.Set(new Vector3(540, 800), false, true, false);
        s.Wait(0.5f);
        Input.Set(new Vector3(540, 800), false, false, true);
        s.Frames(1);
        Assert.Equal(2, Play.Player.fireballNumber);
    }

    [Fact]
    public void TheArrowsMarkerKeepsThePlayerOutOfTheRainForFiveSeconds()
    {
        var s = Play.Start(level: 4, control: 1);
        // Three right taps from MiddleLeft reach RightBorder; in the safe zone the player is at x
        // 4.5. The rain ends there without game over, and leaving puts the player back at x 2.25.
        for (int i = 0; i < 3; i++) s.Tap(1000, 1000);
        s.Until(() => Play.Player.isInSafeZone);
        s.Wait(0.6f);
        Assert.Equal(4.5f, s.At().x, 3);
        s.Until(() => s.arrowRain.isPlaying);
        s.Until(() => !s.arrowRain.isPlaying);
        Assert.False(Play.Panel("gameOverPanel").activeSelf);
        s.Until(() => !Play.Player.isInSafeZone);
        Assert.Equal(2.25f, s.At().x, 3);
        Assert.Equal(Lane.RightBorder, Play.Player.lane);
    }

    [Fact]
    public void PoolIdsMapToTheirPoolsAndAFullPoolGrows()
    {
        Play.Start(press: false);
        var pooler = ObjectPooler.instance;
        // Pool id 16 gives fireballs and id 25 gold pickups. Id 1 uses the private rock1 list,
        // which starts with one object.
        Assert.Equal("FireBall", pooler.GetPooledObject(16).tag);
        Assert.Equal("PickUpGold", pooler.GetPooledObject(25).tag);
        var rocks = Play.Field<List<GameObject>>(pooler, "rock1");
        var used = pooler.GetPooledObject(1);
        Assert.Same(Assert.Single(rocks), used);
        // With that object in use, the next request grows the list to two and returns a new active
        // obstacle carrying the tag and components.
        var grown = pooler.GetPooledObject(1);
        Assert.NotSame(used, grown);
        Assert.Equal(2, rocks.Count);
        Assert.True(grown.activeSelf);
        Assert.Equal("Obstacle", grown.tag);
        Assert.NotNull(grown.GetComponent<Obstacle>());
        Assert.NotNull(grown.GetComponent<ElementScript>());
    }

    [Fact]
    public void ASavedLevelPastTheDataReplaysTheLastLevel()
    {
        // Saved level 9 builds LevelParent3 with height 60, and the level built ahead at y 47 is
        // LevelParent3 again, at y 60.
        var s = Play.Start(level: 9);
        Assert.Equal("LevelParent3", LevelManager.instance.levels[0].name);
        Assert.Equal(60f, LevelManager.instance.levelHeightReal);
        s.player.transform.position = new Vector3(-1.125f, 47);
        s.Frames(1);
        Assert.Equal("LevelParent3", LevelManager.instance.levels[1].name);
        Assert.Equal(60f, LevelManager.instance.levels[1].transform.position.y);
    }

    [Fact]
    public void SecondChanceIsHiddenWithoutVideoBelowLevelSevenOrUnderThirtyPercent()
    {
        // Each case must hide the circle and show try again at y 0 at once: level 7 at y 20 with
        // no fill, level 6 at y 20, and level 7 at y 15.
        foreach (var (level, y, noFill) in new[] { (7, 20f, true), (6, 20f, false), (7, 15f, false) })
        {
            Appodeal.SetNoFill(noFill);
            try
            {
                var s = Play.Start(level: level);
                s.player.transform.position = new Vector3(-1.125f, y);
                Play.GameOver();
                s.Frames(1);
                Assert.False(s.circle.transform.parent.gameObject.activeSelf);
                Assert.Equal(0f, s.tryAgain.anchoredPosition.y);
                AdManager.instance.showRewardedVideo();
                // The video then leaves the player at y 0 without a fill and at the death height
                // with one.
                Assert.Equal(noFill ? 0 : y, s.At().y);
            }
            finally
            {
                Appodeal.SetNoFill(false);
            }
        }
        // Level 7 at y 20 with a fill is the case that shows the circle.
        var shown = Play.Start(level: 7);
        shown.player.transform.position = new Vector3(-1.125f, 20);
        Play.GameOver();
        shown.Frames(1);
        Assert.True(shown.circle.transform.parent.gameObject.activeSelf);
    }

    [Fact]
    public void InterstitialsNeedLevelSixAndTheCooldown()
    {
        var s = Play.Start(level: 5, press: false);
        // Level 5 gets no interstitial even after 31 seconds. At level 6, a second call right away
        // is blocked, and so is one 29 seconds later. One 31 seconds after the first opens.
        s.Wait(31);
        AdManager.instance.showInterstitial();
        Assert.False(Play.Logged("Interstitial opened"));
        GameManager.instance.Level = 6;
        AdManager.instance.showInterstitial();
        AdManager.instance.showInterstitial();
        Assert.Single(Host.log, l => l == "Interstitial opened");
        s.Wait(29);
        AdManager.instance.showInterstitial();
        Assert.Single(Host.log, l => l == "Interstitial opened");
        s.Wait(2);
        AdManager.instance.showInterstitial();
        Assert.Equal(2, Host.log.FindAll(l => l == "Interstitial opened").Count);
    }

    [Fact]
    public void NetworkProxyGivesNullOn403RetriesA420FiveTimesWithTheSameRequestAndSendsNothingWithoutAKey()
    {
        var s = Play.Start(press: false);
        IE_DataServices.instance.gameObject.SetActive(false);
        using (var forbidden = new Responder(403))
        {
            IE_DataServices.s_ApiUri = forbidden.uri;
            var np = new NetworkProxy();
            GameManager.instance.StartCoroutine(np.GetResponseFromRequest("ping", ""));
            s.Until(() => np.isDone, 1);
            Assert.Null(np.GetJsonResponse());
            Assert.True(Play.Logged("Logging out due to 403"));
        }
        string sent = "GET /ping?a=5 " + IE_DataServices.s_EduKey;
        // This responder answers only its first request with 200 and every later one with 420.
        using (var busy = new Responder(200, 420))
        {
            IE_DataServices.s_ApiUri = busy.uri;
            var np = new NetworkProxy();
            GameManager.instance.StartCoroutine(np.GetResponseFromRequest("ping", "a=5"));
            s.Until(() => np.isDone, 1);
            // The first call's coroutine ends on the next frame; reused earlier, it would see the new call's isDone.
            s.Frames(1);
            float start = Time.time;
            GameManager.instance.StartCoroutine(np.GetResponseFromRequest("ping", "a=5"));
            // The second call resends the identical request for 31 to 31.2 seconds, six requests
            // in all, then gives null.
            s.Until(() => np.isDone, 32);
            Assert.InRange(Time.time - start, 31, 31.2f);
            Assert.Equal(Enumerable.Repeat(sent, 6), busy.requests);
            Assert.Null(np.GetJsonResponse());

            string key = IE_DataServices.s_EduKey;
            // With an empty key, no request is sent and the proxy never finishes.
            IE_DataServices.s_EduKey = "";
            try
            {
                var none = new NetworkProxy();
                GameManager.instance.StartCoroutine(none.GetResponseFromRequest("ping", ""));
                s.Wait(1);
                Assert.False(none.isDone);
                Assert.Null(none.GetJsonResponse());
                Assert.Equal(6, busy.requests.Count);
            }
            finally
            {
                IE_DataServices.s_EduKey = key;
            }
        }
        using (var busy = new Responder(420, 200))
        {
            IE_DataServices.s_ApiUri = busy.uri;
            var post = new NetworkProxy();
            var form = new WWWForm();
            form.AddField("a", "5");
            GameManager.instance.StartCoroutine(post.RequestWithPost("ping", form, false));
            // A POST answered 420 and then 200 is sent twice, with no query, within two seconds.
            s.Until(() => post.isDone, 2);
            Assert.Equal(Enumerable.Repeat("POST /ping " + IE_DataServices.s_EduKey, 2), busy.requests);
        }
    }

    [Fact]
    public void LevelReportsMadeBeforeRegistrationAreSentAfterIt()
    {
        // This failure is reported before the first frame, before any id exists. It is not served
        // then, only after registration.
        var s = Play.Start(press: false, loaded: () => IE_DataServices.instance.PVO_SendLevelResult(3, true));
        Assert.False(Play.Served("LevelFail: 3"));
        s.Until(() => IE_DataServices.instance.i_PlayerID > 0);
        IE_DataServices.instance.PVO_SendLevelResult(4, false);
        s.Until(() => Play.Served("LevelSuccess: 4"), 1);
        Assert.True(Play.Served("b=" + IE_DataServices.instance.i_PlayerID + "&c="));
        Assert.True(Play.Served("d=LevelFail: 3&e=1"));
    }

    [Fact]
    public void OfflineThePingLogsNoNetConnectionAndTheLogDataIsKept()
    {
        // Port 1 on loopback refuses connections, so both offline messages appear within a second.
        // The id stays -1 and the session log is kept, while play still climbs 3 units a second.
        var s = Play.Start(api: "http://127.0.0.1:1/standalone/api/");
        s.Until(() => Play.Logged("No Net Connection"), 1);
        s.Until(() => Play.Logged("Net Not Available"), 1);
        Assert.Equal(-1, IE_DataServices.instance.i_PlayerID);
        Assert.NotEmpty(SaveGame.Load(IE_DataServices.s_PP_GameName + IE_DataServices.s_PP_LogData, new List<IE_DataServices.LogData>()));
        float y = s.At().y;
        s.Wait(1);
        Assert.Equal(y + 3, s.At().y, 2);
    }
}
