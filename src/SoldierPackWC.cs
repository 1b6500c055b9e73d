/*
 * Mutable data holder pairing a pack image, byte counters and its label.
 */
using UnityEngine;
using UnityEngine.UI;

public class SoldierPackWC
{
    public Image image;
    public byte count;
    public byte oneMoveAvailable;
    public TMPro.TextMeshProUGUI numText;
}
