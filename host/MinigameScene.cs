using System.Collections.Generic;
using System.Linq;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The mini-games: blackjack, jousting and the cloud storm.
public static partial class SceneBuilder
{
    static void BuildMinigames()
    {
        Add<BlackjackManager>("BlackjackManager");
        Add<Jousting>("Jousting");
        BuildClouds();
    }

    // The cloud storm over the map: a small pool of clouds, their shadows and the five-tap counter.
    static void BuildClouds()
    {
        var spawner = Add<CloudSpawner>("CloudSpawner");
        Set(spawner, "_poolSize", 10);
        Set(spawner, "_cloudParent", (RectTransform)UI("Clouds", _canvas).transform);
        Set(spawner, "_cloudShadowParent", (RectTransform)UI("CloudShadows", _canvas).transform);
        GameObject cloud = UI("Cloud", Prefabs, typeof(Image), typeof(Cloud), typeof(Animator));
        cloud.GetComponent<Animator>().enabled = false;
        Set(spawner, "_cloudPrefab", cloud.GetComponent<Image>());
        GameObject storm = UI("StormCloud", Prefabs, typeof(Image), typeof(Cloud), typeof(Animator));
        storm.GetComponent<Animator>().enabled = false;
        Set(spawner, "_stormCloudPrefab", storm.GetComponent<Image>());
        Set(spawner, "_cloudShadowPrefab", Add<Image>("CloudShadow", Prefabs));
        Set(spawner, "_cloudSprites", Enumerable.Range(0, 3).Select(i => Sprite.CreateBlank("Cloud" + i, 200, 120)).ToArray());
        Set(spawner, "_cloudSpritesShadows", Enumerable.Range(0, 3).Select(i => Sprite.CreateBlank("CloudShadow" + i, 200, 120)).ToArray());
        Set(spawner, "_popSFX", new[] { AudioClip.CreateBlank("Pop") });
        Set(spawner, "_cloudCounter", Many<Image>("CloudCounter", 5, UI("CloudCounters", _canvas).transform));
    }
}
