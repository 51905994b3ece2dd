// Stand-in for Unity's UnityEngine.UIElements (the engine's UI toolkit): plain replacement so the mod can run outside the game.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// A minimal UI tree in which each element keeps a child list, an inline style, a settable
    /// worldBound and callbacks per event type. SendEvent delivers an event at once up the parent
    /// chain, and pointer capture redirects move and up events. Panel.Screen supplies the single
    /// root, and Q searches the tree depth-first.
    /// </summary>
    public enum PickingMode
    {
        Position,
        Ignore,
    }

    public interface IEventHandler
    {
        void SendEvent(EventBase e);
    }

    public interface IPanel
    {
        VisualElement visualTree { get; }
    }

    /// <summary>The one screen panel; its visualTree covers the whole 1920x1080 screen.</summary>
    public sealed class Panel : IPanel
    {
        private static Panel s_screen;

        private Panel()
        {
            visualTree = new VisualElement { name = "Screen" };
            // worldBound is assigned directly here, whereas in Unity it is read-only and computed
            // by layout.
            visualTree.worldBound = new Rect(0f, 0f, UnityEngine.Screen.width, UnityEngine.Screen.height);
        }

        public static Panel Screen { get { return s_screen ?? (s_screen = new Panel()); } }

        public VisualElement visualTree { get; }
    }

    /// <summary>
    /// A UI tree node: children, inline style, a stored worldBound, callbacks per event type and
    /// SendEvent, which bubbles from the target up through the ancestors.
    /// </summary>
    public class VisualElement : IEventHandler
    {
        private readonly List<VisualElement> m_children = new List<VisualElement>();
        private readonly Dictionary<Type, List<Callback>> m_callbacks = new Dictionary<Type, List<Callback>>();
        private readonly InlineStyle m_style = new InlineStyle();
        private ElementScheduler m_scheduler;

        private struct Callback
        {
            public Delegate Original;
            public Action<EventBase> Invoke;
        }

        public string name { get; set; }

        public VisualElement parent { get; private set; }

        public IStyle style { get { return m_style; } }

        /// <summary>The element's box on screen (y from the top), as placed by its layout owner.</summary>
        public Rect worldBound { get; set; }

        public PickingMode pickingMode { get; set; } = PickingMode.Position;

        public object userData { get; set; }

        public string tooltip { get; set; }

        public bool enabledSelf { get; private set; } = true;

        public bool enabledInHierarchy { get { return enabledSelf && (parent == null || parent.enabledInHierarchy); } }

        /// <summary>Panel.Screen when the root ancestor is its visualTree, else null.</summary>
        public IPanel panel
        {
            get
            {
                var root = this;
                while (root.parent != null) {
                    root = root.parent;
                }
                return ReferenceEquals(root, Panel.Screen.visualTree) ? Panel.Screen : null;
            }
        }

        public IVisualElementScheduler schedule { get { return m_scheduler ?? (m_scheduler = new ElementScheduler(this)); } }

        public int childCount { get { return m_children.Count; } }

        public VisualElement this[int index] { get { return m_children[index]; } }

        public IEnumerable<VisualElement> Children()
        {
            return m_children.ToArray();
        }

        public void Add(VisualElement child)
        {
            Insert(m_children.Count, child);
        }

        public void Insert(int index, VisualElement child)
        {
            if (child == null) {
                throw new ArgumentNullException(nameof(child));
            }
            if (child.parent == this) {
                m_children.Remove(child);
                index = Math.Min(index, m_children.Count);
            } else {
                child.RemoveFromHierarchy();
            }
            m_children.Insert(index, child);
            child.parent = this;
        }

        public void Remove(VisualElement child)
        {
            if (child == null || child.parent != this) {
                throw new ArgumentException("The element is not a child of this element.");
            }
            m_children.Remove(child);
            child.parent = null;
        }

        public void Clear()
        {
            foreach (var child in m_children) {
                child.parent = null;
            }
            m_children.Clear();
        }

        public void RemoveFromHierarchy()
        {
            if (parent != null) {
                parent.Remove(this);
            }
        }

        public void SetEnabled(bool value)
        {
            enabledSelf = value;
        }

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback) where TEventType : EventBase
        {
            if (callback == null) {
                return;
            }
            if (!m_callbacks.TryGetValue(typeof(TEventType), out var list)) {
                list = new List<Callback>();
                m_callbacks[typeof(TEventType)] = list;
            }
            foreach (var existing in list) {
                if (existing.Original.Equals(callback)) {
                    return;
                }
            }
            list.Add(new Callback { Original = callback, Invoke = e => callback((TEventType)e) });
        }

        /// <summary>
        /// Delivers the event to this element's callbacks for its exact type, then to each ancestor
        /// until StopPropagation. A captured pointer's move/up goes to the capturing element instead.
        /// Nothing is delivered to or through a disabled element.
        /// </summary>
        public void SendEvent(EventBase e)
        {
            if (e == null) {
                return;
            }
            VisualElement start = this;
            if ((e is PointerMoveEvent || e is PointerUpEvent)
                    && PointerCaptureHelper.GetCapturingElement(((PointerEventBase)e).pointerId) is VisualElement capturing) {
                start = capturing;
                e.target = capturing;
            }
            if (e.target == null) {
                e.target = start;
            }
            // Callbacks run at once and only bubble up. Unity's SendEvent queues the event and
            // dispatches it with a trickle-down phase before the bubble-up.
            for (var element = start; element != null; element = element.parent) {
                if (!element.enabledInHierarchy) {
                    return;
                }
                element.Invoke(e);
                if (e.isPropagationStopped) {
                    return;
                }
            }
        }

        private void Invoke(EventBase e)
        {
            if (!m_callbacks.TryGetValue(e.GetType(), out var list)) {
                return;
            }
            foreach (var callback in list.ToArray()) {
                callback.Invoke(e);
            }
        }

        public override string ToString()
        {
            return GetType().Name + (string.IsNullOrEmpty(name) ? "" : " " + name);
        }
    }

    public class TextElement : VisualElement
    {
        public virtual string text { get; set; } = "";
    }

    public class Label : TextElement
    {
        public Label()
        {
        }

        public Label(string text)
        {
            this.text = text;
        }
    }

    public class TextField : VisualElement
    {
        private string m_value = "";

        public string value
        {
            get { return m_value; }
            // Setting value sends no ChangeEvent in this stub, unlike Unity, where a changed value
            // notifies ChangeEvent<string> callbacks.
            set { m_value = value ?? ""; }
        }

        /// <summary>Start and end of the selected text.</summary>
        public int selectIndex { get; private set; }
        public int cursorIndex { get; private set; }

        public void SetValueWithoutNotify(string newValue)
        {
            m_value = newValue ?? "";
        }

        public void SelectAll()
        {
            selectIndex = 0;
            cursorIndex = m_value.Length;
        }
    }

    public static class UQueryExtensions
    {
        /// <summary>First T, depth-first over e and its descendants, matching the name when given.</summary>
        public static T Q<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement
        {
            if (e == null) {
                return null;
            }
            // className is passed down the recursion but never tested, while Unity's Q also
            // requires the class to match.
            if (e is T t && (name == null || e.name == name)) {
                return t;
            }
            foreach (var child in e.Children()) {
                var found = child.Q<T>(name, className);
                if (found != null) {
                    return found;
                }
            }
            return null;
        }
    }
}
