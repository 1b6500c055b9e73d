/*
 * Gives a state's Image its own copy of an inner-outline shader material. The outline colour and
 * thickness come from the nearest PuzzleShapeOutline up the parent chain unless the inspector
 * overrides them, and a fresh copy is built whenever the owner is refreshed or the parent changes.
 * Two passing effects share that material: a conquest wipe and a colour pulse highlight. Each is
 * kept in fields and pushed again every LateUpdate while active. While a pulse is on, the Image is
 * registered as a cutout with the current owner. Every public method does nothing until Awake has
 * made the material, and Awake skips that when no source material is assigned.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class StateInnerOutline : MonoBehaviour
{
    [Header("Override (leave off to inherit from the owning territory's border)")]
    [SerializeField] private bool _useCustomColor;
    [SerializeField] private Color _customColor = Color.white;

    [SerializeField] private bool _useCustomThickness;
    [SerializeField] private float _customThicknessPx = 5f;

    [Header("Conquest wipe (driven per-frame by WarsManager during an attack - see SetConquestWipe)")]
    [SerializeField] private float _wipeSerrationFrequency = 10f;
    [SerializeField] private float _wipeSerrationAmplitude = 0.06f;
    [SerializeField] private float _wipeSoftness = 0.03f;
    [Tooltip("Width (in this sprite's own local 0-1 space) of the crisp line riding the wipe front - the main visible signal, styled like the state's own outline band.")]
    [SerializeField] private float _wipeFrontLineWidth = 0.03f;

    [Header("Reference")]
    [Tooltip("Material made from the UI/StateInnerOutline shader. Only set this manually - a per-state instance is created from it at runtime.")]
    [SerializeField] private Material _outlineMaterialSource;

    private Image _image;
    private Material _materialInstance;
    /// <summary>
    /// Owner from the last RefreshFromOwner call; its current fill is used as the defender fill and
    /// as the pulse's current fill.
    /// </summary>
    private PuzzleShapeOutline _owner;
    /// <summary>
    /// Supplies the attacker fill for the wipe; when null the shader gets a clear colour.
    /// </summary>
    private PuzzleShapeOutline _wipeAttacker;

    private bool _wipeActive;
    private float _wipeProgress;
    private Vector2 _wipeDirection = Vector2.right;
    private Color _wipeLineColor;
    private Color _wipeFillTint = Color.white;

    private bool _highlightActive;
    private Color _highlightColor = Color.white;
    private Color _highlightLineColor = Color.white;
    private bool _highlightAffectsBorder = true;
    /// <summary>
    /// With no previous owner, the alternate wash, and then clear, stands in as the previous fill.
    /// </summary>
    private PuzzleShapeOutline _highlightPreviousOwner;
    private Color? _highlightAlternateFillWash;
    /// <summary>
    /// Owner this Image is now registered with as a cutout, kept so that a change of owner removes
    /// the old registration before adding the new one.
    /// </summary>
    private PuzzleShapeOutline _highlightCutoutOwner;

    /// <summary>
    /// Resolved outline colour and thickness, cached so that each rebuilt material gets the same
    /// values.
    /// </summary>
    private Color _lastColor = Color.white;
    private float _lastThicknessPx = 5f;

    //True only while the Image is actually using this component's own runtime-created material instance.
    public bool IsMaterialBound => _image != null && _materialInstance != null && _image.material == _materialInstance;

    /// <summary>
    /// Property IDs are resolved once per class, so the per-frame setters avoid string lookups.
    /// </summary>
    private static readonly int OutlineColorId = Shader.PropertyToID("_OutlineColor");
    private static readonly int OutlineThicknessId = Shader.PropertyToID("_OutlineThicknessPx");
    private static readonly int SpriteUvRectId = Shader.PropertyToID("_SpriteUvRect");
    private static readonly int WipeActiveId = Shader.PropertyToID("_WipeActive");
    private static readonly int WipeProgressId = Shader.PropertyToID("_WipeProgress");
    private static readonly int WipeDirectionId = Shader.PropertyToID("_WipeDirection");
    private static readonly int WipeLineColorId = Shader.PropertyToID("_WipeLineColor");
    private static readonly int WipeFillTintId = Shader.PropertyToID("_WipeFillTint");
    private static readonly int WipeDefenderFillId = Shader.PropertyToID("_WipeDefenderFill");
    private static readonly int WipeAttackerFillId = Shader.PropertyToID("_WipeAttackerFill");
    private static readonly int WipeSerrationFreqId = Shader.PropertyToID("_WipeSerrationFreq");
    private static readonly int WipeSerrationAmpId = Shader.PropertyToID("_WipeSerrationAmp");
    private static readonly int WipeSoftnessId = Shader.PropertyToID("_WipeSoftness");
    private static readonly int WipeFrontLineWidthId = Shader.PropertyToID("_WipeFrontLineWidth");
    private static readonly int HighlightActiveId = Shader.PropertyToID("_HighlightActive");
    private static readonly int HighlightColorId = Shader.PropertyToID("_HighlightColor");
    private static readonly int HighlightLineColorId = Shader.PropertyToID("_HighlightLineColor");
    private static readonly int HighlightAffectsEdgeId = Shader.PropertyToID("_HighlightAffectsEdge");
    private static readonly int HighlightCurrentFillId = Shader.PropertyToID("_HighlightCurrentFill");
    private static readonly int HighlightPreviousFillId = Shader.PropertyToID("_HighlightPreviousFill");

    private void Awake()
    {
        _image = GetComponent<Image>();

        // Leaving the component disabled with no material means every later call returns at its
        // null check.
        if (_outlineMaterialSource == null)
        {
            Debug.LogWarning($"StateInnerOutline on {name}: Outline Material Source is unassigned - inner outline disabled.", this);
            enabled = false;
            return;
        }

        // This first copy lasts only briefly, because RefreshFromOwner builds another and destroys
        // this one.
        _materialInstance = new Material(_outlineMaterialSource);
        RefreshFromOwner();
    }

    private void OnTransformParentChanged()
    {
        //Inert until Awake has created the material instance.
        if (_materialInstance != null)
        {
            RefreshFromOwner();
        }
    }

    /// <summary>
    /// Converts the sprite's pixel rect into normalised min/max UVs of its texture. For example, a
    /// 256x128 rect at (256,0) in a 1024x512 texture gives (0.25, 0, 0.5, 0.25). With no sprite or
    /// texture, the value from the source material is kept.
    /// </summary>
    private void ApplySpriteUvRect(Material mat)
    {
        Sprite sprite = _image.sprite;

        if (sprite == null || sprite.texture == null)
        {
            return;
        }

        Texture texture = sprite.texture;

        Vector4 spriteUvRect = new Vector4(
            sprite.rect.x / texture.width,
            sprite.rect.y / texture.height,
            (sprite.rect.x + sprite.rect.width) / texture.width,
            (sprite.rect.y + sprite.rect.height) / texture.height);

        mat.SetVector(SpriteUvRectId, spriteUvRect);
    }

    [ContextMenu("Refresh From Owner")]
    public void RefreshFromOwner()
    {
        // GetComponentInParent also checks this object itself, and returns null when no owner
        // exists; the custom values are then used.
        RefreshFromOwner(GetComponentInParent<PuzzleShapeOutline>());
    }

    //Lets the owning PuzzleShapeOutline be passed in directly rather than searched for up the parent chain.
    public void RefreshFromOwner(PuzzleShapeOutline owner)
    {
        if (_materialInstance == null)
        {
            return;
        }

        _owner = owner;
        // Runs before the fields are rebuilt, so an active pulse's cutout moves from the old owner
        // to the new one.
        SyncHighlightCutout();

        _lastColor = (_useCustomColor || owner == null) ? _customColor : owner.outlineColor;

        //Only half of the owner's outline width applies to this inner band.
        _lastThicknessPx = (_useCustomThickness || owner == null)
            ? _customThicknessPx
            : owner.outlineWidthPx / 2f;

        // The wipe fields are passed in, so a rebuild in the middle of an attack keeps the front
        // where it was; the highlight state is applied inside BuildMaterial.
        AssignNewMaterial(BuildMaterial(_wipeActive, _wipeProgress, _wipeDirection, _wipeLineColor, _wipeFillTint));
    }

    public void SetConquestWipe(float progress, Vector2 direction, Color lineColor, Color fillTint, PuzzleShapeOutline attacker = null)
    {
        if (_materialInstance == null)
        {
            return;
        }

        _wipeActive = true;
        // Progress is held to 0..1, so a value of 1.3 is treated as a finished wipe.
        _wipeProgress = Mathf.Clamp01(progress);
        // A direction with a squared length up to 1e-6 falls back to pointing right instead of
        // being normalised.
        _wipeDirection = direction.sqrMagnitude > 1e-6f ? direction.normalized : Vector2.right;
        _wipeLineColor = lineColor;
        _wipeFillTint = fillTint;
        _wipeAttacker = attacker;

        UpdateWipeMaterials();
    }

    public void ClearConquestWipe()
    {
        if (_materialInstance == null)
        {
            return;
        }

        _wipeActive = false;
        // The shader is sent wipe-off once here; after this LateUpdate stops pushing wipe values.
        _wipeAttacker = null;

        UpdateWipeMaterials();
    }

    //"Color Pulse": highlights this state with the given fill colour, optionally with a separate
    //line colour and optionally also tinting the outer edge. The previous owner's fill (or, when
    //there is none, the alternate fill wash) is passed on to the shader as the previous fill.
    public void SetColorPulse(Color fillColor, Color? lineColor = null, PuzzleShapeOutline previousOwner = null, Color? alternateFillWash = null, bool affectsBorder = true)
    {
        if (_materialInstance == null)
        {
            return;
        }

        _highlightActive = true;
        _highlightAffectsBorder = affectsBorder;
        _highlightColor = fillColor;
        // When no line colour is given, the line uses the fill colour.
        _highlightLineColor = lineColor ?? fillColor;
        _highlightPreviousOwner = previousOwner;
        _highlightAlternateFillWash = alternateFillWash;

        UpdateHighlightMaterials();
    }

    public void ClearColorPulse()
    {
        if (_materialInstance == null)
        {
            return;
        }

        _highlightActive = false;
        // Clearing these stops the next pulse from inheriting an old previous fill.
        _highlightPreviousOwner = null;
        _highlightAlternateFillWash = null;

        // With the pulse off, the desired owner is null, so this removes the cutout before the
        // final push.
        SyncHighlightCutout();
        UpdateHighlightMaterials();
    }

    private void LateUpdate()
    {
        //Re-asserted every frame the wipe (or highlight) is active, rather than only on state
        //change, so that the Image keeps using this instance. Also applied to materialForRendering
        //directly when it differs from the instance.
        if (_wipeActive)
        {
            UpdateWipeMaterials();
        }

        if (_highlightActive)
        {
            UpdateHighlightMaterials();
        }
    }

    /// <summary>
    /// Rebinds the instance if something replaced the Image's material. It also writes the same
    /// values to the rendering material when the Image draws through a different one, since values
    /// on the instance alone would not reach the screen.
    /// </summary>
    private void UpdateWipeMaterials()
    {
        if (_image.material != _materialInstance)
        {
            _image.material = _materialInstance;
        }

        ApplyWipeProperties(_materialInstance);

        Material rendering = _image.materialForRendering;

        if (rendering != _materialInstance)
        {
            ApplyWipeProperties(rendering);
        }
    }

    private void ApplyWipeProperties(Material mat)
    {
        mat.SetFloat(WipeActiveId, _wipeActive ? 1f : 0f);
        mat.SetFloat(WipeProgressId, _wipeProgress);
        mat.SetVector(WipeDirectionId, _wipeDirection);
        mat.SetColor(WipeLineColorId, _wipeLineColor);
        mat.SetColor(WipeFillTintId, _wipeFillTint);
        // The defender fill is read live from the owner each call, so a change to the owner's fill
        // during a wipe shows up on the next frame.
        mat.SetColor(WipeDefenderFillId, _owner != null ? _owner.CurrentFillColor : Color.clear);
        mat.SetColor(WipeAttackerFillId, _wipeAttacker != null ? _wipeAttacker.CurrentFillColor : Color.clear);
    }

    private void UpdateHighlightMaterials()
    {
        if (_image.material != _materialInstance)
        {
            _image.material = _materialInstance;
        }

        SyncHighlightCutout();
        ApplyHighlightProperties(_materialInstance);

        Material rendering = _image.materialForRendering;

        if (rendering != _materialInstance)
        {
            ApplyHighlightProperties(rendering);
        }
    }

    //While a pulse is active the cutout is registered with this state's current owner; otherwise
    //it is removed from whichever owner it was registered with.
    private void SyncHighlightCutout()
    {
        // A cutout is wanted only while the pulse is on and an owner exists.
        PuzzleShapeOutline desiredOwner = _highlightActive ? _owner : null;

        // Returning when nothing changed keeps the per-frame calls from adding the same cutout
        // again.
        if (desiredOwner == _highlightCutoutOwner)
        {
            return;
        }

        if (_highlightCutoutOwner != null)
        {
            _highlightCutoutOwner.RemoveCutout(_image, this);
        }

        if (desiredOwner != null)
        {
            desiredOwner.AddCutout(_image, this);
        }

        _highlightCutoutOwner = desiredOwner;
    }

    private void ApplyHighlightProperties(Material mat)
    {
        mat.SetFloat(HighlightActiveId, _highlightActive ? 1f : 0f);
        mat.SetColor(HighlightColorId, _highlightColor);
        mat.SetColor(HighlightLineColorId, _highlightLineColor);
        mat.SetFloat(HighlightAffectsEdgeId, _highlightAffectsBorder ? 1f : 0f);
        mat.SetColor(HighlightCurrentFillId, _owner != null ? _owner.CurrentFillColor : Color.clear);
        // The previous fill is chosen in this order: the previous owner's current fill, then the
        // alternate wash, then clear.
        mat.SetColor(HighlightPreviousFillId, _highlightPreviousOwner != null ? _highlightPreviousOwner.CurrentFillColor : (_highlightAlternateFillWash ?? Color.clear));
    }

    /// <summary>
    /// Each call makes a new copy of the source material with the sprite UVs, the cached outline
    /// values, the given wipe state, the inspector's serration, softness and front-line settings,
    /// and the current highlight state. The serration and softness fields are written only here, so
    /// inspector changes take effect at the next rebuild.
    /// </summary>
    private Material BuildMaterial(bool wipeActive, float wipeProgress, Vector2 wipeDirection, Color lineColor, Color fillTint)
    {
        Material mat = new Material(_outlineMaterialSource);

        ApplySpriteUvRect(mat);
        mat.SetColor(OutlineColorId, _lastColor);
        mat.SetFloat(OutlineThicknessId, _lastThicknessPx);

        mat.SetFloat(WipeActiveId, wipeActive ? 1f : 0f);
        mat.SetFloat(WipeProgressId, wipeProgress);
        mat.SetVector(WipeDirectionId, wipeDirection);
        mat.SetColor(WipeLineColorId, lineColor);
        mat.SetColor(WipeFillTintId, fillTint);
        mat.SetFloat(WipeSerrationFreqId, _wipeSerrationFrequency);
        mat.SetFloat(WipeSerrationAmpId, _wipeSerrationAmplitude);
        mat.SetFloat(WipeSoftnessId, _wipeSoftness);
        mat.SetFloat(WipeFrontLineWidthId, _wipeFrontLineWidth);

        ApplyHighlightProperties(mat);

        return mat;
    }

    /// <summary>
    /// The Image is switched to the new material before the old one is destroyed, so it never
    /// points at a destroyed material.
    /// </summary>
    private void AssignNewMaterial(Material newMaterial)
    {
        Material oldMaterial = _materialInstance;

        _materialInstance = newMaterial;
        _image.material = _materialInstance;

        if (oldMaterial != null)
        {
            Destroy(oldMaterial);
        }
    }

    /// <summary>
    /// Removing the cutout keeps the owner from holding this Image, and the material made with new
    /// Material belongs to this component, so it is destroyed here.
    /// </summary>
    private void OnDestroy()
    {
        if (_highlightCutoutOwner != null)
        {
            _highlightCutoutOwner.RemoveCutout(_image, this);
        }

        if (_materialInstance != null)
        {
            Destroy(_materialInstance);
        }
    }

    /// <summary>
    /// The colour and thickness are read back from the material instance itself; a clear colour
    /// with a thickness of -1 means no instance exists.
    /// </summary>
    public string DebugDescribe()
    {
        bool imageUsesInstance = IsMaterialBound;

        Color matColor = _materialInstance != null ? _materialInstance.GetColor(OutlineColorId) : Color.clear;
        float matThickness = _materialInstance != null ? _materialInstance.GetFloat(OutlineThicknessId) : -1f;
        string imageShaderName = _image != null && _image.material != null ? _image.material.shader.name : "<none>";

        return $"{name}: sourceAssigned={_outlineMaterialSource != null} " +
               $"materialInstance={_materialInstance != null} imageUsesInstance={imageUsesInstance} imageShader={imageShaderName} " +
               $"matColor=({matColor.r:F2},{matColor.g:F2},{matColor.b:F2},{matColor.a:F2}) matThickness={matThickness} " +
               $"useCustomColor={_useCustomColor} useCustomThickness={_useCustomThickness}";
    }
}
