/*
 * Places one UI image per region on a canvas, reading region records from a JSON text asset and
 * sprites from a Resources folder. CreateMap runs from the component's context menu and parses the
 * JSON through RegionWrapper, RegionData and NormalizedPoint. It indexes every loaded sprite by
 * name and sorts the regions top row first, left to right within a row. It then instantiates the
 * prefab under the canvas for each region whose sprite name matches, at native size and centered
 * on its normalized point scaled to the canvas. Missing inputs, empty JSON or an empty folder stop
 * it with an error; unmatched names are counted and skipped, and existing children are left in
 * place.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class NormalizedPoint
{
    public float x;
    public float y;
}

[System.Serializable]
public class RegionData
{
    public string name;
    public string group;
    public string render_name;
    public string sprite_name;
    /// <summary>
    /// Fractions of the canvas width and height measured from its top-left corner, with y growing
    /// downward; CreateMap both sorts and places regions by this point.
    /// </summary>
    public NormalizedPoint original_center_normalized;
}

[System.Serializable]
public class RegionWrapper
{
    /// <summary>
    /// JsonUtility matches fields by name, so the JSON root must be an object whose "regions" array
    /// holds objects keyed like RegionData's fields.
    /// </summary>
    public List<RegionData> regions;
}

public class RegionFromAtlasBuilder : MonoBehaviour
{

    [Header("Setup")]
    public RectTransform canvasRect;                     // Canvas به عنوان والد
    public GameObject regionPrefab;                      // GameObject با Image و RectTransform
    public TextAsset jsonAsset;                          // فایل regions.json
    [Tooltip("نام پوشه‌ی زیر Resources که Spriteها در آن هستند")]
    public string spriteFolderPath = "RegionSprites";

    [ContextMenu("🧱 Create Region Map from Folder")]
    public void CreateMap()
    {
        if (canvasRect == null || regionPrefab == null || jsonAsset == null)
        {
            Debug.LogError("❌ لطفاً canvasRect و regionPrefab و jsonAsset را در Inspector پر کنید.");
            return;
        }

        // بارگذاری JSON
        RegionWrapper wrapper = JsonUtility.FromJson<RegionWrapper>(jsonAsset.text);
        if (wrapper == null || wrapper.regions == null || wrapper.regions.Count == 0)
        {
            Debug.LogError("❌ فایل JSON معتبر نیست یا هیچ Region ندارد.");
            return;
        }

        // بارگذاری Spriteها از Resources/spriteFolderPath
        Sprite[] loadedSprites = Resources.LoadAll<Sprite>(spriteFolderPath);
        Dictionary<string, Sprite> spriteDict = new();

        if (loadedSprites.Length == 0)
        {
            Debug.LogError($"❌ هیچ اسپرایتی در Resources/{spriteFolderPath} یافت نشد. مطمئن شو atlas در Resources و نامش درست است.");
            return;
        }

        Debug.Log($"📦 {loadedSprites.Length} Sprite بارگذاری شد از Resources/{spriteFolderPath}:");
        foreach (var loadedSprite in loadedSprites)
        {
            // Names act as keys, so when two sprites share a name the later one replaces the
            // earlier.
            spriteDict[loadedSprite.name] = loadedSprite;
            Debug.Log($"\u2003✔️ Sprite: {loadedSprite.name}");
        }

        // Instantiate with a parent appends each instance as the last child, so this order sets
        // sibling order: lower rows, and regions further right within a row, draw over earlier
        // ones.
        wrapper.regions.Sort(delegate (RegionData a, RegionData b)
        {
            // Smaller y sorts first, and because y is measured downward that is the higher row.
            int rowComparison = a.original_center_normalized.y.CompareTo(b.original_center_normalized.y);
            if (rowComparison != 0)
            {
                return rowComparison; // اگر ردیف متفاوت است، از این مقدار استفاده می‌کنیم
            }

            // اگر در یک ردیف هستند، از مقدار X استفاده می‌کنیم
            return a.original_center_normalized.x.CompareTo(b.original_center_normalized.x);
        });


        int created = 0, notFound = 0;
        foreach (var region in wrapper.regions)
        {
            string spriteName = region.sprite_name;
            Debug.Log("🔎 Looking for sprite: " + spriteName);

            if (!spriteDict.TryGetValue(spriteName, out Sprite sprite))
            {
                Debug.LogWarning($"⚠️ Sprite '{spriteName}' not found in spriteDict.");
                notFound++;
                continue;
            }

            GameObject newRegion = Instantiate(regionPrefab, canvasRect);
            newRegion.name = region.name;

            // The prefab needs an Image component; SetNativeSize then sizes the rect to the
            // sprite's pixel size.
            Image img = newRegion.GetComponent<Image>();
            img.sprite = sprite;
            img.SetNativeSize();

            RectTransform rt = newRegion.GetComponent<RectTransform>();
            // Anchoring both corners at the top-left makes anchoredPosition an offset from the
            // canvas's top-left corner, and the centered pivot puts the region's middle at that
            // point.
            rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0.5f, 0.5f);

            float canvasWidth = canvasRect.rect.width;
            float canvasHeight = canvasRect.rect.height;

            // Example: on a 1920 by 1080 canvas a center of (0.25, 0.5) gives anchoredPosition
            // (480, -540); y is negated because it runs downward from the top anchor.
            float posX = region.original_center_normalized.x * canvasWidth;
            float posY = -region.original_center_normalized.y * canvasHeight;

            rt.anchoredPosition = new Vector2(posX, posY);
            created++;
        }

        Debug.Log($"✅ Region map created. ساخته‌شده: {created} | پیدانشده: {notFound}");
    }
}
