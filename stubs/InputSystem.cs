// Stand-in for the Input System package (UnityEngine.InputSystem): the keyboard keys that the game
// reads, which the program or a test holds and releases between frames.
namespace UnityEngine.InputSystem
{
    public sealed class Keyboard
    {
        public static Keyboard current { get; internal set; } = new Keyboard();

        public KeyControl wKey { get; } = new KeyControl();
        public KeyControl aKey { get; } = new KeyControl();
        public KeyControl sKey { get; } = new KeyControl();
        public KeyControl dKey { get; } = new KeyControl();
        public KeyControl eKey { get; } = new KeyControl();
        public KeyControl escapeKey { get; } = new KeyControl();
    }

    public sealed class KeyControl
    {
        private int _pressedFrame = -1;

        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame => isPressed && _pressedFrame == Time.frameCount;

        /// <summary>
        /// The stand-in's own call: a key held from the next frame on, or released.
        /// </summary>
        public void SetPressed(bool pressed)
        {
            if (pressed && !isPressed)
            {
                _pressedFrame = Time.frameCount + 1;
            }

            isPressed = pressed;
        }
    }
}
