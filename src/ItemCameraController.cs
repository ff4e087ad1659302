/*
 * Moves the camera locally to the preset position for an item index plus a shared offset; id must
 * be a valid index into itemsPositions.
 */
using UnityEngine;

public class ItemCameraController : MonoBehaviour
{

    [SerializeField] private Vector3[] itemsPositions;
    [SerializeField] private Vector3 offset;
    public void LookAtItem(int id)
    {
        transform.localPosition = itemsPositions[id] + offset;
    }
}
