using System.Collections.Generic;
using System.Linq;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Scene 1, the kingdom: every manager, the card, the bars, the language choice and the map.
public static partial class SceneBuilder
{
    // Main bundles shipped in StreamingAssets/AssetBundles (files 1..N+1 exist).
    public const int BundleCount = 2;

    static void BuildKingdom()
    {
        Transform c = _canvas;
        // A root object, so that DontDestroyOnLoad keeps it across scenes.
        new GameObject("ExceptionLogger", typeof(ExceptionLogger));
        var ui = Add<UIManager>("UIManager");
        Add<AudioManager>("AudioManager");
        Add<EventHandler>("EventHandler");
        BuildMenu(ui, Add<MenuManager>("MenuManager"));
        var abm = Add<AssetBundleManager>("AssetBundleManager");
        Set(abm, "_bundleCount", BundleCount);

        // The card: its Image and Animator are CardManager's play card; CardController moves it.
        GameObject card = UI("Card", c, typeof(Image), typeof(Animator), typeof(CardController));
        Rect(card, 0, 0, 720, 1000);
        var cm = Add<CardManager>("CardManager");
        Set(cm, "_playcardImage", card.GetComponent<Image>());
        // The question sizes its panel to its text.
        GameObject question = UI("Question", card.transform, typeof(RTLTextMeshPro), typeof(LayoutElement), typeof(TextMeshProSizeController));
        Set(cm, "_question", question.GetComponent<RTLTextMeshPro>());
        // The answers and the back text are one set of texts on the card, shared by both scripts.
        var right = Add<RTLTextMeshPro>("RightAnswer", card.transform);
        var left = Add<RTLTextMeshPro>("LeftAnswer", card.transform);
        var back = Add<RTLTextMeshPro>("BackText", card.transform);
        Set(cm, "_rightAnswerText", right);
        Set(cm, "_leftAnswerText", left);
        Set(cm, "_backcardText", back);
        Set(card.GetComponent<CardController>(), "_rightAnswerText", right);
        Set(card.GetComponent<CardController>(), "_leftAnswerText", left);
        Set(card.GetComponent<CardController>(), "_backText", back);
        // The assist Buttons beside the card: a trigger tilts the card, confirm plays it, cancel takes it back.
        var cc = card.GetComponent<CardController>();
        foreach (string side in new[] { "Left", "Right" })
            foreach (string kind in new[] { "Trigger", "Confirm", "Cancel" })
            {
                Button b = Button(side + kind + "Button", c);
                Rect(b.gameObject, side == "Left" ? -440 : 440, kind == "Trigger" ? -650 : kind == "Confirm" ? -780 : -910, 100, 100);
                Set(cc, "_" + side.ToLower() + kind + "Button", b);
            }
        BuildBars(cm);
        BuildLanguageChoice(abm);

        BuildDeath();
        BuildMinigames();
        BuildWeather();
        BuildMap();
        BuildClouds();
        BuildTutorial();
        // Last, so that the map's commanders have started when GameManager.Start sets up the game.
        var gm = Add<GameManager>("GameManager");
        Button("NewGameButton", c, () => gm.StartNewGame(1));
    }


    // The four party bars: background → bar root → shake target, fillers at half.
    static void BuildBars(CardManager cm)
    {
        var bars = UI("Bars", _canvas).transform;
        var backgrounds = new Image[4];
        var fillers = new Image[4];
        for (int i = 0; i < 4; i++)
        {
            var shake = UI("Party" + i, bars).transform;
            var root = UI("PartyRoot" + i, shake).transform;
            backgrounds[i] = Add<Image>("PartyBackground" + i, root);
            fillers[i] = Add<Image>("PartyFiller" + i, root);
            fillers[i].fillAmount = 0.5f;
        }
        Set(cm, "_partyBackgrounds", backgrounds);
        Set(cm, "_paritesFiller", fillers);
        Set(cm, "_partiesCircle", Many<Transform>("PartyCircle", 16, bars).Select(t => t.gameObject).ToArray());
        Set(cm, "_partiesNum", Many<RTLTextMeshPro>("PartyNum", 12, bars).ToList());
        Set(cm, "_footerBarDesorations", Many<Image>("FooterDecoration", 3, bars));
        Set(cm, "_barsImages", Many<Image>("BarsImage", 3, bars));
        Set(cm, "_cardsAccessoryTransforms", Many<Transform>("CardAccessory", 2, bars));
        Set(cm, "_deathCardSpriteArray", new Sprite[16]);
        var adding = UI("NewCards", _canvas).transform;
        Set(cm, "_newCardsAddingToDeck", Many<RectTransform>("NewCard", 5, adding).ToList());
        Set(cm, "_deathColors", new List<Color> { Color.red });
        Set(cm, "_avalonColors", new List<Color> { Color.white, Color.yellow, Color.blue });
        Set(cm, "_audioClips", new List<AudioClip> { AudioClip.CreateBlank("CardClip") });
        Set(cm, "_charactersSpritesList", Enumerable.Range(0, 4).Select(i => Sprite.CreateBlank("Character" + i, 100, 100)).ToList());
        Set(cm, "_characterNamesList", Enumerable.Repeat("", 4).ToList());
        Set(cm, "_inQueueCardsList", new List<CardNumberData>());
        Set(cm, "_inQueueCardsYears", new List<int>());
    }

    // The language choice before the game: a dropdown and the Start button.
    static void BuildLanguageChoice(AssetBundleManager abm)
    {
        GameObject selection = UI("LanguageSelection", _canvas);
        var dropdown = Add<TMP_Dropdown>("LanguageDropdown", selection.transform);
        dropdown.options.Add(new TMP_Dropdown.OptionData("English"));
        dropdown.options.Add(new TMP_Dropdown.OptionData("فارسی"));
        dropdown.onValueChanged.AddListener(abm.ChangeLanguage);
        Set(abm, "_languageDropdown", dropdown);
        Set(abm, "_languageSelectionBeginning", selection);
        Button start = Button("StartButton", selection.transform, abm.SetUpGame, () => selection.SetActive(false));
        Add<TextMeshProUGUI>("StartLabel", start.transform).text = "Start";
    }
}
