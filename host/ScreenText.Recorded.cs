using System.Collections.Generic;
using UnityEngine;

public static partial class ScreenText
{
    // The screen's lines for what the stand-ins recorded: music and sounds played, achievements set.
    static void RecordedLines(List<string> lines)
    {
    }
}
