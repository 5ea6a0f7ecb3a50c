// The game's scenes, built in code as their scene files would build them: objects, components and
// serialized fields. Objects are plain placeholders with no art. Rooms 1 to 6 share one layout:
// the player starts at the origin, the button stands at (1.2, 0, 4.5), and the door at z = 6 in the
// front wall, with its trigger reaching 1 m into the room. W walks toward the door (+z), D to the
// right (+x).
using QuateFen.StylizedWoodMonsters.AnimationGallery.Entities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static UnityEngine.Engine;

/// <summary>
/// Register only records builders. Each builder runs when its scene loads, so every load creates
/// fresh objects.
/// </summary>
public static class WhiteDoorScenes
{
    public const string Menu = "WhiteDoorMenu";

    /// <summary>
    /// The texts' font: the digits, so that the timer shows, and every letter of the messages.
    /// </summary>
    private static readonly TMP_FontAsset _font =
        new TMP_FontAsset("0123456789 .,!?()-EАБВГДЕЁЖЗИЙКЛМНОПРСТУФХЦЧШЩЪЫЬЭЮЯабвгдеёжзийклмнопрстуфхцчшщъыьэюя");

    /// <summary>
    /// Lists the menu and the six rooms in the build settings.
    /// </summary>
    public static void Register()
    {
        RegisterScene(Menu, BuildMenu);
        for (int room = 1; room <= 6; room++)
        {
            // A for loop shares one variable across iterations, so without this copy every lambda
            // would read its final value 7 and build room 7.
            int number = room;
            RegisterScene(RoomScene(number), () => BuildRoom(number));
        }
    }

    /// <summary>
    /// Room 1 has no suffix: 1 gives "WhiteDoorRoom" and 3 gives "WhiteDoorRoom3".
    /// </summary>
    private static string RoomScene(int room) => room == 1 ? "WhiteDoorRoom" : "WhiteDoorRoom" + room;

    private static void BuildMenu()
    {
        var menu = Create("Menu").AddComponent<MainMenuController>();
        Transform canvas = Create("Canvas").transform;
        var startButton = Create("StartButton", canvas).AddComponent<Button>();
        startButton.gameObject.AddComponent<MenuButtonHoverEffect>();
        // The scene's persistent listener.
        startButton.onClick.AddListener(menu.StartGame);
        Create("StartButtonGlow", canvas).AddComponent<CanvasGroup>();
        // Serialized fields are set by their private names through SetField, which throws
        // MissingFieldException if no field of that name exists on the type or its bases.
        SetField(menu, "_quitButton", Create("QuitButton", canvas).AddComponent<Button>());

        var music = Create("Music").AddComponent<WhiteDoorMusicManager>();
        SetField(music, "_audioSource", music.GetComponent<AudioSource>());
        SetField(music, "_musicClip", new AudioClip("WhiteDoorTheme"));
    }

