/*
 * The main menu is a full-screen MapCards object with an Animator, holding images for the
 * previous, next and spare cards and the selected MainMenuCard. The introduction and name texts
 * sit on the canvas. Set hands all of these to a MainMenuCardController on the card. MapCard
 * creates the MapCardData entries the controller shows, one owned and one not, each with a blank
 * 600×900 sprite.
 */
using System.Collections.Generic;
using RTLTMPro;
using UnityEngine;
using UnityEngine.UI;

// Scene 0, the main menu: the map cards to choose from.
public static partial class SceneBuilder
{
    static void BuildMainMenu()
    {
        Add<MainMenuManager>("MainMenuManager");
        // The neighbour cards lie left and right of the selected one, a little lower.
        GameObject changing = UI("MapCards", _canvas, typeof(Animator));
        Rect(changing, 0, 0, 1080, 1920);
        Image ex = Add<Image>("ExMapCard", changing.transform);
        Rect(ex.gameObject, -600, -100, 600, 900);
        Image next = Add<Image>("NextMapCard", changing.transform);
        Rect(next.gameObject, 600, -100, 600, 900);
        // TempMapCard lies one more card step right, at x 1200, beyond NextMapCard.
        Image temp = Add<Image>("TempMapCard", changing.transform);
        Rect(temp.gameObject, 1200, -100, 600, 900);
        // The card itself has no Animator: the play text's is the first one below it.
        GameObject card = UI("MainMenuCard", changing.transform, typeof(Image));
        Rect(card, 0, 0, 600, 900);
        UI("PlayText", card.transform, typeof(Animator));
        var introduction = Add<RTLTextMeshPro>("MapIntroduction", _canvas);
        Rect(introduction.gameObject, 0, -700, 900, 200);
        // The introduction text carries its own Animator, apart from the card's.
        introduction.gameObject.AddComponent<Animator>();
        var mapName = Add<RTLTextMeshPro>("MapName", _canvas);
        Rect(mapName.gameObject, 0, 700, 900, 100);

        var controller = card.AddComponent<MainMenuCardController>();
        Set(controller, "_cardChangingAnimator", changing.GetComponent<Animator>());
        Set(controller, "_introductionTextAnimator", introduction.GetComponent<Animator>());
        Set(controller, "_nameText", mapName);
        Set(controller, "_introductionText", introduction);
        Set(controller, "_exMapCardImage", ex);
        Set(controller, "_nextMapCardImage", next);
        Set(controller, "_tempMapCardImage", temp);
        Set(controller, "_mapCardDatas", new List<MapCardData> {
            MapCard("First Kingdom", "A young king takes a small kingdom by the sea.", true),
            MapCard("Second Kingdom", "A king of the cold north rules among old enemies.", false) });
    }

    static MapCardData MapCard(string name, string introduction, bool owned)
    {
        // CreateInstance is needed because MapCardData must be a ScriptableObject for this call;
        // the object name and the shown map name are the same string.
        var data = ScriptableObject.CreateInstance<MapCardData>();
        data.name = name;
        data.mapName = name;
        data.mapIntroduction = introduction;
        data.mapSprite = Sprite.CreateBlank(name, 600, 900);
        // Only the first kingdom is passed owned = true.
        data.isOwned = owned;
        return data;
    }
}
