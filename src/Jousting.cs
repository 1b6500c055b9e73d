/*
 * Runs a three-pass jousting minigame on a UI canvas, with tutorial and result cards shown through
 * the card manager. StartTheGame refuses the joust when party value 2 is too low. Otherwise it
 * starts four coroutines: two keep tilting both lances down, RunTheJoust moves the riders, scores
 * lance hits and turns them at the ends, and EnemyBot taps the enemy lance up. Player taps and bot
 * taps each restart a short upward tilt that fights the drift. After three passes, CloseTheGame
 * resets the field, compares the summed scores and shows a win, loss or draw card.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;


/// <summary>
/// A second instance destroys its own GameObject in Awake; other code reaches the kept one through
/// the static instance field.
/// </summary>
public class Jousting : MonoBehaviour
{
    public static Jousting instance;

    /// <summary>
    /// Nine toggles per side, three per pass: indices 0 to 8 show our points and 9 to 17 the
    /// enemy's, filled by GiveTheirScore.
    /// </summary>
    [SerializeField] Toggle[] _scoresToggle = new Toggle[18];
    /// <summary>
    /// X positions where the riders stop after crossing and turn; RunTheJoust heads for index 1
    /// first and then alternates.
    /// </summary>
    [SerializeField] RectTransform[] _turnPoints = new RectTransform[2];

    [SerializeField] RectTransform _parentRectTransform;

    [Space, SerializeField] RectTransform _us;
    [SerializeField] RectTransform _enemy;

    [SerializeField] RectTransform _ourLance;
    [SerializeField] RectTransform _enemyLance;

    [SerializeField] RectTransform _ourShield;
    [SerializeField] RectTransform _enemyShield;

    [SerializeField] RectTransform _ourLancePoint;
    [SerializeField] RectTransform _enemyLancePoint;

    [Space, SerializeField] Button _joustingButton;

    [Space, SerializeField] GameObject _partiesGameObject;
    [SerializeField] GameObject _joustingLock;

    /// <summary>
    /// Degrees the repeating drift applies over each six-step cycle of about 0.15 s; a negative
    /// value lowers the lance.
    /// </summary>
    [Space, SerializeField] float _decreasingValue = -2.0f;
    /// <summary>
    /// Tilt a single tap adds at the start of a joust; RunTheJoust copies it into _roundIncreasing
    /// and lowers that copy by 0.5 after every pass.
    /// </summary>
    [SerializeField] float _increasingValue = 5.0f;

    [Space, SerializeField] AudioClip[] _horseGalloping = new AudioClip[2];
    [SerializeField] AudioClip[] _swordHitting = new AudioClip[2];

    /// <summary>
    /// Coroutines stopped together in CloseTheGame. StartTheGame relies on index 0 being the drift
    /// of our lance that TutorialTappingCheck added.
    /// </summary>
    List<Coroutine> _coroutines = new();

    private PlayerInputActions _playerInputActions;
    private InputAction _fingerMovement;
    private InputAction _fingerPressed;

    private int _ourScore;
    private int _enemyScore;
    /// <summary>
    /// Pass counter; EnemyBot reads it to notice when RunTheJoust finishes a pass.
    /// </summary>
    private byte _round;
    /// <summary>
    /// One of five equal bands the shield height is split into, in world units; used to score enemy
    /// hits and by EnemyBot's aiming.
    /// </summary>
    private float _ourShieldEachColorSize;

    private Vector2 _ourDefaultPosition;
    private Vector2 _enemyDefaultPosition;

    private float _roundDecreasing;
    private float _roundIncreasing;

    /// <summary>
    /// Index into the card arrays of the next tutorial card; PreGame sets it to 1 and CloseTheGame
    /// to 9.
    /// </summary>
    private int _tutorialIndex;
    private Animator _usAnimator;
    private Animator _soldierAnimator;
    /// <summary>
    /// Set while the tapping tutorial has the field open, so StartTheGame reuses that field instead
    /// of enabling input and subscribing a second time.
    /// </summary>
    private bool _warTutorialTappingCheck;
    /// <summary>
    /// Card slots used here: 0 the ready card, 1 onward the tutorial steps, 5 the start card, 6
    /// win, 7 draw, 8 loss and 10 the refusal card.
    /// </summary>
    private CardNumberData[] _cardNums = new CardNumberData[11];
    private CardTextData[] _cardTexts = new CardTextData[11]; 
    /// <summary>
    /// Running tap tilts, kept so a new tap replaces the unfinished one instead of stacking with
    /// it.
    /// </summary>
    private Coroutine _ourLanceTapCoroutine;
    private Coroutine _enemyLanceTapCoroutine;

    void Awake()
    {
        if (instance != null)
        {
            DestroyImmediate(gameObject);
        }
        else
        {
            instance = this;
        }

        _playerInputActions = new PlayerInputActions();
        _fingerMovement = _playerInputActions.Player.FingerMovement;
        _fingerPressed = _playerInputActions.Player.FingerPressed;

        // Start positions; StartTheGame takes them again and CloseTheGame restores them.
        _ourDefaultPosition = _us.transform.position;
        _enemyDefaultPosition = _enemy.position;

        _usAnimator = _us.GetComponent<Animator>();
        _soldierAnimator = _enemy.GetComponent<Animator>();
    }

    public void SetCardTextAndNum(CardTextData[] cardTexts, CardNumberData[] cardNums)
    {
        _cardNums = cardNums;
        _cardTexts = cardTexts;
    }

    public void SetCardText(CardTextData[] cardTexts)
    {
        _cardTexts = cardTexts;

    }

    /// <summary>
    /// If card 0 is already waiting in the deck or on screen it is only nudged; otherwise it is
    /// inserted into the card list.
    /// </summary>
    public void GetReadyJousting()
    {
        if (AssetBundleManager.instance.IsCardWaitingInDeck(_cardNums[0]) || CardManager.instance.CurrentCardNumbers == _cardNums[0])
        {
            CardManager.instance.NudgeNewCard(0);
        }

        else
        {
            AssetBundleManager.instance.InsertToCardsList(_cardTexts[0], _cardNums[0], true);
        }
    }

    public RectTransform GetJoustingButtonRectTransform()
    {
        return _joustingButton.GetComponent<RectTransform>();
    }

    void Update()
    {
    }
    private void OnEnable()
    {
    }

    public void StartTheGame()
    {
        CardManager.instance.SetBlackJackOrTutorialStatus(true);
        UIManager.instance.ShowMinigamesButton(false);

        // With this party value under 0.05 the joust is refused: a card is shown instead, the
        // buttons come back and the tutorial status is cleared half a second later.
        if (CardManager.instance.GetPartysValue()[2] < 0.05f)
        {
            CardManager.instance.SetupForBlackjack(_cardTexts[10], _cardNums[10]);
            UIManager.instance.ShowMinigamesButton(true);

            // The field, input and lance drift the tapping tutorial opened are put away again.
            _fingerPressed.started -= TouchPressed;
            _playerInputActions.Disable();
            StopCoroutine(_coroutines[0]);
            _coroutines.RemoveAt(0);
            _parentRectTransform.gameObject.SetActive(false);
            _partiesGameObject.SetActive(true);
            StartCoroutine(ActiveCardControllerWithDelay());
            StartCoroutine(SetBlackJackOrTutorialStatusWithDelay(false));
        }

        else
        {
            MenuManager.instance.JoustingStarted(1);

            if (_warTutorialTappingCheck)
            {
                StopCoroutine(_coroutines[0]);
                _coroutines.RemoveAt(0);


                _warTutorialTappingCheck = false;
                _scoresToggle[0].transform.parent.parent.gameObject.SetActive(true);
            }

            else
            {
                _parentRectTransform.gameObject.SetActive(true);
                _playerInputActions.Enable();
                _fingerPressed.started += TouchPressed;

                _partiesGameObject.SetActive(false);
            }

            // Measured here rather than in Awake, so the shield's current layout height is used,
            // scaled to the world units of the positions it is compared with.
            _ourShieldEachColorSize = (_ourShield.rect.height * _ourShield.lossyScale.y / 5);
            _ourDefaultPosition = _us.transform.position;
            // The default is stored as a Vector2, so writing it back sets the rider's z coordinate
            // to 0.
            _us.transform.position = _ourDefaultPosition;

            _enemyDefaultPosition = _enemy.position;

            // Both drifts repeat until stopped through the handles stored in _coroutines.
            _coroutines.Add(StartCoroutine(LancerChangingAngleAnimation(_ourLance, true, _decreasingValue)));
            _coroutines.Add(StartCoroutine(LancerChangingAngleAnimation(_enemyLance, true, _decreasingValue)));
            _coroutines.Add(StartCoroutine(RunTheJoust()));

            _coroutines.Add(StartCoroutine(EnemyBot()));

            CardManager.instance.SetupForBlackjack(_cardTexts[5].question, _cardTexts[5].rightAnswer, _cardTexts[5].leftAnswer, _cardNums[5]);

            Debug.Log("The Startttttt");

            // Totals are reset after RunTheJoust is started; RunTheJoust waits three seconds before any scoring,
            // so nothing is lost.
            _ourScore = 0;
            _enemyScore = 0;
        }
    }
    private void OnDisable()
    {
    }

    /// <summary>
    /// Each tap starts a single six-step lift of our lance by the current _roundIncreasing.
    /// Stopping the previous lift first means rapid taps cut the earlier lift short rather than
    /// adding to it. With the defaults, a lift raises the lance 5 degrees over 0.15 s while the
    /// drift lowers it 2 in the same time.
    /// </summary>
    private void TouchPressed(InputAction.CallbackContext context)
    {
        Debug.Log("TouchPressed: " + _roundIncreasing);

        if(_ourLanceTapCoroutine != null)
        {
            StopCoroutine(_ourLanceTapCoroutine);
        }

        _ourLanceTapCoroutine = StartCoroutine(LancerChangingAngleAnimation(_ourLance, false, _roundIncreasing));
    }

    /// <summary>
    /// Starts the tutorial at card 1 and marks the card manager as busy with the minigame.
    /// </summary>
    public void PreGame()
    {
        _tutorialIndex = 1;
        Debug.Log("PreGame");
        CardManager.instance.SetBlackJackOrTutorialStatus(true);

        StartCoroutine(NextTutorialWithTimer());
    }

    /// <summary>
    /// Per pass each side keeps only its best hit: a band test fires only when it would raise that
    /// side's pass score. Pass scores reach the toggles at the crossing and the totals after the
    /// turn.
    /// </summary>
    private IEnumerator RunTheJoust()
    {
        byte ourThisRunScore = 0;

        byte enemyThisRunScore = 0;

        int nextTurnPoint = 1;

        AudioManager.instance.LoopSFX(_horseGalloping[0]);

        _roundIncreasing = _increasingValue;

        // Riders move 220 canvas units per second along x, scaled by the canvas scale factor into
        // the world units the positions use; our side moves +x and the enemy -x until the first
        // turn flips the sign.
        Vector3 moveSpeed = new(220 * UIManager.instance.GetCanvas().scaleFactor, 0, 0);
        // Enemy shield band height, measured once per joust. With bands of 20, a vertical offset
        // of 8 scores 3, 25 scores 2, 45 scores 1 and 55 nothing.
        float shieldEachColorSize = (_enemyShield.rect.height * _enemyShield.lossyScale.y / 5);

        // 1 while we ride toward +x and -1 after the first turn; multiplying both x values by it
        // lets one comparison detect the crossing in either direction.
        int direction = 1;

        _round = 0;


        yield return new WaitForSeconds(3.0f);

        Debug.Log("Entering the while");

        _usAnimator.SetBool("isRunning", true);
        _soldierAnimator.SetBool("isRunning", true);

        while (_round < 3)
        {

            // Lance tip counts only while its x lies within half the shield width (scaled to world
            // units) of the shield centre; the y test below then picks the ring.
            if (-_enemyShield.rect.width * _enemyShield.lossyScale.x / 2 < _ourLancePoint.position.x - _enemyShield.position.x)
            {
                if ( _enemyShield.rect.width * _enemyShield.lossyScale.x / 2 > _ourLancePoint.position.x - _enemyShield.position.x)
                {
                    Debug.Log("In US");

                    if (Mathf.Abs(_ourLancePoint.position.y - _enemyShield.position.y) < shieldEachColorSize / 2 && ourThisRunScore < 3)
                    {
                        ourThisRunScore = 3;
                        Debug.Log("We Score " + 3);


                        StartCoroutine(PlaySwordSFX(0, 0.0f));
                    }

                    else if (Mathf.Abs(_ourLancePoint.position.y - _enemyShield.position.y) < shieldEachColorSize * 1.5f && ourThisRunScore < 2)
                    {
                        ourThisRunScore = 2;
                        Debug.Log("We Score " + 2);

                        StartCoroutine(PlaySwordSFX(0, 0.0f));
                    }

                    else if (Mathf.Abs(_ourLancePoint.position.y - _enemyShield.position.y) < shieldEachColorSize * 2.5f && ourThisRunScore < 1)
                    {
                        ourThisRunScore = 1;
                        Debug.Log("We Score " + 1);

                        StartCoroutine(PlaySwordSFX(0, 0.0f));
                    }
                }
            }

            if (-_ourShield.rect.width * _ourShield.lossyScale.x / 2 < _enemyLancePoint.position.x - _ourShield.position.x)
            {
                if ( _ourShield.rect.width * _ourShield.lossyScale.x / 2 > _enemyLancePoint.position.x - _ourShield.position.x)
                {
                    Debug.Log("In Enemy");

                    if (Mathf.Abs(_enemyLancePoint.position.y - _ourShield.position.y) < _ourShieldEachColorSize / 2 && enemyThisRunScore < 3)
                    {
                        enemyThisRunScore = 3;
                        Debug.Log("Enemy Score " + 3);

                        StartCoroutine(PlaySwordSFX(1, 0.05f));
                    }

                    else if (Mathf.Abs(_enemyLancePoint.position.y - _ourShield.position.y) < _ourShieldEachColorSize * 1.5f && enemyThisRunScore < 2)
                    {
                        enemyThisRunScore = 2;
                        Debug.Log("Enemy Score " + 2);

                        StartCoroutine(PlaySwordSFX(1, 0.05f));
                    }

                    else if (Mathf.Abs(_enemyLancePoint.position.y - _ourShield.position.y) < _ourShieldEachColorSize * 2.5f && enemyThisRunScore < 1)
                    {
                        enemyThisRunScore = 1;
                        Debug.Log("Enemy Score " + 1);

                        StartCoroutine(PlaySwordSFX(1, 0.05f));
                    }
                }
            }

            Vector3 moveSpeedValue = moveSpeed * Time.deltaTime;

            _us.position += moveSpeedValue;
            _enemy.position -= moveSpeedValue;

            _ourLance.position += moveSpeedValue;
            _enemyLance.position -= moveSpeedValue;

            yield return null;

            // Checked after the move and the frame wait: true once our rider has passed the enemy
            // along the current direction, which ends the pass.
            if (direction * _us.position.x > direction * _enemy.position.x) 
            {
                Debug.Log("Round Finish");
                // Pass scores are shown now, before the ride to the turn point; who 0 and 9 select
                // each side's block of toggles.
                GiveTheirScore(ourThisRunScore, _round, 0);
                GiveTheirScore(enemyThisRunScore, _round, 9);

                _round += 1;

                // Keeps riding, with no hit tests, until our rider reaches the turn point's x.
                while (_turnPoints[nextTurnPoint].position.x * direction > _us.position.x * direction)
                {
                    moveSpeedValue = moveSpeed * Time.deltaTime;

                    _us.position += moveSpeedValue;
                    _enemy.position -= moveSpeedValue;

                    _ourLance.position += moveSpeedValue;
                    _enemyLance.position -= moveSpeedValue;

                    yield return null;
                }

                // The offset is along x only, so the riders land on the turn point and keep their
                // height.
                moveSpeedValue = (_turnPoints[nextTurnPoint].position.x - _us.position.x) * Vector3.right;
                _us.position += moveSpeedValue;
                _enemy.position -= moveSpeedValue;

                _ourLance.position += moveSpeedValue;
                _enemyLance.position -= moveSpeedValue;

                // Everything tied to the heading flips together: direction, the half-turn of
                // riders and lances, the sign of moveSpeed and the target turn point.
                direction *= -1;

                Debug.Log("Changing Direction");

                _us.eulerAngles = new Vector3(0, _us.eulerAngles.y + 180, _us.eulerAngles.z);
                _enemy.eulerAngles = new Vector3(0, _enemy.eulerAngles.y + 180, _enemy.eulerAngles.z);

                _ourLance.eulerAngles = new Vector3(0, _ourLance.eulerAngles.y + 180, _ourLance.eulerAngles.z);
                _enemyLance.eulerAngles = new Vector3(0, _enemyLance.eulerAngles.y + 180, _enemyLance.eulerAngles.z);
                // Taps get weaker each pass: with the default 5, a tap lifts 5, 4.5 and 4 degrees
                // in passes one to three.
                _roundIncreasing -= 0.5f;

                _ourScore += ourThisRunScore;
                _enemyScore += enemyThisRunScore;


                ourThisRunScore = 0;
                enemyThisRunScore = 0;

                moveSpeed *= -1;

                nextTurnPoint = 1 - nextTurnPoint;
            }
        }

        Debug.Log("The End");

        // Reached when _round hits 3, after the third crossing and turn.
        CloseTheGame();
    }

    /// <summary>
    /// Plays a sword sound after a delay; enemy hits use sound 1 and 0.05 s, ours sound 0 and no
    /// delay.
    /// </summary>
    private IEnumerator PlaySwordSFX(int index, float time)
    {
        yield return new WaitForSeconds(time);
        AudioManager.instance.PlaySFX(_swordHitting[index]);
    }

    /// <summary>
    /// Enemy counterpart of TouchPressed, driven by EnemyBot instead of input.
    /// </summary>
    void RestartEnemyLanceTap()
    {
        if (_enemyLanceTapCoroutine != null)
        {
            StopCoroutine(_enemyLanceTapCoroutine);
        }
        _enemyLanceTapCoroutine = StartCoroutine(LancerChangingAngleAnimation(_enemyLance, false, _roundIncreasing));

    }

    private IEnumerator LancerChangingAngleAnimation(RectTransform lance, bool repeat, float angleChange)
    {
        // The total angle change is split into six steps 0.025 s apart, so one call moves the
        // lance by angleChange over about 0.15 s.
        angleChange /= 6;

        do
        {
            for (int i = 0; i < 6; i++)
            {
                float currentAngle = lance.eulerAngles.z;

                // The lance angle is held between 2 and 62 degrees whatever the sign of angleChange.
                currentAngle = Mathf.Clamp(currentAngle + angleChange, 2, 62);

                lance.eulerAngles = new Vector3(0, lance.eulerAngles.y, currentAngle);

                yield return new WaitForSeconds(0.025f);
            }
        }
        while (repeat);
    }

    /// <summary>
    /// Lights score toggles for one side and pass: who is 0 for us and 9 for the enemy, and each
    /// pass owns three toggles. Example: enemy score 2 in pass 1 lights 9 + 3 + 0 = 12 and 13.
    /// </summary>
    private void GiveTheirScore(byte score, byte round, byte who)
    {
        Debug.Log("Score: " + score + "Round: " + round + "Who: " + who);

        if (score == 0)
        {
            return;
        }

        for (int i = 0; i < score; i++)
        {
            _scoresToggle[who + (round * 3) + i].isOn = true;
        }
    }

    /// <summary>
    /// Aims the enemy lance at our shield centre, one cycle per pass for three passes, reading the
    /// positions and _round that RunTheJoust changes.
    /// </summary>
    private IEnumerator EnemyBot()
    {
        byte currentRound = 0;

        // Only logged; the aiming below works on positions alone.
        float deltaToTargetAngle = Mathf.Acos((_ourShield.position.y - _enemyLancePoint.position.y) / Vector2.Distance(_enemyLance.position, _enemyLancePoint.position)) * Mathf.Rad2Deg;
        Debug.Log("deltaToTargetAngle: " + deltaToTargetAngle);

        for (int k = 0; k < 3; k++)
        {
            // First raises the lance tip to our shield centre's height, tapping every 0.2 s.
            while (_enemyLancePoint.position.y < _ourShield.position.y)
            {
                RestartEnemyLanceTap();
                yield return new WaitForSeconds(0.2f);
            }

            Debug.Log("Entering Next While");

            // This loop ends when RunTheJoust increments _round at the crossing.
            while (currentRound == _round)
            {
                // More than three bands above centre: no tap, so the drift lowers the lance. More
                // than three below: tap. In between, Random.Range(0, 2) returns 0 or 1, so it taps
                // on about half the checks, keeping the tip near the scoring bands.
                if (_enemyLancePoint.position.y > _ourShield.position.y + (_ourShieldEachColorSize * 3.0f))
                {

                }

                else if (_enemyLancePoint.position.y < _ourShield.position.y - (_ourShieldEachColorSize * 3.0f))
                {
                    RestartEnemyLanceTap();
                }

                else if (Random.Range(0, 2) > 0)
                {
                    RestartEnemyLanceTap();
                }

                yield return new WaitForSeconds(0.2f);

            }

            Debug.Log("End Round");

            currentRound++;

            // Pauses 2 s after the crossing before the next pass's aiming begins.
            yield return new WaitForSeconds(2.0f);
        }
    }
    public void NextTutorial()
    {
        Debug.Log("NextTutorial");
        StartCoroutine(NextTutorialWithTimer());
    }
    /// <summary>
    /// Shows the card at _tutorialIndex and advances the index, then enables the card controller
    /// half a second later.
    /// </summary>
    IEnumerator NextTutorialWithTimer()
    {
        Debug.Log("_tutorialIndex: " + _tutorialIndex);

        CardManager.instance.SetupForBlackjack(_cardTexts[_tutorialIndex].question, _cardTexts[_tutorialIndex].rightAnswer, _cardTexts[_tutorialIndex].leftAnswer, _cardNums[_tutorialIndex]);
        _tutorialIndex += 1;
        yield return new WaitForSeconds(0.5f);
        Debug.Log($"[ASSIST-DEBUG] Jousting.NextTutorialWithTimer: enabling CardController at frame {Time.frameCount}");
        CardController.instance.enabled = true;
    }
    /// <summary>
    /// Ends the joust: stops input and coroutines, puts the field back and shows the result card.
    /// _tutorialIndex 9 makes the next tutorial step show card 9.
    /// </summary>
    public void CloseTheGame()
    {
        _tutorialIndex = 9;
        _fingerPressed.started -= TouchPressed;

        _playerInputActions.Disable();

        // Lances move back by the same offset as their riders, so each lance keeps its place
        // relative to its rider.
        _ourLance.position -= _us.transform.position - (Vector3)_ourDefaultPosition;
        _enemyLance.position -= _enemy.transform.position - (Vector3)_enemyDefaultPosition;

        _us.position = _ourDefaultPosition;
        _enemy.position = _enemyDefaultPosition;

        // After the three turns RunTheJoust makes, this fourth half-turn around y faces the riders
        // as they started; z is cleared, and the lances are reset to 10 degrees.
        _us.eulerAngles = new Vector3(0, _us.eulerAngles.y + 180, 0);
        _enemy.eulerAngles = new Vector3(0, _enemy.eulerAngles.y + 180, 0);

        _ourLance.eulerAngles = new Vector3(0, _ourLance.eulerAngles.y + 180, 10);
        _enemyLance.eulerAngles = new Vector3(0, _enemyLance.eulerAngles.y + 180, 10);

        foreach (Toggle toggle in _scoresToggle)
        {
            toggle.isOn = false;
        }

        // Stopped coroutines are dropped, so the next tapping tutorial's drift is at index 0.
        foreach(Coroutine coroutine in _coroutines)
        {
            StopCoroutine(coroutine);
        }
        _coroutines.Clear();

        _joustingButton.interactable = true;


        _parentRectTransform.gameObject.SetActive(false);

        _partiesGameObject.SetActive(true);

        Debug.Log("_ourScore: " + _ourScore);
        Debug.Log("_enemyScore: " + _enemyScore);

        if (_ourScore > _enemyScore)
        {
            MenuManager.instance.JoustingWin(1);

            // In the result text '+' becomes our total and '#' the enemy's, so for 5 to 3 they
            // read '5' and '3'. A win adds 0.1 to party value 2 and a loss subtracts 0.1; a draw
            // leaves it unchanged.
            CardManager.instance.SetupForBlackjack(_cardTexts[6].question.Replace("+", _ourScore.ToString()).Replace("#", _enemyScore.ToString()), _cardTexts[6].rightAnswer, _cardTexts[6].leftAnswer, _cardNums[6]);
            CardManager.instance.AddToParty(2, 0.1f);

        }

        else if (_enemyScore > _ourScore)
        {
            MenuManager.instance.JoustingLost(1);

            CardManager.instance.SetupForBlackjack(_cardTexts[8].question.Replace("+", _ourScore.ToString()).Replace("#", _enemyScore.ToString()), _cardTexts[8].rightAnswer, _cardTexts[8].leftAnswer, _cardNums[8]);
            CardManager.instance.AddToParty(2, -0.1f);

        }

        else
        {
            CardManager.instance.SetupForBlackjack(_cardTexts[7].question.Replace("+", _ourScore.ToString()).Replace("#", _enemyScore.ToString()), _cardTexts[7].rightAnswer, _cardTexts[7].leftAnswer, _cardNums[7]);
        }

        CardManager.instance.CallSetupCardAndRevealAnimation();

        StartCoroutine(ActiveCardControllerWithDelay());
        UIManager.instance.ShowMinigamesButton(true);
    }

    /// <summary>
    /// Re-enables card input half a second after a card is set up.
    /// </summary>
    IEnumerator ActiveCardControllerWithDelay()
    {
        yield return new WaitForSeconds(0.5f);
        Debug.Log($"[ASSIST-DEBUG] Jousting.ActiveCardControllerWithDelay: enabling CardController at frame {Time.frameCount}");
        CardController.instance.enabled = true;
    }

    /// <summary>
    /// Delayed status change, used by the refusal path of StartTheGame.
    /// </summary>
    IEnumerator SetBlackJackOrTutorialStatusWithDelay(bool status)
    {
        yield return new WaitForSeconds(0.5f);

        CardManager.instance.SetBlackJackOrTutorialStatus(status);
    }

    /// <summary>
    /// Unlocks the jousting button, hides its lock and clears the busy status.
    /// </summary>
    public void ActiveJoustingButton()
    {
        _joustingButton.interactable = true;

        _joustingLock.SetActive(false);
        CardManager.instance.SetBlackJackOrTutorialStatus(false);
    }

    /// <summary>
    /// Opens the field for a tapping tutorial: input on, and only our lance drifts, as
    /// _coroutines[0], which StartTheGame later stops. The object two levels above the first score
    /// toggle stays hidden until StartTheGame shows it. _roundIncreasing is set here because
    /// RunTheJoust has not set it yet.
    /// </summary>
    public void TutorialTappingCheck()
    {
        _warTutorialTappingCheck = true;
        StartCoroutine(NextTutorialWithTimer());

        _parentRectTransform.gameObject.SetActive(true);
        _playerInputActions.Enable();
        _fingerPressed.started += TouchPressed;

        _coroutines.Add(StartCoroutine(LancerChangingAngleAnimation(_ourLance, true, _decreasingValue)));


        _partiesGameObject.SetActive(false);

        _scoresToggle[0].transform.parent.parent.gameObject.SetActive(false);

        _roundIncreasing = _increasingValue;
    }
}
