using UnityEngine;
using System.Collections;

[RequireComponent(typeof(ParticleSystem))]
public class CFX_AutoDestructShuriken : MonoBehaviour
{
    public bool OnlyDeactivate;

    private void OnEnable()
    {
        StartCoroutine("CheckIfAlive");
    }

    //check if the ParticleSystems are alive diseble or destroy if it is not playing.

    IEnumerator CheckIfAlive ()
    {
        while (true)
        {
            // Polls every half second; IsAlive(true) also counts child systems.
            yield return new WaitForSeconds(0.5f);
            if (!GetComponent<ParticleSystem>().IsAlive(true))
            {
                // Reused objects are only deactivated; the rest are destroyed.
                if (OnlyDeactivate)
                {
					gameObject.SetActive(false);
                }
                else
                    GameObject.Destroy(gameObject);
                // Ends polling; OnEnable starts it again on the next activation.
                break;
            }
        }
    }
}
