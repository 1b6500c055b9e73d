using System.Collections.Generic;
using System.Linq;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The weather layers over the screen.
public static partial class SceneBuilder
{
    static void BuildWeather()
    {
        var wm = Add<WeatherManager>("WeatherManager");
        // Two screen-sized canvases: the layers slide in on the low one; the light layer moves to
        // the high one during the blizzard.
        Canvas low = Add<Canvas>("WeatherLowLayer");
        Canvas high = Add<Canvas>("WeatherHighLayer");
        low.sortingOrder = 1;
        high.sortingOrder = 2;
        Rect(low.gameObject, 0, 0, Screen.width, Screen.height);
        Rect(high.gameObject, 0, 0, Screen.width, Screen.height);
        Set(wm, "_canvasLowLayer", low);
        Set(wm, "_canvasHighLayer", high);
        foreach (string layer in new[] { "_snowNotMuch", "_snowALot", "_rainNotMuch", "_rainALot" })
        {
            // A screen-high layer hangs above the canvas top: at y 0 it is out of sight, at
            // -height it covers the screen, at -2 heights it has left.
            GameObject go = UI(layer.TrimStart('_'), low.transform, typeof(Image));
            var rt = Rect(go, 0, 0, Screen.width, Screen.height);
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 1);
            rt.pivot = new Vector2(0.5f, 0);
            go.SetActive(false);
            Set(wm, layer, (RectTransform)go.transform);
            // Each layer has its own material, so its scroll offsets are its own.
            Set(wm, layer + "Material", new Material(Shader.Find("Weather")) { name = layer.TrimStart('_') });
        }
        // Over the layers: the frost (clear until winter fades it in), the winter and storm tints
        // and the thunder flash (off at the start).
        var images = new Dictionary<string, Color>
        {
            ["_frozenScreen"] = new Color(1, 1, 1, 0),
            ["_frozenColorImage"] = new Color(0.6f, 0.8f, 1, 0.3f),
            ["_stormColorImage"] = new Color(0.2f, 0.2f, 0.3f, 0.3f),
            ["_thunder"] = new Color(1, 1, 1, 0),
        };
        foreach (var image in images)
        {
            Image im = Add<Image>(image.Key.TrimStart('_'), high.transform);
            Rect(im.gameObject, 0, 0, Screen.width, Screen.height);
            im.color = image.Value;
            im.gameObject.SetActive(image.Key == "_frozenScreen");
            Set(wm, image.Key, im);
        }
        // Each sound lasts until the loop plays it again.
        Set(wm, "_windSFX", AudioClip.CreateBlank("Wind", 5));
        Set(wm, "_blizzardSFX", AudioClip.CreateBlank("Blizzard", 9));
        Set(wm, "_rainSFX", AudioClip.CreateBlank("Rain", 60));
        Set(wm, "_thunderSFX", AudioClip.CreateBlank("Thunder", 3));
    }
}
