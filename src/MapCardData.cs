/*
 * Asset describing a map by its sprite, name, introduction text and owned flag.
 */
using UnityEngine;

[CreateAssetMenu]
public class MapCardData : ScriptableObject
{
    public Sprite mapSprite;
    public string mapName;
    public string mapIntroduction;
    public bool isOwned;
}
