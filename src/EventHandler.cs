/*
 * Routes numeric event ids to actions on the game's singleton managers: tutorial steps for
 * blackjack, jousting and the Excalibur sequence, weather changes, party-bar changes and audio.
 * EventHandler keeps its own singleton in instance, so callers reach PlayEvent through
 * EventHandler.instance. Each branch forwards to another manager's instance, so that manager must
 * already exist when its id arrives. The one timed effect, the land-tax rise, runs as a coroutine
 * on this component that repeatedly starts the card manager's slider animation.
 */
using UnityEngine;

public class EventHandler : MonoBehaviour
{
    /// <summary>
    /// Set by the first EventHandler to wake. Later copies destroy their own GameObject immediately
    /// in Awake, so the first one stays the one callers reach.
    /// </summary>
    public static EventHandler instance;
    [SerializeField] AudioClip _yawnSFX;

    private void Awake()
    {
        if (instance != null)
        {
            DestroyImmediate(this.gameObject);
        }
        else
        {
            instance = this;
        }
    }

    /// <summary>
    /// Ids from three enums, TutorialEvents, MapEvents and SFXEvents, share one byte space. The
    /// switch compiles only while every case label has a distinct byte value, so a new member must
    /// not reuse a value already taken in another enum. An id that matches no case does nothing.
    /// </summary>
    public void PlayEvent(byte eventId)
    {
        switch (eventId)
        {
            case (byte)TutorialEvents.ActiveSilverPartyBar:
                CardManager.instance.ShowPartiesSlider(1, true);
                break;
            case (byte)TutorialEvents.ActiveAllPartyBars:
                CardManager.instance.ShowPartiesSlider((byte)Parties.Land, true);
                CardManager.instance.ShowPartiesSlider(3, true);
                break;
            case (byte)TutorialEvents.PreGameCardPickUp:
                BlackjackManager.instance.PreGame();
                break;
            case (byte)TutorialEvents.StartedTutorial:
                BlackjackManager.instance.GameStart();
                break;
            case (byte)TutorialEvents.PlayerHit:
                BlackjackManager.instance.Hit();
                break;
            case (byte)TutorialEvents.PlayerStand:
                BlackjackManager.instance.Stand();
                break;
            case (byte)TutorialEvents.HourGlassAppear:
                CardManager.instance.ActiveHourGlassByEvent();
                break;
            case (byte)TutorialEvents.InactiveBJCanvasInstant:
                BlackjackManager.instance.CloseTheGame();
                break;
            case (byte)TutorialEvents.NextBJTutorials:
                BlackjackManager.instance.NextTutorial();
                break;
            case (byte)TutorialEvents.ActiveBJButton:
                BlackjackManager.instance.ActiveBlackjackButton();
                break;
            case (byte)MapEvents.WinterComing:
                WeatherManager.instance.WinterIsComing();
                break;
            case (byte)MapEvents.WinterIsHere:
                WeatherManager.instance.WinterIsHere();
                break;
            case (byte)MapEvents.WinterGone:
                WeatherManager.instance.WinterGone();
                break;
            case (byte)MapEvents.RainComing:
                WeatherManager.instance.RainIsComing();
                break;
            case (byte)MapEvents.RainIsHere:
                WeatherManager.instance.RainIsHere();
                break;
            case (byte)MapEvents.IncreaseInLandTaxes:
                // Splits a 0.2 change to the land bar into 10 steps of 0.02, one every 2 seconds.
                // The first step lands at once and the last about 18 seconds later.
                StartCoroutine(PartiesEffect((byte)Parties.Land, 10, 0.2f, 2.0f));
                break;
            case (byte)MapEvents.StormIsComing:
                Debug.Log("Event 24");
                break;
            case (byte)TutorialEvents.IntroExcaliburHint:
                TutorialManager.instance.ActiveTutorial();
                break;
            case (byte)TutorialEvents.ExcaliburTutorialRetry:
                TutorialManager.instance.NextState((int)FirstConquestTutorialStates.EyeClose);
                break;
            case (byte)TutorialEvents.ExcaliburTutorialNext:
                TutorialManager.instance.NextState((int)FirstConquestTutorialStates.AfterMapFound);
                break;
            case (byte)TutorialEvents.ExcaliburBooleanEventTrue:
                MapEventsHandler.instance.ExcaliburAnswer(true);
                break;
            case (byte)TutorialEvents.ExcaliburBooleanEventFalse:
                MapEventsHandler.instance.ExcaliburAnswer(false);
                break;
            case (byte)TutorialEvents.ExcaliburRetry:
                MapEventsHandler.instance.ExcaliburRetry();
                break;
            case (byte)TutorialEvents.ExcaliburIntro:
                MapEventsHandler.instance.ExcaliburIntro();
                break;
            case (byte)TutorialEvents.JoustingStart:
                Jousting.instance.StartTheGame();
                break;
            case (byte)TutorialEvents.PreGameJousting:
                Jousting.instance.PreGame();
                break;
            case (byte)TutorialEvents.NextJoustingTutorials:
                Jousting.instance.NextTutorial();
                break;
            case (byte)TutorialEvents.ActiveJoustingButton:
                Jousting.instance.ActiveJoustingButton();
                break;
            case (byte)TutorialEvents.JoustingTutorialWaitForTappingCheck:
                Jousting.instance.TutorialTappingCheck();
                break;
            case (byte)TutorialEvents.DyingIsPossible:
                CardManager.instance.SetPermissionToCheckDeath(true);
                break;
            case (byte)TutorialEvents.DyingIsImpossibol:
                CardManager.instance.SetPermissionToCheckDeath(false);
                break;
            // The eye animation, the next tutorial and the yawn clip start in the same frame.
            // EndTutorialSetup below does the same without advancing the tutorial.
            case (byte)TutorialEvents.EndOfIntroTutorial:
                CardManager.instance.EyeCloseOpenAnimation();
                TutorialManager.instance.ActiveTutorial();
                AudioManager.instance.PlaySFX(_yawnSFX);
                break;
            case (byte)TutorialEvents.EndTutorialSetup:
                CardManager.instance.EyeCloseOpenAnimation();
                AudioManager.instance.PlaySFX(_yawnSFX);
                break;
            // Closes the blackjack game and then brings back its button, where
            // InactiveBJCanvasInstant only closes it.
            case (byte)TutorialEvents.CloseTheGame:
                BlackjackManager.instance.CloseTheGame();
                BlackjackManager.instance.ActiveBlackjackButton();
                break;
            case (byte)SFXEvents.PlayMusicLess:
                AudioManager.instance.StopMusic();
                break;
            case (byte)SFXEvents.PlayEyess:
                // PlaySFX is given an index here, while the yawn cases pass the serialized clip
                // itself.
                AudioManager.instance.PlaySFX(0);
                break;
            case (byte)SFXEvents.MainMusic:
                AudioManager.instance.PlayMusic(0);
                break;
            case (byte)SFXEvents.PlayyMusicack:
                AudioManager.instance.PlayMusic(1);
                break;
        }
    }

    /// <summary>
    /// Divides the total change delta by numberOfChange, then starts one slider animation per step
    /// and waits delay seconds after each. The animations run as separate coroutines, so they can
    /// overlap. A numberOfChange of zero divides a float by zero but runs no steps, so nothing
    /// moves.
    /// </summary>
    System.Collections.IEnumerator PartiesEffect(byte partyIndex, int numberOfChange, float delta, float delay)
    {
        delta /= numberOfChange;

        for (int i = 0; i < numberOfChange; i++)
        {
            StartCoroutine(CardManager.instance.PartySlidersAnimation(partyIndex, delta));
            yield return new WaitForSeconds(delay);
        }
    }
}
