/*
 * Resizes its text box horizontally about the centre of its parent so that it fits the text. The
 * preferred width divided by 1.8 is clamped between a reference rect's width and maxWidth times
 * the parent width, and half of it is set on each side as an anchor fraction.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TextMeshProSizeController : MonoBehaviour
{
    [SerializeField] float maxWidth = .84f;
    [SerializeField] RectTransform _minWidthObRectTransform;

    TextMeshProUGUI _textMeshPro;
    LayoutElement _layoutElement;
    RectTransform _rectTransform;

    float _canvasWidth;

    public static TextMeshProSizeController instance;
    void Awake()
    {
        if (instance != null)
        {
            DestroyImmediate(gameObject);
            return;
        }
        instance = this;

        _textMeshPro = GetComponent<TextMeshProUGUI>();
        _layoutElement = GetComponent<LayoutElement>();
        _rectTransform = GetComponent<RectTransform>();

        // The parent width is read once here, so a later resize of the parent is not picked up.
        _canvasWidth = transform.parent.GetComponent<RectTransform>().rect.width;
    }
    public void UpdateTMProWidth()
    {
        _textMeshPro.ForceMeshUpdate();

        float width = Mathf.Clamp(_textMeshPro.preferredWidth / 1.8f, _minWidthObRectTransform.rect.width, maxWidth * _canvasWidth);

        // For example, a width of 540 on a 1080-wide parent gives 0.25 on each side, so the
        // anchors are 0.25 to 0.75.
        float percent = width / _canvasWidth;
        percent /= 2;

        _rectTransform.anchorMin = new Vector2(.5f - percent, _rectTransform.anchorMin.y);
        _rectTransform.anchorMax = new Vector2(.5f + percent, _rectTransform.anchorMax.y);
    }
}
