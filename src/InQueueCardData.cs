/*
 * Card text asset that adds a single short years field.
 */
using UnityEngine;

[CreateAssetMenu]
public class InQueueCardData : CardTextData
{
    public short inQueueYears;
}
