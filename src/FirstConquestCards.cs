using UnityEngine;

/// <summary>
/// Marks the starting card of a story opening; StateButton must sit on the same object.
/// </summary>
[RequireComponent(typeof(StateButton))]
public class FirstConquestCards : MonoBehaviour
{
    // id (Excel column B, not the file name) of the map-bundle MAIN card (first
    // two digits even) the sequence starts with. 0 = nothing.
    [Tooltip("id (Excel column B, not the file name) of the map-bundle MAIN card (first two digits even) the sequence starts with - e.g. 10031 for Excalibur. 0 = nothing.")]
    [SerializeField] int _startCardId;

    // The map-bundle card id the sequence starts with (0 = nothing).
    public int StartCardId { get { return _startCardId; } }
}
