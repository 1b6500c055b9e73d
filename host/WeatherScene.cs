using System.Collections.Generic;
using System.Linq;
using RTLTMPro;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The weather layers over the screen.
public static partial class SceneBuilder
{
    static void BuildWeather()
    {
        Add<WeatherManager>("WeatherManager");
    }
}