    private static void BuildRoom(int room)
    {
        GameObject flowObject = Create("GameFlow");
        // The flow controller is the hub of the room: nearly every other component below is handed
        // this instance through a _flowController, _gameFlowController or _flow field.
        var flow = flowObject.AddComponent<GameFlowController>();
        SetField(flowObject.AddComponent<RoomMisleadingMessages>(), "_flowController", flow);

        GameObject camera = Create("Main Camera", null, new Vector3(0f, 8f, -4f));
        camera.tag = "MainCamera";
        // The camera sits 8 up and 4 behind the origin and looks along (0, -1, 1), which is 45
        // degrees down. That line meets the floor at z = 4, so the view centres between the start
        // and the door.
        camera.transform.rotation = Quaternion.LookRotation(new Vector3(0f, -1f, 1f), Vector3.up);
        camera.AddComponent<Camera>();

        // The floor's top is at y = 0, since it is 0.1 thick and centred at -0.05. It spans x from
        // -4 to 4 and z from -1 to 7.
        GameObject floor = Block("Floor", new Vector3(0f, -0.05f, 3f), new Vector3(8f, 0.1f, 8f));
        GameObject leftWall = Block("LeftWall", new Vector3(-4f, 1.5f, 3f), new Vector3(0.2f, 3f, 8f));
        GameObject rightWall = Block("RightWall", new Vector3(4f, 1.5f, 3f), new Vector3(0.2f, 3f, 8f));
        // The front wall is 0.2 thick around z = 6.1, so its inner face is at z = 6, where the
        // door stands.
        GameObject frontWall = Block("FrontWall", new Vector3(0f, 1.5f, 6.1f), new Vector3(8f, 3f, 0.2f));
        // This block fills the 1.4 by 2.2 doorway. It is passed to the flow controller as the
        // initial door wall.
        GameObject doorWall = Block("DoorWall", new Vector3(0f, 1.1f, 6f), new Vector3(1.4f, 2.2f, 0.3f));
        Light roomLight = Create("RoomLight", null, new Vector3(0f, 4f, 3f)).AddComponent<Light>();
        Light playerLight = Create("PlayerLight").AddComponent<Light>();

        GameObject door = Create("Door", null, new Vector3(0f, 0f, 6f));
        GameObject doorVisual = Block("DoorVisual", new Vector3(0f, 1.1f, 6f), new Vector3(1.4f, 2.2f, 0.1f), door.transform);
        Light doorLight = Create("DoorLight", door.transform, new Vector3(0f, 2f, 5.5f)).AddComponent<Light>();
        doorLight.intensity = 4f;
        // The trigger is centred at z = 5.6 and is 1.2 deep, so it spans z 5.0 to 6.2. It also
        // covers x -0.7 to 0.7 and y 0 to 2, reaching 1 m in front of the door plane.
        GameObject doorTrigger = Create("DoorTrigger", door.transform, new Vector3(0f, 1f, 5.6f), new Vector3(1.4f, 2f, 1.2f));
        doorTrigger.AddComponent<BoxCollider>().isTrigger = true;
        var exit = doorTrigger.AddComponent<DoorExitTrigger>();
        SetField(exit, "_gameFlowController", flow);
        // Only rooms 2 to 5 make the exit wait until the player is fully past the door visual's
        // plane. Rooms 1 and 6 keep the trigger's default behaviour.
        if (room >= 2 && room <= 5)
        {
            SetField(exit, "_waitUntilPlayerFullyOutside", true);
            SetField(exit, "_exitPlane", doorVisual.transform);
        }

        // The player is created at the origin because Create defaults position to zero.
        GameObject player = Create("Player");
        player.AddComponent<CharacterController>();
        player.AddComponent<PlayerMovement>();
        player.AddComponent<PlayerInteraction>();
        player.AddComponent<PlayerAnimationDriver>();
        Create("PlayerModel", player.transform).AddComponent<Animator>();

        Transform canvas = Create("Canvas").transform;
        GameObject button = Block("Button", new Vector3(1.2f, 0.15f, 4.5f), new Vector3(0.6f, 0.3f, 0.6f));
        button.AddComponent<BoxCollider>();
        button.GetComponent<MeshRenderer>().material.SetColor("_EmissionColor", Color.black);
        SetField(button.AddComponent<RoomButtonInteractable>(), "_gameFlowController", flow);
        var prompt = button.AddComponent<RoomButtonPrompt>();
        SetField(prompt, "_player", player.transform);
        // The prompt reads "E", the key that Commands maps to keyboard.eKey.
        SetField(prompt, "_promptRoot", Text("ButtonPrompt", canvas, "E").gameObject);

        TextMeshProUGUI timer = Text("TimerText", canvas, string.Empty);
        TextMeshProUGUI message = Text("MessageText", canvas, string.Empty);
        GameObject fade = Create("Fade", canvas);
        fade.AddComponent<Image>().color = Color.black;
        SetField(flow, "_roomNumber", room);
        // Room 6 has no next room, so it gets an empty scene name. Rooms 1 to 5 get the next
        // room's name, such as "WhiteDoorRoom2" for room 1.
        SetField(flow, "_nextRoomSceneName", room < 6 ? RoomScene(room + 1) : string.Empty);
        SetField(flow, "_player", player.transform);
        SetField(flow, "_playerLight", playerLight);
        SetField(flow, "_roomLight", roomLight);
        SetField(flow, "_initialDoorWall", doorWall);
        SetField(flow, "_doorRoot", door);
        SetField(flow, "_doorLight", doorLight);
        SetField(flow, "_timerText", timer);
        SetField(flow, "_messageText", message);
        SetField(flow, "_timerCanvasGroup", timer.gameObject.AddComponent<CanvasGroup>());
        SetField(flow, "_messageCanvasGroup", message.gameObject.AddComponent<CanvasGroup>());
        SetField(flow, "_fadeCanvasGroup", fade.AddComponent<CanvasGroup>());

        var pause = Create("PauseMenu").AddComponent<WhiteDoorPauseMenu>();
        SetField(pause, "_flowController", flow);
        Transform pausePanel = Panel(pause, "_pausePanel", "PausePanel", canvas);
        Transform settingsPanel = Panel(pause, "_settingsPanel", "SettingsPanel", canvas);
        Transform quitPanel = Panel(pause, "_quitConfirmationPanel", "QuitPanel", canvas);
        // Each tuple holds the pause menu's field name, the object's name and its parent panel.
        // Every entry gets its own new Button, assigned to that field.
        foreach ((string field, string name, Transform parent) in new[]
        {
            ("_pauseToggleButton", "PauseButton", canvas),
            ("_resumeButton", "ResumeButton", pausePanel),
            ("_settingsButton", "SettingsButton", pausePanel),
            ("_restartButton", "RestartButton", pausePanel),
            ("_quitButton", "QuitButton", pausePanel),
            ("_backButton", "BackButton", settingsPanel),
            ("_confirmQuitButton", "ConfirmQuitButton", quitPanel),
            ("_cancelQuitButton", "CancelQuitButton", quitPanel)
        })
        {
            SetField(pause, field, Create(name, parent).AddComponent<Button>());
        }

        SetField(pause, "_musicVolumeSlider", Create("MusicSlider", settingsPanel).AddComponent<Slider>());

        // Only room 5 has the silhouette and the exit presentation. The presentation is added to
        // the GameFlow object itself.
        if (room == 5)
        {
            GameObject silhouette = Block("Silhouette", new Vector3(-1.5f, 0.5f, 5.4f), Vector3.one);
            silhouette.AddComponent<SummonedMinion>();
            // The silhouette starts inactive. Engine.Refresh sends Awake only to active objects,
            // so its minion script does not wake until something activates it.
            silhouette.SetActive(false);
            var presentation = flowObject.AddComponent<RoomExitPresentation>();
            SetField(presentation, "_gameFlowController", flow);
            SetField(presentation, "_silhouette", silhouette);
        }

        // Rooms 1 to 5 end here with a fixed camera. Only room 6 goes on to the follow camera, the
        // stretch and the ending.
        if (room < 6)
        {
            camera.AddComponent<FixedRoomCamera>();
            return;
        }

        SetField(camera.AddComponent<Room6CameraFollow>(), "_target", player.transform);
        var stretch = Create("Room6Stretch").AddComponent<Room6SpaceStretch>();
        SetField(stretch, "_flow", flow);
        SetField(stretch, "_player", player.transform);
        // The stretch receives the front wall and the door root as front-wall segments, and the
        // floor and both side walls as stretch sections.
        SetField(stretch, "_frontWallSegments", new[] { frontWall.transform, door.transform });
        SetField(stretch, "_stretchSections", new[] { floor.transform, leftWall.transform, rightWall.transform });

        var ending = Create("Room6Ending").AddComponent<Room6EndingController>();
        GameObject blackout = Create("Blackout", canvas);
        blackout.AddComponent<Image>().color = Color.black;
        GameObject endingMessages = Create("EndingMessages", canvas);
        SetField(ending, "_flow", flow);
        SetField(ending, "_player", player.transform);
        SetField(ending, "_lightsToFade", new[] { roomLight, doorLight, playerLight });
        SetField(ending, "_blackoutImage", blackout.GetComponent<Image>());
        SetField(ending, "_messagesGroup", endingMessages.AddComponent<CanvasGroup>());
        SetField(ending, "_firstEndingText", Text("EndingText1", endingMessages.transform, string.Empty));
        SetField(ending, "_secondEndingText", Text("EndingText2", endingMessages.transform, string.Empty));
        // Only room 6 sets a timeout handler on the flow controller. Rooms 1 to 5 leave that field
        // unset.
        SetField(flow, "_timeoutHandler", ending);
    }

