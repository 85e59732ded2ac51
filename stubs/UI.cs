// Stand-in for Unity's UI and TextMeshPro (UnityEngine, UnityEngine.UI, TMPro): rect layout, canvases,
// the mask marker and text with a plain measure. It draws nothing.
using System.Linq;
using UnityEngine;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(.5f, .5f), anchorMax = new Vector2(.5f, .5f), pivot = new Vector2(.5f, .5f);
        public Vector2 sizeDelta = new Vector2(100, 100), anchoredPosition;

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { var change = value - offsetMin; sizeDelta -= change; anchoredPosition += Vector2.Scale(change, Vector2.one - pivot); }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { var change = value - offsetMax; sizeDelta += change; anchoredPosition += Vector2.Scale(change, pivot); }
        }

        // The parent's rect between the anchors, plus sizeDelta, around the pivot.
        public Rect rect
        {
            get
            {
                var size = sizeDelta + (parent is RectTransform p ? Vector2.Scale(p.rect.size, anchorMax - anchorMin) : Vector2.zero);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
    }

    public sealed class Canvas : Behaviour
    {
        public Canvas rootCanvas
        {
            get
            {
                var root = this;
                for (var t = transform.parent; t; t = t.parent) root = t.GetComponent<Canvas>() ?? root;
                return root;
            }
        }
    }
}

namespace UnityEngine.UI
{
    public sealed class RectMask2D : Behaviour { }
}

namespace TMPro
{
    public enum FontStyles { Normal }
    public enum TextAlignmentOptions { Left }
    public enum TextOverflowModes { Overflow }

    public sealed class TMP_FontAsset : Object { }

    public sealed class TextMeshProUGUI : Behaviour
    {
        public TMP_FontAsset font;
        public Material fontSharedMaterial;
        public float fontSize = 36, wordSpacing;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment;
        public TextOverflowModes overflowMode;
        public bool enableWordWrapping = true, enableAutoSizing, richText = true, raycastTarget = true;
        public string text = "";
        public Color color = Color.white;
        public Bounds textBounds { get; private set; }
        public RectTransform rectTransform => (RectTransform)transform;
        public Canvas canvas => GetComponentInParent<Canvas>();

        // A plain measure: a CJK glyph is one em wide, any other half an em, and a space also takes
        // wordSpacing hundredths of an em.
        public Vector2 GetPreferredValues(string text) =>
            new Vector2(text.Sum(c => c >= 0x2E80 ? 1 : c == ' ' ? .5f + wordSpacing / 100 : .5f) * fontSize, fontSize);

        // The text's bounds start at the rect's left edge.
        public void ForceMeshUpdate()
        {
            var size = GetPreferredValues(text);
            var r = rectTransform.rect;
            textBounds = new Bounds(new Vector3(r.xMin + size.x / 2, r.center.y), new Vector3(size.x, size.y));
        }
    }
}
