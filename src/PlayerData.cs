/*
 * Builds a snapshot of game state for saving. Constructing PlayerData creates one nested Data
 * object per area, and each of those constructors copies values out of a manager singleton's
 * instance at that moment. When a singleton has no instance, the fields keep their initializer
 * values, so a snapshot can still be built outside a running scene. PlayerData is the root object
 * that SaveSystem writes and reads with BinaryFormatter. A loaded object gets its fields from the
 * file, not from these constructors.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

[System.Serializable]
public class PlayerData
{
    public DataCardManager dataCardManager;
    public DataAssetBundleManager dataAssetBundleManager;
    public DataWarsManager dataWarsManager;
    public DataMenuManager dataMenuManager;
    public DataOthers dataOthers;
    /// <summary>
    /// [OptionalField] lets files without this field still deserialize. BinaryFormatter runs no
    /// constructor on load, so for such files this field is null, and code reading a loaded
    /// PlayerData has to allow for that.
    /// </summary>
    [OptionalField] public DataMapEvents dataMapEvents;

    public PlayerData()
    {
        dataCardManager = new DataCardManager();
        dataAssetBundleManager = new DataAssetBundleManager();
        dataWarsManager = new DataWarsManager();
        dataOthers = new DataOthers();
        dataMenuManager = new DataMenuManager();
        dataMapEvents = new DataMapEvents();
    }

    [System.Serializable]
    public class DataMapEvents
    {
        /// <summary>
        /// Field initializers run before the constructor body, so these empty lists are what the
        /// snapshot holds when MapEventsHandler has no instance.
        /// </summary>
        public List<short> triggeredStateIds = new List<short>();
        public List<int> pendingStartCardIds = new List<int>();

        public DataMapEvents()
        {
            if (MapEventsHandler.instance != null)
            {
                triggeredStateIds = MapEventsHandler.instance.GetTriggeredStateIds();
                pendingStartCardIds = MapEventsHandler.instance.GetPendingStartCardIds();
            }
        }
    }

    [System.Serializable]
    public class DataAssetBundleManager
    {
        public int currentBundleIndex;
        public int currentCardInABundleIndex;
        public int currentLanguageIndex;
        /// <summary>
        /// This field has no initializer, so it is null both when AssetBundleManager has no
        /// instance and when an older file lacking the field is loaded.
        /// </summary>
        [OptionalField] public List<int> shuffledBundleIndices;

        public DataAssetBundleManager()
        {
            if (AssetBundleManager.instance != null)
            {
                currentBundleIndex = AssetBundleManager.instance.CurrentBundleIndex;
                currentCardInABundleIndex = AssetBundleManager.instance.CurrentCardInABundleIndex;
                currentLanguageIndex = AssetBundleManager.instance.CurrentLanguageIndex;
                shuffledBundleIndices = AssetBundleManager.instance.ShuffledBundleIndices;
            }
        }
    }

    [System.Serializable]
    public class DataWarsManager
    {
        /// <summary>
        /// These initialized defaults remain only when WarsManager has no instance; otherwise the
        /// constructor replaces them with what the manager returns.
        /// </summary>
        public List<byte> statesParentNumberList = new List<byte>();
        public Dictionary<byte, List<short>> soldierNumTOStateIDListDictionary = new Dictionary<byte, List<short>>();
        public bool magicalSaddle;
        public short numberOfOurStates;
        public bool isRightHand;
        public int conqueredStatesInThisKing;
        /// <summary>
        /// These three collections have no initializer, so they stay null when WarsManager has no
        /// instance, unlike the initialized lists around them.
        /// </summary>
        public List<List<List<short>>> enemyBorderStates;
        public List<List<List<short>>> enemyWarSides;
        public List<int> ourBorderStates;
        /// <summary>
        /// The four-slot default applies only without a WarsManager instance; otherwise it is
        /// replaced by whatever array GetFarthestStatesID returns, of whatever length.
        /// </summary>
        public short[] farthestStates = new short[4];
        public bool tutorial;
        public List<BattleHistoryEntry> ourBattleHistory = new List<BattleHistoryEntry>();
        public List<BattleHistoryEntry> enemyBattleHistory = new List<BattleHistoryEntry>();

        [System.Serializable]
        public class BattleHistoryEntry
        {
            public bool wasSuccessful;
            public short attackerStateId;
            public short targetStateId;
            /// <summary>
            /// The two colors are kept as separate float channels in RGBA order. The load-side
            /// binder accepts only primitives, strings, generic collections and this assembly's
            /// types, so a UnityEngine color value in the graph would make loading throw.
            /// </summary>
            public float previousOwnerColorR;
            public float previousOwnerColorG;
            public float previousOwnerColorB;
            public float previousOwnerColorA;
            public float previousOwnerLineColorR;
            public float previousOwnerLineColorG;
            public float previousOwnerLineColorB;
            public float previousOwnerLineColorA;
            public byte previousOwnerCountryIndex;
        }

        public DataWarsManager()
        {
            if (WarsManager.instance != null)
            {
                statesParentNumberList = WarsManager.instance.GetStatesParentNumber();
                conqueredStatesInThisKing = WarsManager.instance.ConqueredStatesInThisKing;
                farthestStates = WarsManager.instance.GetFarthestStatesID();
                magicalSaddle = WarsManager.instance.MagicalSaddle;
                isRightHand = WarsManager.instance.IsRightHand;
                numberOfOurStates = WarsManager.instance.NumberOfOurStates;
                soldierNumTOStateIDListDictionary = WarsManager.instance.GetSoldierNumTOStateIDListDictionary();
                enemyBorderStates = WarsManager.instance.GetEnemyBorderStates();
                ourBorderStates = WarsManager.instance.GetOurBorderStates();
                enemyWarSides = WarsManager.instance.GetEnemyWarSides();
                tutorial = WarsManager.instance.Tutorial;
                ourBattleHistory = WarsManager.instance.GetOurBattleHistory();
                enemyBattleHistory = WarsManager.instance.GetEnemyBattleHistory();
            }
        }
    }

    [System.Serializable]
    public class DataCardManager
    {
        public bool stoneOfTruth;
        public int year;
        public int yearInPower;
        /// <summary>
        /// The fixed-size defaults (4, 16 and 4 slots) apply only when CardManager has no instance;
        /// the constructor replaces them with the manager's own arrays.
        /// </summary>
        public float[] partysValue = new float[4];
        public short numberShowedCards;
        public int numberOfDeaths;
        public List<int> queueCardsID = new List<int>();
        public List<int> queueCardsYears = new List<int>();
        public int[] deathIndex = new int[16];
        /// <summary>
        /// HashSet&lt;ushort&gt; gets past the load-side binder because its namespace is
        /// System.Collections.Generic and ushort is primitive.
        /// </summary>
        public HashSet<ushort> cardsSeenHashSet = new HashSet<ushort>();
        public List<bool> charactersSeen = new List<bool>();
        public bool[] activeInventories = new bool[4];
        public int lastYearMapVisited;

        public DataCardManager()
        {
            if (CardManager.instance != null)
            {
                year = CardManager.instance.GetYear();
                yearInPower = CardManager.instance.GetYearInPower();
                partysValue = CardManager.instance.GetPartysValue();
                stoneOfTruth = CardManager.instance.StoneOfTruth;
                numberOfDeaths = CardManager.instance.NumberOfDeaths;
                queueCardsYears = CardManager.instance.InQueueCardsYears;
                queueCardsID = CardManager.instance.GetInQueueCardsID();
                deathIndex = CardManager.instance.DeathIndex;
                cardsSeenHashSet = CardManager.instance.CardsSeenHashSet;
                charactersSeen = CardManager.instance.CharactersSeen;
                activeInventories = CardManager.instance.ActiveInventories;
                lastYearMapVisited = CardManager.instance.LastYearMapVisited;
            }
        }
    }

    [System.Serializable]
    public class DataMenuManager
    {
        /// <summary>
        /// These are per-mini-game play, win and loss counters plus two records, all left at zero
        /// when MenuManager has no instance.
        /// </summary>
        public int blackJackPlayedCount;
        public int blackJackWins;
        public int blackJackLosts;
        public int joustingPlayedCount;
        public int joustingWins;
        public int jousitngLosts;
        public int choasCloudPlayedCount;
        public int chaosClousWin;
        public int chaosCloudLost;
        public int longestYearInPower;
        public int numberOfTrainedSoldier;

        public DataMenuManager()
        {
            if (MenuManager.instance != null)
            {
                blackJackPlayedCount = MenuManager.instance.BlackJackPlayedCount;
                blackJackWins = MenuManager.instance.BlackJackWins;
                blackJackLosts = MenuManager.instance.BlackJackLosts;

                joustingPlayedCount = MenuManager.instance.JoustingPlayedCount;
                joustingWins = MenuManager.instance.JoustingWins;
                jousitngLosts = MenuManager.instance.JoustingLosts;

                choasCloudPlayedCount = MenuManager.instance.ChaosCloudPlayedCount;
                chaosClousWin = MenuManager.instance.ChaosCloudWins;
                chaosCloudLost = MenuManager.instance.ChaosCloudLosts;

                longestYearInPower = MenuManager.instance.LongestYearInPower;
                numberOfTrainedSoldier = MenuManager.instance.NumberOfTrainedSoldiers;
            }
        }
    }

    [System.Serializable]
    public class DataOthers
    {
        public int weatherState;
        public int nextTutorialState;
        [OptionalField] public bool isRaining;

        /// <summary>
        /// The two managers are checked separately. Tutorial state can therefore be captured while
        /// weather stays at 0 and false, or the reverse.
        /// </summary>
        public DataOthers()
        {
            if (TutorialManager.instance != null)
            {
                nextTutorialState = TutorialManager.instance.NextTutorialState;
            }
            if (WeatherManager.instance != null)
            {
                weatherState = WeatherManager.instance.WeatherState;
                isRaining = WeatherManager.instance.IsRaining;
            }
        }
    }
}