    /// <summary>
    /// The parent is set before the position. A null parent makes the object a root, and a missing
    /// scale becomes (1, 1, 1).
    /// </summary>
    private static GameObject Create(string name, Transform parent = null, Vector3 position = default, Vector3? scale = null)
    {
        var gameObject = new GameObject(name);
        gameObject.transform.parent = parent;
        gameObject.transform.position = position;
        gameObject.transform.localScale = scale ?? Vector3.one;
        return gameObject;
    }

    /// <summary>
    /// A block is a placeholder shape: an object with a MeshRenderer and no collider. Callers add a
    /// BoxCollider where one is needed, as for the button and the door trigger.
    /// </summary>
    private static GameObject Block(string name, Vector3 position, Vector3 scale, Transform parent = null)
    {
        GameObject block = Create(name, parent, position, scale);
        block.AddComponent<MeshRenderer>();
        return block;
    }

    /// <summary>
    /// All labels share the one static font, so every text can show the timer digits and the
    /// message letters.
    /// </summary>
    private static TextMeshProUGUI Text(string name, Transform parent, string text)
    {
        var label = Create(name, parent).AddComponent<TextMeshProUGUI>();
        label.font = _font;
        label.text = text;
        return label;
    }

    /// <summary>
    /// Creates the panel under the canvas, stores its GameObject in the named pause-menu field, and
    /// returns its transform so buttons can be placed inside it.
    /// </summary>
    private static Transform Panel(WhiteDoorPauseMenu pause, string field, string name, Transform canvas)
    {
        GameObject panel = Create(name, canvas);
        SetField(pause, field, panel);
        return panel.transform;
    }
}
