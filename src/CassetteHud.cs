/*
 * Draws a two-row karaoke display on the HUD's root canvas, with a caption above and a lyric
 * below, using copies of the game's control tip lines for fonts and layer. Draw is the per-frame
 * entry point. It builds the single shared instance when it is missing or was made from a
 * different tip-line array, then UpdateLines sets the texts. The lyric is revealed by a tinted
 * copy of it, shown through a RectMask2D whose width grows with progress. Update hides all three
 * texts whenever Draw was not called in the current or previous frame.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class CassetteHud : MonoBehaviour
{
    private static CassetteHud active;
    private TextMeshProUGUI title;
    private TextMeshProUGUI baseLine, sweep;
    private RectTransform mask;
    private TextMeshProUGUI[] rows;
    private float left, width;
    private Vector2 lastSize;
    private int drawn = -1;

    private static TextMeshProUGUI Make(Transform parent, TextMeshProUGUI sample, string name)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        var text = go.AddComponent<TextMeshProUGUI>();
        text.font          = sample.font;
        text.fontSharedMaterial = sample.fontSharedMaterial;
        text.fontSize      = sample.fontSize;
        text.fontStyle     = sample.fontStyle;
        text.alignment     = TextAlignmentOptions.Left;
        text.enableWordWrapping = false;
        text.enableAutoSizing = false;
        text.overflowMode  = TextOverflowModes.Overflow;
        text.richText      = false;
        text.raycastTarget = false;
        return text;
    }

    /// <summary>
    /// Measures the width a space adds ("A A" minus "AA"), probes how much a wordSpacing of -10
    /// removes, then scales linearly so that spaces lose about 65% of their width. For example,
    /// spaced 10 and tightened 5 gives -13. If the probe changes nothing, it falls back to -20.
    /// </summary>
    private static void TightenSpaces(TextMeshProUGUI text)
    {
        float a = text.GetPreferredValues("AA").x;
        float spaced = text.GetPreferredValues("A A").x - a;
        text.wordSpacing = -10f;
        float tightened = spaced - (text.GetPreferredValues("A A").x - a);
        text.wordSpacing = tightened > 0.0001f ? -6.5f * spaced / tightened : -20f;
    }

    internal static void Draw(string caption, Color color, string words, float progress, Color tint)
    {
        var rows = HUDManager.Instance.controlTipLines;
        if (rows.Length < 3) return;
        // With no display, or one built from another tip-line array, the old object is destroyed
        // and a new full-canvas root is built.
        if (!active || active.rows != rows)
        {
            if (active) Destroy(active.gameObject);
            var canvas = rows[1].canvas.rootCanvas.transform;
            var root = new GameObject("Cassette display", typeof(RectTransform));
            root.transform.SetParent(canvas, false);
            RectTransform rect = (RectTransform)root.transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = rect.offsetMax = Vector2.zero;
            root.layer = rows[1].gameObject.layer;

            active = root.AddComponent<CassetteHud>();
            active.rows = rows;
            active.title = Make(rect, rows[1], "Cassette title");
            active.baseLine = Make(rect, rows[2], "Cassette lyric");
            // The copies sit directly under the root canvas, so fonts are scaled by the tip line's
            // size relative to it; a tip line at 0.5 of the canvas scale halves the font size.
            float scale = rows[1].transform.lossyScale.y / canvas.lossyScale.y;
            active.title.fontSize *= scale;
            active.baseLine.fontSize *= scale;
            // Rows are 1.45 times the larger font size (20 gives 29), so Place can stack the title
            // one row above the lyric.
            float rowHeight = Mathf.Max(active.title.fontSize, active.baseLine.fontSize) * 1.45f;
            // Both rows are shifted right by the width of "nn" in the title font.
            float inset = active.title.GetPreferredValues("nn").x;
            Place(active.title, rowHeight, 1, inset);
            Place(active.baseLine, rowHeight, 0, inset);
            TightenSpaces(active.title);
            TightenSpaces(active.baseLine);

            // The mask is a child of the lyric and the highlighted copy is a child of the mask, so
            // only the part of the copy inside the mask is drawn.
            var clip = new GameObject("Karaoke reveal", typeof(RectTransform), typeof(RectMask2D));
            clip.transform.SetParent(active.baseLine.transform, false);
            active.mask = (RectTransform)clip.transform;
            active.sweep = Make(active.mask, rows[2], "Cassette highlighted lyric");
            active.sweep.fontSize = active.baseLine.fontSize;
            active.sweep.wordSpacing = active.baseLine.wordSpacing;

            // New objects start on the default layer, so every child takes the tip line's layer to
            // be drawn by the same camera.
            foreach (Transform item in root.GetComponentsInChildren<Transform>(true))
                item.gameObject.layer = root.layer;
        }
        active.UpdateLines(caption, color, words, progress, tint);
    }

    private static void Place(TextMeshProUGUI text, float rowHeight, int row, float inset)
    {
        RectTransform rect = text.rectTransform;
        // Both rows share a zero-height anchor band at 6.5% of the canvas height, spanning 3.5% to
        // 97% of its width. With a bottom-left pivot, the y of anchoredPosition stacks them.
        rect.anchorMin = new Vector2(0.035f, 0.065f);
        rect.anchorMax = new Vector2(0.970f, 0.065f);
        rect.pivot = Vector2.zero;
        rect.sizeDelta = new Vector2(0f, rowHeight);
        rect.anchoredPosition = new Vector2(inset, rowHeight * row);
    }

    private void UpdateLines(string caption, Color color, string words, float progress, Color tint)
    {
        drawn = Time.frameCount;
        title.enabled = true;
        title.color = color;
        if (title.text != caption) { title.text = caption; title.ForceMeshUpdate(); }

        // An empty lyric leaves only the title visible.
        bool showBase = words.Length > 0;
        baseLine.enabled = showBase;
        sweep.enabled = showBase;
        if (!showBase) { baseLine.text = ""; return; }

        RectTransform rect = baseLine.rectTransform;
        // Layout is redone only when the lyric text or the row size changes; otherwise just the
        // tint and mask width are updated.
        if (baseLine.text != words || lastSize != rect.rect.size)
        {
            baseLine.color = new Color(0.95f, 0.96f, 1f, 0.72f);
            baseLine.text = words;
            baseLine.ForceMeshUpdate();
            Bounds b = baseLine.textBounds;
            // The text bounds are widened by 1 unit on each side so the sweep fully covers the
            // edge glyphs.
            left = b.min.x - 1f;
            width = b.size.x + 2f;

            mask.anchorMin = mask.anchorMax = rect.pivot;
            mask.pivot = Vector2.zero;
            mask.anchoredPosition = new Vector2(left, rect.rect.yMin);
            RectTransform moving = sweep.rectTransform;
            moving.anchorMin = moving.anchorMax = Vector2.zero;
            moving.pivot = rect.pivot;
            moving.sizeDelta = rect.rect.size;
            // The copy is offset by the negative of the mask's position, so its glyphs stay over
            // the base lyric while the mask itself sits at the left edge of the text.
            moving.anchoredPosition = -mask.anchoredPosition;
            sweep.text = words;
            lastSize = rect.rect.size;
        }
        sweep.color = tint;
        // The revealed width is width × progress; for example, a width of 200 at 0.25 shows 50
        // units.
        mask.sizeDelta = new Vector2(width * progress, rect.rect.height);
    }

    private void Update()
    {
        // One frame of slack is allowed before the display is hidden.
        if (drawn < Time.frameCount - 1)
        {
            title.enabled = false;
            baseLine.enabled = false;
            sweep.enabled = false;
        }
    }
}
