/*
 * Shows timed messages through GameFlowController during three named phases, picking a cue list by
 * room number and phase. Each cue fires once, when the controller's remaining time falls to or
 * below its threshold. _nextCueIndex tracks progress through the current list and restarts when
 * the phase name changes or no list applies. If one frame passes several thresholds, only the last
 * of them is shown, so each list must run in descending order of seconds.
 */
using System;
using UnityEngine;

[DisallowMultipleComponent]
public sealed class RoomMisleadingMessages : MonoBehaviour
{
    /// <summary>
    /// Pairs a remaining-time threshold with the text shown once the timer reaches it.
    /// </summary>
    private readonly struct Cue
    {
        public readonly float RemainingSeconds;
        public readonly string Message;

        public Cue(float remainingSeconds, string message)
        {
            RemainingSeconds = remainingSeconds;
            Message = message;
        }
    }

    [SerializeField]
    private GameFlowController _flowController;

    /// <summary>
    /// Holds the phase name whose list is being walked, or null when no list applies.
    /// </summary>
    private string _activePhase;
    /// <summary>
    /// Points to the first cue in the current list not yet shown.
    /// </summary>
    private int _nextCueIndex;

    private void Awake()
    {
        if (_flowController == null)
        {
            _flowController = GetComponent<GameFlowController>();
        }
    }

    private void Update()
    {
        if (_flowController == null)
        {
            return;
        }

        // The state's string form is what GetPhaseCues matches against its phase names.
        var phase = _flowController.State.ToString();
        var cues = GetCues(_flowController.RoomNumber, phase);

        // Resetting here means re-entering a listed phase later starts again from its first cue.
        if (cues == null)
        {
            _activePhase = null;
            _nextCueIndex = 0;
            return;
        }

        if (!string.Equals(_activePhase, phase, StringComparison.Ordinal))
        {
            _activePhase = phase;
            _nextCueIndex = 0;
        }

        // Covers both a list already fully shown and an empty list, such as room 5's waiting
        // phase. Tracking stays put and nothing is shown.
        if (_nextCueIndex >= cues.Length)
        {
            return;
        }

        var remainingSeconds = _flowController.RemainingSeconds;

        // Nothing happens until the timer reaches the next cue's threshold.
        if (remainingSeconds > cues[_nextCueIndex].RemainingSeconds)
        {
            return;
        }

        var messageIndex = _nextCueIndex;

        // Example with Room1DoorCountdown at index 1 (24s), where the timer jumps to 17. Since 17
        // ≤ 24, the loop checks the 18s cue, passes, then stops at 12s. The 18s message is shown,
        // the index becomes 3, and the 24s message is skipped.
        while (messageIndex + 1 < cues.Length &&
            remainingSeconds <= cues[messageIndex + 1].RemainingSeconds)
        {
            messageIndex++;
        }

        _nextCueIndex = messageIndex + 1;
        _flowController.ShowMessage(cues[messageIndex].Message);
    }

    private static Cue[] GetCues(int roomNumber, string phase)
    {
        // Rooms outside 1–6 get null, which resets tracking.
        switch (roomNumber)
        {
            case 1:
                return GetPhaseCues(
                    phase,
                    Room1Waiting,
                    Room1ButtonTimeout,
                    Room1DoorCountdown);
            case 2:
                return GetPhaseCues(
                    phase,
                    Room2Waiting,
                    Room2ButtonTimeout,
                    Room2DoorCountdown);
            case 3:
                return GetPhaseCues(
                    phase,
                    Room3Waiting,
                    Room3ButtonTimeout,
                    Room3DoorCountdown);
            case 4:
                return GetPhaseCues(
                    phase,
                    Room4Waiting,
                    Room4ButtonTimeout,
                    Room4DoorCountdown);
            case 5:
                return GetPhaseCues(
                    phase,
                    Room5Waiting,
                    Room5ButtonTimeout,
                    Room5DoorCountdown);
            case 6:
                return GetPhaseCues(
                    phase,
                    Room6Waiting,
                    Room6ButtonTimeout,
                    Room6DoorCountdown);
        }

        return null;
    }

    private static Cue[] GetPhaseCues(
        string phase,
        Cue[] waiting,
        Cue[] buttonTimeout,
        Cue[] doorCountdown)
    {
        // Any other phase name gets null.
        switch (phase)
        {
            case "WaitingForButton":
                return waiting;
            case "ButtonTimeoutCountdown":
                return buttonTimeout;
            case "DoorCountdown":
                return doorCountdown;
        }

        return null;
    }

    /// <summary>
    /// Each list's thresholds descend, which is the order Update walks them in.
    /// </summary>
    private static readonly Cue[] Room1Waiting =
    {
        new Cue(27f, "Нажми на кнопку. Так откроется выход."),
        new Cue(18f, "Не трогай кнопку. Она уже нажата."),
        new Cue(9f, "Дверь откроется, если ты останешься на месте."),
        new Cue(2f, "Не выходи в дверь.")
    };

