/*
 * Runs the game through one xUnit test per feature, each beginning with Play.Start. Play.Start
 * resets the host, wipes saved data unless fresh is false, seeds the saved level and control, and
 * by default presses start. Time advances in simulated frames: Until polls at most sixty frames
 * per second of its limit and fails if the condition never holds. Served only sees requests the
 * local game-services server received since the latest start. Private fields are read by name
 * through Play.Field, and positions are checked against fixed numbers such as the lane step of
 * 1.125.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using AppodealAds.Unity.Api;
using BayatGames.SaveGameFree;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Lane = CharacterControllerScript.Lane;

/// <summary>One test for each thing the game does.</summary>
public class JobTests
{
    [Fact]
    public void StartHidesSplashAndClimbsWithCameraAndBackgrounds()
    {
        // Without the start press the player is still at y 0 after a second.
        var s = Play.Start(press: false);
        s.Wait(1);
        Assert.Equal(0f, s.At().y);
        Assert.True(s.Press("start"));
        s.Wait(1);
        Assert.False(Play.Panel("splashScreen").activeSelf);
        Assert.InRange(s.At().y, 2.9f, 3.2f);
        // The camera stays 3.8 units above the player, checked to three decimals.
        Assert.Equal(s.At().y + 3.8f, Camera.main.transform.position.y, 3);
        // Moving the player straight to y 42 and stepping one frame must leave the second
        // background at y 82.
        s.player.transform.position = new Vector3(s.At().x, 42);
        s.Frames(1);
        Assert.Equal(82f, s.backgrounds[1].transform.position.y, 3);
    }

    [Fact]
    public void LevelsBuildAheadLevelUpAndHideTheLeftLevel()
    {
        var s = Play.Start();
        // Waiting for a player id first lets the level report later in this test reach the server.
        s.Until(() => IE_DataServices.instance.i_PlayerID > 0);
        // Child 1 of the first level is a moving element, so its x must change within half a
        // second.
        var mover = Play.Element(0, 1).transform;
        float x = mover.position.x;
        s.Wait(0.5f);
        Assert.NotEqual(x, mover.position.x);
        var first = LevelManager.instance.levels[0];
        // At y 38 the next level is built ahead within one frame.
        s.player.transform.position = new Vector3(s.At().x, 38);
        s.Frames(1);
        Assert.Equal(2, LevelManager.instance.levels.Count);
        var text = Play.Field<Text>(GameManager.instance, "levelUpText");
        s.Until(() => Play.Panel("levelUpPanel").activeSelf);
        // The panel text goes from 1 to 2 once Level reaches 3, and the new level is saved to
        // PlayerPrefs.
        Assert.Equal("1", text.text);
        s.Until(() => GameManager.instance.Level == 3);
        s.Frames(1);
        Assert.Equal("2", text.text);
        Assert.Equal(3, PlayerPrefs.GetInt("level"));
        // The finished level is reported as LevelSuccess: 2, and the level left behind is later
        // hidden and removed from LevelManager.levels.
        s.Until(() => Play.Served("LevelSuccess: 2"));
        s.Until(() => !first.activeSelf);
        Assert.DoesNotContain(first, LevelManager.instance.levels);
        Assert.True(s.Press("leveldown"));
        Assert.Equal(2, PlayerPrefs.GetInt("level"));
    }

    [Fact]
    public void TapRightOfThePlayerMovesOneLaneInHalfASecond()
    {
        // The player starts in MiddleLeft at x -1.125, so a tap at x 900 lies to its right. The
        // lane changes at once, while the move to x 0 takes half a second.
        var s = Play.Start(control: 1);
        s.Tap(900, 1000);
        Assert.Equal(Lane.Middle, Play.Player.lane);
        s.Wait(0.5f);
        Assert.Equal(0f, s.At().x, 3);
    }

    [Fact]
    public void DragMovesThePlayerWithTheFinger()
    {
        var s = Play.Start();
        // A 216-pixel drag carries the player from -1.125 to 0, one lane step.
        s.Drag(540, 800, 756, 800);
        Assert.Equal(0f, s.At().x, 2);
    }

    [Fact]
    public void FireballKillsTheObstacleItHitsAndBigOnesSpanTheScreen()
    {
        var s = Play.Start(control: 1);
        s.Tap(100, 1000);
        s.Wait(0.5f);
        // The first press fires nothing and plays no effect. With the count set to 2, the next
        // press plays the effect and uses one fireball.
        Assert.True(s.Press("fire"));
        Assert.Equal(0, Play.Player.fireballNumber);
        Assert.False(s.fireball.isPlaying);
        s.Wait(0.3f);
        Play.Player.fireballNumber = 2;
        Assert.True(s.Press("fire"));
        Assert.True(s.fireball.isPlaying);
        Assert.Equal(1, Play.Player.fireballNumber);
        var rock = Play.Element(0, 0);
        // The hit shows as the rock's collider being switched off within two seconds (120 frames).
        s.Until(() => !rock.GetComponent<Collider2D>().enabled, 2);
        s.Wait(0.5f);
        // While the rock fades, the bar reads 0.1 and the death particles play. Three seconds
        // later the rock is inactive, with its collider on and full alpha again.
        Assert.Equal(0.1f, s.fireBar.fillAmount, 3);
        Assert.True(rock.GetComponent<SpriteRenderer>().color.a < 1);
        Assert.True(GameManager.instance.obstacleDeadParticle.isPlaying);
        Assert.True(rock.activeSelf);
        s.Wait(3);
        Assert.False(rock.activeSelf);
        Assert.True(rock.GetComponent<Collider2D>().enabled);
        Assert.Equal(1f, rock.GetComponent<SpriteRenderer>().color.a);
        // 5.625 is five lane steps of 1.125; the big obstacle's x scale is that times 1.01.
        Assert.Equal(5.625f * 1.01f, Play.Element(0, 4).transform.localScale.x, 3);
    }

    [Fact]
    public void PickupsGiveFireballsBoostAndGold()
    {
        var s = Play.Start();
        s.Until(() => s.At().y > 17);
        Assert.Equal(1, Play.Player.fireballNumber);
        s.Until(() => s.booster.isPlaying);
        s.Wait(1);
        // A second into the boost the fire bar is between half and 0.95 full, and element 4's
        // collider is off.
        Assert.InRange(s.fireBar.fillAmount, 0.5f, 0.95f);
        Assert.False(Play.Element(0, 4).GetComponent<Collider2D>().enabled);
        // Entry 4 of the private tutorialObjs is the gold panel. While it shows, the player stands
        // still; 2.6 seconds later it is gone and the speed is back to GameManager.tmpSpeed.
        var gold = Play.Field<List<GameObject>>(Play.Player, "tutorialObjs")[4];
        s.Until(() => gold.activeSelf);
        Assert.Equal(0f, Play.Player.speed);
        s.Wait(2.6f);
        Assert.False(gold.activeSelf);
        Assert.Equal(GameManager.instance.tmpSpeed, Play.Player.speed);
        Assert.True(GameManager.instance.isInGame);
    }

    [Fact]
    public void ArrowAndMeteorFallAndRainEndsTheRun()
    {
        // At level 3 the arrow appears over x 2.25 and has dropped by the time the meteor shows.
        var s = Play.Start(level: 3);
        s.Until(() => s.arrow.activeSelf);
        Assert.Equal(2.25f, s.arrow.transform.position.x, 3);
        float y = s.arrow.transform.position.y;
        s.Until(() => s.meteor.activeSelf);
        Assert.True(s.arrow.transform.position.y < y);

        s = Play.Start(level: 4);
        // Level 4 warns with the pooler's private skull object. The rain starts between 3.4 and
        // 3.6 seconds later, hides the warning, and ends the run within 3 seconds.
        var warning = Play.Field<GameObject>(ObjectPooler.instance, "skull");
        s.Until(() => warning.activeSelf);
        s.Wait(3.4f);
        Assert.False(s.arrowRain.isPlaying);
        s.Until(() => s.arrowRain.isPlaying, 0.2f);
        Assert.False(warning.activeSelf);
        s.Until(() => Play.Panel("gameOverPanel").activeSelf, 3);
        Assert.False(s.arrowRain.gameObject.activeSelf);
    }

    [Fact]
    public void GameOverReportsStopsAndDrainsTheSecondChanceCircle()
    {
        // With no input, a level 7 run reaches game over within the 30-second default limit.
        var s = Play.Start(level: 7);
        s.Until(() => Play.Panel("gameOverPanel").activeSelf);
        Assert.Equal(0f, Play.Player.speed);
        Assert.False(GameManager.instance.isInGame);
        // The second-chance circle stays up past 4.5 seconds and is gone by 5.5. Another 0.4
        // seconds later, try again sits at anchored y 0.
        Assert.True(s.circle.transform.parent.gameObject.activeSelf);
        s.Wait(4.5f);
        Assert.True(s.circle.transform.parent.gameObject.activeSelf);
        s.Wait(1);
        Assert.False(s.circle.transform.parent.gameObject.activeSelf);
        s.Wait(0.4f);
        Assert.Equal(0f, s.tryAgain.anchoredPosition.y, 3);
        Assert.True(Play.Served("LevelFail: 7"));
    }

    [Fact]
    public void TryAgainRebuildsTheLevelFromTheStart()
    {
        var s = Play.Start(control: 1);
        s.Tap(100, 1000);
        s.Until(() => Play.Panel("gameOverPanel").activeSelf);
        var rock = Play.Element(0, 0);
        // Try again restores the start state: lane MiddleLeft at x -1.125, y near 0, one fireball,
        // and a single level whose first element is active at y 8.
        Assert.True(s.Press("tryagain"));
        Assert.False(Play.Panel("gameOverPanel").activeSelf);
        Assert.True(GameManager.instance.isInGame);
        Assert.Equal(Lane.MiddleLeft, Play.Player.lane);
        Assert.Equal(-1.125f, s.At().x, 3);
        Assert.InRange(s.At().y, 0, 0.1f);
        Assert.Equal(1, Play.Player.fireballNumber);
        Assert.Single(LevelManager.instance.levels);
        Assert.Equal(8f, Play.Element(0, 0).transform.position.y, 3);
        Assert.True(Play.Element(0, 0).activeInHierarchy);
    }

    [Fact]
    public void WatchingTheAdGivesASecondChance()
    {
        var s = Play.Start(level: 7);
        s.Until(() => Play.Panel("gameOverPanel").activeSelf);
        // With a fill, the video is logged as finished, the panel and circle close, and the run
        // goes on at speed 3.4.
        Assert.True(s.Press("watchad"));
        Assert.True(Play.Logged("Rewarded Video closed, finished:True"));
        Assert.False(Play.Panel("gameOverPanel").activeSelf);
        Assert.False(s.circle.transform.parent.gameObject.activeSelf);
        Assert.True(GameManager.instance.isInGame);
        Assert.Equal(3.4f, Play.Player.speed);
    }

    [Fact]
    public void SettingsAreAppliedSavedAndRestoredAtTheNextStart()
    {
        var s = Play.Start();
        // Settings pauses the run and close resumes it; after pro, the speed is 4.
        Assert.True(s.Press("settings"));
        Assert.False(GameManager.instance.isInGame);
        Assert.True(s.Slide("music", 0.3f));
        Assert.True(s.Slide("effect", 0.6f));
        Assert.True(s.Press("pro"));
        Assert.Equal(4f, Play.Player.speed);
        Assert.True(s.Press("control"));
        Assert.True(s.Press("close"));
        Assert.True(GameManager.instance.isInGame);

        // This start keeps the data folder and skips seeding the prefs. Each setting must
        // therefore come back from storage before start is pressed.
        s = Play.Start(fresh: false, press: false);
        Assert.Equal(0.3f, Play.Field<AudioSource>(GameManager.instance, "_audioSource").volume);
        Assert.Equal(0.6f, s.sliders["effect"].slider.value);
        Assert.True(GameManager.instance.isPro);
        Assert.Equal(CharacterControllerScript.ControlType.Tap, Play.Player._controlType);
        Assert.Equal(4f, Play.Player.speed);
    }

    [Fact]
    public void TutorialStopsForSwipeAndFireThenCountsTheLevelUp()
    {
        // Saved level 1 runs the tutorial. Entry 0 halts the player until a swipe, and entry 2
        // appears near y 21 and waits for a tap.
        var s = Play.Start(level: 1);
        var steps = Play.Field<List<GameObject>>(Play.Player, "tutorialObjs");
        s.Until(() => steps[0].activeSelf);
        s.Wait(1);
        Assert.Equal(0f, Play.Player.speed);
        s.Drag(400, 800, 700, 800);
        Assert.False(steps[0].activeSelf);
        s.Until(() => steps[2].activeSelf);
        Assert.InRange(s.At().y, 21, 21.1f);
        s.Tap(540, 1000);
        s.Frames(1);
        Assert.False(steps[2].activeSelf);
        // After the tutorial the speed is 3.1, and reaching level 2 shows no level-up panel.
        s.Until(() => !GameManager.instance.isTutorial);
        Assert.Equal(3.1f, Play.Player.speed);
        s.Until(() => GameManager.instance.Level == 2);
        Assert.False(Play.Panel("levelUpPanel").activeSelf);
        // Each tutorial button, pressed while paused by hand, must hide its own prompt and resume
        // play.
        foreach (var (button, field) in new[] { ("tapright", "tapRight"), ("tapleft", "tapLeft"), ("pickupfireball", "pickUpFireball"), ("tutorialfire", "pressFire") })
        {
            GameManager.instance.isInGame = false;
            Assert.True(s.Press(button));
            Assert.False(Play.Field<GameObject>(Play.Player, field).activeSelf);
            Assert.True(GameManager.instance.isInGame);
        }
    }

    [Fact]
    public void AnalyticsRegistersPollsLoginsReportsLevelsAndLogsTheSession()
    {
        var s = Play.Start();
        // The new id is saved through SaveGame under the game name plus the player-id key. The
        // login body carries a=5 and that id, while registration carried the device id.
        s.Until(() => IE_DataServices.instance.i_PlayerID > 0);
        int id = IE_DataServices.instance.i_PlayerID;
        Assert.Equal(id, SaveGame.Load(IE_DataServices.s_PP_GameName + IE_DataServices.s_PP_PlayerID, -1));
        s.Until(() => Play.Served("/" + IE_DataServices.s_LoginKey + " a=5&b=" + id + "&"), 1);
        Assert.True(Play.Served("/" + IE_DataServices.s_RegisterKey + " a=5&b=" + SystemInfo.deviceUniqueIdentifier));
        // Only requests served after this count are searched, so another login must come within
        // 10.2 seconds.
        int logins = Play.Server.Served().Length;
        s.Wait(10.2f);
        Assert.Contains(Play.Server.Served()[logins..], l => l.Contains("/" + IE_DataServices.s_LoginKey + " "));
        // The argument false is reported as LevelSuccess, with e=1.
        IE_DataServices.instance.PVO_SendLevelResult(5, false);
        s.Until(() => Play.Served("b=" + id + "&c=") && Play.Served("d=LevelSuccess: 5&e=1"));
        // Quitting stores exactly one session record, holding this player's id.
        Host.Quit();
        var log = SaveGame.Load(IE_DataServices.s_PP_GameName + IE_DataServices.s_PP_LogData, new List<IE_DataServices.LogData>());
        Assert.Equal(id, Assert.Single(log).pID);
        // Started again without wiping data, the game keeps the id and logs in without
        // registering.
        s = Play.Start(fresh: false, press: false);
        Assert.Equal(id, IE_DataServices.instance.i_PlayerID);
        s.Until(() => Play.Served("/" + IE_DataServices.s_LoginKey + " a=5&b=" + id + "&"), 1);
        Assert.False(Play.Served("/" + IE_DataServices.s_RegisterKey + " "));
    }

    [Fact]
    public void NetworkProxyGetsAndPostsWithTheKey()
    {
        var s = Play.Start(press: false);
        var get = new NetworkProxy();
        // The proxy runs as a coroutine on GameManager. The check URL answers OK, and the POST
        // sends the form body to the level-data key under the standalone API path.
        GameManager.instance.StartCoroutine(get.GetResponseFromRequest(IE_DataServices.s_InternetCheck, ""));
        s.Until(() => get.isDone, 1);
        Assert.Equal("OK", get.GetJsonResponse());
        var post = new NetworkProxy();
        var form = new WWWForm();
        form.AddField("a", "posted");
        GameManager.instance.StartCoroutine(post.RequestWithPost(IE_DataServices.s_LevelDataKey, form, false));
        s.Until(() => post.isDone, 1);
        Assert.Equal("OK", post.GetJsonResponse());
        Assert.True(Play.Served("POST /standalone/api/" + IE_DataServices.s_LevelDataKey + " a=posted"));
    }

    [Fact]
    public void AdManagerShowsAndHidesBannersAndResumes()
    {
        var s = Play.Start(press: false);
        // The buttons set and clear Appodeal's banner flags. Losing focus logs nothing, while
        // regaining it logs that ads resumed.
        Assert.True(s.Press("banner"));
        Assert.True(Play.Logged("Banner opened"));
        Assert.True(Appodeal.isBannerShown);
        Assert.True(s.Press("hidebanner"));
        Assert.False(Appodeal.isBannerShown);
        Assert.True(s.Press("bannerview"));
        Assert.True(Appodeal.isBannerViewShown);
        Assert.True(s.Press("hidebannerview"));
        Assert.False(Appodeal.isBannerViewShown);
        Host.Focus(false);
        Assert.False(Play.Logged("Ads resumed"));
        Host.Focus(true);
        Assert.True(Play.Logged("Ads resumed"));
    }

    [Fact]
    public void SaveGameSavesLoadsAndClears()
    {
        Play.Start(press: false);
        // The four constructor numbers map in order to date, pID, count and duration.
        var data = new List<IE_DataServices.LogData> { new IE_DataServices.LogData(20261213, 4, 2, 30) };
        SaveGame.Save("log", data);
        Assert.True(SaveGame.Exists("log"));
        var loaded = Assert.Single(SaveGame.Load("log", new List<IE_DataServices.LogData>()));
        Assert.Equal((20261213, 4, 2, 30), (loaded.date, loaded.pID, loaded.count, loaded.duration));
        // A missing key gives the supplied default. Clear removes SaveGame data but leaves the
        // PlayerPrefs level.
        Assert.Equal(7, SaveGame.Load("missing", 7));
        SaveGame.Clear();
        Assert.False(SaveGame.Exists("log"));
        Assert.True(PlayerPrefs.HasKey("level"));
    }

    [Fact]
    public void FpsCounterShowsALabelEverySecond()
    {
        var s = Play.Start(press: false);
        // No label is shown in the first 50 frames; a label of the form FPS: n is shown by frame
        // 70.
        s.Frames(50);
        Assert.Null(GUI.shownLabel);
        s.Frames(20);
        Assert.Matches(new Regex(@"^FPS: \d+$"), GUI.shownLabel);
    }

    [Fact]
    public void LevelBehaviourCollectsItsChildrensElements()
    {
        var s = Play.Start(press: false);
        // The authoring level gathers its children's elements into the private _obstacles list,
        // with y positions 4, 9 and 15.
        var collected = Play.Field<List<LevelData.LevelElement>>(s.authoring, "_obstacles");
        Assert.Equal(new[] { 4, 9, 15 }, collected.ConvertAll(e => e.yPos));
    }
}
