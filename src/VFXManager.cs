/*
 * Keeps a persistent pool of prebuilt effect instances per name and hands them out on request.
 * InitializePools creates poolSize inactive copies of each prefab under the manager and queues
 * them by vfxName. CreateVFX takes one from the front, places and activates it, and a coroutine on
 * the manager deactivates it and puts it back after two seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VFXManager : MonoBehaviour
{
    public static VFXManager Instance { get; private set; }

    [System.Serializable]
    public class VFXPool
    {
        public string vfxName; // Nome para identificar o VFX
        public GameObject prefab; // Prefab do VFX
        public int poolSize; // Tamanho inicial do pool
    }

    public List<VFXPool> vfxPools = new List<VFXPool>();
    private Dictionary<string, Queue<GameObject>> vfxDictionary;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        else
        {
            Destroy(gameObject);
            return;
        }

        InitializePools();
    }

    private void InitializePools()
    {
        vfxDictionary = new Dictionary<string, Queue<GameObject>>();

        foreach (var pool in vfxPools)
        {
            Queue<GameObject> queue = new Queue<GameObject>();

            for (int i = 0; i < pool.poolSize; i++)
            {
                GameObject vfx = Instantiate(pool.prefab, transform);
                vfx.SetActive(false);
                queue.Enqueue(vfx);
            }

            // Dictionary.Add throws if two pools share a vfxName.
            vfxDictionary.Add(pool.vfxName, queue);
        }
    }

    public GameObject CreateVFX(string vfxName, Vector3 position)
    {
        if (!vfxDictionary.ContainsKey(vfxName))
        {
            Debug.LogWarning($"VFX '{vfxName}' not found in VFXManager.");
            return null;
        }

        Queue<GameObject> queue = vfxDictionary[vfxName];

        // Pools never grow: once every instance is out, requests return null until one comes back.
        if (queue.Count > 0)
        {
            GameObject vfx = queue.Dequeue();
            vfx.transform.position = position;
            vfx.SetActive(true);

            StartCoroutine(ReturnToPool(vfxName, vfx));

            return vfx;
        }

        else
        {
            Debug.LogWarning($"No available particles for VFX '{vfxName}'.");
            return null;
        }
    }

    private IEnumerator ReturnToPool(string vfxName, GameObject vfx)
    {
        // The delay is fixed whatever the effect's length, so a caller must not keep using a
        // returned instance past it, since it may be handed out again.
        yield return new WaitForSeconds(2.0f);
        vfx.SetActive(false);
        vfxDictionary[vfxName].Enqueue(vfx);
    }
}
