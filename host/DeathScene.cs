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
        Add<DeathMenuController>("DeathMenuController");
    }
}
