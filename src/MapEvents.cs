/// <summary>
/// Weather and land card events handled by EventHandler.PlayEvent; the values share one byte
/// switch with TutorialEvents and SFXEvents. StormIsComing is 24, the number EventHandler logs.
/// </summary>
public enum MapEvents : byte
{
    WinterComing = 20,
    WinterIsHere = 21,
    WinterGone = 22,
    RainComing = 23,
    StormIsComing = 24,
    RainIsHere = 25,
    IncreaseInLandTaxes = 26
}
