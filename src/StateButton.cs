/*
 * Builds this state's hit polygon from its sprite's first physics shape in Awake and turns on
 * alpha hit testing at half opacity. When it starts or moves to another parent, it asks the
 * outline manager, if one exists, to redraw the parents involved.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StateButton : MonoBehaviour
{
    public List<Vector2> localPolygon;
    public List<StateButton> neighborStates;
    public bool isBorderState;

    public Image stateImage;
    private Transform _lastKnownParent;

    private void Awake()
    {
        stateImage = GetComponent<Image>();

        localPolygon = new List<Vector2>();

        stateImage.sprite.GetPhysicsShape(0, localPolygon);

        stateImage.alphaHitTestMinimumThreshold = .5f;
        _lastKnownParent = transform.parent;
    }

    private void Start()
    {
        if (PuzzleOutlineManager.Instance != null)
        {
            PuzzleOutlineManager.Instance.MarkDirty(transform.parent);
        }
    }

    private void OnTransformParentChanged()
    {
        Transform newParent = transform.parent;

        if (PuzzleOutlineManager.Instance != null)
        {
            // The old parent is marked as well, since it has just lost this state and its outline
            // must shrink.
            PuzzleOutlineManager.Instance.MarkDirty(_lastKnownParent);
            PuzzleOutlineManager.Instance.MarkDirty(newParent);
        }

        _lastKnownParent = newParent;
    }
}
