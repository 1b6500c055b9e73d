/// <summary>
/// Tutorial step numbers that card events complete through TutorialManager.NextState:
/// ExcaliburTutorialRetry completes step 21 and ExcaliburTutorialNext step 22.
/// </summary>
public enum FirstConquestTutorialStates
{
    EyeClose = 21,
    AfterMapFound = 22
}
