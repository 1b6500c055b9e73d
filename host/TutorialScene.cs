using System.Linq;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The guided tutorial and its pointer hand. Built after the map: the steps point at its states and
// lock its plus, confirm and cross Buttons.
public static partial class SceneBuilder
{
    static T Named<T>(string name) where T : Component => _canvas.GetComponentsInChildren<T>(true).First(c => c.name == name);

    static void BuildTutorial()
    {
        var tm = Add<TutorialManager>("TutorialManager");
        var wars = Named<WarsManager>("WarsManager");
        var panel = Named<RectTransform>("MapPanel");
        RectTransform a = Named<RectTransform>("A"), b = Named<RectTransform>("B"), c = Named<RectTransform>("C");

        // The text board at the top: the step's text (its Animator shows each new text) and OK.
        var board = UI("TutorialBoard", _canvas);
        Rect(board, 0, 700, 900, 300);
        var text = UI("TutorialText", board.transform, typeof(RTLTextMeshPro), typeof(Animator)).GetComponent<RTLTextMeshPro>();
        var ok = Button("OkButton", board.transform, () => tm.NextState(tm.NextTutorialState));
        Rect(ok.gameObject, 0, -100, 200, 80);
        ok.gameObject.SetActive(false);
        var overlay = UI("TutorialOverlay", _canvas, typeof(Image));
        Rect(overlay, 0, 0, 1080, 1920);

        // The map Button opens the map (locked until step 0), the card Button on the map goes back
        // to the cards; each completes the steps that wait for it.
        void OpenMap(bool open)
        {
            if (!open) wars.ResetTool(true);
            panel.gameObject.SetActive(open);
            WorldMap.instance.enabled = open;
            CardManager.instance.MapStatus(open);
            CardController.instance.MapStatus(open);
            if (open) CardManager.instance.MapVisited();
        }
        var map = Button("MapButton", _canvas, () => OpenMap(true), () => tm.NextState(1), () => tm.NextState(23), () => tm.NextState(30));
        Rect(map.gameObject, 400, -860, 160, 160);
        map.interactable = false;
        var mapLock = UI("MapLock", map.transform, typeof(Image));
        var card = Button("CardButton", Named<RectTransform>("MapButtons"), () => OpenMap(false), () => tm.NextState(21), () => tm.NextState(29));
        Rect(card.gameObject, -400, -860, 160, 160);
        card.interactable = false;

        var confirm = Named<Button>("ConfirmButton");
        confirm.interactable = false;
        var cross = Named<Button>("CrossButton");
        cross.onClick.AddListener(() => tm.NextState(13));

        Set(tm, "_textBoard", (RectTransform)board.transform);
        Set(tm, "_toturialText", text);
        Set(tm, "_OkButton", ok.gameObject);
        Set(tm, "_tutorialOverlay", overlay);
        Set(tm, "_mapLock", mapLock);
        Set(tm, "_mapButton", map);
        Set(tm, "_cardButton", card);
        Set(tm, "_plusButton", Named<Button>("PlusButton"));
        Set(tm, "_confirmButton", confirm);
        Set(tm, "_crossButton", cross);
        // [0] map Button, [1] the base A, [2] and [3] B (A's only own neighbour: it sends 3, then 1),
        // [4] card Button, [5] the enemy C next to A, [6] a map rect.
        Set(tm, "_targetRectTransforms", new[] { (RectTransform)map.transform, a, b, b, (RectTransform)card.transform, c, b });

        var hand = UI("PointerHand", _canvas, typeof(Animator), typeof(PointerHand));
        Rect(hand, 0, -600, 100, 100);
        Set(hand.GetComponent<PointerHand>(), "_mapViewport", Named<RectTransform>("MapViewport"));
    }
}
