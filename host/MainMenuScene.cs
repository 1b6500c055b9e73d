using UnityEngine;

// Scene 0, the main menu: the map cards to choose from.
public static partial class SceneBuilder
{
    static void BuildMainMenu()
    {
        Add<MainMenuManager>("MainMenuManager");
        Add<MainMenuCardController>("MainMenuCard");
    }
}
