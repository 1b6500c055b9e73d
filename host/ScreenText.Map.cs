using System.Collections.Generic;
using UnityEngine;

public static partial class ScreenText
{
    // The screen's lines for each state of the map: its owner and soldiers.
    static void MapLines(List<string> lines)
    {
    }
}
