// Stand-in for Unity's UnityEngine (the game engine): plain replacement so the mod can run outside the game.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Members here are numbered in sequence from None = 0, unlike Unity, which gives each key its
    /// own fixed value (for example Backspace = 8 and A = 97), so casting between KeyCode and int
    /// gives different results.
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        Backspace,
        Tab,
        Return,
        Escape,
        Space,
        Delete,
        Insert,
        Home,
        End,
        PageUp,
        PageDown,
        UpArrow,
        DownArrow,
        RightArrow,
        LeftArrow,
        Alpha0,
        Alpha1,
        Alpha2,
        Alpha3,
        Alpha4,
        Alpha5,
        Alpha6,
        Alpha7,
        Alpha8,
        Alpha9,
        A,
        B,
        C,
        D,
        E,
        F,
        G,
        H,
        I,
        J,
        K,
        L,
        M,
        N,
        O,
        P,
        Q,
        R,
        S,
        T,
        U,
        V,
        W,
        X,
        Y,
        Z,
        F1,
        F2,
        F3,
        F4,
        F5,
        F6,
        F7,
        F8,
        F9,
        F10,
        F11,
        F12,
        LeftShift,
        RightShift,
        LeftControl,
        RightControl,
        LeftAlt,
        RightAlt,
        LeftCommand,
        RightCommand,
        LeftWindows,
        RightWindows,
        AltGr,
    }

    /// <summary>
    /// Input state that the host sets before a frame. Going from up to held raises the Down edge
    /// (the mouse buttons also have the Up edge); edges last until the end of the next EngineLoop.Step().
    /// </summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_keysDown = new HashSet<KeyCode>();
        private static readonly HashSet<int> s_buttons = new HashSet<int>();
        private static readonly HashSet<int> s_buttonsDown = new HashSet<int>();
        private static readonly HashSet<int> s_buttonsUp = new HashSet<int>();

        /// <summary>Pixels, y from the bottom of the screen.</summary>
        public static Vector3 mousePosition { get; set; }

        public static bool GetKey(KeyCode key)
        {
            return s_keys.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_keysDown.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return s_buttons.Contains(button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return s_buttonsDown.Contains(button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return s_buttonsUp.Contains(button);
        }

        public static void SetKey(KeyCode key, bool held)
        {
            if (held && s_keys.Add(key)) {
                s_keysDown.Add(key);
            } else if (!held) {
                s_keys.Remove(key);
            }
        }

        public static void SetMouseButton(int button, bool held)
        {
            if (held && s_buttons.Add(button)) {
                s_buttonsDown.Add(button);
            } else if (!held && s_buttons.Remove(button)) {
                s_buttonsUp.Add(button);
            }
        }

        internal static void ClearEdges()
        {
            s_keysDown.Clear();
            s_buttonsDown.Clear();
            s_buttonsUp.Clear();
        }

        internal static void ClearAll()
        {
            ClearEdges();
            s_keys.Clear();
            s_buttons.Clear();
            mousePosition = Vector3.zero;
        }
    }
}
