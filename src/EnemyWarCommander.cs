/*
 * Runs one computer-controlled nation on a map of regions, one turn per YearChanged call. Each
 * turn it promotes pending military bases, collects income, resets every region's move budget,
 * attacks along planned fronts, adds or drops a plan, then scores its border regions and uses
 * those scores to move interior soldiers toward them and to buy new soldiers at bases. Soldiers
 * live in _stateSoldierDictionary as one SoldierPackWC per occupied region; an entry is created on
 * the first add and removed when it empties. Other nations' soldier counts, the soldier marker
 * pool and handing regions between nations go through WarsManager.instance. Within a turn,
 * WhoNeedSoldiers must run before TransferSoldiers and BuildSoldiers, because it fills the lists
 * they read.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using RTLTMPro;
using UnityEngine.UI;
using System;
using Image = UnityEngine.UI.Image;
using Random = UnityEngine.Random;
/// <summary>
/// One component per nation. A region belongs to this nation exactly when its transform's parent is
/// this object's transform, and every ownership test in the class uses that check.
/// </summary>
public class EnemyWarCommander : MonoBehaviour
{

    /// <summary>
    /// One list of our border regions per other nation, numbered 0 to 6. InitializeBorder gathers
    /// them in this order into _inBorders. A region that touches several nations appears in several
    /// lists.
    /// </summary>
    [SerializeField] List<StateButton> _statesInBorderWith0, _statesInBorderWith1, _statesInBorderWith2, _statesInBorderWith3, _statesInBorderWith4, _statesInBorderWith5, _statesInBorderWith6;
    /// <summary>
    /// Indexed like _inBorders. InWarWithStatus sets it. It adds a scoring bonus in
    /// WhoNeedSoldiers, limits which fronts FindNewTarget searches, and decides which border lists
    /// a conquered region joins.
    /// </summary>
    [SerializeField] bool[] _inWarWith = new bool[7];
    [SerializeField] Color _color;
    /// <summary>
    /// Index 0 is used when the faced enemy lies below the region and index 1 when it lies level or
    /// above. Left and right are handled by a 180 degree turn about Y in SetSoldierSpriteAngle.
    /// </summary>
    [SerializeField] Sprite[] _soldierSprites = new Sprite[2];
    /// <summary>
    /// Income per turn. ConquerThisState raises it and LostThisState lowers it.
    /// </summary>
    [SerializeField] short _numberOfOurStates;
    /// <summary>
    /// Bases that can build this turn. A base added during play waits two turns in
    /// _newMilitaryBases first.
    /// </summary>
    [SerializeField] List<StateButton> _militaryBase;
    /// <summary>
    /// Kept by AddSoldierToState and RemoveSoldierFromState. YearChanged compares it with three
    /// soldiers per plan to decide whether to add or drop a plan.
    /// </summary>
    [SerializeField] short _totalnumberOfOurSoldiers;
    /// <summary>
    /// Soldiers standing in regions that are not border regions. AddSoldierToState adds to it when
    /// a build lands inside the country, and a move from inside into a border region subtracts
    /// from it. Transfers only run while it is above zero.
    /// </summary>
    [SerializeField] int _numberOfSoldierNotInBorder;
    [SerializeField] StateButton _layer152;
    /// <summary>
    /// Each plan gets one line instance from this prefab, parented under _lineHelperBox.
    /// </summary>
    [SerializeField] Image _prefabLineHelper;
    [SerializeField] Transform _lineHelperBox;
    /// <summary>
    /// _activeLineHelpers is indexed in step with _plannedWars. Lines of dropped plans move to
    /// _deactiveLineHelpers with a colour: orange when dropped, green when won, blue when the
    /// attacking region was lost. They are destroyed at the start of the next turn.
    /// </summary>
    List<Image> _activeLineHelpers = new List<Image>(), _deactiveLineHelpers = new List<Image>();


    /// <summary>
    /// Gains _numberOfOurStates each turn. A soldier costs 100, and WhoNeedSoldiers splits money
    /// into units of 20.
    /// </summary>
    int _money;
    /// <summary>
    /// Our soldiers per region. A missing key means zero soldiers, because RemoveSoldierFromState
    /// deletes entries that reach zero.
    /// </summary>
    Dictionary<StateButton, SoldierPackWC> _stateSoldierDictionary = new Dictionary<StateButton, SoldierPackWC>();
    List<List<StateButton>> _inBorders;
    /// <summary>
    /// Parallel to _militaryBase. Holds how many soldiers each base builds this turn.
    /// WhoNeedSoldiers fills it and BuildSoldiers spends it, so both must see the same base list.
    /// </summary>
    List<byte> _militaryBaseOrderedSoldiers = new List<byte>();
    bool _doWeNeedTransfering;
    /// <summary>
    /// Scratch values shared by the steps of Attack. MakeASoldierPacket also writes _tempNum into a
    /// new marker's text, and its callers overwrite that text right after.
    /// </summary>
    byte _ourSoldier, _enemySoldier, _tempNum;
    /// <summary>
    /// With 0.7, Attack strikes when our soldiers exceed 1.24 times the enemy's, wins above 1.45
    /// times, loses 1.1 times the enemy count on a win, and the defender retreats 0.3 times its
    /// count.
    /// </summary>
    float _soldierPrefabHeight, _armyValue = 0.7f;
    List<Queue<StateButton>> _transferingPathsList = new List<Queue<StateButton>>();
    int debugInt;
    Dictionary<Transform, byte> _countryTransformToByte;
    List<Queue<StateButton>> _aStar;
    /// <summary>
    /// Each plan pairs one of our border regions with a neighbouring enemy region to attack.
    /// </summary>
    List<WarSides> _plannedWars = new List<WarSides>();
    List<StateButton> _needSoldierStates = new List<StateButton>();
    /// <summary>
    /// Parallel to _needSoldierStates and kept in descending order. WhoNeedSoldiers first fills it
    /// with need scores and at its end turns them into soldiers to send, which is what
    /// TransferSoldiers reads.
    /// </summary>
    List<byte> _needSoldierStatesScore = new List<byte>();
    List<StateButton> _newMilitaryBases = new List<StateButton>();
    List<RTLTextMeshPro> _newMilitaryBasesTimers = new List<RTLTextMeshPro>();
    /// <summary>
    /// The last three lists are parallel: pending base, its countdown label, and the turns left,
    /// which start at 2.
    /// </summary>
    List<byte> _newMilitaryBasesTimersNumber = new List<byte>();


    // METHODS___________________________________________________________________________

    private void Awake()
    {
        // Builds _inBorders from the serialized lists. SetInBorders can later replace it.
        InitializeBorder();
        Debug.Log(name);
    }
    private void Start()
    {
        _money = 0;
        _totalnumberOfOurSoldiers = 0;
        // Reads WarsManager.instance, so the manager must be set up before this Start runs.
        _soldierPrefabHeight = WarsManager.instance.GetPrefabHeight();
    }
    private void InitializeBorder()
    {
        _inBorders = new List<List<StateButton>>();
        _inBorders.Add(_statesInBorderWith0);
        _inBorders.Add(_statesInBorderWith1);
        _inBorders.Add(_statesInBorderWith2);
        _inBorders.Add(_statesInBorderWith3);
        _inBorders.Add(_statesInBorderWith4);
        _inBorders.Add(_statesInBorderWith5);
        _inBorders.Add(_statesInBorderWith6);
    }
    void Update()
    {

    }
    /// <summary>
    /// One turn, in this order: pending bases, income, move budget, attacks, plan changes, then
    /// troop demand, moves and builds. Attack must run before the plans change, because it spends
    /// oneMoveAvailable that the transfers later use.
    /// </summary>
    public void YearChanged()
    {
        // Lines of plans that are still active go back to white. Attack paints a failed attack
        // red, so red lasts for one turn.
        foreach (Image line in _activeLineHelpers)
        {
            line.color = Color.white;
        }
        foreach (Image line in _deactiveLineHelpers)
        {
            Destroy(line.gameObject);
        }
        _deactiveLineHelpers = new List<Image>();
        debugInt = 0;
        Debug.Log(name + " YearChanged");
        // Walks backward because entries are removed by index from three parallel lists.
        for (int i = _newMilitaryBases.Count - 1; i >= 0; i--)
        {
            // A timer added at 2 drops to 1 on the first turn and activates on the second. The
            // base first builds on that second turn, since BuildSoldiers runs later in the same
            // call.
            if (_newMilitaryBasesTimersNumber[i] == 1)
            {

                _newMilitaryBasesTimers[i].gameObject.SetActive(false);
                _militaryBase.Add(_newMilitaryBases[i]);
                _newMilitaryBasesTimers.RemoveAt(i);
                _newMilitaryBasesTimersNumber.RemoveAt(i);
                _newMilitaryBases.RemoveAt(i);
            }
            else
            {
                _newMilitaryBasesTimersNumber[i]--;
                _newMilitaryBasesTimers[i].text = _newMilitaryBasesTimersNumber[i].ToString();

            }

        }
        _money += _numberOfOurStates;
        // Must come before Attack and TransferSoldiers, which both spend oneMoveAvailable.
        AvailableSoldiers();
        if (name == "Tintagel")
        {
            Debug.Log(name);
            if (_stateSoldierDictionary.ContainsKey(_layer152))
            {
                Debug.Log("_layer152: " + _stateSoldierDictionary[_layer152].count.ToString());
            }
            else
            {
                Debug.Log("_layer152: WTF!!");
            }

        }
        Attack();
        // When this test fails, total minus 4 is surely below plans times 3, so every turn either
        // searches for a new target or drops one. For example, with 2 plans and 6 soldiers a
        // search runs; with 5 soldiers a plan is dropped. With no plans the search always runs.
        if (_totalnumberOfOurSoldiers >= _plannedWars.Count * 3)
        {
            FindNewTarget();
        }
        else if (_totalnumberOfOurSoldiers - 4 < _plannedWars.Count * 3)
        {
            RemoveATarget();
        }
        // Demand is only worth computing when there are interior soldiers to move or bases to
        // build at.
        if (_numberOfSoldierNotInBorder > 0 || _militaryBase.Count > 0)
        {
            WhoNeedSoldiers();
            if (_numberOfSoldierNotInBorder > 0)
            {
                TransferSoldiers();
            }
            if (_militaryBase.Count > 0)
            {
                BuildSoldiers();
            }
        }

    }
    void AvailableSoldiers()
    {
        foreach (var entry in _stateSoldierDictionary)
        {
            entry.Value.oneMoveAvailable = entry.Value.count;
        }
    }
    void WhoNeedSoldiers()
    {
        // score is one region's need and numberStatesScore is the running total used to split
        // money and soldiers.
        int score = 0, numberStatesScore = 0;
        byte scoreAsByte = 0;
        _needSoldierStates = new List<StateButton>();
        _needSoldierStatesScore = new List<byte>();
        // ___________________________________________ create Score
        for (int j = 0; j < _inBorders.Count; j++)
        {
            for (int i = 0; i < _inBorders[j].Count; i++)
            {
                // The score starts at 2, adds 4 at war, and adds each foreign neighbour's soldiers
                // plus 1. It subtracts half of each own neighbour's soldiers, adds 4 per plan from
                // this region, and subtracts twice its own soldiers. Example: at war, foreign
                // neighbours with 3 and 0, an own neighbour with 5, one plan and 2 own soldiers
                // gives 2+4+4+1-2+4-4 = 9.
                score = 2;
                if (_inWarWith[j])
                {
                    score += 4;
                }

                foreach (StateButton neighbor in _inBorders[j][i].neighborStates)
                {
                    // Foreign counts come from WarsManager and own counts from this dictionary.
                    if (neighbor.transform.parent != transform)
                    {
                        score += WarsManager.instance.GetSoldiersNumberInState(neighbor);
                        score++;
                    }
                    else
                    {
                        score -= GetSoldiersNumberInState(neighbor) / 2;
                    }
                }

                foreach (WarSides plan in _plannedWars)
                {
                    if (_inBorders[j][i] == plan.ourState)
                    {
                        score += 4;
                    }
                }
                score -= GetSoldiersNumberInState(_inBorders[j][i]) * 2;
                // Clamped to 0 to 200 so the cast to byte below does not wrap.
                if (score > 200)
                {
                    score = 200;
                }
                else if (score < 0)
                {
                    score = 0;
                }

                scoreAsByte = (byte)score;
                // A region that borders several nations appears in more than one list. Its entry
                // is raised only when the new score is more than 2 above the stored one, so it is
                // scored once rather than added again. The total rises by the difference, and the
                // raised entry moves up to keep the descending order.
                if (_needSoldierStates.Contains(_inBorders[j][i]))
                {
                    int entryIndex = _needSoldierStates.IndexOf(_inBorders[j][i]);
                    if (score > _needSoldierStatesScore[entryIndex] + 2)
                    {
                        // Example: a stored 5 and a new 9 pass the test, since 9 > 7. The total
                        // rises by 6 and the entry becomes 11.
                        numberStatesScore += score + 2 - _needSoldierStatesScore[entryIndex];
                        _needSoldierStatesScore[entryIndex] = (byte)(scoreAsByte + 2);
                        while (entryIndex > 0 && _needSoldierStatesScore[entryIndex - 1] < _needSoldierStatesScore[entryIndex])
                        {
                            _needSoldierStatesScore.Reverse(entryIndex - 1, 2);
                            _needSoldierStates.Reverse(entryIndex - 1, 2);
                            entryIndex--;
                        }
                    }
                }
                else
                {
                    numberStatesScore += score;
                    // Insertion sort: the region goes in front of the first entry with a lower
                    // score. score = -1 marks that it was inserted, so it is not also appended.
                    for (int entryIndex = 0; entryIndex < _needSoldierStates.Count; entryIndex++)
                    {
                        if (_needSoldierStatesScore[entryIndex] < score)
                        {
                            _needSoldierStatesScore.Insert(entryIndex, scoreAsByte);
                            _needSoldierStates.Insert(entryIndex, _inBorders[j][i]);
                            score = -1;
                            break;
                        }
                    }
                    if (score > -1)
                    {
                        _needSoldierStatesScore.Add(scoreAsByte);
                        _needSoldierStates.Add(_inBorders[j][i]);
                    }
                }
            }
        }




        // ___________________________________________ build them
        Debug.Log(name + " thanks " + _needSoldierStatesScore[0]);
        // When money buys more than the demand totals, every region gets an equal extra. Example:
        // money 400 gives 20 units. A total of 5 gives 20/5+1 = 5 extra to each region, and the
        // total becomes 4 plus 5 per region. A total of 0 is treated as 1 to avoid dividing by
        // zero.
        byte extraScore = 0;
        if (numberStatesScore < (_money / 20))
        {
            if (numberStatesScore == 0)
            {
                numberStatesScore++;
            }
            extraScore = (byte)((_money / 20) / numberStatesScore);
            extraScore++;
            numberStatesScore--;
            for (int i = 0; i < _needSoldierStates.Count; i++)
            {
                _needSoldierStatesScore[i] += extraScore;
                numberStatesScore += extraScore;
            }
        }

        // One zero per base, so this list stays parallel to _militaryBase even when nothing is
        // ordered.
        _militaryBaseOrderedSoldiers = new List<byte>();
        for (int i = 0; i < _militaryBase.Count; i++)
        {
            _militaryBaseOrderedSoldiers.Add(0);
        }
        if (_money > 20 && _militaryBase.Count > 0)
        {
            // Each base can take up to loopNumber*10 score points. After dividing by loopNumber
            // below, that is at most 10 soldiers, the same limit BuildSoldiers enforces per
            // region. Example: total 90 and money 300 give 15 units and loopNumber 6, so a base
            // fills at 60 points.
            byte loopNumber = (byte)(numberStatesScore / (_money / 20));
            if (loopNumber == 0)
            {
                loopNumber++;
            }
            byte carriedScore = 0;
            int baseIndex = 0;
            List<StateButton> militaryBases = new List<StateButton>();
            militaryBases.AddRange(_militaryBase);
            // Regions are served in descending need order, each assigned to its nearest base that
            // still has room.
            for (int i = 0; i < _needSoldierStates.Count; i++)
            {
                for (int m = 0; m < militaryBases.Count; m++)
                {
                    // Chooses the nearest base that is not yet full. baseIndex carries over from the
                    // previous region as the starting candidate.
                    if (_militaryBaseOrderedSoldiers[m] != loopNumber * 10 && Vector2.Distance(militaryBases[m].transform.position, _needSoldierStates[i].transform.position) < Vector2.Distance(militaryBases[baseIndex].transform.position, _needSoldierStates[i].transform.position))
                    {
                        baseIndex = m;
                    }
                }
                // The loop stops once the chosen base is already full.
                if (_militaryBaseOrderedSoldiers[baseIndex] == loopNumber * 10)
                {
                    break;
                }

                if (carriedScore == 0)
                {
                    // The part of a score that does not fit in this base is carried in carriedScore. i--
                    // reprocesses the same region so the remainder goes to the next nearest base.
                    if (_militaryBaseOrderedSoldiers[baseIndex] + _needSoldierStatesScore[i] > loopNumber * 10)
                    {
                        // Example: cap 60, base holding 50, region score 25. The base is set to
                        // 60, 15 is carried, and the region is handled again against the next
                        // nearest base.
                        carriedScore = (byte)(_militaryBaseOrderedSoldiers[baseIndex] + _needSoldierStatesScore[i] - (loopNumber * 10));
                        _militaryBaseOrderedSoldiers[baseIndex] = (byte)(loopNumber * 10);
                        i--;
                    }
                    else
                    {
                        _militaryBaseOrderedSoldiers[baseIndex] += _needSoldierStatesScore[i];
                        continue;
                    }
                }
                else
                {
                    if (_militaryBaseOrderedSoldiers[baseIndex] + carriedScore > loopNumber * 10)
                    {
                        carriedScore = (byte)(_militaryBaseOrderedSoldiers[baseIndex] + carriedScore - (loopNumber * 10));
                        _militaryBaseOrderedSoldiers[baseIndex] = (byte)(loopNumber * 10);
                        i--;
                    }
                    else
                    {
                        _militaryBaseOrderedSoldiers[baseIndex] += carriedScore;
                        carriedScore = 0;
                        continue;
                    }
                }
            }
            // Whole soldiers the money can pay for, at 100 each.
            byte affordableSoldiers = (byte)(_money / 100);
            for (int i = 0; i < _militaryBaseOrderedSoldiers.Count; i++)
            {
                // Turns points into soldiers and spends the affordable count in base order.
                // Example: 60 points / 6 = 10 soldiers. With 3 affordable the first base gets 3
                // and later bases get 0.
                _militaryBaseOrderedSoldiers[i] = (byte)Math.Min(_militaryBaseOrderedSoldiers[i] / loopNumber, affordableSoldiers);
                affordableSoldiers -= _militaryBaseOrderedSoldiers[i];
            }
            // Soldiers still affordable after the caps are handed out one per base, starting from
            // the first.
            for (byte i = 0; i < affordableSoldiers; i++)
            {
                if (_militaryBaseOrderedSoldiers.Count == i)
                {
                    affordableSoldiers -= i;
                    _militaryBaseOrderedSoldiers[0]++;
                    i = 0;
                }
                else
                {
                    _militaryBaseOrderedSoldiers[i]++;
                }
            }
        }
        // Turns scores into soldiers to send by dividing by the points per interior soldier, at
        // least 1. Example: total 40 and 8 interior soldiers give 5 points each. Scores 20, 15 and
        // 5 become 4, 3 and 1, which uses all 8 soldiers. Any remainder is handed out from the
        // front.
        if (_numberOfSoldierNotInBorder > 0)
        {
            byte scorePerSoldier = (byte)(numberStatesScore / _numberOfSoldierNotInBorder);
            numberStatesScore = _numberOfSoldierNotInBorder;
            if (scorePerSoldier == 0)
            {
                scorePerSoldier = 1;
            }
            for (int i = 0; i < _needSoldierStatesScore.Count; i++)
            {
                _needSoldierStatesScore[i] /= scorePerSoldier;
                numberStatesScore -= _needSoldierStatesScore[i];

            }
            for (byte i = 0; i < numberStatesScore; i++)
            {
                if (_needSoldierStatesScore.Count == i)
                {
                    numberStatesScore -= i;
                    _needSoldierStatesScore[0]++;
                    i = 0;
                }
                else
                {
                    _needSoldierStatesScore[i]++;

                }
            }
        }
    }
    void TransferSoldiers()
    {
        // For the region being served: candidate sources as (region, distance, soldiers it sends),
        // ordered nearest first.
        List<(StateButton, float, byte)> theClosestStateToNeedStateByDistance = new List<(StateButton, float, byte)>();
        StateButton nextState;
        byte soldiersToSend;
        bool isNearestSoFar = true;
        for (int i = 0; i < _needSoldierStates.Count; i++)
        {
            theClosestStateToNeedStateByDistance.Clear();
            // Stops at the first region with nothing left to receive.
            if (_needSoldierStatesScore[i] < 1)
            {
                break;
            }
            // ----------------------------------------------- find all closest states
            foreach (KeyValuePair<StateButton, SoldierPackWC> entry in _stateSoldierDictionary)
            {
                // Only interior regions with unspent moves are sources, so soldiers already at a
                // border stay there.
                if (!entry.Key.isBorderState)
                {
                    if (entry.Value.oneMoveAvailable > 0)
                    {
                        // A source never sends more than the region needs or than it can still
                        // move this turn.
                        soldiersToSend = Math.Min(_needSoldierStatesScore[i], entry.Value.oneMoveAvailable);
                        // Walks from the farthest entry inward. An entry farther than this source
                        // hands part or all of its share to the source when the source has moves
                        // beyond soldiersToSend, and an entry whose whole share is taken is
                        // removed. The first nearer entry ends the walk, and the source is placed
                        // right after it.
                        for (int j = theClosestStateToNeedStateByDistance.Count - 1; j >= 0; j--)
                        {
                            if (theClosestStateToNeedStateByDistance[j].Item2 > Vector2.Distance(entry.Key.transform.position, _needSoldierStates[i].transform.position))
                            {
                                if (entry.Value.oneMoveAvailable > soldiersToSend)
                                {
                                    if (entry.Value.oneMoveAvailable - soldiersToSend < theClosestStateToNeedStateByDistance[j].Item3)
                                    {
                                        // Swaps entry j for a copy with its share reduced by the
                                        // source's spare moves, which the source now sends as
                                        // well.
                                        theClosestStateToNeedStateByDistance.Insert(j + 1, (theClosestStateToNeedStateByDistance[j].Item1, theClosestStateToNeedStateByDistance[j].Item2, (byte)(theClosestStateToNeedStateByDistance[j].Item3 - entry.Value.oneMoveAvailable + soldiersToSend)));
                                        theClosestStateToNeedStateByDistance.RemoveAt(j);
                                        soldiersToSend = entry.Value.oneMoveAvailable;

                                    }
                                    else
                                    {
                                        soldiersToSend += theClosestStateToNeedStateByDistance[j].Item3;
                                        theClosestStateToNeedStateByDistance.RemoveAt(j);
                                    }

                                }
                            }
                            else
                            {
                                theClosestStateToNeedStateByDistance.Insert(j + 1, (entry.Key, Vector2.Distance(entry.Key.transform.position, _needSoldierStates[i].transform.position), soldiersToSend));
                                isNearestSoFar = false;
                                break;
                            }
                        }
                        // isNearestSoFar is still true when no farther entry broke out of the loop. In
                        // that case the source is the nearest so far and goes to the front.
                        if (isNearestSoFar)
                        {
                            theClosestStateToNeedStateByDistance.Insert(0, (entry.Key, Vector2.Distance(entry.Key.transform.position, _needSoldierStates[i].transform.position), soldiersToSend));

                        }
                        // Reset for the next source.
                        isNearestSoFar = true;
                    }
                }
            }

            // ----------------------------------------------- transfer soldiers to new closest states
            foreach ((StateButton, float, byte) source in theClosestStateToNeedStateByDistance)
            {
                nextState = source.Item1;
                foreach (StateButton neighbor in source.Item1.neighborStates)
                {
                    if (neighbor.transform.parent == transform && GetSoldiersNumberInState(neighbor) + source.Item3 <= 10 && Vector2.Distance(nextState.transform.position, _needSoldierStates[i].transform.position) > Vector2.Distance(neighbor.transform.position, _needSoldierStates[i].transform.position))
                    {
                        nextState = neighbor;
                    }
                }
                if (nextState != source.Item1)
                {
                    AddSoldierToState(source.Item1, nextState, source.Item3);
                }
            }
        }
    }
    /// <summary>
    /// Builds at each base what WhoNeedSoldiers ordered. A build that would push the base past 10
    /// soldiers is skipped with a warning, and nothing is paid for it.
    /// </summary>
    void BuildSoldiers()
    {
        for (int i = 0; i < _militaryBase.Count; i++)
        {
            if (_militaryBaseOrderedSoldiers[i] > 0)
            {
                if ((_militaryBaseOrderedSoldiers[i] + GetSoldiersNumberInState(_militaryBase[i])) > 10)
                {
                    Debug.LogWarning("111111111111111111111111111111: " + _militaryBase[i]);

                }
                else
                {
                    _money -= (_militaryBaseOrderedSoldiers[i] * 100);
                    AddSoldierToState(_militaryBase[i], _militaryBaseOrderedSoldiers[i]);
                }
            }

        }
    }

    /// <summary>
    /// Among border regions facing nations we are at war with, picks the pair with the highest
    /// (ours+1)/(theirs+1). This is whole-number division: 5 against 1 gives 3, while 2 against 3
    /// gives 0. Since bestRatio starts at 0, no plan is added unless some pair scores at least 1.
    /// </summary>
    void FindNewTarget()
    {
        Debug.Log(name + " FindingNewTarget");
        WarSides target = new WarSides();
        float bestRatio = 0;
        for (int j = 0; j < _inBorders.Count; j++)
        {
            if (_inWarWith[j])
            {
                foreach (StateButton borderState in _inBorders[j])
                {
                    foreach (StateButton neighbor in borderState.neighborStates)
                    {
                        if (neighbor.transform.parent != transform)
                        {
                            if (bestRatio < (GetSoldiersNumberInState(borderState) + 1) / (WarsManager.instance.GetSoldiersNumberInState(neighbor) + 1))
                            {
                                bestRatio = (GetSoldiersNumberInState(borderState) + 1) / (WarsManager.instance.GetSoldiersNumberInState(neighbor) + 1);
                                target.ourState = borderState;
                                target.enemyState = neighbor;

                            }
                        }
                    }
                }
            }
        }
        if (bestRatio != 0)
        {
            Debug.Log("pw attacker: " + target.ourState + "pw defender: " + target.enemyState);
            _plannedWars.Add(target);
            // The line sits at the midpoint of the two regions, turned to lie along them, and is
            // labelled with its count and the nation name.
            Image line = Instantiate(_prefabLineHelper, _lineHelperBox);
            line.color = Color.white;
            line.transform.position = (target.ourState.transform.position + target.enemyState.transform.position) / 2;
            Vector3 direction = target.ourState.transform.position - target.enemyState.transform.position;
            line.transform.eulerAngles = new Vector3(0, 0, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg + 90);

            _activeLineHelpers.Add(line);
            line.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = _activeLineHelpers.Count.ToString() + name;
            Debug.Log("LineHelper: " + _activeLineHelpers.Count.ToString() + name + " our: " + target.ourState + " enemy: " + target.enemyState);
        }

    }
    void ReplaceTarget()
    {
        if (_plannedWars.Count == 0)
        {
            return;
        }
        bool changedTarget;
        int i;
        float planRatio, bestRatio;
        WarSides target = new WarSides();
        do
        {
            changedTarget = false;
            i = -1;
            planRatio = 1000;
            bestRatio = -1000;
            for (int j = 0; j < _plannedWars.Count; j++)
            {
                if (planRatio < (-(GetSoldiersNumberInState(_plannedWars[j].ourState) + 1) / (WarsManager.instance.GetSoldiersNumberInState(_plannedWars[j].enemyState) + 1)))
                {
                    planRatio = (GetSoldiersNumberInState(_plannedWars[j].ourState) + 1) / (WarsManager.instance.GetSoldiersNumberInState(_plannedWars[j].enemyState) + 1);
                    i = j;
                }
            }
            for (int j = 0; j < _inBorders.Count; j++)
            {
                if (_inWarWith[j])
                {
                    foreach (StateButton borderState in _inBorders[j])
                    {
                        foreach (StateButton neighbor in borderState.neighborStates)
                        {
                            if (neighbor.transform.parent != transform)
                            {
                                if (bestRatio < (GetSoldiersNumberInState(borderState) + 1) / (WarsManager.instance.GetSoldiersNumberInState(neighbor) + 1))
                                {
                                    bestRatio = (GetSoldiersNumberInState(borderState) + 1) / (WarsManager.instance.GetSoldiersNumberInState(neighbor) + 1);
                                    target.ourState = borderState;
                                    target.enemyState = neighbor;
                                }
                            }
                        }
                    }
                }
            }
            if (bestRatio > -planRatio)
            {
                changedTarget = true;
                _plannedWars[i] = target;

            }
        } while (changedTarget);
    }
    /// <summary>
    /// Drops the plan with the highest (our region's neighbours+1)/(enemy region's neighbours+1) in
    /// whole numbers. Ties keep the earlier plan. YearChanged calls this only when soldiers number
    /// fewer than three per plan, so at least one plan exists here.
    /// </summary>
    void RemoveATarget()
    {
        Debug.Log(name + " RemoveATarget");
        WarSides planToRemove = _plannedWars[0];
        for (int i = 1; i < _plannedWars.Count; i++)
        {
            if ((_plannedWars[i].ourState.neighborStates.Count + 1) / (_plannedWars[i].enemyState.neighborStates.Count + 1) > (planToRemove.ourState.neighborStates.Count + 1) / (planToRemove.enemyState.neighborStates.Count + 1))
            {

                planToRemove = _plannedWars[i];

            }
        }
        // The index is read before Remove so the line at the matching position leaves too.
        _deactiveLineHelpers.Add(_activeLineHelpers[_plannedWars.IndexOf(planToRemove)]);
        _deactiveLineHelpers[_deactiveLineHelpers.Count - 1].color = Color.orange;
        _activeLineHelpers.RemoveAt(_plannedWars.IndexOf(planToRemove));
        _plannedWars.Remove(planToRemove);


    }
    /// <summary>
    /// Used for won plans: the line turns green and is destroyed next turn.
    /// </summary>
    void RemoveThisTarget(WarSides pw)
    {
        _deactiveLineHelpers.Add(_activeLineHelpers[_plannedWars.IndexOf(pw)]);
        _deactiveLineHelpers[_deactiveLineHelpers.Count - 1].color = Color.green;
        _activeLineHelpers.RemoveAt(_plannedWars.IndexOf(pw));
        _plannedWars.Remove(pw);
    }
    /// <summary>
    /// Each plan attacks when our count beats the enemy count times 1.24, and the attack spends all
    /// of that region's moves. Example, enemy 4 and ours 6: 4.96 &lt; 6 attacks and 5.8 &lt; 6
    /// wins. We lose (byte)4.4 = 4, leaving 2. The defender retreats (byte)1.2 = 1 into a
    /// neighbour. The other 3 are removed, our 2 move in, and the region is conquered.
    /// </summary>
    void Attack()
    {
        List<WarSides> wonPlans;
        Debug.Log(name + "pw.count: " + _plannedWars.Count);
        wonPlans = new List<WarSides>();

        foreach (WarSides pw in _plannedWars)
        {
            Debug.Log("pw: " + pw);
            // get soldiers in both states
            _ourSoldier = GetSoldiersNumberInState(pw.ourState);
            _enemySoldier = WarsManager.instance.GetSoldiersNumberInState(pw.enemyState);

            if (_enemySoldier * (2.5f - 1.8f * _armyValue) < _ourSoldier)
            {
                _stateSoldierDictionary[pw.ourState].oneMoveAvailable -= _ourSoldier;
                Debug.Log("It's " + name + " & attacking on plan: " + pw);
                if (_enemySoldier * (2.5f - 1.5f * _armyValue) < _ourSoldier)
                {
                    Debug.Log(name + " win war");
                    _tempNum = (byte)(_enemySoldier * (2.5f - 2f * _armyValue));
                    RemoveSoldierFromState(pw.ourState, _tempNum);
                    _ourSoldier -= _tempNum;
                    _tempNum = (byte)(_enemySoldier * (1f - _armyValue));
                    if (_tempNum > 0)
                    {
                        foreach (StateButton neighbor in pw.enemyState.neighborStates)
                        {
                            // The retreat only goes into regions of the defender's own nation,
                            // filling each up to 10. A retreat that fits breaks the loop, and an
                            // overflow continues to the next neighbour.
                            if (neighbor.transform.parent == pw.enemyState.transform.parent)
                            {
                                int soldiersInNeighbor = WarsManager.instance.GetSoldiersNumberInState(neighbor);
                                if (soldiersInNeighbor < 10)
                                {
                                    if (soldiersInNeighbor + _tempNum <= 10)
                                    {
                                        Debug.Log("They Retreated to " + neighbor);

                                        WarsManager.instance.RemoveSoldierFromState(pw.enemyState, _tempNum);
                                        _enemySoldier -= _tempNum;

                                        WarsManager.instance.AddSoldierToState(neighbor, _tempNum, 0);
                                        break;
                                    }
                                    else
                                    {
                                        Debug.Log("They Retreated to " + neighbor);
                                        WarsManager.instance.RemoveSoldierFromState(pw.enemyState, (byte)(10 - soldiersInNeighbor));
                                        _enemySoldier -= (byte)(10 - soldiersInNeighbor);
                                        WarsManager.instance.AddSoldierToState(neighbor, (byte)(10 - soldiersInNeighbor), 0);
                                        _tempNum -= (byte)(10 - soldiersInNeighbor);
                                    }


                                }
                            }

                        }

                    }
                    // Defenders that did not retreat are removed.
                    WarsManager.instance.RemoveSoldierFromState(pw.enemyState, _enemySoldier);
                    AddSoldierToState(pw.ourState, pw.enemyState, _ourSoldier);

                    // Conquer the state
                    ConquerThisState(pw.enemyState, pw.ourState);


                    wonPlans.Add(pw);
                }
                else
                {

                    Debug.Log(name + " lost war");
                    WarsManager.instance.RecordFailedAttack(pw.enemyState, pw.ourState);
                    // lost war
                    _tempNum = (byte)(_ourSoldier * (1 - _armyValue));
                    if (_tempNum > 0)
                    {
                        // A lost attack keeps 30% of our soldiers, truncated. Example: 12 against
                        // 9 attacks (11.16 < 12) but does not win (13.05 > 12). Our region drops
                        // by 9 to 3, the enemy loses 3, and the line turns red.
                        RemoveSoldierFromState(pw.ourState, (byte)(_ourSoldier - _tempNum));
                    }
                    WarsManager.instance.RemoveSoldierFromState(pw.enemyState, (byte)(_ourSoldier * (1 - _armyValue)));
                    _activeLineHelpers[_plannedWars.IndexOf(pw)].color = Color.red;

                }
            }
        }
        // Won plans are removed after the loop, because removing from _plannedWars while
        // enumerating it would throw.
        foreach (WarSides plan in wonPlans)
        {
            RemoveThisTarget(plan);
        }

    }


    /// <summary>
    /// Takes a region that Attack has just won. Enemy neighbours at war with us turn toward it, and
    /// our marker there turns toward the first of them. The region joins each such nation's border
    /// list once.
    /// </summary>
    public void ConquerThisState(StateButton conqueredState, StateButton attackerState)
    {

        _numberOfOurStates++;
        byte neighborCountry;
        bool spriteTurned = false;
        WarsManager.instance.LostThisState(conqueredState, attackerState);
        foreach (StateButton neighbor in conqueredState.neighborStates)
        {


            if (_inWarWith[WarsManager.instance.GetByteOfCountry(neighbor.transform.parent)])
            {

                neighborCountry = WarsManager.instance.GetByteOfCountry(neighbor.transform.parent);
                WarsManager.instance.SetSoldierSpriteAngle(neighbor, conqueredState);
                if (!spriteTurned)
                {
                    spriteTurned = true;
                    SetSoldierSpriteAngle(conqueredState, neighbor);
                }
                if (!_inBorders[neighborCountry].Contains(conqueredState))
                {
                    _inBorders[neighborCountry].Add(conqueredState);
                }
            }
        }
        // The attacker stays a border region while any neighbour other than the conquered one is
        // foreign. Else it becomes interior, and its soldiers join the interior count.
        attackerState.isBorderState = false;
        foreach (StateButton neighbor in attackerState.neighborStates)
        {
            if (neighbor.transform.parent != transform && neighbor != conqueredState)
            {
                attackerState.isBorderState = true;
                break;
            }
        }
        if (!attackerState.isBorderState)
        {
            _numberOfSoldierNotInBorder += GetSoldiersNumberInState(attackerState);
        }
        // Reparenting comes last, and from then on the region counts as ours in every parent
        // check.
        conqueredState.isBorderState = true;
        conqueredState.GetComponent<Image>().color = _color;
        conqueredState.transform.parent = transform;

    }
    /// <summary>
    /// Initial bases act immediately. Others show a countdown of 2 on their first child label,
    /// which YearChanged counts down.
    /// </summary>
    public void AddMilitaryBase(StateButton newMilitaryBase, bool isInitial)
    {
        if (isInitial)
        {
            _militaryBase.Add(newMilitaryBase);
        }
        else
        {
            _newMilitaryBases.Add(newMilitaryBase);
            _newMilitaryBasesTimers.Add(newMilitaryBase.transform.GetChild(0).GetComponent<RTLTextMeshPro>());
            _newMilitaryBasesTimers[_newMilitaryBasesTimers.Count - 1].gameObject.SetActive(true);
            _newMilitaryBasesTimersNumber.Add(2);
            _newMilitaryBasesTimers[_newMilitaryBasesTimers.Count - 1].text = (2).ToString();
        }

    }
    /// <summary>
    /// Lost region's neighbours of ours join that border list and are marked as border regions. At
    /// most one plan attacking from it is dropped, with a blue line. A base there passes to the
    /// conqueror.
    /// </summary>
    public void LostThisState(StateButton lostState, byte conquererIndex)
    {
        Debug.Log(lostState.transform.parent.name + " LostThisState: " + lostState);
        _numberOfOurStates--;
        // The lost region leaves every border list that held it.
        for (int i = 0; i < _inBorders.Count; i++)
        {
            if (_inBorders[i].Contains(lostState))
            {
                foreach (StateButton neighbor in lostState.neighborStates)
                {
                    if (neighbor.transform.parent == transform && !_inBorders[i].Contains(neighbor))
                    {
                        _inBorders[i].Add(neighbor);
                        neighbor.isBorderState = true;
                    }

                }
                _inBorders[i].Remove(lostState);
            }
        }
        for (int i = 0; i < _plannedWars.Count; i++)
        {
            if (_plannedWars[i].ourState == lostState)
            {
                _plannedWars.RemoveAt(i);
                // Lines share the plan's index, so the same i removes the line.
                _deactiveLineHelpers.Add(_activeLineHelpers[i]);
                _deactiveLineHelpers[_deactiveLineHelpers.Count - 1].color = Color.blue;
                _activeLineHelpers.RemoveAt(i);
                break;
            }
        }
        if (_militaryBase.Contains(lostState))
        {
            _militaryBase.Remove(lostState);
            WarsManager.instance.AddMilitaryBase(lostState, conquererIndex);
            return;
        }
        if (_newMilitaryBases.Contains(lostState))
        {
            // Indexes are read before Remove so all three parallel lists drop the same position.
            _newMilitaryBasesTimers.RemoveAt(_newMilitaryBases.IndexOf(lostState));
            _newMilitaryBasesTimersNumber.RemoveAt(_newMilitaryBases.IndexOf(lostState));
            _newMilitaryBases.Remove(lostState);
            WarsManager.instance.AddMilitaryBase(lostState, conquererIndex);

        }

    }

    void BordersCorrection(int inBorderIndex, int stateIndex)
    {
    }
    private bool IsExist(List<StateButton> listGameObject, StateButton theGameObject)
    {
        foreach (StateButton p in listGameObject)
        {
            if (theGameObject == p)
            {
                return true;
            }
        }
        return false;
    }
    public void InWarWithStatus(short index, bool inWar)
    {
        // Index follows the _inBorders numbering. The change takes effect in the next turn's
        // scoring and target search.
        _inWarWith[index] = inWar;
        Debug.Log("name: " + name + "Index: " + index + "in war with: " + _inBorders[index][0].transform.parent);
    }
    public void CheckBorders(StateButton go, List<StateButton> listGO)
    {
    }
    // SOLDIERS FUNCTIONS____________________________________________
    public void AddSoldierToState(StateButton originState, StateButton destinationState, byte soldiers)
    {
        if (!_stateSoldierDictionary.ContainsKey(destinationState))
        {
            MakeASoldierPacket(destinationState);
        }


        // Moving from an interior region into a border region takes the soldiers out of the
        // interior count.
        if (destinationState.isBorderState && !originState.isBorderState)
        {
            _numberOfSoldierNotInBorder -= soldiers;
        }
        // Only the origin's budget is spent. The destination's budget is left as it was, so
        // arrivals add nothing to what it can move this turn.
        _stateSoldierDictionary[originState].oneMoveAvailable -= soldiers;
        _stateSoldierDictionary[destinationState].count += soldiers;
        // A move keeps the total: RemoveSoldierFromState takes them off it as losses.
        _totalnumberOfOurSoldiers += soldiers;
        // Runs after the add. It may delete the origin's entry when it empties, which is why the
        // next line checks for the key.
        RemoveSoldierFromState(originState, soldiers);
        if (_stateSoldierDictionary.ContainsKey(originState))
        {
            _stateSoldierDictionary[originState].numText.text = _stateSoldierDictionary[originState].count.ToString();


        }
        _stateSoldierDictionary[destinationState].numText.text = _stateSoldierDictionary[destinationState].count.ToString();
    }
    /// <summary>
    /// Adds new soldiers, such as builds, to a region. They count as interior when the region is
    /// not a border region.
    /// </summary>
    public void AddSoldierToState(StateButton state, byte soldiers)
    {
        if (!_stateSoldierDictionary.ContainsKey(state))
        {
            MakeASoldierPacket(state);
        }
        if (!state.isBorderState)
        {
            _numberOfSoldierNotInBorder += soldiers;
        }
        _totalnumberOfOurSoldiers += soldiers;
        _stateSoldierDictionary[state].count += soldiers;
        _stateSoldierDictionary[state].numText.text = _stateSoldierDictionary[state].count.ToString();
    }
    /// <summary>
    /// Returns 0 for regions with no entry, which includes every region emptied by
    /// RemoveSoldierFromState.
    /// </summary>
    public byte GetSoldiersNumberInState(StateButton state)
    {
        if (_stateSoldierDictionary.ContainsKey(state))
        {
            return _stateSoldierDictionary[state].count;
        }
        return 0;
    }
    /// <summary>
    /// Returns null when the region holds none of our soldiers.
    /// </summary>
    public SoldierPackWC GetSoldierPack(StateButton state)
    {
        if (_stateSoldierDictionary.ContainsKey(state))
        {
            Debug.Log("ine: " + _stateSoldierDictionary[state]);
            return _stateSoldierDictionary[state];
        }
        return null;
    }
    /// <summary>
    /// Takes a marker from the WarsManager pool and places it on the region. It faces the last
    /// foreign neighbour in neighbour order, or shows sprite 0 unturned when there is none. The
    /// entry is stored first, because SetSoldierSpriteAngle returns early for regions without one.
    /// </summary>
    void MakeASoldierPacket(StateButton state)
    {
        _stateSoldierDictionary[state] = new SoldierPackWC();
        _stateSoldierDictionary[state].image = WarsManager.instance.DequeueSoldierFromPool();
        bool angleSet = false;
        _stateSoldierDictionary[state].numText = _stateSoldierDictionary[state].image.transform.parent.GetComponentInChildren<TextMeshProUGUI>(true);
        _stateSoldierDictionary[state].image.transform.parent.position = new Vector3(state.transform.position.x, state.transform.position.y);
        _stateSoldierDictionary[state].count = 0;
        foreach (StateButton neighbor in state.neighborStates)
        {

            if (neighbor.transform.parent != transform)
            {
                SetSoldierSpriteAngle(state, neighbor);
                angleSet = true;
            }
        }
        if (!angleSet)
        {
            _stateSoldierDictionary[state].image.sprite = _soldierSprites[0];
            _stateSoldierDictionary[state].image.transform.eulerAngles = new Vector3(0, 0, 0);
        }
        _stateSoldierDictionary[state].numText.gameObject.SetActive(true);
        _stateSoldierDictionary[state].numText.text = _tempNum.ToString();
        _stateSoldierDictionary[state].image.color = _color;
        WarsManager.instance.UpdateSoldierSiblingIndex(_stateSoldierDictionary[state].image.transform.parent);
    }
    public void RemoveSoldierFromState(StateButton state, byte soldierNum)
    {
        if (_stateSoldierDictionary.ContainsKey(state))
        {
            // Counts clamp at zero, and the soldiers taken off leave the total. An empty region
            // returns its marker to the pool and loses its entry, so GetSoldiersNumberInState then
            // reports 0.
            _totalnumberOfOurSoldiers -= (short)Mathf.Min(soldierNum, _stateSoldierDictionary[state].count);
            // The subtraction is done in int, so removing more than the count gives 0 rather than
            // wrapping. Example: count 3, remove 5 lowers the total by 3, and the entry is
            // deleted.
            _stateSoldierDictionary[state].count = (byte)Mathf.Max(0, _stateSoldierDictionary[state].count - soldierNum);
            _stateSoldierDictionary[state].numText.text = _stateSoldierDictionary[state].count.ToString();

            if (_stateSoldierDictionary[state].count == 0)
            {
                _stateSoldierDictionary[state].image.transform.parent.gameObject.SetActive(false);
                WarsManager.instance.EnqueueSoldierInPool(_stateSoldierDictionary[state].image);
                _stateSoldierDictionary.Remove(state);
            }
        }
    }

    /// <summary>
    /// Each inner list gives our region at [0] and the enemy region at [1]. Lines are drawn the
    /// same way as in FindNewTarget.
    /// </summary>
    public void SetWarSides(List<List<StateButton>> warSides)
    {
        foreach (List<StateButton> sides in warSides)
        {
            _plannedWars.Add(new WarSides() { ourState = sides[0], enemyState = sides[1] });
            Image line = Instantiate(_prefabLineHelper, _lineHelperBox);
            line.color = Color.white;
            line.transform.position = (_plannedWars[_plannedWars.Count - 1].ourState.transform.position + _plannedWars[_plannedWars.Count - 1].enemyState.transform.position) / 2;
            Vector3 direction = _plannedWars[_plannedWars.Count - 1].ourState.transform.position - _plannedWars[_plannedWars.Count - 1].enemyState.transform.position;
            line.transform.eulerAngles = new Vector3(0, 0, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg + 90);

            _activeLineHelpers.Add(line);
            line.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = _activeLineHelpers.Count.ToString() + name;
            Debug.Log("LineHelper: " + _activeLineHelpers.Count.ToString() + name + " our: " + _plannedWars[_plannedWars.Count - 1].ourState + " enemy: " + _plannedWars[_plannedWars.Count - 1].enemyState);


        }
    }
    /// <summary>
    /// Every region in any border list, each listed once.
    /// </summary>
    public List<Transform> GetBorderStates()
    {
        List<Transform> borderStates = new List<Transform>();
        foreach (List<StateButton> stateList in _inBorders)
        {
            foreach (StateButton state in stateList)
            {
                if (!borderStates.Contains(state.transform))
                {
                    borderStates.Add(state.transform);
                }
            }
        }
        return borderStates;
    }
    /// <summary>
    /// Enemy lower-left gives sprite 0 unturned and upper-left gives sprite 1 turned 180 about Y.
    /// Lower-right gives sprite 0 turned, and upper-right gives sprite 1 unturned. A zero x counts
    /// as right and a zero y as up.
    /// </summary>
    public void SetSoldierSpriteAngle(StateButton baseStateButton, StateButton enemyStateButton)
    {
        Vector2 direction = enemyStateButton.transform.position - baseStateButton.transform.position;
        if (!_stateSoldierDictionary.ContainsKey(baseStateButton))
        {
            return;
        }
        if (direction.x < 0)
        {
            if (direction.y < 0)
            {
                _stateSoldierDictionary[baseStateButton].image.sprite = _soldierSprites[0];
                _stateSoldierDictionary[baseStateButton].image.transform.eulerAngles = new Vector3(0, 0, 0);
            }
            else
            {
                _stateSoldierDictionary[baseStateButton].image.sprite = _soldierSprites[1];
                _stateSoldierDictionary[baseStateButton].image.transform.eulerAngles = new Vector3(0, 180, 0);

            }
        }
        else
        {
            if (direction.y < 0)
            {
                _stateSoldierDictionary[baseStateButton].image.sprite = _soldierSprites[0];
                _stateSoldierDictionary[baseStateButton].image.transform.eulerAngles = new Vector3(0, 180, 0);
            }
            else
            {
                _stateSoldierDictionary[baseStateButton].image.sprite = _soldierSprites[1];
                _stateSoldierDictionary[baseStateButton].image.transform.eulerAngles = new Vector3(0, 0, 0);
            }
        }
    }
    public Color GetCountryColor()
    {
        return _color;
    }
    /// <summary>
    /// Returns the live dictionary, so callers' changes act on this nation's soldiers.
    /// </summary>
    public Dictionary<StateButton, SoldierPackWC> GetStateSoldierDictionary()
    {
        return _stateSoldierDictionary;
    }

    public List<List<StateButton>> InBorders { get { return _inBorders; } }

    /// <summary>
    /// The live list. It is indexed in step with _activeLineHelpers, so adding or removing plans
    /// through it leaves the lines out of step.
    /// </summary>
    public List<WarSides> PlannedWars { get { return _plannedWars; } }

    /// <summary>
    /// Replaces the lists built in Awake. The serialized _statesInBorderWith fields are not
    /// updated.
    /// </summary>
    public void SetInBorders(List<List<StateButton>> inBorders)
    {
        _inBorders = inBorders;
    }

    /// <summary>
    /// Has no equality override, so IndexOf and Remove on plans match by reference.
    /// </summary>
    public class WarSides
    {
        public StateButton ourState;
        public StateButton enemyState;
    }
}
