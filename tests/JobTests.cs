/*
 * Plays each job of the game end to end through GameTest's command strings (click, hover, hold,
 * press, wait, slide) and checks scene names, flow state, UI text, lights and transforms found by
 * object name. Every test starts at the menu with the preferences file deleted, so defaults such
 * as the music volume hold unless the test saves new ones. Most tests click StartButton and wait
 * 0.1 s to reach the first room, and the rest open a later room with Enter. The times in the
 * asserts are sums of the waits and holds before them, so changing a duration in the game shifts
 * them.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>
/// One test for each job in shared/jobs.md, played from the menu as a player plays it.
/// </summary>
public sealed class JobTests : GameTest
{
    [Fact]
    public void MainMenuStartsRoomOneAndQuits()
    {
        Play("click StartButton", "wait 0.1");
        Assert.Equal("WhiteDoorRoom", Scene);

        // StartRun rebuilds the menu from nothing, so the quit is checked on fresh objects, not on
        // the menu the first click left.
        StartRun();
        Play("click QuitButton");
        Assert.True(Engine.HasQuit);
    }

    [Fact]
    public void MenuButtonGrowsShrinksAndSettlesEvenWhenTimeStands()
    {
        // With scaled time stopped, the hover and press looks must still reach their targets, so
        // their animation cannot depend on Time.timeScale.
        Time.timeScale = 0f;
        Transform start = GameObject.Find("StartButton").transform;
        var glow = Find<CanvasGroup>("StartButtonGlow");

        Play("hover StartButton", "wait 0.2");
        Assert.Equal(1.025f, start.localScale.x, 3);
        Assert.Equal(0.75f, glow.alpha, 3);

        // Press sends only pointer down, with no release, so the button keeps its pressed look and
        // no click fires.
        EventSystem.Press(start.gameObject);
        Play("wait 0.2");
        Assert.Equal(0.985f, start.localScale.x, 3);
        Assert.Equal(0.38f, glow.alpha, 3);

        // Hovering QuitButton first sends pointer exit to StartButton, which returns it to scale 1
        // and glow 0.
        Play("hover QuitButton", "wait 0.2");
        Assert.Equal(1f, start.localScale.x, 3);
        Assert.Equal(0f, glow.alpha, 3);
    }

    [Fact]
    public void MusicPlaysAtTheSavedVolumeAcrossScenesAndRuns()
    {
        WhiteDoorMusicManager music = WhiteDoorMusicManager.Instance;
        var source = music.GetComponent<AudioSource>();
        // 0.78 is the volume with no saved preference, because the constructor deleted the
        // preferences file.
        Assert.True(source.isPlaying && source.loop);
        Assert.Equal(0.78f, source.volume);

        Play("click StartButton", "wait 0.1", "click PauseButton", "click SettingsButton", "slide MusicSlider 0.3");
        // The same manager survives the scene load, so the slider's 0.3 reaches the source that
        // was already playing.
        Assert.Same(music, WhiteDoorMusicManager.Instance);
        Assert.Equal(0.3f, source.volume);

        StartRun();
        // Only the saved preference can carry 0.3 into the new run, since StartRun clears
        // everything else.
        Assert.Equal(0.3f, WhiteDoorMusicManager.Instance.Volume);
    }

    [Fact]
    public void WalkingFollowsTheScreenAtThreeUnitsASecond()
    {
        Play("click StartButton", "wait 0.1", "hold d 1");
        Transform player = GameObject.Find("Player").transform;
        // One second at 3 units a second gives x = 3, and the player turns to face +x.
        Assert.Equal(3f, player.position.x, 1);
        Assert.Equal(1f, Vector3.Dot(player.forward, Vector3.right), 2);

        Play("hold w+a 1");
        // One second of w+a covers 3 units, not about 4.24 (3 in each axis), so diagonal input is
        // not faster than straight input.
        Assert.Equal(3f, (player.position - new Vector3(3f, 0f, 0f)).magnitude, 1);
        Assert.Equal(0f, player.position.y);
        Assert.True(player.GetComponent<CharacterController>().isGrounded);
    }

    [Fact]
    public void AnimatorMoveSpeedFollowsWalking()
    {
        Play("click StartButton", "wait 0.1", "hold s 1");
        var animator = Find<Animator>("PlayerModel");
        // The animator's MoveSpeed shows 3 while walking and falls back to 0 a second after the
        // keys are released.
        Assert.Equal(3f, animator.GetFloat("MoveSpeed"), 1);

        Play("wait 1");
        Assert.Equal(0f, animator.GetFloat("MoveSpeed"), 1);
    }

    [Fact]
    public void RoomCameraKeepsItsPoseAndLens()
    {
        Play("click StartButton", "wait 0.1");
        Camera camera = Camera.main;
        Vector3 position = camera.transform.position;

        // The pose and lens are disturbed on purpose; after half a second of walking both must be
        // back to what the room set.
        camera.transform.position = Vector3.one;
        camera.fieldOfView = 20f;
        Play("hold d 0.5");
        Assert.Equal(position, camera.transform.position);
        Assert.Equal(60f, camera.fieldOfView);
    }

    [Fact]
    public void ButtonPromptsNearbyAndOpensTheDoorOnce()
    {
        // Pressing e from the spawn point is out of range: the state stays WaitingForButton and no
        // prompt is shown.
        Play("click StartButton", "wait 0.1", "press e");
        Assert.Equal(RoomFlowState.WaitingForButton, Flow.State);
        Assert.Null(GameObject.Find("ButtonPrompt"));

        // 1.2 s forward at 3 units a second covers 3.6 units, enough to bring the prompt up and
        // make the button glow.
        Play("hold w 1.2", "wait 0.3");
        Assert.NotNull(GameObject.Find("ButtonPrompt"));
        var emission = GameObject.Find("Button").GetComponent<Renderer>().material;
        Assert.True(emission.GetColor("_EmissionColor").r > 0.25f);

        Play("press e", "wait 0.3");
        Assert.Equal(RoomFlowState.DoorCountdown, Flow.State);
        Assert.Equal(1.5f, emission.GetColor("_EmissionColor").r, 2);
        Assert.Null(GameObject.Find("ButtonPrompt"));

        // A second press a second later must not restart the countdown, so less than 59 s remain.
        Play("wait 1", "press e");
        Assert.True(Flow.RemainingSeconds < 59f);
    }

    [Fact]
    public void RunningOutOfTimeKillsAndRestartsRoomOne()
    {
        Play("click StartButton", "wait 30.1");
        // Without a press the countdown still runs: it reads 60 after 30.1 s, and 60 s more end in
        // death.
        Assert.Equal("60", Text("TimerText"));

        Play("wait 60");
        Assert.Equal(RoomFlowState.Dead, Flow.State);
        Assert.False(GameObject.Find("Player").GetComponent<PlayerMovement>().enabled);
        // The death message waits 1.5 s, and a further second reloads the first room back to
        // WaitingForButton.
        Play("wait 1.5");
        Assert.Equal("Ты не успел...", Text("MessageText"));

        Play("wait 1");
        Assert.Equal("WhiteDoorRoom", Scene);
        Assert.Equal(RoomFlowState.WaitingForButton, Flow.State);
    }

    [Fact]
    public void OpenDoorLightsTheRoomAndItsLastSecondsStrobe()
    {
        Play("click StartButton", "wait 0.1");
        PressButton();
        Assert.True(Find<Light>("RoomLight").enabled);
        Assert.Null(GameObject.Find("DoorWall"));
        Assert.True(Find<Light>("DoorLight").enabled);
        Assert.Equal("60", Text("TimerText"));

        // After 56 s about 4 s remain, so the timer is red and enlarged and the room light strobes
        // away from 0.35; 4.1 s more pass the end, 60.1 s in all.
        Play("wait 56");
        var timer = Find<TMPro.TextMeshProUGUI>("TimerText");
        Assert.Equal(Color.red, timer.color);
        Assert.True(timer.transform.localScale.x >= 1.12f);
        Assert.NotEqual(0.35f, Find<Light>("RoomLight").intensity);

        Play("wait 4.1");
        Assert.Equal(RoomFlowState.Dead, Flow.State);
    }

    [Fact]
    public void DoorsLeadFromRoomToRoom()
    {
        Play("click StartButton", "wait 0.1");
        PressButton();
        // Half a second forward from the button and 0.7 s of waiting carry the player through the
        // open door and load the next room.
        Play("hold w 0.5", "wait 0.7");
        Assert.Equal("WhiteDoorRoom2", Scene);

        PressButton();
        // In the second room 0.8 s forward is not enough to leave; only a further 0.5 s gets
        // through.
        Play("hold w 0.8");
        Assert.Equal(RoomFlowState.DoorCountdown, Flow.State);
        Play("hold w 0.5", "wait 0.7");
        Assert.Equal("WhiteDoorRoom3", Scene);
    }

    [Fact]
    public void EachRoomTypesItsOwnHints()
    {
        Play("click StartButton", "wait 3.1");
        var message = Find<TMPro.TextMeshProUGUI>("MessageText");
        Assert.Equal("Нажми на кнопку. Так откроется выход.", message.text);
        // After 3.1 s the whole hint is set but only part of it is visible, so it is being typed
        // out.
        Assert.InRange(message.maxVisibleCharacters, 1, message.text.Length - 1);

        Enter("WhiteDoorRoom3");
        Play("wait 4.5");
        Assert.Equal("Выход справа. Запомни.", Text("MessageText"));
    }

    [Fact]
    public void RoomFiveSilhouetteGrowsInAndLeavesWithTenSecondsLeft()
    {
        Enter("WhiteDoorRoom5");
        PressButton();
        // 0.05 s after the press the silhouette is still growing; by 0.25 s it has reached full
        // size.
        Play("wait 0.05");
        Transform silhouette = GameObject.Find("Silhouette").transform;
        Assert.True(silhouette.localScale.x < 1f);

        Play("wait 0.2");
        Assert.Equal(Vector3.one, silhouette.localScale);

        // 50.25 s after the press about 9.75 s remain, past the ten-second mark at which the
        // silhouette goes.
        Play("wait 50");
        Assert.Null(GameObject.Find("Silhouette"));
    }

    [Fact]
    public void PauseMenuStopsTimeAndOffersSettingsRestartAndQuit()
    {
        Play("click StartButton", "wait 0.1");
        // The cursor is hidden first so that pausing has something to show.
        Cursor.visible = false;
        Play("press esc");
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Cursor.visible);
        Assert.NotNull(GameObject.Find("PausePanel"));

        Play("click SettingsButton");
        Assert.NotNull(GameObject.Find("MusicSlider"));
        // The first esc closes the settings back to the pause panel, and the second resumes play.
        Play("press esc", "press esc");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Cursor.visible);

        GameFlowController flow = Flow;
        // Restart builds a new flow controller and sets time back to 1 although the pause had
        // stopped it.
        Play("click PauseButton", "click RestartButton", "wait 0.1");
        Assert.NotSame(flow, Flow);
        Assert.Equal(1f, Time.timeScale);

        // Cancelling the quit keeps the pause panel open and does not quit.
        Play("click PauseButton", "click QuitButton", "click CancelQuitButton");
        Assert.NotNull(GameObject.Find("PausePanel"));
        Play("click QuitButton", "click ConfirmQuitButton");
        Assert.True(Engine.HasQuit);
    }

    [Fact]
    public void RoomSixCameraFollowsThePlayer()
    {
        Enter("WhiteDoorRoom6");
        Transform camera = Camera.main.transform;
        Transform player = GameObject.Find("Player").transform;
        Vector3 offset = camera.position - player.position;

        Play("hold d+s 1");
        // The offset between camera and player stays exact while walking diagonally.
        Assert.Equal(offset, camera.position - player.position);
    }

    [Fact]
    public void RoomSixStretchesAwayFromEachStepTowardTheDoor()
    {
        Enter("WhiteDoorRoom6");
        PressButton();
        // After a second's walk toward the open door the far wall, door and floor sit farther
        // away: wall at 9.1, door at 9, floor scaled to 11 with its centre at 4.5.
        Play("hold w 1");

        Assert.Equal(9.1f, GameObject.Find("FrontWall").transform.position.z, 1);
        Assert.Equal(9f, GameObject.Find("Door").transform.position.z, 1);
        Transform floor = GameObject.Find("Floor").transform;
        Assert.Equal(11f, floor.localScale.z, 1);
        Assert.Equal(4.5f, floor.position.z, 1);
    }

    [Fact]
    public void RoomSixEndsInTheDarkAndReturnsToTheMenu()
    {
        // The music manager is kept so that the return to the menu can be checked for the same
        // instance.
        WhiteDoorMusicManager music = WhiteDoorMusicManager.Instance;
        Enter("WhiteDoorRoom6");
        PressButton();
        // The ending runs on the waits summed from the press: second hint at 50.1 s, third at 55.1
        // s, movement off by 60.3 s, light off and first ending line by 62.7 s, second line by
        // 64.3 s, menu by 66.8 s.
        Play("wait 50.1");
        Assert.Equal("Выходи быстрее!", Text("MessageText"));
        Play("wait 5");
        Assert.Equal("Тебе стоит уйти", Text("MessageText"));

        Play("wait 5.2");
        Assert.False(GameObject.Find("Player").GetComponent<PlayerMovement>().enabled);
        Play("wait 2.4");
        Assert.False(Find<Light>("RoomLight").enabled);
        Assert.Equal("Вот и всё...", Text("EndingText1"));
        Play("wait 1.6");
        Assert.Equal("Свет погаснул...", Text("EndingText2"));

        Play("wait 2.5");
        Assert.Equal(WhiteDoorScenes.Menu, Scene);
        Assert.Same(music, WhiteDoorMusicManager.Instance);
    }
}
