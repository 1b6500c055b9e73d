/*
 * Singleton that passes map-load requests on to GameManager; a duplicate destroys only its own
 * component, not the GameObject.
 */
using UnityEngine;

public class MainMenuManager : MonoBehaviour
{
    private short _mapCardIndex;

    public static MainMenuManager instance;
    private void Awake()
    {
        if(instance != null)
        {
            DestroyImmediate(this);
            return;
        }
        instance = this;
    }
    public void LoadMap(int sceneBuildIndex)
    {
        GameManager.instance.LoadMap(sceneBuildIndex);
    }
}
