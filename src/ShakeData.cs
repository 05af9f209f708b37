/*
 * Serializable settings: a ShakeLevel plus intensity, amplitude and duration floats.
 */
using System;

[Serializable]
public class ShakeData
{
    public ShakeLevel shakeLevel;
    public float shakeIntensity;
    public float shakeAmplitude;
    public float shakeDuration;
}
