/*
 * Asset holding a card's numeric data: an id, the next card for each answer side, per-side byte
 * fields, and per-side effect arrays created with four slots.
 */
using UnityEngine;

[CreateAssetMenu]
public class CardNumberData : ScriptableObject
{
    public ushort id;
    public CardNumberData RightNextCard;
    public CardNumberData LeftNextCard;
    public byte rightEventCard;
    public byte leftEventCard;
    public byte RightInQueueCardYear;
    public byte LeftInQueueCardYear;
    public short[] rightEffects = new short[4];
    public short[] leftEffects = new short[4];
}
