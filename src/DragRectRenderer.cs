using System;
using UnityEngine;

namespace UtilitiesPP
{
    /// <summary>
    /// Draws the drag-selection rectangle shared by the drag tools. Coordinates are screen space
    /// with y measured from the top.
    /// </summary>
    public class DragRectRenderer : MonoBehaviour
    {
        private bool _shown;
        private Rect _rect;
        private Texture2D _texture;

        public bool IsShown { get { return _shown; } }
        public Rect Rect { get { return _rect; } }

        public void Show()
        {
            _shown = true;
        }

        public void Hide()
        {
            _shown = false;
        }

        /// <summary>Sets the rectangle from two corners given in any order.</summary>
        public void SetRect(Vector2 startScreen, Vector2 currentScreen)
        {
            float x = Mathf.Min(startScreen.x, currentScreen.x);
            float y = Mathf.Min(startScreen.y, currentScreen.y);
            float w = Mathf.Max(startScreen.x, currentScreen.x) - x;
            float h = Mathf.Max(startScreen.y, currentScreen.y) - y;
            _rect = new Rect(x, y, w, h);
        }

        private void OnGUI()
        {
            if (!_shown) return;
            if (_texture == null)
                _texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            GUI.DrawTexture(_rect, _texture);
        }
    }
}
