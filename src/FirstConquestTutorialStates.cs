/// <summary>
/// Tutorial step numbers that card events complete through TutorialManager.NextState: step 21
/// waits for the return to the cards, step 22 for the way back to the map.
/// </summary>
public enum FirstConquestTutorialStates
{
    EyeClose = 21,
    AfterMapFound = 22
}
