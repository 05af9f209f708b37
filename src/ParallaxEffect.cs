using UnityEngine;

/// <summary>
/// A background that follows the main camera by parallaxFactor: 1 moves with it, 0 stays put.
/// </summary>
public class ParallaxEffect : MonoBehaviour
{
    public float parallaxFactor = 0.5f;

    private Vector3 lastCameraPosition;

    private void OnEnable()
    {
        lastCameraPosition = Camera.main.transform.position;
    }

    private void LateUpdate()
    {
        Vector3 cameraPosition = Camera.main.transform.position;
        Vector3 delta = cameraPosition - lastCameraPosition;
        transform.position += new Vector3(delta.x * parallaxFactor, delta.y * parallaxFactor, 0);
        lastCameraPosition = cameraPosition;
    }
}
