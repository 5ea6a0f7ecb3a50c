/*
 * Checks the rules behind the jobs: warnings raised once each as thresholds pass, hints skipped
 * when several thresholds pass in one frame, scene names missing from the registered list, a room
 * with no next room, exits refused outside the door, and how pause and esc behave. Private fields
 * are overwritten with Engine.SetField to reach the error paths, and Logged captures the console
 * to check the errors and warnings written.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// The rules, branches and error paths that the jobs rest on.
/// </summary>
public sealed class RuleTests : GameTest
{
    [Fact]
    public void ButtonCountdownRaisesEachWarningOnceAsItsThresholdIsCrossed()
    {
        Play("click StartButton", "wait 0.1");
        var warnings = new List<RoomFlowWarning>();
        // The handler is added after the room has loaded, so only warnings raised from here on are
        // recorded.
        Flow.WarningRaised += warnings.Add;

        Play("wait 50.5");
        Assert.Equal(new[] { RoomFlowWarning.FortySecondsRemaining }, warnings);
        Assert.Equal("Нажми на неё..", Text("MessageText"));

        // By 90.5 s the twenty- and five-second warnings have followed, in order, each once.
        Play("wait 40");
        Assert.Equal(
            new[] { RoomFlowWarning.FortySecondsRemaining, RoomFlowWarning.TwentySecondsRemaining, RoomFlowWarning.FiveSecondsRemaining },
            warnings);
    }

    [Fact]
    public void HintThresholdsCrossedAtOnceShowOnlyTheLatest()
    {
        Play("click StartButton", "wait 0.1");
        // At 900 times speed one step passes several hint thresholds at once, and only the last
        // one's text is shown.
        Time.timeScale = 900f;
        Engine.Step();

        Assert.Equal("Не трогай кнопку. Она уже нажата.", Text("MessageText"));
    }

    [Fact]
    public void MenuLogsAFirstRoomMissingFromTheSceneListAndStays()
    {
        // A name that is not a registered scene makes the start click log an error and keep the
        // menu.
        Engine.SetField(Object.FindFirstObjectByType<MainMenuController>(), "_firstRoomSceneName", "WhiteDoorAttic");

        string log = Logged(() => Play("click StartButton", "wait 0.1"));
        Assert.Contains("Error: WHITE DOOR: first room scene 'WhiteDoorAttic'", log);
        Assert.Equal(WhiteDoorScenes.Menu, Scene);
    }

    [Fact]
    public void FlowLogsANextRoomMissingFromTheSceneListAndStaysPlayable()
    {
        Play("click StartButton", "wait 0.1");
        Engine.SetField(Flow, "_nextRoomSceneName", "WhiteDoorAttic");
        // With an unregistered next room, walking through the door logs an error and leaves the
        // room playable in DoorCountdown.
        PressButton();

        string log = Logged(() => Play("hold w 0.5", "wait 1"));
        Assert.Contains("Error: WHITE DOOR: scene 'WhiteDoorAttic' is not present in Build Settings.", log);
        Assert.Equal("WhiteDoorRoom", Scene);
        Assert.Equal(RoomFlowState.DoorCountdown, Flow.State);
    }

    [Fact]
    public void RoomWithoutNextRoomShowsItsMessageAndCompletes()
    {
        Play("click StartButton", "wait 0.1");
        // An empty next-room name is not an error: the room writes a warning, shows a message and
        // ends Completed with no load.
        Engine.SetField(Flow, "_nextRoomSceneName", string.Empty);
        PressButton();

        string log = Logged(() => Play("hold w 0.5", "wait 2"));
        Assert.Contains("Warning: WHITE DOOR: room 2 has not been added yet.", log);
        Assert.Equal("Следующая комната ещё не подключена.", Text("MessageText"));
        Assert.Equal(RoomFlowState.Completed, Flow.State);
        Assert.Equal("WhiteDoorRoom", Scene);
    }

    [Fact]
    public void RoomSixDoorCompletesWithoutALoad()
    {
        Enter("WhiteDoorRoom6");
        // Room six reaches its button after 1.6 s forward, and its door completes the room without
        // loading a scene.
        Play("hold w 1.6", "press e", "wait 1");

        Assert.Equal(RoomFlowState.Completed, Flow.State);
        Assert.Equal("WhiteDoorRoom6", Scene);
    }

    [Fact]
    public void FullExitRefusesAPlayerOutsideTheDoorWidth()
    {
        Enter("WhiteDoorRoom2");
        PressButton();
        // 0.2 s to the right (0.6 units) moves the player off the door's width, so going past z 7
        // does not leave the room.
        Play("hold d 0.2", "hold w 1.2", "wait 1");

        Assert.True(GameObject.Find("Player").transform.position.z > 7f);
        Assert.Equal("WhiteDoorRoom2", Scene);
        Assert.Equal(RoomFlowState.DoorCountdown, Flow.State);
    }

    [Fact]
    public void PauseIsRefusedWhileTheRoomIsChanging()
    {
        Play("click StartButton", "wait 0.1");
        PressButton();
        // Esc during the room change is refused: time keeps running and no pause panel opens.
        Play("hold w 0.5", "press esc");

        Assert.Equal(RoomFlowState.Transitioning, Flow.State);
        Assert.Equal(1f, Time.timeScale);
        Assert.Null(GameObject.Find("PausePanel"));
    }

    [Fact]
    public void EscStepsBackOnePanelAtATime()
    {
        // Esc from the quit panel only closes it, and the game stays paused until the second esc.
        Play("click StartButton", "wait 0.1", "click PauseButton", "click QuitButton", "press esc");
        Assert.Null(GameObject.Find("QuitPanel"));
        Assert.NotNull(GameObject.Find("PausePanel"));
        Assert.Equal(0f, Time.timeScale);

        Play("press esc");
        Assert.Null(GameObject.Find("PausePanel"));
        Assert.Equal(1f, Time.timeScale);
    }
}
