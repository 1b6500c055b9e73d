/// <summary>
/// Scene build indices, as SceneManager.LoadScene takes them.
/// </summary>
public enum SceneList
{
    MainMenu = 0
}
