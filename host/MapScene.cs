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
        var panel = UI("MapPanel", _canvas);
        Rect(panel, 0, 0, 1080, 1920);
        var viewport = UI("MapViewport", panel.transform);
        Rect(viewport, 0, 0, 1080, 1920);
        var map = UI("Map", viewport.transform);
        Rect(map, 0, 0, 1000, 1000);
        Transform player = UI("Player", map.transform).transform;
        Transform enemy = UI("Enemy", map.transform).transform;
        var commander = enemy.gameObject.AddComponent<EnemyWarCommander>();

        var states = new Dictionary<string, StateButton>();
        StateButton State(string n, Transform country, float x, float y, bool isBase)
        {
            GameObject go = UI(n, country, typeof(Image), typeof(Button));
            Rect(go, x, y, 200, 200);
            go.GetComponent<Image>().sprite = Sprite.CreateBlank(n, 200, 200);
            if (isBase)
            {
                var timer = Add<RTLTextMeshPro>("Timer", go.transform);
                timer.gameObject.SetActive(false);
            }
            var sb = go.AddComponent<StateButton>();
            go.GetComponent<Button>().onClick.AddListener(() => TutorialManager.instance.StateSelected(sb));
            states[n] = sb;
            return sb;
        }
        StateButton a = State("A", player, -300, -200, true), b = State("B", player, -300, 200, false);
        StateButton cs = State("C", enemy, 0, -200, false), d = State("D", enemy, 0, 200, false), f = State("F", enemy, 300, -200, true);
        a.neighborStates = new List<StateButton> { b, cs };
        b.neighborStates = new List<StateButton> { a, d };
        cs.neighborStates = new List<StateButton> { a, f, d };
        d.neighborStates = new List<StateButton> { b, cs };
        f.neighborStates = new List<StateButton> { cs };
        cs.isBorderState = d.isBorderState = true;
        a.isBorderState = b.isBorderState = true;

        Set(commander, "_statesInBorderWith0", new List<StateButton> { cs, d });
        for (int i = 1; i < 7; i++) Set(commander, "_statesInBorderWith" + i, new List<StateButton>());
        Set(commander, "_inWarWith", new[] { true, false, false, false, false, false, false });
        Set(commander, "_color", new Color(0.8f, 0.2f, 0.2f, 1f));
        Set(commander, "_numberOfOurStates", (short)30);
        Set(commander, "_militaryBase", new List<StateButton>());

        // The soldier prefab: child 1 the soldier's Image, child 2 its number, child 3 "zzz".
        GameObject soldier = UI("Soldier", Prefabs);
        Rect(soldier, 0, 0, 60, 60);
        UI("Shadow", soldier.transform, typeof(Image));
        UI("SoldierImage", soldier.transform, typeof(Image));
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
        Set(wars, "_preMadeSoldierNum", new List<byte> { 8, 3, 3 });
        Set(wars, "_camelot", a);
        Set(wars, "_numberOfOurStates", (short)2);
        Set(wars, "_totalNumberOFStates", (short)5);
        Set(wars, "_soldierPrefab", soldier);
        Set(wars, "_soldierBox", UI("SoldierBox", map.transform).transform);
        Set(wars, "_draggingStoneSFX", new[] { AudioClip.CreateBlank("Stone0"), AudioClip.CreateBlank("Stone1"), AudioClip.CreateBlank("Stone2") });

        // The map tool with the tape dial: one label per soldier count, 0..20.
        var tool = UI("MapTool", panel.transform);
        Set(wars, "_mapTool", (RectTransform)tool.transform);
        var plusGroup = UI("PlusGroup", tool.transform);
        var plus = Button("PlusButton", plusGroup.transform, wars.ShowTempNewSoldier);
        var confirm = Button("ConfirmButton", plusGroup.transform, wars.ConfirmSoldier);
        plus.onClick.AddListener(() => confirm.gameObject.SetActive(true));
        Set(wars, "_mapToolPlus", plus.gameObject);
        Set(wars, "_mapToolConfirm", confirm.gameObject);
        var tape = UI("Tape", tool.transform);
        for (int i = 0; i <= 20; i++) Add<TextMeshProUGUI>("TapeNum" + i, tape.transform).text = i.ToString();
        var tapeConfirm = Button("TapeConfirmButton", tool.transform);
        var tapeController = tape.AddComponent<TapeController>();
        Set(tapeController, "_mapToolConfrimButton", tapeConfirm);
        tape.SetActive(false);
        Set(wars, "_mapToolTape", tape);
        Button("CrossButton", panel.transform, () => wars.ResetTool(true));

        var world = Add<WorldMap>("WorldMap");
        Set(world, "_viewport", (RectTransform)viewport.transform);
        Set(world, "_bigMap", map);
        var warRoom = UI("WarRoom", map.transform);
        warRoom.SetActive(false);
        Set(world, "_warRoom", (RectTransform)warRoom.transform);
        Set(world, "_centerChild", (RectTransform)a.transform);
        world.enabled = false;
        Add<MapEventsHandler>("MapEventsHandler");
    }
}
