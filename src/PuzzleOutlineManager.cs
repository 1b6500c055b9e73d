/*
 * Batches outline refreshes. Callers mark shape parents dirty at any time during a frame, and
 * LateUpdate refreshes each marked parent once.
 */
using System.Collections.Generic;
using UnityEngine;

public class PuzzleOutlineManager : MonoBehaviour
{
    public static PuzzleOutlineManager Instance { get; private set; }

    /// <summary>
    /// The set drops repeated marks within a frame.
    /// </summary>
    private readonly HashSet<Transform> _dirtyShapes = new HashSet<Transform>();
    private readonly List<Transform> _processingBuffer = new List<Transform>();

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    public void MarkDirty(Transform shapeParent)
    {
        if (shapeParent == null) return;
        _dirtyShapes.Add(shapeParent);
    }

    private void LateUpdate()
    {
        if (_dirtyShapes.Count == 0) return;

        _processingBuffer.Clear();
        // The dirty set is copied and then cleared before any refresh, so parents marked during
        // RefreshOutline are kept for the next frame.
        _processingBuffer.AddRange(_dirtyShapes);
        _dirtyShapes.Clear();

        for (int i = 0; i < _processingBuffer.Count; i++)
        {
            Transform shapeParent = _processingBuffer[i];
            if (shapeParent == null) continue;

            PuzzleShapeOutline outline = shapeParent.GetComponent<PuzzleShapeOutline>();
            if (outline == null)
            {
                // A parent without children gets no outline component.
                if (shapeParent.childCount == 0) continue;
                outline = shapeParent.gameObject.AddComponent<PuzzleShapeOutline>();
            }

            outline.RefreshOutline();
        }
    }
}