    private static readonly Cue[] Room1ButtonTimeout =
    {
        new Cue(25f, "Ты забыл нажать кнопку. Или уже нажал?"),
        new Cue(13f, "Не смотри на таймер."),
        new Cue(3f, "Пока. Я больше не буду ждать.")
    };

    private static readonly Cue[] Room1DoorCountdown =
    {
        new Cue(30f, "Не иди туда."),
        new Cue(24f, "Стой. За дверью что-то не так."),
        new Cue(18f, "Тебе не нужно туда идти. Останься здесь."),
        new Cue(12f, "Не проходи. Просто развернись."),
        new Cue(6f, "Пожалуйста, не выходи."),
        new Cue(2f, "Я же просил тебя не идти...")
    };

    private static readonly Cue[] Room2Waiting =
    {
        new Cue(27f, "Кнопка находится рядом с дверью."),
        new Cue(18f, "Нет. Сначала отойди от неё."),
        new Cue(9f, "Не нажимай кнопку второй раз."),
        new Cue(2f, "Она не включена. Наверное.")
    };

    private static readonly Cue[] Room2ButtonTimeout =
    {
        new Cue(25f, "Ты пропустил важный шаг."),
        new Cue(13f, "Попробуй ничего не делать."),
        new Cue(3f, "Теперь уже поздно передумывать.")
    };

    private static readonly Cue[] Room2DoorCountdown =
    {
        new Cue(26f, "Не заходи в открытый проём."),
        new Cue(13f, "Ты уже проходил эту комнату."),
        new Cue(2f, "Подожди. Не выходи.")
    };

    private static readonly Cue[] Room3Waiting =
    {
        new Cue(27f, "Выход справа. Запомни."),
        new Cue(18f, "Слева ничего нет. Не проверяй."),
        new Cue(9f, "Не ищи дверь у левой стены."),
        new Cue(2f, "Ты всё ещё смотришь налево?")
    };

    private static readonly Cue[] Room3ButtonTimeout =
    {
        new Cue(25f, "Левая сторона комнаты тебе ничем не поможет."),
        new Cue(13f, "Не проверяй левую стену."),
        new Cue(3f, "Ты опять смотришь туда?")
    };

    private static readonly Cue[] Room3DoorCountdown =
    {
        new Cue(26f, "Не иди к левой двери."),
        new Cue(13f, "Слева нет выхода. Ты перепутал."),
        new Cue(2f, "Не делай ни шага влево.")
    };

    private static readonly Cue[] Room4Waiting =
    {
        new Cue(27f, "Пол здесь безопасен."),
        new Cue(18f, "Не смотри вниз."),
        new Cue(9f, "Выход наверху. Не ищи его."),
        new Cue(2f, "Ты точно стоишь на полу?")
    };

    private static readonly Cue[] Room4ButtonTimeout =
    {
        new Cue(25f, "Не наступай на середину комнаты."),
        new Cue(13f, "Ты уже слышал этот звук."),
        new Cue(3f, "Слишком поздно смотреть под ноги.")
    };

    private static readonly Cue[] Room4DoorCountdown =
    {
        new Cue(26f, "Открой дверь и иди."),
        new Cue(13f, "Не ступай туда, где стало тихо."),
        new Cue(2f, "Пока. Смотри под ноги.")
    };

    /// <summary>
    /// Empty lists, unlike null, keep the phase tracked but show nothing during these two room 5
    /// phases.
    /// </summary>
    private static readonly Cue[] Room5Waiting = { };
    private static readonly Cue[] Room5ButtonTimeout = { };
    /// <summary>
    /// The 19s and 18s cues are one second apart, so if one update passes both, only the 18s
    /// message appears.
    /// </summary>
    private static readonly Cue[] Room5DoorCountdown =
    {
        new Cue(30f, "Кто это?"),
        new Cue(19f, "Не приближайся к нему."),
        new Cue(18f, "Он опасен?"),
        new Cue(14f, "Почему он до сих пор стоит неподвижно?"),
        new Cue(13f, "Кажется, он смотрит прямо на тебя."),
        new Cue(7f, "Не подходи ближе."),
        new Cue(3f, "Пока...")
    };

    private static readonly Cue[] Room6Waiting =
    {
        new Cue(27f, "Это последняя комната."),
        new Cue(18f, "Дальше уже никого нет."),
        new Cue(9f, "Не нажимай кнопку, если хочешь уйти."),
        new Cue(2f, "Ты же хотел выйти?")
    };

    private static readonly Cue[] Room6ButtonTimeout =
    {
        new Cue(25f, "Ты действительно дошёл до конца."),
        new Cue(13f, "Не верь последнему отсчёту."),
        new Cue(3f, "Я не обещал, что будет выход.")
    };

    private static readonly Cue[] Room6DoorCountdown =
    {
        new Cue(26f, "Всё закончится за дверью."),
        new Cue(13f, "Не выходи. Здесь безопаснее."),
        new Cue(2f, "Пока.")
    };
}
