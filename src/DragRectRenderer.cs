using UnityEngine;

namespace UtilitiesPP
{
    /// <summary>
    /// Draws the drag-selection rectangle shared by the drag tools as a translucent box. Coordinates
    /// are screen space with y measured from the top.
    /// </summary>
    public class DragRectRenderer : MonoBehaviour
    {
        private static readonly Color BoxColor = new Color(0.3f, 0.6f, 1f, 0.25f);

        private bool _shown;
        private Rect _rect;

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
            Color previous = GUI.color;
            GUI.color = BoxColor;
            GUI.DrawTexture(_rect, Texture2D.whiteTexture);
            GUI.color = previous;
        }
    }
}
