/*
 * Looks up the virtual camera's Perlin noise stage in Awake, registers with CameraManager.Instance
 * in Start and unregisters on destroy. StartShake runs a coroutine that sets the frequency and
 * amplitude gains, waits, then zeroes both.
 */
using System.Collections;
using Cinemachine;
using UnityEngine;

/// <summary>
/// Shakes its virtual camera through the camera's noise for a duration, then stills it.
/// </summary>
public class CameraShake : MonoBehaviour
{
    private CinemachineBasicMultiChannelPerlin noise;
    private Coroutine shaking;

    private void Awake()
    {
        // Expects a CinemachineVirtualCamera on the same object, with a basic multi-channel Perlin
        // stage.
        noise = GetComponent<CinemachineVirtualCamera>().GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
    }

    private void Start()
    {
        CameraManager.Instance.RegisterCamera(this);
    }

    private void OnDestroy()
    {
        // CameraManager.Instance can already be gone while scenes unload, hence the check.
        if (CameraManager.Instance != null)
        {
            CameraManager.Instance.UnregisterCamera(this);
        }
    }

    public void StartShake(float intensity, float amplitude, float duration)
    {
        // A new shake replaces the one running.
        if (shaking != null)
        {
            // A stopped shake never reaches its zeroing step; the new shake overwrites the gains
            // instead.
            StopCoroutine(shaking);
        }

        shaking = StartCoroutine(Shake(intensity, amplitude, duration));
    }

    IEnumerator Shake(float intensity, float amplitude, float duration)
    {
        noise.m_FrequencyGain = intensity;
        noise.m_AmplitudeGain = amplitude;

        // WaitForSeconds counts scaled time, so slow motion makes the shake last longer in real
        // time.
        yield return new WaitForSeconds(duration);

        noise.m_FrequencyGain = 0f;
        noise.m_AmplitudeGain = 0f;
    }
}
