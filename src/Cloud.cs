/*
 * Reports taps on one pooled cloud image to the single CloudSpawner, passing its pool slot and
 * storm flag, and lets the spawner change its sprite or clear the storm tint.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class Cloud : MonoBehaviour, IPointerDownHandler
{
    public byte index;
    public bool isStorm;
    public Image image;
    public Animator animator;

    public void OnPointerDown(PointerEventData eventData)
    {
        // Taps before the spawner exists are ignored.
        if (CloudSpawner.instance == null)
            return;

        if (isStorm)
            CloudSpawner.instance.CloudTapped(index, true);
        else
            CloudSpawner.instance.CloudTapped(index);
    }

    public void SetSprite(Sprite sprite)
    {
        image.sprite = sprite;
    }

    public void SetColorWhite()
    {
        image.color = Color.white;
    }
}
