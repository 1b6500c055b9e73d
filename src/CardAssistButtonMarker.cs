/*
 * Empty component; attaching it adds only a type that lookups can find.
 */
using UnityEngine;

public class CardAssistButtonMarker : MonoBehaviour { }
