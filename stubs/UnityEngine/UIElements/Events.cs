// Stand-in for Unity's UnityEngine.UIElements (the engine's UI toolkit): plain replacement so the mod can run outside the game.
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public delegate void EventCallback<in TEventType>(TEventType evt);

    public abstract class EventBase
    {
        /// <summary>The element the event was sent to (set by SendEvent when left null).</summary>
        public IEventHandler target { get; set; }

        public bool isPropagationStopped { get; private set; }

        public void StopPropagation()
        {
            isPropagationStopped = true;
        }
    }

    /// <summary>Common data of the pointer events. position is in panel pixels, y from the top.</summary>
    public abstract class PointerEventBase : EventBase
    {
        public int button { get; set; }
        public int clickCount { get; set; }
        public int pointerId { get; set; }
        public Vector3 position { get; set; }
    }

    public class PointerDownEvent : PointerEventBase
    {
    }

    public class PointerMoveEvent : PointerEventBase
    {
    }

    public class PointerUpEvent : PointerEventBase
    {
    }

    public class PointerEnterEvent : PointerEventBase
    {
    }

    public class PointerLeaveEvent : PointerEventBase
    {
    }

    public class ClickEvent : PointerEventBase
    {
        public ClickEvent()
        {
            clickCount = 1;
        }
    }

    public class FocusInEvent : EventBase
    {
    }

    public class FocusOutEvent : EventBase
    {
    }

    /// <summary>Pointer capture: a captured pointer's move/up events go to the capturing element.</summary>
    public static class PointerCaptureHelper
    {
        private static readonly Dictionary<int, IEventHandler> s_captures = new Dictionary<int, IEventHandler>();

        public static void CapturePointer(IEventHandler handler, int pointerId)
        {
            if (handler != null) {
                s_captures[pointerId] = handler;
            }
        }

        public static bool HasPointerCapture(IEventHandler handler, int pointerId)
        {
            return handler != null && s_captures.TryGetValue(pointerId, out var h) && ReferenceEquals(h, handler);
        }

        public static void ReleasePointer(IEventHandler handler, int pointerId)
        {
            if (HasPointerCapture(handler, pointerId)) {
                s_captures.Remove(pointerId);
            }
        }

        public static IEventHandler GetCapturingElement(int pointerId)
        {
            return s_captures.TryGetValue(pointerId, out var h) ? h : null;
        }

        internal static void Clear()
        {
            s_captures.Clear();
        }
    }
}
