/*
 * On each enable, turns off emission on every particle system under this object, then one frame
 * later turns it back on and restarts each one with its children.
 */
using UnityEngine;
using System.Collections;

public class CFX_ShurikenThreadFix : MonoBehaviour
{

    private ParticleSystem[] systems;

    private void OnEnable()
    {
        systems = GetComponentsInChildren<ParticleSystem>();

        foreach (ParticleSystem ps in systems)
        {
            ps.enableEmission = false;
        }

        StartCoroutine("WaitFrame");
    }

    IEnumerator WaitFrame()
    {
        yield return null;

        foreach (ParticleSystem ps in systems)
        {
            ps.enableEmission = true;
            ps.Play(true);
        }
    }

}
