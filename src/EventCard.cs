/*
 * Asset with two general fields and an event number that PlayEvent switches on.
 */
using UnityEngine;

[CreateAssetMenu]
public class EventCard : ScriptableObject
{
    public string aString;
    public short aShort;

    public short eventNum;
    public void PlayEvent()
    {
        switch (eventNum)
        {
            default:
                break;
        }
    }
}
