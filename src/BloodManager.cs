using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Caps live blood effects at 30 by destroying the oldest registered one when a new one arrives.
/// </summary>
public static class BloodManager
{
    private static List<GameObject> bloodParticleSystems = new List<GameObject>();

    private static int maxParticleSystemAmount = 30;


    public static void registerBloodParticleSystem(GameObject particleSystem)
    {
        // Prunes entries destroyed elsewhere so they stop counting toward the cap.
        for (int i = bloodParticleSystems.Count - 1; i >= 0; i--)
        {
            if (bloodParticleSystems[i] == null)
            {
                bloodParticleSystems.RemoveAt(i);
            }
        }
        bloodParticleSystems.Add(particleSystem);
        if (bloodParticleSystems.Count > maxParticleSystemAmount)
        {
            // Index 0 may be waiting for its destruction at the end of the frame; Destroy on it is
            // harmless and it is still removed.
            GameObject.Destroy(bloodParticleSystems[0]);
            bloodParticleSystems.RemoveAt(0);
        }
    }


}
