/*
 * Base asset for card text, holding the question and the right and left answer strings.
 */
using UnityEngine;

[CreateAssetMenu]
public class CardTextData : ScriptableObject
{
    public string question;
    public string rightAnswer;
    public string leftAnswer;
}
