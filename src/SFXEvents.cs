/// <summary>
/// Music and sound card events handled by EventHandler.PlayEvent; the values share one byte switch
/// with TutorialEvents and MapEvents.
/// </summary>
public enum SFXEvents : byte
{
    PlayMusicLess = 70,
    PlayEyess = 71,
    MainMusic = 72,
    PlayyMusicack = 73
}
