using UnityEngine;

/// <summary>
/// Follows a transform at the offset it had when pinned, without taking its rotation.
/// </summary>
public class Pin : MonoBehaviour
{
    public Transform target;

    private Vector3 offset;

    private void Awake()
    {
        if (target != null)
        {
            PinTo(target);
        }
    }

    public void PinTo(Transform target)
    {
        this.target = target;
        offset = transform.position - target.position;
    }

    private void LateUpdate()
    {
        if (target != null)
        {
            transform.position = target.position + offset;
        }
    }
}
