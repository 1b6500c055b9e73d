/*
 * Pointer enter and exit pass this object's tooltip index to UIManager, which shows the tooltip on
 * enter and hides it on exit.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TooltipTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] byte _tooltipIndex;

    public void OnPointerEnter(PointerEventData eventData)
    {
        UIManager.instance.Tooltip(_tooltipIndex, true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        UIManager.instance.Tooltip(_tooltipIndex, false);
    }
}
