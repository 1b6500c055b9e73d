using System.Collections.Generic;
using UnityEngine;

public static partial class ScreenText
{
    // The screen's lines for the weather step and the weather images and sounds that are on.
    static void WeatherLines(List<string> lines)
    {
    }
}
