using System.Collections.Generic;
using System.Linq;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The guided tutorial and its pointer hand.
public static partial class SceneBuilder
{
    static void BuildTutorial()
    {
        Add<TutorialManager>("TutorialManager");
        Add<PointerHand>("PointerHand");
    }
}
