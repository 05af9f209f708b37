// Stand-in for Cinemachine: a virtual camera with a priority and the noise stage that CameraShake
// drives. No camera is blended or rendered.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineBasicMultiChannelPerlin
    {
        public float m_AmplitudeGain;
        public float m_FrequencyGain;
    }

    public class CinemachineVirtualCamera : Behaviour
    {
        readonly CinemachineBasicMultiChannelPerlin noise = new CinemachineBasicMultiChannelPerlin();

        public int Priority { get; set; } = 10;

        public T GetCinemachineComponent<T>() where T : class => noise as T;
    }
}
