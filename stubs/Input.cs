// Stand-in for Unity's Input System (UnityEngine.InputSystem): the keys that the plugin reads. The host
// presses one with Press; it is released after the next frame.
namespace UnityEngine.InputSystem.Controls
{
    public sealed class KeyControl
    {
        public bool wasPressedThisFrame { get; private set; }
        // Stand-in only: the host presses the key for the next frame.
        public void Press() => wasPressedThisFrame = true;
        internal void Release() => wasPressedThisFrame = false;
    }
}

namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;

    public sealed class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();
        public KeyControl rKey { get; } = new KeyControl();
        public KeyControl pageUpKey { get; } = new KeyControl();
        public KeyControl pageDownKey { get; } = new KeyControl();
        public KeyControl equalsKey { get; } = new KeyControl();
        public KeyControl numpadPlusKey { get; } = new KeyControl();
        public KeyControl minusKey { get; } = new KeyControl();
        public KeyControl numpadMinusKey { get; } = new KeyControl();

        internal void Release()
        {
            foreach (var key in new[] { rKey, pageUpKey, pageDownKey, equalsKey, numpadPlusKey, minusKey, numpadMinusKey }) key.Release();
        }
    }
}
