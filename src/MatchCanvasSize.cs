using UnityEngine;

// Pin a rect transform's size to the root canvas, every frame.
// The size is re-read every LateUpdate and applied when it changes.
public class MatchCanvasSize : MonoBehaviour
{
    private RectTransform _rectTransform;
    private RectTransform _canvasRect;
    private Vector2 _appliedSize;

    private void OnEnable()
    {
        _rectTransform = (RectTransform)transform;
        Canvas canvas = GetComponentInParent<Canvas>();
        // Uses the root canvas so nested canvases still size to the full display; with no canvas,
        // Apply does nothing.
        _canvasRect = canvas != null ? (RectTransform)canvas.rootCanvas.transform : null;
        // Cleared so that the first Apply after enabling always writes the layout.
        _appliedSize = Vector2.zero;
        Apply();
    }

    private void LateUpdate()
    {
        Apply();
    }

    private void Apply()
    {
        if (_canvasRect == null) return;

        Vector2 size = _canvasRect.rect.size;
        if (size == _appliedSize) return;

        _appliedSize = size;

        // Centred anchors make sizeDelta the actual size, so the rect takes the canvas size
        // exactly.
        Vector2 center = new Vector2(0.5f, 0.5f);
        _rectTransform.anchorMin = center;
        _rectTransform.anchorMax = center;
        _rectTransform.pivot = center;
        _rectTransform.anchoredPosition = Vector2.zero;
        _rectTransform.sizeDelta = size;
    }
}
