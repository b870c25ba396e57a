using UnityEngine;
using System.Collections;

/// <summary>
/// Spawns one Z every 2.75 real seconds while active.
/// </summary>
public class ZZZSpawner : MonoBehaviour {

    public GameObject ZObject;
    bool Spawn = true;

    void OnEnable()
    {
        StartCoroutine(SpawnZ());
    }

    public void ActivateSpawner()
    {
        // Checks the flag so a running loop is not doubled.
        if(!Spawn)
        {
            StartCoroutine(SpawnZ());
        }
    }

    public void DeActivateSpawner()
    {
        // The loop stops at once, so an ActivateSpawner during its wait starts the only one.
        Spawn = false;
        StopAllCoroutines();
    }

    public IEnumerator SpawnZ()
    {
        Spawn = true;
        while (Spawn)
        {
            yield return new WaitForSecondsRealtime(2.75f);

            Instantiate(ZObject, transform.position, Quaternion.identity);
        }
        yield return null;
    }
}
