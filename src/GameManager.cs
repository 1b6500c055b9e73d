/*
 * Loads save slot "0" at start and hands its parts to the other singleton managers, or sets up a
 * new game when no save exists. It also saves, erases the slot and switches scenes. Start keeps
 * the loaded data in _playerData, which SetUpCardManager reads later, so that method sees saved
 * data only when it runs after Start.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    public static GameManager instance;
    [SerializeField] Texture2D cursorTexture;

    /// <summary>
    /// Null when slot "0" had no save. That null sends both Start and SetUpCardManager down their
    /// new-game branches.
    /// </summary>
    PlayerData _playerData;

    /// <summary>
    /// Keeps the first GameManager and destroys the GameObject of any later copy.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        Debug.Log("Start Game Manager");

        _playerData = SaveSystem.LoadPlayer("0");

        if (_playerData != null)
        {
            AssetBundleManager.instance.SaveFound(_playerData.dataAssetBundleManager);
            Debug.Log("Save Found, Loading...");
        }
        else //LoadNewGame
        {
            AssetBundleManager.instance.SetNewLanguage((int)_language.English);
            WarsManager.instance.SaveNotFound();
            Debug.Log("Save NOT Found");
        }

        WorldMap.instance.enabled = true;  // After Setting Player

        Cursor.SetCursor(cursorTexture, Vector2.zero, CursorMode.Auto);

        StartCoroutine(WaitTwoSeconds());
    }

    public void SetUpCardManager()
    {
        Debug.Log("SetUpGameManager");

        // With a save, the tutorial state, wars, statistics, map events, cards and weather are
        // restored in this order. MapEventsHandler is the only one checked for null, so it may be
        // absent from the scene.
        if (_playerData != null)
        {
            TutorialManager.instance.SetNextTutorialState(_playerData.dataOthers.nextTutorialState);
            WarsManager.instance.SaveFound(_playerData.dataWarsManager);
            MenuManager.instance.SetupStatistics(_playerData.dataMenuManager);
            if (MapEventsHandler.instance != null)
                MapEventsHandler.instance.SaveFound(_playerData.dataMapEvents);
            CardManager.instance.SaveFound(_playerData.dataCardManager);
            WeatherManager.instance.SetWeatherState(_playerData.dataOthers.weatherState, _playerData.dataOthers.isRaining);
        }
        else
        {
            CardManager.instance.SaveNotFound();
        }
    }

    public void SaveTheGame()
    {
        Debug.Log("Saved");
        SaveSystem.SavePlayer("0");
    }

    public void StartNewGame(int sceneBuildIndex)
    {
        // Erases the save (slot "0", the one Start loads) and unloads all bundles before the scene
        // loads, so no old data carries over.
        Debug.Log("NewGame");
        //Destroy Old Data
        SaveSystem.EraseData("0");
        AssetBundleManager.instance.UnloadBundles(true);
        SceneManager.LoadScene(sceneBuildIndex);
    }

    public void LoadMap(int sceneBuildIndex)
    {
        SceneManager.LoadScene(sceneBuildIndex);
    }

    public void LoadMainMenu() //Play Again
    {
        // The map loads its bundles again, which it cannot while they are still loaded.
        AssetBundle.UnloadAllAssetBundles(true);
        SceneManager.LoadScene((int)SceneList.MainMenu);
    }

    IEnumerator WaitTwoSeconds()
    {
        yield return new WaitForSeconds(2.0f);
    }
}
