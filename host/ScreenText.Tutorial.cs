using System.Collections.Generic;
using UnityEngine;

public static partial class ScreenText
{
    // The screen's lines for the tutorial's step, text, the hand's target and what is locked.
    static void TutorialLines(List<string> lines)
    {
    }
}
