using System.Collections.Generic;
using System.Linq;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The death screen and Avalon.
public static partial class SceneBuilder
{
    static void BuildDeath()
    {
        var death = Add<DeathMenuController>("DeathMenuController");
        // The death screen: years in power, conquered states and the Button that crowns the heir.
        GameObject menu = UI("DeathMenu", _canvas);
        Rect(menu, 0, 0, 1080, 1920);
        Set(death, "_deathMenu", menu.transform);
        Set(death, "_yearsInPower", Add<RTLTextMeshPro>("YearsInPower", menu.transform));
        Set(death, "_conqueredStates", Add<RTLTextMeshPro>("ConqueredStates", menu.transform));
        Button("RuleAsNewKing", menu.transform, death.RuleAsNewKing);
        menu.SetActive(false);
        // The player's country is shown on the death screen and then goes back under the map,
        // both built later by BuildMap.
        AfterPlaceholders += () =>
        {
            var wars = Object.FindObjectsByType<WarsManager>(FindObjectsInactive.Include)[0];
            Set(death, "_country", Get<List<Transform>>(wars, "_countries")[0]);
            Set(death, "_map", Get<Transform>(wars, "_map"));
        };
    }
}
