/*
 * Animates a card from its current anchors to target anchors along a raised quadratic Bezier arc
 * while it flips from its back (180 degrees on Y) to its face. For the first 55% of the duration
 * an ease-out curve moves the card, turns it to 90 degrees, tilts it and lifts its shadow. For the
 * remaining 45% the card is held at the end while a smoothstep turns it face up and the shadow
 * settles. It finally snaps everything to resting values. _cardRoot must have its shadow Image as
 * child 0 and the card pivot as child 1.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TempMustBeDeleted : MonoBehaviour
{




[Header("Card Structure")]
[SerializeField] private RectTransform _cardRoot;





public IEnumerator PlayCardAnimation(
    Vector2 targetAnchorMin,
    Vector2 targetAnchorMax,
    float duration,
    float arcHeight = 0.08f,
    float overshoot = 0.012f,
    float shadowLift = 35f)
{
    RectTransform cardPivot = _cardRoot.GetChild(1).GetComponent<RectTransform>();

    RectTransform shadow = _cardRoot
        .GetChild(0)
        .GetComponent<RectTransform>();

    Image imageShadow = shadow.GetComponent<Image>();

    Vector2 startMin = _cardRoot.anchorMin;
    Vector2 startMax = _cardRoot.anchorMax;

    Vector2 endMin = targetAnchorMin;
    Vector2 endMax = targetAnchorMax;

    // The control point is the midpoint raised by arcHeight in anchor units; with a start y of
    // 0.2, an end y of 0.6 and an arc of 0.08, the control y is 0.48.
    Vector2 controlMin =
        (startMin + endMin) * 0.5f +
        Vector2.up * arcHeight;

    Vector2 controlMax =
        (startMax + endMax) * 0.5f +
        Vector2.up * arcHeight;

    cardPivot.localEulerAngles =
        new Vector3(0, 180, 0);

    cardPivot.localScale = Vector3.one;

    Color shadowColor = imageShadow.color;

    float elapsed = 0f;

    // With a duration of zero or less, both loops are skipped and only the final snap runs.
    while (elapsed < duration * 0.55f)
    {
        elapsed += Time.deltaTime;

        float t = Mathf.Clamp01(
            elapsed / (duration * 0.55f));

        // Ease-out cubic: t 0.5 gives 0.875, so most of the travel happens early.
        float eased = 1f - Mathf.Pow(1f - t, 3f);

        ApplyCardMovement(
            eased,
            startMin,
            startMax,
            endMin,
            endMax,
            controlMin,
            controlMax);

        cardPivot.localEulerAngles =
            new Vector3(
                0,
                Mathf.Lerp(180f, 90f, eased),
                Mathf.Sin(eased * Mathf.PI) * 10f
            );

        ApplyScale(eased, cardPivot);

        ApplyShadow(
            eased,
            shadowLift,
            ref shadowColor,
            shadow,
            imageShadow);

        yield return null;
    }

    elapsed = 0f;

    while (elapsed < duration * 0.45f)
    {
        elapsed += Time.deltaTime;

        float t = Mathf.Clamp01(
            elapsed / (duration * 0.45f));

        float eased = Mathf.SmoothStep(
            0f,
            1f,
            t);

        // Passing 1 pins the card at the end anchors while it finishes turning.
        ApplyCardMovement(
            1f,
            startMin,
            startMax,
            endMin,
            endMax,
            controlMin,
            controlMax);

        cardPivot.localEulerAngles =
            new Vector3(
                0,
                Mathf.Lerp(90f, 0f, eased),
                Mathf.Lerp(0f, 0f, eased)
            );

        ApplyScale(eased, cardPivot);

        // Using 1 - eased runs the shadow back from lifted to resting.
        ApplyShadow(
            1f - eased,
            shadowLift,
            ref shadowColor,
            shadow,
            imageShadow);

        yield return null;
    }

    _cardRoot.anchorMin = endMin;
    _cardRoot.anchorMax = endMax;
    _cardRoot.anchoredPosition = Vector2.zero;

    cardPivot.localEulerAngles = Vector3.zero;
    cardPivot.localScale = Vector3.one;

    shadow.localScale = Vector3.one;

    shadow.anchoredPosition =
        new Vector2(0, -25);

    shadowColor.a = 0.35f;

    imageShadow.color = shadowColor;
}

private void ApplyCardMovement(
    float t,
    Vector2 startMin,
    Vector2 startMax,
    Vector2 endMin,
    Vector2 endMax,
    Vector2 controlMin,
    Vector2 controlMax)
{
    // At t 0.5 the weights of start, control and end are 0.25, 0.5 and 0.25.
    Vector2 currentMin =
        Mathf.Pow(1f - t, 2) * startMin +
        2f * (1f - t) * t * controlMin +
        Mathf.Pow(t, 2) * endMin;

    Vector2 currentMax =
        Mathf.Pow(1f - t, 2) * startMax +
        2f * (1f - t) * t * controlMax +
        Mathf.Pow(t, 2) * endMax;

    _cardRoot.anchorMin = currentMin;
    _cardRoot.anchorMax = currentMax;

    // A zero anchoredPosition leaves the rect placed purely by its anchors.
    _cardRoot.anchoredPosition = Vector2.zero;
}

private void ApplyScale(
    float t,
    RectTransform cardPivot)
{
    // The scale rises to 1.05 at t 0.5 and is back to 1 at both ends.
    float bounce =
        1f + Mathf.Sin(t * Mathf.PI) * 0.05f;

    cardPivot.localScale =
        Vector3.one * bounce;
}

private void ApplyShadow(
    float height,
    float shadowLift,
    ref Color color,
    RectTransform shadow,
    Image imageShadow)
{
    // A height of 0 gives scale 1, offset -25 and alpha 0.35; a height of 1 gives 1.45,
    // -shadowLift and 0.18.
    float shadowScale =
        Mathf.Lerp(1f, 1.45f, height);

    shadow.localScale =
        new Vector3(
            shadowScale,
            shadowScale,
            1f);

    shadow.anchoredPosition =
        new Vector2(
            0,
            Mathf.Lerp(-25f, -shadowLift, height));

    // The colour is passed by ref, so the caller's copy keeps the changed alpha across frames.
    color.a =
        Mathf.Lerp(0.35f, 0.18f, height);

    imageShadow.color = color;
}

}
