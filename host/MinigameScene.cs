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
        var ui = _canvas.Find("UIManager").GetComponent<UIManager>();
        Set(ui, "_rightMinigame", BuildBlackjack());
        Set(ui, "_leftMinigame", BuildJousting());
    }

    // A minigame button at the screen's side, slid out (anchors [1]) until the game is set up,
    // locked until the tutorial ends (ActiveBlackjackButton / ActiveJoustingButton).
    static Button MinigameButton(string name, Component game, string lockField, float x, UnityEngine.Events.UnityAction onClick)
    {
        Button button = Button(name, _canvas, onClick);
        var rt = (RectTransform)button.transform;
        rt.anchorMin = new Vector2(x, 0.1f);
        rt.anchorMax = new Vector2(x + 0.12f, 0.2f);
        rt.sizeDelta = Vector2.zero;
        button.interactable = false;
        Set(game, lockField, UI(name + "Lock", button.transform, typeof(Image)));
        return button;
    }

    // Blackjack: the card prefab it deals (shadow; pivot → face → suit, number, face number,
    // character), the box the dealt cards go in and the two card backs.
    static RectTransform BuildBlackjack()
    {
        var bj = Add<BlackjackManager>("BlackjackManager");
        GameObject card = UI("BlackjackCard", Prefabs);
        UI("Shadow", card.transform, typeof(Image));
        Transform face = UI("Face", UI("Pivot", card.transform).transform).transform;
        foreach (string part in new[] { "Suit", "Number", "FaceNumber", "Character" })
            UI(part, face, typeof(Image)).SetActive(part == "Suit" || part == "Number");
        Set(bj, "_baseCardPrefab", (RectTransform)card.transform);
        Transform table = UI("BlackjackTable", _canvas).transform;
        Set(bj, "_cardBox", UI("BlackjackCardBox", table).transform);
        Set(bj, "_backCard", (RectTransform)UI("BlackjackBackCard", table, typeof(Image)).transform);
        Set(bj, "_backCardSecond", (RectTransform)UI("BlackjackBackCardSecond", table, typeof(Image)).transform);
        Button button = MinigameButton("GetReadyBlackJack", bj, "_blackjackLock", 1f, bj.GetReadyBlackJack);
        Set(bj, "_blackjackButton", button);
        return (RectTransform)button.transform;
    }

    // The jousting field (shown while a joust runs): two riders with their shields, two lances
    // with their points, the two turn points and the 18 score toggles (3 passes × 3 per rider).
    static RectTransform BuildJousting()
    {
        var j = Add<Jousting>("Jousting");
        GameObject field = UI("JoustingField", _canvas);
        Rect(field, 0, 0, 1080, 1920);
        RectTransform Rider(string name, float x, float yRotation)
        {
            GameObject rider = UI(name, field.transform, typeof(Image), typeof(Animator));
            Rect(rider, x, -60, 120, 160).eulerAngles = new Vector3(0, yRotation, 0);
            Rect(UI(name + "Shield", rider.transform, typeof(Image)), 30, 80, 60, 100);
            GameObject lance = UI(name + "Lance", field.transform, typeof(Image));
            Rect(lance, x, -60, 160, 10).eulerAngles = new Vector3(0, yRotation, 10);
            Rect(UI(name + "LancePoint", lance.transform), 160, 0, 10, 10);
            return (RectTransform)rider.transform;
        }
        RectTransform us = Rider("OurRider", -340, 0), enemy = Rider("EnemyRider", 340, 180);
        Set(j, "_parentRectTransform", (RectTransform)field.transform);
        Set(j, "_us", us);
        Set(j, "_enemy", enemy);
        Set(j, "_ourShield", us.GetChild(0));
        Set(j, "_enemyShield", enemy.GetChild(0));
        Set(j, "_ourLance", field.transform.Find("OurRiderLance"));
        Set(j, "_enemyLance", field.transform.Find("EnemyRiderLance"));
        Set(j, "_ourLancePoint", field.transform.Find("OurRiderLance").GetChild(0));
        Set(j, "_enemyLancePoint", field.transform.Find("EnemyRiderLance").GetChild(0));
        Set(j, "_turnPoints", new[] { Rect(UI("TurnPoint0", field.transform), -440, -60, 10, 10), Rect(UI("TurnPoint1", field.transform), 440, -60, 10, 10) });
        Set(j, "_scoresToggle", Many<Toggle>("JoustScore", 18, UI("JoustScoreToggles", UI("JoustScores", field.transform).transform).transform));
        Set(j, "_partiesGameObject", _canvas.Find("Bars").gameObject);
        field.SetActive(false);
        Button button = MinigameButton("GetReadyJousting", j, "_joustingLock", -0.12f, j.GetReadyJousting);
        Set(j, "_joustingButton", button);
        return (RectTransform)button.transform;
    }

    // The cloud storm over the map (built after it): a small pool of clouds, their shadows and the
    // five-tap counter on the map's panel; the storm's panel (score, timer and score sliders) shows
    // while a storm runs, the map's Buttons hide.
    static void BuildClouds()
    {
        var spawner = Add<CloudSpawner>("CloudSpawner");
        Transform map = Named<RectTransform>("MapPanel");
        Set(spawner, "_poolSize", 20);
        Set(spawner, "_buttons", Named<RectTransform>("MapButtons").gameObject);
        Set(spawner, "_cloudParent", Rect(UI("Clouds", map), 0, 0, 1080, 1920));
        Set(spawner, "_cloudShadowParent", Rect(UI("CloudShadows", map), 0, 0, 1080, 1920));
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
        Image[] counter = Many<Image>("CloudCounter", 5, UI("CloudCounters", map).transform);
        // Unlit until a tap lights one (the counter's shadow colour).
        foreach (Image i in counter) i.color = new Color(0, 0, 0, 0.3f);
        Set(spawner, "_cloudCounter", counter);
        GameObject panel = UI("StormPanel", _canvas, typeof(Animator));
        Set(spawner, "_chaosDataParentAnimator", panel.GetComponent<Animator>());
        Set(spawner, "_scoreNumText", Add<RTLTextMeshPro>("StormScore", panel.transform));
        Set(spawner, "_scoreSlider", Add<Slider>("StormScoreSlider", panel.transform));
        Set(spawner, "_timerSlider", UI("StormTimer", panel.transform, typeof(Slider), typeof(Animator)).GetComponent<Slider>());
        panel.SetActive(false);
    }
}
