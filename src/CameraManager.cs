/*
 * Keeps a static handle to the scene's camera rig, picks which Cinemachine virtual camera is live
 * by priority, and sends screen shakes to a set of CameraShake targets. The targets start as every
 * CameraShake under this object and can be added or dropped later through the register calls. A
 * shake level is looked up in the inspector table and its settings go to each target.
 */
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using UnityEngine;

public class CameraManager : MonoBehaviour
{
    public ParallaxEffect parallaxEffect;

    [Header("Virtual cameras")] public CinemachineVirtualCamera initialCutscene;
    public CinemachineVirtualCamera baseMovementCamera;
    public CinemachineVirtualCamera jumpMovementCamera;

    [Space(5)] [Header("Shake screen levels")]
    public List<ShakeData> shakeLevels = new List<ShakeData>();

    private List<CameraShake> cameraShakes = new List<CameraShake>();

    /// <summary>
    /// Set in Awake with no guard, so the last CameraManager to wake replaces any earlier one.
    /// </summary>
    public static CameraManager Instance { get; private set; }

    private void Awake()
    {
        Instance = this;
        cameraShakes = GetComponentsInChildren<CameraShake>().ToList();
    }

    public void AdjustCameras()
    {
        float zPos = Camera.main.transform.position.z;
        // Keeps the main camera's z so only x and y follow the entity; all three cameras are
        // snapped to the same point before being activated.
        Vector3 cameraDestiny = new Vector3(Entity.instance.transform.position.x, Entity.instance.transform.position.y,
            zPos);

        Camera.main.transform.position = cameraDestiny;
        baseMovementCamera.transform.position = cameraDestiny;
        jumpMovementCamera.transform.position = cameraDestiny;

        jumpMovementCamera.gameObject.SetActive(true);
        baseMovementCamera.gameObject.SetActive(true);
        Camera.main.gameObject.SetActive(true);
        parallaxEffect.gameObject.SetActive(true);
    }

    public void RegisterCamera(CameraShake cameraShake)
    {
        if (!cameraShakes.Contains(cameraShake))
        {
            cameraShakes.Add(cameraShake);
        }
    }

    public void UnregisterCamera(CameraShake cameraShake)
    {
        if (cameraShakes.Contains(cameraShake))
        {
            cameraShakes.Remove(cameraShake);
        }
    }

    public void ShakeAllCameras(ShakeLevel shakeLevel)
    {
        // First throws if no table entry matches the level, so each ShakeLevel used needs a row.
        ShakeData shakeData = shakeLevels.Where(c => c.shakeLevel == shakeLevel).First();

        foreach (var camera in cameraShakes)
        {
            // Skips entries whose CameraShake was destroyed without unregistering.
            if (camera != null)
                camera.StartShake(shakeData.shakeIntensity, shakeData.shakeAmplitude, shakeData.shakeDuration);
        }
    }

    public void SetInitialCutsceneCameraEnabled()
    {
        // Cinemachine drives the main camera from the live virtual camera with the highest
        // priority, so 10 against 0 picks this one; the other two setters follow the same pattern.
        initialCutscene.Priority = 10;
        baseMovementCamera.Priority = 0;
        jumpMovementCamera.Priority = 0;
    }

    public void SetBaseMovementCameraEnabled()
    {
        baseMovementCamera.Priority = 10;
        initialCutscene.Priority = 0;
        jumpMovementCamera.Priority = 0;
    }

    public void SetJumpMovementCameraEnabled()
    {
        jumpMovementCamera.Priority = 10;
        baseMovementCamera.Priority = 0;
        initialCutscene.Priority = 0;
    }
}
