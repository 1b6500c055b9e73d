/*
 * Draws one outline around the combined silhouette of this object's child Image sprites, plus a
 * solid fill of that same silhouette, onto two RawImage layers that it creates under separate
 * parents. RefreshOutline stamps every active child sprite into a temporary alpha texture laid out
 * in the reference parent's space. It can blur that texture in two separable passes, then runs the
 * outline shader into one persistent texture and the fill shader into another. Update fades the
 * fill colour between zoom targets every frame once a refresh has succeeded. AddCutout and
 * RemoveCutout keep a list of images whose shapes are erased from the layers, and LateUpdate
 * rebakes the two cutout masks when that list or the layout changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PuzzleShapeOutline : MonoBehaviour
{
    [Header("رنگ و شکل نوار")]
    public Color outlineColor = Color.yellow;
    /// <summary>
    /// Sent to the outline shader as _OutlineWidth, and also adds to the padding around the bounds
    /// so the band is not clipped at the texture edge.
    /// </summary>
    [Range(1, 32)] public int outlineWidthPx = 6;
    /// <summary>
    /// Signed value passed to the shader as _GapPx; the padding uses its absolute value, so a
    /// negative gap reserves as much room as a positive one.
    /// </summary>
    [Range(-64, 64)] public int gapPx;

    [Header("هایلایتِ همسایه (وقتی بازیکن یکی از شهرهای خودش رو انتخاب می\u200Cکنه)")]
    [Tooltip("وقتی یکی از شهرهای همین کشور همسایه\u200Cی شهرِ انتخاب\u200Cشده\u200Cی بازیکن باشه، شیدرِ اون شهر (StateInnerOutline) به\u200Cآرومی بینِ رنگِ خودش و همین رنگ pulse می\u200Cکنه - نه یه تغییرِ ثابت. جایگزینِ مکانیزمِ قدیمیِ تیره\u200Cکردنِ مستقیمِ Image.color شده - همون کاری که WarsManager.LowLightNeighbors/HighLightNeighbors قبلاً می\u200Cکردن.")]
    public Color neighborHighlightColor = new Color(1f, 1f, 1f, 0.5f);

    [Header("سطح رنگیِ Zoom")]
    [Tooltip("رنگ/آلفای سطح وقتی مقیاس نقشه از fillVisibleBelowMapScale کمتره (zoom out). خودِ رنگ هم می\u200Cتونه با حالت zoom-in فرق کنه، نه فقط آلفا.")]
    public Color fillColorZoomedOut = new Color(1f, 1f, 1f, 0.3f);
    [Tooltip("رنگ/آلفای سطح وقتی مقیاس نقشه از fillVisibleBelowMapScale بیشتره (zoom in). دیگه کامل ناپدید نمی\u200Cشه — فقط به این رنگ/آلفا می\u200Cره (مثلاً یه آلفای خیلی کم).")]
    public Color fillColorZoomedIn = new Color(1f, 1f, 1f, 0.1f);
    /// <summary>
    /// The comparison is strict less-than, so a map scale of exactly 0.7 counts as zoomed in.
    /// </summary>
    [Tooltip("آستانه\u200Cی مقیاس نقشه (WorldMap.CurrentMapScale) که بین دو حالت بالا سوییچ می\u200Cکنه. نوار outline در هر دو حالت همیشه سرجاشه.")]
    public float fillVisibleBelowMapScale = 0.7f;
    /// <summary>
    /// This is the divisor of a per-frame lerp, not a fixed tween length, so the colour approaches
    /// its target exponentially. At 60 fps the factor is about 0.0417 per frame, and after 0.4 s
    /// roughly 36% of the difference is still left. Zero or a negative value makes the change
    /// instant.
    /// </summary>
    [Tooltip("چند ثانیه طول بکشه تا رنگِ سطح موقع رد شدن از آستانه، به\u200Cآرومی از یک حالت به حالت دیگه برسه (به\u200Cجای پرش یک\u200Cدفعه\u200Cای).")]
    public float fillTransitionDuration = 0.4f;

    [Header("رفرنس\u200Cها")]
    [Tooltip("Material ساخته\u200Cشده از شیدر Custom/PuzzleOutline. فقط همین را دستی ست کنید.")]
    public Material outlineMaterialSource;
    [Tooltip("اختیاری: Material ساخته\u200Cشده از شیدر Custom/PuzzleFill. اگر خالی بمونه، خودکار از Shader.Find استفاده می\u200Cشه — فقط اگه می\u200Cخواید تو بیلدِ نهایی این شیدر حذف (strip) نشه، یه متریال از این شیدر بسازید و اینجا ست کنید.")]
    public Material fillMaterialSource;
    [Tooltip("اختیاری: Material ساخته\u200Cشده از شیدر Custom/PuzzleOverlayCutout (نمایشِ outline/fill خودمون، بعلاوه\u200Cی امکانِ سوراخ\u200Cکردنِ یک state خاص موقع حمله). اگر خالی بمونه، خودکار از Shader.Find استفاده می\u200Cشه.")]
    public Material overlayCutoutMaterialSource;
    /// <summary>
    /// Coordinate space for all rect maths and the parent of the outline layer; RefreshOutline does
    /// nothing while this is null.
    /// </summary>
    [SerializeField] private RectTransform _referenceParent;
    [Tooltip("اختیاری: امپتی\u200Cآبجکتِ جداگانه\u200Cای که سطح رنگیِ fill (نه نوار outline) زیرش ساخته بشه — برای این\u200Cکه بشه جای این دو لایه رو تو سلسله\u200Cمراتب/ترتیب رندر جدا از هم کنترل کرد. اگه خالی بمونه، از همون _referenceParent استفاده می\u200Cشه.")]
    [SerializeField] private RectTransform _fillReferenceParent;

    /// <summary>
    /// Every material instance below is owned by this component and is destroyed in OnDestroy.
    /// </summary>
    private Material _outlineMaterialInstance;
    private Material _fillMaterialInstance;
    private Material _overlayCutoutMaterialInstance;
    /// <summary>
    /// Separate copy of the overlay material, so the outline layer and the fill layer each hold
    /// their own _CutoutMask and _CutoutActive values.
    /// </summary>
    private Material _outlineOverlayMaterialInstance;
    /// <summary>
    /// Pass indices into the outline material's shader: pass 0 draws the outline, pass 1 does one
    /// axis of the blur.
    /// </summary>
    private const int OutlinePass = 0;
    private const int BlurPass = 1;
    /// <summary>
    /// Entries are keyed by the (image, requester) pair, so one image held by two requesters stays
    /// cut until both remove it.
    /// </summary>
    private readonly List<(Image target, Object requester, bool cutOutline)> _cutouts = new List<(Image, Object, bool)>();
    private RenderTexture _cutoutMaskRT;
    private RenderTexture _outlineCutoutMaskRT;
    /// <summary>
    /// Set when the cutout list changes or a refresh succeeds; it is cleared only once a bake
    /// actually runs.
    /// </summary>
    private bool _cutoutMaskDirty;
    private static readonly int CutoutActiveId = Shader.PropertyToID("_CutoutActive");
    private static readonly int EdgeSmoothTexelsId = Shader.PropertyToID("_EdgeSmoothTexels");
    private static readonly int BlurStepId = Shader.PropertyToID("_BlurStep");
    /// <summary>
    /// Pixel size equals the padded bounds times the canvas scale factor; a new texture is made
    /// only when that size changes.
    /// </summary>
    private RenderTexture _persistentRT;
    private RenderTexture _fillPersistentRT;
    private Canvas _rootCanvas;
    private RectTransform _canvasRect;
    private RawImage _outlineDisplay;
    private RectTransform _displayRect;
    private RawImage _fillDisplay;
    private RectTransform _fillDisplayRect;
    /// <summary>
    /// Reused buffer for GetWorldCorners, so no array is allocated per child per refresh.
    /// </summary>
    private readonly Vector3[] _cornerCache = new Vector3[4];
    private static readonly int CutoutMaskId = Shader.PropertyToID("_CutoutMask");

    /// <summary>رنگ فعلیِ fill این سطح در هر لحظه - وقتی fill فعال/قابل\u200Cمشاهده
    /// نیست، Color.clear برمی\u200Cگردونه.</summary>
    public Color CurrentFillColor => _fillDisplay != null && _fillDisplay.isActiveAndEnabled
        ? _fillDisplay.color : Color.clear;

    private void Awake()
    {
        // Without a parent Canvas the component disables itself before any material or layer is
        // created. Update and LateUpdate then never run, and a later RefreshOutline stops at its
        // material guard.
        _rootCanvas = GetComponentInParent<Canvas>();
        if (_rootCanvas == null)
        {
            Debug.LogError($"PuzzleShapeOutline روی {name} داخل هیچ Canvas ای نیست.", this);
            enabled = false;
            return;
        }
        _canvasRect = _rootCanvas.transform as RectTransform;

        // The outline material has no Shader.Find fallback, so without a source every
        // RefreshOutline returns early with a warning.
        if (outlineMaterialSource != null)
            _outlineMaterialInstance = new Material(outlineMaterialSource);

        if (fillMaterialSource != null)
        {
            _fillMaterialInstance = new Material(fillMaterialSource);
        }
        else
        {
            // If the lookup fails, the fill instance stays null and RefreshOutline copies the
            // silhouette with a plain blit instead.
            Shader fillShader = Shader.Find("Custom/PuzzleFill");
            if (fillShader != null) _fillMaterialInstance = new Material(fillShader);
            else Debug.LogError($"PuzzleShapeOutline روی {name}: شیدر Custom/PuzzleFill پیدا نشد.", this);
        }

        if (overlayCutoutMaterialSource != null)
        {
            _overlayCutoutMaterialInstance = new Material(overlayCutoutMaterialSource);
        }
        else
        {
            // If this lookup fails, both layers get a null material (the default UI material) and
            // RebuildCutoutMask returns before baking.
            Shader overlayShader = Shader.Find("Custom/PuzzleOverlayCutout");
            if (overlayShader != null) _overlayCutoutMaterialInstance = new Material(overlayShader);
            else Debug.LogError($"PuzzleShapeOutline روی {name}: شیدر Custom/PuzzleOverlayCutout پیدا نشد.", this);
        }

        // یه instance **جدا** فقط برای جلوهٔ outline بسازید (نه اشتراک با fill) -
        // هر کدوم یه _CutoutMask جداگانه می\u200Cگیرن تا بتونیم بسته به پیکربندیِ
        // هر cutout (cutOutline) فقط یکی از این دو لایه رو سوراخ کنیم.
        if (_overlayCutoutMaterialInstance != null)
            _outlineOverlayMaterialInstance = new Material(_overlayCutoutMaterialInstance);

        // Starts at the zoomed-in colour; Update then fades toward whichever target the current
        // map scale selects.
        _currentFillColor = fillColorZoomedIn;

        CreateOwnDisplay();
    }

    private void CreateOwnDisplay()
    {
        // Falls back to _referenceParent, so both layers share one parent unless a separate fill
        // parent is assigned.
        RectTransform fillParent = _fillReferenceParent != null ? _fillReferenceParent : _referenceParent;

        // سطح رنگی - جدا از نوار outline، برای ترتیب رندر مستقل.
        GameObject fillGo = new GameObject("Fill_" + name, typeof(RectTransform), typeof(RawImage));
        _fillDisplayRect = fillGo.GetComponent<RectTransform>();
        // The fill object is parented before the outline object, so when both share a parent the
        // outline is the later sibling and draws on top.
        _fillDisplayRect.SetParent(fillParent, false);
        // Centred anchors and pivot make anchoredPosition the layer's centre relative to the
        // parent's centre, which is how RefreshOutline positions it.
        _fillDisplayRect.anchorMin = new Vector2(0.5f, 0.5f);
        _fillDisplayRect.anchorMax = new Vector2(0.5f, 0.5f);
        _fillDisplayRect.pivot = new Vector2(0.5f, 0.5f);
        _fillDisplay = fillGo.GetComponent<RawImage>();
        _fillDisplay.raycastTarget = false;
        _fillDisplay.color = _currentFillColor;
        _fillDisplay.material = _overlayCutoutMaterialInstance;
        // Hidden until Update sees a successful refresh.
        _fillDisplay.enabled = false;

        GameObject outlineGo = new GameObject("Outline_" + name, typeof(RectTransform), typeof(RawImage));
        _displayRect = outlineGo.GetComponent<RectTransform>();
        _displayRect.SetParent(_referenceParent, false);
        _displayRect.anchorMin = new Vector2(0.5f, 0.5f);
        _displayRect.anchorMax = new Vector2(0.5f, 0.5f);
        _displayRect.pivot = new Vector2(0.5f, 0.5f);
        _outlineDisplay = outlineGo.GetComponent<RawImage>();
        _outlineDisplay.raycastTarget = false;
        // نمایشِ outline هم همین مکانیزم cutout رو داره - داینامیک
        // (AddCutout/RemoveCutout وسط رسم) نه فقط یه توقف/دوباره\u200Cشروع ثابت.
        _outlineDisplay.material = _outlineOverlayMaterialInstance;
        // Turned on only by a successful RefreshOutline.
        _outlineDisplay.enabled = false;
    }

    public void RefreshOutline()
    {
        // Both the outline material and the reference parent are required; nothing is drawn or
        // hidden when either is missing.
        if (_referenceParent == null || _outlineMaterialInstance == null)
        {
            Debug.LogWarning($"PuzzleShapeOutline روی {name}: Outline Material Source را در Inspector ست نکرده\u200Cاید.", this);
            return;
        }

        // Inner outlines are refreshed even on the early-return paths below.
        RefreshChildInnerOutlines();

        int childCount = transform.childCount;
        // With no children the outline is hidden at once, and clearing _hasValidContent makes the
        // next Update hide the fill too.
        if (childCount == 0)
        {
            _outlineDisplay.enabled = false;
            _hasValidContent = false;
            return;
        }

        // The bounds include every active RectTransform child, even ones without an Image or
        // sprite, which are skipped when drawing.
        Bounds bounds = ComputeChildBounds(_referenceParent);
        // A zero-size box means no active RectTransform child or a layout not yet computed. The
        // attempt is counted and this transform is marked dirty with PuzzleOutlineManager. A
        // warning is logged on attempts 15, 30, 45 and so on.
        if (bounds.size.x <= 0f || bounds.size.y <= 0f)
        {
            _outlineDisplay.enabled = false;
            _hasValidContent = false;
            _pendingRetries++;
            if (_pendingRetries % MaxPendingRetries == 0)
                Debug.LogWarning($"PuzzleShapeOutline روی {name}: بعد از {_pendingRetries} تلاش هنوز bounds معتبر پیدا نشد.", this);
            if (PuzzleOutlineManager.Instance != null) PuzzleOutlineManager.Instance.MarkDirty(transform);
            return;
        }
        _pendingRetries = 0;

        // Padding in canvas units on each side, for example width 6 and gap -3 give 3 + 6 + 8 =
        // 17.
        int margin = Mathf.Abs(gapPx) + outlineWidthPx + 8;
        float scale = _rootCanvas.scaleFactor;

        // Converts canvas units to pixels: bounds of 200x100 with margin 17 and scale factor 1.5
        // give ceil(234*1.5)=351 by ceil(134*1.5)=201, and never less than 4.
        int rtWidth = Mathf.Max(4, Mathf.CeilToInt((bounds.size.x + margin * 2) * scale));
        int rtHeight = Mathf.Max(4, Mathf.CeilToInt((bounds.size.y + margin * 2) * scale));

        EnsurePersistentRT(rtWidth, rtHeight);
        // Holds the raw silhouette alpha; it is reused as the fill source later, so it is released
        // only after the fill blit.
        RenderTexture tempRT = RenderTexture.GetTemporary(rtWidth, rtHeight, 0, RenderTextureFormat.ARGB32);

        // The previous target is restored after both persistent textures are written.
        RenderTexture prevActive = RenderTexture.active;
        RenderTexture.active = tempRT;
        GL.Clear(true, true, Color.clear);

        GL.PushMatrix();
        // Pixel matrix with y = 0 at the top, matching y values measured downward from originY.
        GL.LoadPixelMatrix(0, rtWidth, rtHeight, 0);

        // Top-left corner of the padded bounds in reference-parent space; every child is placed
        // relative to it.
        float originX = bounds.center.x - bounds.extents.x - margin;
        float originY = bounds.center.y + bounds.extents.y + margin;
        float maxChildAABBSpan = 1f;
        for (int i = 0; i < childCount; i++)
        {
            Transform child = transform.GetChild(i);
            Image img = child.GetComponent<Image>();
            if (img == null || img.sprite == null || !child.gameObject.activeInHierarchy) continue;
            RectTransform childRt = child as RectTransform;
            if (childRt == null) continue;

            Rect childRect = GetCanvasSpaceRect(childRt, _referenceParent);
            float x = (childRect.xMin - originX) * scale;
            float y = (originY - childRect.yMax) * scale;
            float w = childRect.width * scale;
            float h = childRect.height * scale;

            Sprite sprite = img.sprite;
            Texture tex = sprite.texture;
            // Normalised UV rectangle of the sprite inside its (possibly atlased) texture,
            // stretched over the child's whole rect.
            Rect source = new Rect(
                sprite.rect.x / tex.width, sprite.rect.y / tex.height,
                sprite.rect.width / tex.width, sprite.rect.height / tex.height);

            // A white tint leaves the sprite's texels and alpha unchanged.
            Graphics.DrawTexture(new Rect(x, y, w, h), tex, source, 0, 0, 0, 0, Color.white);
            // Tracks the largest ratio of drawn pixel width to native sprite width, at least 1.
            // For example, a 100 px sprite drawn 250 px wide gives 2.5.
            if (sprite.rect.width > 0f) maxChildAABBSpan = Mathf.Max(maxChildAABBSpan, w / sprite.rect.width);
        }

        GL.PopMatrix();

        _outlineMaterialInstance.SetColor("_OutlineColor", outlineColor);
        _outlineMaterialInstance.SetFloat("_OutlineWidth", outlineWidthPx);
        _outlineMaterialInstance.SetFloat("_GapPx", gapPx);

        RenderTexture sourceForOutline = tempRT;
        RenderTexture blurTemp1 = null, blurTemp2 = null;
        // Scales the material's smoothing radius by that magnification and clamps it to 0..12. For
        // example, 2 texels times 2.5 gives 5; anything at or below 0.05 skips the blur.
        float edgeSmoothTexels = Mathf.Clamp(_outlineMaterialInstance.GetFloat(EdgeSmoothTexelsId) * maxChildAABBSpan, 0f, 12f);
        if (edgeSmoothTexels > 0.05f)
        {
            blurTemp1 = RenderTexture.GetTemporary(rtWidth, rtHeight, 0, RenderTextureFormat.ARGB32);
            blurTemp2 = RenderTexture.GetTemporary(rtWidth, rtHeight, 0, RenderTextureFormat.ARGB32);
            blurTemp1.filterMode = FilterMode.Bilinear;
            blurTemp2.filterMode = FilterMode.Bilinear;
            // Horizontal step in UV units (texels divided by width), followed by a vertical step
            // with the same radius, giving a separable two-pass blur.
            _outlineMaterialInstance.SetVector(BlurStepId, new Vector4(edgeSmoothTexels / rtWidth, 0f, 0f, 0f));
            Graphics.Blit(tempRT, blurTemp1, _outlineMaterialInstance, BlurPass);
            _outlineMaterialInstance.SetVector(BlurStepId, new Vector4(0f, edgeSmoothTexels / rtHeight, 0f, 0f));
            Graphics.Blit(blurTemp1, blurTemp2, _outlineMaterialInstance, BlurPass);
            sourceForOutline = blurTemp2;
        }

        // Clears first so texels the outline pass leaves transparent do not keep the previous
        // refresh's image.
        RenderTexture.active = _persistentRT;
        GL.Clear(true, true, Color.clear);
        Graphics.Blit(sourceForOutline, _persistentRT, _outlineMaterialInstance, OutlinePass);

        if (blurTemp1 != null) RenderTexture.ReleaseTemporary(blurTemp1);
        if (blurTemp2 != null) RenderTexture.ReleaseTemporary(blurTemp2);

        // همون alpha mask tempRT (شکل\u200Cها، قبل از outline/blur) حالا اینجا
        // نه برای خودِ outline، بلکه برای یه fill کاملاً توپر استفاده می\u200Cشه -
        // نه یه bounding box مستطیلی.
        EnsureFillPersistentRT(rtWidth, rtHeight);
        RenderTexture.active = _fillPersistentRT;
        GL.Clear(true, true, Color.clear);
        // The fill uses the unblurred silhouette, so it follows the exact sprite shapes rather
        // than a rectangle.
        if (_fillMaterialInstance != null)
            Graphics.Blit(tempRT, _fillPersistentRT, _fillMaterialInstance);
        else
            Graphics.Blit(tempRT, _fillPersistentRT);

        RenderTexture.active = prevActive;
        RenderTexture.ReleaseTemporary(tempRT);

        _outlineDisplay.enabled = true;
        _outlineDisplay.texture = _persistentRT;
        // Size is set in canvas units, not pixels, so the texture covers exactly the padded
        // bounds.
        _displayRect.sizeDelta = new Vector2(bounds.size.x + margin * 2, bounds.size.y + margin * 2);
        _displayRect.anchoredPosition = bounds.center;

        _fillDisplay.texture = _fillPersistentRT;
        RectTransform fillParent = _fillReferenceParent != null ? _fillReferenceParent : _referenceParent;
        if (fillParent == _referenceParent)
        {
            _fillDisplayRect.sizeDelta = _displayRect.sizeDelta;
            _fillDisplayRect.anchoredPosition = _displayRect.anchoredPosition;
        }
        else
        {
            // With a separate fill parent, the bounds are recomputed in that parent's space with
            // the same margin.
            Bounds fillBounds = ComputeChildBounds(fillParent);
            _fillDisplayRect.sizeDelta = new Vector2(fillBounds.size.x + margin * 2, fillBounds.size.y + margin * 2);
            _fillDisplayRect.anchoredPosition = fillBounds.center;
        }

        _hasValidContent = true;
        // The display rect may have moved or resized, so existing cutout masks must be rebaked
        // against it.
        if (_cutouts.Count > 0) _cutoutMaskDirty = true;
    }

    private void RefreshChildInnerOutlines()
    {
        int childCount = transform.childCount;
        for (int i = 0; i < childCount; i++)
        {
            // Only direct children are visited; each StateInnerOutline receives this component as
            // its owner.
            StateInnerOutline stateOutline = transform.GetChild(i).GetComponent<StateInnerOutline>();
            if (stateOutline != null) stateOutline.RefreshFromOwner(this);
        }
    }

    /// <summary>سوراخ موقتی روی لایه\u200Cهای نمایش (_outlineDisplay و _fillDisplay) -
    /// هر درخواست\u200Cکننده یه مدخلِ جدا (targetImage + requester) تو این لیست
    /// می\u200Cسازه. شکلِ روی لایه\u200Cی نمایش، نقطه\u200Cبه\u200Cنقطه زیرِ همین Image پاک
    /// می\u200Cشه - نه یه مستطیلِ دلخواه. با cutOutline=false فقط fill سوراخ
    /// می\u200Cشه و outline قابل\u200Cمشاهده می\u200Cمونه.</summary>
    public void AddCutout(Image targetImage, Object requester, bool cutOutline = true)
    {
        // Null images are ignored.
        if (targetImage == null) return;
        for (int i = 0; i < _cutouts.Count; i++)
        {
            // A repeat pair is ignored, so a second call with a different cutOutline value does
            // not change the stored flag.
            if (_cutouts[i].target == targetImage && _cutouts[i].requester == requester) return;
        }
        _cutouts.Add((targetImage, requester, cutOutline));
        _cutoutMaskDirty = true;
    }

    public void RemoveCutout(Image targetImage, Object requester)
    {
        // Walks backward so removing entries does not shift the indices still to be checked; every
        // matching entry is removed, and a missing pair changes nothing.
        for (int i = _cutouts.Count - 1; i >= 0; i--)
        {
            if (_cutouts[i].target == targetImage && _cutouts[i].requester == requester)
            {
                _cutouts.RemoveAt(i);
                _cutoutMaskDirty = true;
            }
        }
    }

    private void LateUpdate()
    {
        // Baking here means several AddCutout or RemoveCutout calls in one frame cost a single
        // bake, after that frame's Update calls.
        if (_cutoutMaskDirty) RebuildCutoutMask();
    }

    private void RebuildCutoutMask()
    {
        // Without the overlay material nothing is baked and the dirty flag stays set.
        if (_overlayCutoutMaterialInstance == null) return;

        for (int i = _cutouts.Count - 1; i >= 0; i--)
        {
            // Drops entries whose image has been destroyed, using Unity's null comparison.
            if (_cutouts[i].target == null) _cutouts.RemoveAt(i);
        }

        // Cutouts are switched off on both materials while there is nothing to cut or no content.
        // The flag stays set if entries remain, so a bake happens once a refresh succeeds.
        if (_cutouts.Count == 0 || _persistentRT == null || !_hasValidContent)
        {
            _overlayCutoutMaterialInstance.SetFloat(CutoutActiveId, 0f);
            if (_outlineOverlayMaterialInstance != null)
                _outlineOverlayMaterialInstance.SetFloat(CutoutActiveId, 0f);
            _cutoutMaskDirty = _cutouts.Count > 0;
            return;
        }
        _cutoutMaskDirty = false;

        // The fill mask takes every entry; the outline mask takes only entries that asked for
        // cutOutline.
        BakeCutoutMask(ref _cutoutMaskRT, outlineOnly: false, _overlayCutoutMaterialInstance);
        BakeCutoutMask(ref _outlineCutoutMaskRT, outlineOnly: true, _outlineOverlayMaterialInstance);
    }

    private void BakeCutoutMask(ref RenderTexture maskRT, bool outlineOnly, Material target)
    {
        if (target == null) return;

        bool any = false;
        for (int i = 0; i < _cutouts.Count; i++)
        {
            // For the fill mask any entry counts; for the outline mask one entry with cutOutline
            // is enough.
            if (!outlineOnly || _cutouts[i].cutOutline) { any = true; break; }
        }
        if (!any)
        {
            target.SetFloat(CutoutActiveId, 0f);
            return;
        }

        // The mask matches the outline texture's pixel size, so the same UVs address both.
        int rtWidth = _persistentRT.width;
        int rtHeight = _persistentRT.height;
        if (maskRT == null || maskRT.width != rtWidth || maskRT.height != rtHeight)
        {
            if (maskRT != null) { maskRT.Release(); Destroy(maskRT); }
            maskRT = new RenderTexture(rtWidth, rtHeight, 0, RenderTextureFormat.ARGB32);
            maskRT.filterMode = FilterMode.Bilinear;
            maskRT.wrapMode = TextureWrapMode.Clamp;
            maskRT.name = (outlineOnly ? "OutlineCutoutMaskRT" : "CutoutMaskRT") + "_" + name;
            maskRT.Create();
        }

        // Maps canvas units to mask pixels from the outline layer's own rect. For example, 351 px
        // over 234 units gives 1.5 px per unit, which equals the scale factor apart from ceiling
        // rounding.
        Vector2 sizeDelta = _displayRect.sizeDelta;
        float originX = _displayRect.anchoredPosition.x - sizeDelta.x * 0.5f;
        float originY = _displayRect.anchoredPosition.y + sizeDelta.y * 0.5f;
        float pxPerUnitX = rtWidth / sizeDelta.x;
        float pxPerUnitY = rtHeight / sizeDelta.y;

        RenderTexture prevActive = RenderTexture.active;
        RenderTexture.active = maskRT;
        GL.Clear(true, true, Color.clear);
        GL.PushMatrix();
        GL.LoadPixelMatrix(0, rtWidth, rtHeight, 0);

        for (int i = 0; i < _cutouts.Count; i++)
        {
            if (outlineOnly && !_cutouts[i].cutOutline) continue;
            Image img = _cutouts[i].target;
            // Inactive or sprite-less images are skipped for this bake but stay in the list.
            if (img.sprite == null || !img.gameObject.activeInHierarchy) continue;

            Rect childRect = GetCanvasSpaceRect(img.rectTransform, _referenceParent);
            float x = (childRect.xMin - originX) * pxPerUnitX;
            float y = (originY - childRect.yMax) * pxPerUnitY;
            float w = childRect.width * pxPerUnitX;
            float h = childRect.height * pxPerUnitY;

            Sprite sprite = img.sprite;
            Texture tex = sprite.texture;
            Rect source = new Rect(
                sprite.rect.x / tex.width, sprite.rect.y / tex.height,
                sprite.rect.width / tex.width, sprite.rect.height / tex.height);

            Graphics.DrawTexture(new Rect(x, y, w, h), tex, source, 0, 0, 0, 0, Color.white);
        }

        GL.PopMatrix();
        RenderTexture.active = prevActive;

        // The mask is bound before _CutoutActive is turned on.
        target.SetTexture(CutoutMaskId, maskRT);
        target.SetFloat(CutoutActiveId, 1f);
    }

    private void EnsurePersistentRT(int width, int height)
    {
        // Same-size requests reuse the existing texture; otherwise the old one is released and
        // destroyed before a new one replaces it.
        if (_persistentRT != null && _persistentRT.width == width && _persistentRT.height == height) return;

        if (_persistentRT != null)
        {
            _persistentRT.Release();
            Destroy(_persistentRT);
        }

        _persistentRT = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32);
        _persistentRT.filterMode = FilterMode.Bilinear;
        _persistentRT.wrapMode = TextureWrapMode.Clamp;
        _persistentRT.name = "OutlineRT_" + name;
        _persistentRT.Create();
    }

    private void EnsureFillPersistentRT(int width, int height)
    {
        // Same reuse-or-replace rule as the outline texture, kept separately because the fill
        // texture is displayed on its own layer.
        if (_fillPersistentRT != null && _fillPersistentRT.width == width && _fillPersistentRT.height == height) return;

        if (_fillPersistentRT != null)
        {
            _fillPersistentRT.Release();
            Destroy(_fillPersistentRT);
        }

        _fillPersistentRT = new RenderTexture(width, height, 0, RenderTextureFormat.ARGB32);
        _fillPersistentRT.filterMode = FilterMode.Bilinear;
        _fillPersistentRT.wrapMode = TextureWrapMode.Clamp;
        _fillPersistentRT.name = "FillRT_" + name;
        _fillPersistentRT.Create();
    }

    private void Update()
    {
        if (_fillDisplay == null) return;
        // The fill stays hidden until a refresh has produced content, and hides again when a
        // refresh fails.
        if (!_hasValidContent)
        {
            _fillDisplay.enabled = false;
            return;
        }
        _fillDisplay.enabled = true;

        // When no WorldMap instance exists, the zoomed-in colour is the target.
        bool zoomedOut = WorldMap.instance != null && WorldMap.instance.CurrentMapScale < fillVisibleBelowMapScale;
        Color target = zoomedOut ? fillColorZoomedOut : fillColorZoomedIn;

        float lerpFactor = fillTransitionDuration > 0f
            ? Mathf.Clamp01(Time.deltaTime / fillTransitionDuration)
            : 1f;
        // The stored colour, not the RawImage's colour, carries the fade between frames.
        _currentFillColor = Color.Lerp(_currentFillColor, target, lerpFactor);
        _fillDisplay.color = _currentFillColor;
    }

    private bool _hasValidContent;
    private int _pendingRetries;
    /// <summary>
    /// Controls only how often the warning repeats; it does not limit the number of attempts.
    /// </summary>
    private const int MaxPendingRetries = 15;
    private Color _currentFillColor;

    /// <summary>
    /// Returns the union of active RectTransform children in the given parent's local space, or a
    /// default zero-size box at the origin when there are none.
    /// </summary>
    private Bounds ComputeChildBounds(RectTransform referenceParent)
    {
        bool initialized = false;
        Bounds bounds = default;
        int childCount = transform.childCount;
        for (int i = 0; i < childCount; i++)
        {
            if (!(transform.GetChild(i) is RectTransform childRt)) continue;
            if (!childRt.gameObject.activeInHierarchy) continue;

            Rect childRect = GetCanvasSpaceRect(childRt, referenceParent);
            if (!initialized)
            {
                bounds = new Bounds(childRect.center, childRect.size);
                initialized = true;
            }
            else
            {
                bounds.Encapsulate(new Bounds(childRect.center, childRect.size));
            }
        }
        return bounds;
    }

    private Rect GetCanvasSpaceRect(RectTransform rt, RectTransform referenceParent)
    {
        // Uses only corner 0 (bottom-left) and corner 2 (top-right) after projecting them into the
        // parent; z is dropped by the Vector2 conversion.
        rt.GetWorldCorners(_cornerCache);
        Vector2 bl = referenceParent.InverseTransformPoint(_cornerCache[0]);
        Vector2 tr = referenceParent.InverseTransformPoint(_cornerCache[2]);
        return new Rect(bl, tr - bl);
    }

    /// <summary>
    /// The layer objects live under other parents, so they are destroyed here explicitly along with
    /// the textures and material copies this component created.
    /// </summary>
    private void OnDestroy()
    {
        if (_persistentRT != null)
        {
            _persistentRT.Release();
            Destroy(_persistentRT);
        }
        if (_fillPersistentRT != null)
        {
            _fillPersistentRT.Release();
            Destroy(_fillPersistentRT);
        }
        if (_cutoutMaskRT != null)
        {
            _cutoutMaskRT.Release();
            Destroy(_cutoutMaskRT);
        }
        if (_outlineCutoutMaskRT != null)
        {
            _outlineCutoutMaskRT.Release();
            Destroy(_outlineCutoutMaskRT);
        }
        if (_outlineMaterialInstance != null) Destroy(_outlineMaterialInstance);
        if (_fillMaterialInstance != null) Destroy(_fillMaterialInstance);
        if (_overlayCutoutMaterialInstance != null) Destroy(_overlayCutoutMaterialInstance);
        if (_outlineOverlayMaterialInstance != null) Destroy(_outlineOverlayMaterialInstance);
        if (_outlineDisplay != null) Destroy(_outlineDisplay.gameObject);
        if (_fillDisplay != null) Destroy(_fillDisplay.gameObject);
    }
}
