// Stand-in for the game's Mafi.Unity assembly (UiToolkit): a plain replacement so the mod runs outside the game.
using System;
using System.Runtime.CompilerServices;
using Mafi.Localization;
using Mafi.Unity.UiToolkit.Component;
using UnityEngine;
using UnityEngine.UIElements;

namespace Mafi.Unity.UiToolkit.Library
{
    /// <summary>
    /// A window: a frame (<see cref="m_frameShadow"/>) with a title bar and a <see cref="Body"/>,
    /// centred on the screen and moved by its frame's style.translate.
    /// </summary>
    public class Window : UiComponent
    {
        private readonly UiComponent m_frameShadow = new UiComponent();
        private readonly Row m_titleBar = new Row();
        private UiRoot m_root;
        private int m_width;
        private int m_height;
        private bool m_movable;
        private int m_dragPointerId = -1;
        private Vector2 m_dragStartPointer;
        private Vector2 m_dragStartTranslate;
        private Action m_onClose;

        public Window(LocStrFormatted title)
        {
            m_frameShadow.RootElement.style.flexDirection = new StyleEnum<FlexDirection>(FlexDirection.Column);
            m_titleBar.AlignItemsCenter();
            m_titleBar.Add(new Label(title).FlexGrow(1f));
            m_titleBar.Add(new ButtonText(Button.General, new LocStrFormatted("X"), Close));
            m_frameShadow.Add(m_titleBar);
            Body = new Column();
            m_frameShadow.Add(Body);
            Add(m_frameShadow);
            this.Hide();
        }

        /// <summary>The content column.</summary>
        public UiComponent Body { get; }

        public bool IsOpen { get; private set; }

        /// <summary>Shows the window on the given layer of the root.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Open(UiRoot root, UiLayer layer)
        {
            m_root = root;
            root.AddComponent(this, layer);
            IsOpen = true;
            this.Show();
            UpdateBounds();
            // Code that runs after Open may move the frame through style.translate directly.
            RootElement.schedule.Execute(UpdateBounds);
        }

        public void Close()
        {
            if (!IsOpen)
            {
                return;
            }
            IsOpen = false;
            m_root?.RemoveComponent(this);
            this.Hide();
            m_onClose?.Invoke();
        }

        public Window OnClose(Action onClose)
        {
            m_onClose += onClose;
            return this;
        }

        public void SetSize(int width, int height)
        {
            m_width = width;
            m_height = height;
            m_frameShadow.RootElement.style.width = width;
            m_frameShadow.RootElement.style.height = height;
            UpdateBounds();
        }

        /// <summary>Moves the frame to the given offset from the centre; a null keeps that axis.</summary>
        public void TranslateFrame(Px? x, Px? y)
        {
            Vector2 current = GetTranslate();
            SetTranslate(new Vector2(x.HasValue ? x.Value.Value : current.x, y.HasValue ? y.Value.Value : current.y));
        }

        /// <summary>Lets a pointer drag on the title bar move the window.</summary>
        protected void MakeMovable()
        {
            if (m_movable)
            {
                return;
            }
            m_movable = true;
            VisualElement bar = m_titleBar.RootElement;
            bar.RegisterCallback<PointerDownEvent>(evt =>
            {
                if (evt.button != 0)
                {
                    return;
                }
                m_dragPointerId = evt.pointerId;
                m_dragStartPointer = evt.position;
                m_dragStartTranslate = GetTranslate();
                PointerCaptureHelper.CapturePointer(bar, evt.pointerId);
                evt.StopPropagation();
            });
            bar.RegisterCallback<PointerMoveEvent>(evt =>
            {
                if (evt.pointerId != m_dragPointerId || !PointerCaptureHelper.HasPointerCapture(bar, evt.pointerId))
                {
                    return;
                }
                SetTranslate(m_dragStartTranslate + ((Vector2)evt.position - m_dragStartPointer));
                evt.StopPropagation();
            });
            bar.RegisterCallback<PointerUpEvent>(evt =>
            {
                if (evt.pointerId != m_dragPointerId)
                {
                    return;
                }
                PointerCaptureHelper.ReleasePointer(bar, evt.pointerId);
                m_dragPointerId = -1;
                evt.StopPropagation();
            });
        }

        private Vector2 GetTranslate()
        {
            Translate t = m_frameShadow.RootElement.style.translate.value;
            return new Vector2(t.x.value, t.y.value);
        }

        private void SetTranslate(Vector2 offset)
        {
            m_frameShadow.RootElement.style.translate = new StyleTranslate(new Translate(new Length(offset.x), new Length(offset.y)));
            UpdateBounds();
        }

        /// <summary>Places the frame's box: centred on the screen, moved by its translate.</summary>
        private void UpdateBounds()
        {
            Vector2 offset = GetTranslate();
            var bounds = new Rect((UnityEngine.Screen.width - m_width) / 2f + offset.x,
                (UnityEngine.Screen.height - m_height) / 2f + offset.y, m_width, m_height);
            m_frameShadow.RootElement.worldBound = bounds;
            RootElement.worldBound = bounds;
        }
    }
}
