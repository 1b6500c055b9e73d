using System.Collections.Generic;
using System.Linq;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The smallest map that plays every war job: the player's country P (A, the capital and a
// military base, and B) and the enemy E (C, D and F, its base), neighbours A–B, A–C, B–D, C–D, C–F.
public static partial class SceneBuilder
{
    static Transform _prefabs;

    // Prefabs live under one inactive holder, so they run nothing until instantiated.
    static Transform Prefabs => _prefabs != null ? _prefabs : _prefabs = InactiveHolder("Prefabs");

    static Transform InactiveHolder(string name)
    {
        GameObject go = UI(name, _canvas);
        go.SetActive(false);
        return go.transform;
    }

    static void BuildMap()
    {
        // The panel is _map.parent: WarsManager hides it at setup, the map Button shows it. The
        // viewport is the map's sibling, as WorldMap's bounds compare their local positions.
        var panel = UI("MapPanel", _canvas);
        Rect(panel, 0, 0, 1080, 1920);
        var viewport = UI("MapViewport", panel.transform);
        Rect(viewport, 0, 0, 1080, 1920);
        var map = UI("Map", panel.transform);
        Rect(map, 0, 0, 3000, 3000);
        var warRoom = UI("WarRoom", map.transform);
        Rect(warRoom, 0, 0, 6000, 6000);
        warRoom.SetActive(false);
        var outlines = (RectTransform)UI("Outlines", map.transform).transform;
        Transform player = UI("Player", map.transform).transform;
        Transform enemy = UI("Enemy", map.transform).transform;
        var commander = enemy.gameObject.AddComponent<EnemyWarCommander>();
        Add<PuzzleOutlineManager>("PuzzleOutlineManager");
        foreach (Transform country in new[] { player, enemy })
        {
            var outline = country.gameObject.AddComponent<PuzzleShapeOutline>();
            Set(outline, "_referenceParent", outlines);
            Set(outline, "_fillReferenceParent", outlines);
        }

        var states = new Dictionary<string, StateButton>();
        StateButton State(string n, Transform country, float x, float y, bool isBase)
        {
            GameObject go = UI(n, country, typeof(Image), typeof(Button));
            Rect(go, x, y, 150, 150);
            go.GetComponent<Image>().sprite = Sprite.CreateBlank(n, 150, 150);
            if (isBase)
            {
                var timer = Add<RTLTextMeshPro>("Timer", go.transform);
                timer.gameObject.SetActive(false);
            }
            var sb = go.AddComponent<StateButton>();
            go.AddComponent<StateInnerOutline>();
            go.GetComponent<Button>().onClick.AddListener(() => TutorialManager.instance.StateSelected(sb));
            states[n] = sb;
            return sb;
        }
        StateButton a = State("A", player, -150, -75, true), b = State("B", player, -150, 75, false);
        StateButton cs = State("C", enemy, 0, -75, false), d = State("D", enemy, 0, 75, false), f = State("F", enemy, 150, -75, true);
        a.neighborStates = new List<StateButton> { b, cs };
        b.neighborStates = new List<StateButton> { a, d };
        cs.neighborStates = new List<StateButton> { a, f, d };
        d.neighborStates = new List<StateButton> { b, cs };
        f.neighborStates = new List<StateButton> { cs };
        cs.isBorderState = d.isBorderState = true;
        a.isBorderState = b.isBorderState = true;
        // First-conquest stories (map bundle): the plain story on C, the Excalibur quiz on D.
        Set(cs.gameObject.AddComponent<FirstConquestCards>(), "_startCardId", 10010);
        Set(d.gameObject.AddComponent<FirstConquestCards>(), "_startCardId", 10031);

        // Plan lines: an Image whose child 0 is the plan's label.
        GameObject planLine = UI("PlanLine", Prefabs, typeof(Image));
        UI("PlanLabel", planLine.transform, typeof(TextMeshProUGUI));
        Set(commander, "_prefabLineHelper", planLine.GetComponent<Image>());
        Set(commander, "_lineHelperBox", UI("EnemyPlans", map.transform).transform);
        Set(commander, "_statesInBorderWith0", new List<StateButton> { cs, d });
        for (int i = 1; i < 7; i++) Set(commander, "_statesInBorderWith" + i, new List<StateButton>());
        Set(commander, "_inWarWith", new[] { true, false, false, false, false, false, false });
        Set(commander, "_color", new Color(0.8f, 0.2f, 0.2f, 1f));
        Set(commander, "_numberOfOurStates", (short)100);
        Set(commander, "_militaryBase", new List<StateButton>());

        // The soldier prefab: child 1 the soldier's Image, child 2 its number, child 3 "zzz".
        GameObject soldier = UI("Soldier", Prefabs);
        Rect(soldier, 0, 0, 60, 60);
        UI("Shadow", soldier.transform, typeof(Image));
        Rect(UI("SoldierImage", soldier.transform, typeof(Image)), 0, 0, 240, 240);
        UI("SoldierNum", soldier.transform, typeof(TextMeshProUGUI));
        UI("zzz", soldier.transform, typeof(TextMeshProUGUI)).SetActive(false);

        var wars = Add<WarsManager>("WarsManager");
        Set(wars, "_map", map.transform);
        Set(wars, "_countries", new List<Transform> { player, enemy });
        Set(wars, "_warCommandersList", new List<EnemyWarCommander> { commander });
        Set(wars, "_militaryBase", new List<StateButton> { a, f });
        Set(wars, "_borderStates", new List<StateButton> { a, b });
        Set(wars, "_farthestStates", new[] { a, b, a, b }.Select(s => (RectTransform)s.transform).ToArray());
        Set(wars, "_specialStates", new[] { cs });
        Set(wars, "_preMadeSoldierStates", new List<StateButton> { a, b, cs });
        // The tutorial trains two soldiers at the base (its plus hides above 5) and B sends three, then one.
        Set(wars, "_preMadeSoldierNum", new List<byte> { 4, 4, 2 });
        Set(wars, "_camelot", a);
        Set(wars, "_numberOfOurStates", (short)2);
        Set(wars, "_totalNumberOFStates", (short)5);
        Set(wars, "_soldierPrefab", soldier);
        Set(wars, "_soldierBox", UI("SoldierBox", map.transform).transform);
        Set(wars, "_draggingStoneSFX", new[] { AudioClip.CreateBlank("Stone0"), AudioClip.CreateBlank("Stone1"), AudioClip.CreateBlank("Stone2") });
        // Battle history: our losses and the enemy's, each box hidden until its Button shows it.
        Set(wars, "_prefabLineHelper", Add<Image>("BattleLine", Prefabs));
        GameObject ourLines = UI("OurLines", map.transform), enemyLines = UI("EnemyLines", map.transform);
        ourLines.SetActive(false);
        enemyLines.SetActive(false);
        Set(wars, "_ourLineHelperBox", ourLines.transform);
        Set(wars, "_enemyLineHelperBox", enemyLines.transform);
        var warProgress = Add<Image>("WarProgress", map.transform);
        warProgress.gameObject.SetActive(false);
        Set(wars, "_warProgressImage", new List<Image> { warProgress });
        var arrow = Add<Image>("Arrow", map.transform);
        arrow.gameObject.SetActive(false);
        Set(wars, "_arrow", arrow);

        // The status of the selected state: soldiers with two moves, one move, asleep.
        var status = UI("SoldierStatus", panel.transform);
        Rect(status, 0, 700, 600, 100);
        Set(wars, "_soldierStatus", (RectTransform)status.transform);
        Set(wars, "_twoEnergyText", Add<RTLTextMeshPro>("TwoMoves", status.transform));
        Set(wars, "_oneEnergyText", Add<RTLTextMeshPro>("OneMove", status.transform));
        Set(wars, "_zzzText", Add<RTLTextMeshPro>("Asleep", status.transform));

        // The map tool with the tape dial: one label per soldier count, 0..20. Its parent is the
        // arc that hand mode mirrors.
        var arcs = UI("MapToolArcs", panel.transform);
        Rect(arcs, 300, -700, 400, 400);
        var tool = UI("MapTool", arcs.transform);
        Set(wars, "_mapTool", (RectTransform)tool.transform);
        var plusGroup = UI("PlusGroup", tool.transform);
        var plus = Button("PlusButton", plusGroup.transform, wars.ShowTempNewSoldier);
        var confirm = Button("ConfirmButton", plusGroup.transform, wars.ConfirmSoldier);
        plus.onClick.AddListener(() => confirm.gameObject.SetActive(true));
        // Confirm shows only after plus or a chosen target.
        confirm.gameObject.SetActive(false);
        Set(wars, "_mapToolPlus", plus.gameObject);
        Set(wars, "_mapToolConfirm", confirm.gameObject);
        var tape = UI("Tape", tool.transform);
        for (int i = 0; i <= 20; i++) Add<TextMeshProUGUI>("TapeNum" + i, tape.transform).text = i.ToString();
        Set(tape.AddComponent<TapeController>(), "_mapToolConfrimButton", confirm);
        tape.SetActive(false);
        Set(wars, "_mapToolTape", tape);
        Button("CrossButton", panel.transform, () => wars.ResetTool(true));

        // The map's Buttons (mirrored in left-hand mode): battle history, hand mode, back to cards.
        var buttons = UI("MapButtons", panel.transform);
        Rect(buttons, -400, 800, 200, 200);
        Set(wars, "_buttonsParent", (RectTransform)buttons.transform);
        Button("OurLinesButton", buttons.transform, () => wars.ShowLineHelpers(true));
        Button("EnemyLinesButton", buttons.transform, () => wars.ShowLineHelpers(false));
        Button("HandButton", buttons.transform, wars.RLHand);
        Transform menu = _canvas.Find("Menu") ?? buttons.transform;
        Button("RightHandButton", menu, () => wars.RLHand_isR(true));
        Button("LeftHandButton", menu, () => wars.RLHand_isR(false));

        // WorldMap sits on the map itself; _centerChild marks the map's centre.
        var world = map.AddComponent<WorldMap>();
        Set(world, "_viewport", (RectTransform)viewport.transform);
        Set(world, "_bigMap", map);
        Set(world, "_warRoom", (RectTransform)warRoom.transform);
        Set(world, "_centerChild", (RectTransform)UI("MapCenter", map.transform).transform);
        Add<MapEventsHandler>("MapEventsHandler");
    }
}
