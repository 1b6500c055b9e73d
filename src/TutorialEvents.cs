/// <summary>
/// Card event ids handled by EventHandler.PlayEvent. They share one byte switch with MapEvents and
/// SFXEvents, so every value is distinct across the three enums, none is 0 (0 means no event) and
/// all stay below 200 (200 and up are the special states' events, see WarsManager). The Excalibur
/// answer and retry ids are fixed by MapEventsHandler's constants.
/// </summary>
public enum TutorialEvents : byte
{
    ActiveSilverPartyBar = 10,
    ActiveAllPartyBars = 11,
    PreGameCardPickUp = 12,
    StartedTutorial = 13,
    PlayerHit = 14,
    PlayerStand = 15,
    HourGlassAppear = 16,
    InactiveBJCanvasInstant = 17,
    NextBJTutorials = 18,
    ActiveBJButton = 19,
    IntroExcaliburHint = 40,
    ExcaliburTutorialRetry = 41,
    ExcaliburTutorialNext = 42,
    JoustingStart = 43,
    PreGameJousting = 44,
    NextJoustingTutorials = 45,
    ActiveJoustingButton = 46,
    JoustingTutorialWaitForTappingCheck = 47,
    DyingIsPossible = 48,
    DyingIsImpossibol = 49,
    EndOfIntroTutorial = 50,
    EndTutorialSetup = 51,
    CloseTheGame = 52,
    ExcaliburBooleanEventTrue = 60,
    ExcaliburBooleanEventFalse = 61,
    ExcaliburRetry = 62,
    ExcaliburIntro = 63
}
