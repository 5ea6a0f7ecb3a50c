// The start's typed commands, one a line, '#' starting a comment: each drives the stand-in as a
// player would, with keys, the pointer and frames.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public static class Commands
{
    public static void Run(string line)
    {
        // Everything from the first '#' on is dropped and runs of spaces collapse, so "hold w+d
        // 1.5  # walk" gives the words hold, w+d and 1.5. A blank or comment-only line gives no
        // words and does nothing.
        string[] words = line.Split('#')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }

        string name = words.Length > 1 ? words[1] : null;
        // The second word is looked up as an object name for every command, but only hover, click
        // and slide need a target, so only those three stop here when nothing is found.
        GameObject target = name == null ? null : GameObject.Find(name);
        if (target == null && (words[0] == "hover" || words[0] == "click" || words[0] == "slide"))
        {
            Console.WriteLine("error: '" + name + "' is not on screen");
            return;
        }

        switch (words[0])
        {
            // A case whose when-clause fails falls through to the error line at the end. For
            // example, "wait -1" fails because Number rejects negatives.
            case "wait" when words.Length == 2 && Number(words[1], out float seconds):
                Engine.Run(seconds);
                return;
            // The keys stay down for every frame that Engine.Run steps, then are released. "hold
            // w+d 0.5" keeps two keys pressed for 0.5 / (1/60) = 30 frames.
            case "hold" when words.Length == 3 && Keys(words[1]) is KeyControl[] keys && Number(words[2], out float held):
                Array.ForEach(keys, key => key.SetPressed(true));
                Engine.Run(held);
                Array.ForEach(keys, key => key.SetPressed(false));
                return;
            // Only a single key is allowed, and it is held for exactly one frame.
            case "press" when words.Length == 2 && Keys(words[1]) is KeyControl[] pressed && pressed.Length == 1:
                pressed[0].SetPressed(true);
                Engine.Step();
                pressed[0].SetPressed(false);
                return;
            case "hover" when words.Length == 2:
                EventSystem.Hover(target);
                return;
            case "click" when words.Length == 2:
                EventSystem.Press(target);
                // Press and release go to the same target with no frame stepped between them.
                EventSystem.Release(target);
                return;
            // The target must carry a Slider, and the value must pass Number, so it cannot be
            // negative.
            case "slide" when words.Length == 3 && target.GetComponent<Slider>() is Slider slider && Number(words[2], out float value):
                slider.value = value;
                return;
            case "show" when words.Length == 1:
                Console.Write(Engine.Describe());
                return;
        }

        Console.WriteLine("error: cannot run '" + line.Trim() + "'");
    }

    /// <summary>
    /// Numbers use the invariant culture, so "1.5" parses and "1,5" does not. Negative values count
    /// as failures.
    /// </summary>
    private static bool Number(string word, out float value) =>
        float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value) && value >= 0f;

    /// <summary>
    /// Keys joined by '+', among w a s d e esc; null when one is unknown.
    /// </summary>
    private static KeyControl[] Keys(string names)
    {
        Keyboard keyboard = Keyboard.current;
        KeyControl[] keys = names.Split('+').Select(name => name switch
        {
            "w" => keyboard.wKey,
            "a" => keyboard.aKey,
            "s" => keyboard.sKey,
            "d" => keyboard.dKey,
            "e" => keyboard.eKey,
            "esc" => keyboard.escapeKey,
            _ => null
        }).ToArray();
        // One unknown name rejects the whole chord, so "w+q" gives null even though w is known.
        return keys.Contains(null) ? null : keys;
    }
}
