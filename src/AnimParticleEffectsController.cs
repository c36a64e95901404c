/*
 * Plays, stops or clears entries of a serialized ParticleSystem array by index, for callers
 * outside this code. Each indexed method first checks that the index is below the array length and
 * that the entry is set. When a check fails, it logs a warning that names the parent object.
 * KillAll clears every entry that is set.
 */
using JetBrains.Annotations;
using UnityEngine;
using log4net;

public class AnimParticleEffectsController : MonoBehaviour {

    public ParticleSystem[] ParticleSets;

    private static readonly ILog logger = LogManager.GetLogger(typeof(AnimParticleEffectsController));

    [PublicAPI]
    public void PlayParticles(int particleSet)
    {
        if (ParticleSets.Length > particleSet && ParticleSets[particleSet] != null)
        {
			// Play(true) also starts the child particle systems.
			ParticleSets [particleSet].Play (true);
        }
        else
        {
            logger.WarnFormat("Failed to play the particle {0}: it is not initialized", transform.parent.name);
        }
    }

    [PublicAPI]
    public void StopParticles(int particleSet)
    {
        if (ParticleSets.Length > particleSet && ParticleSets[particleSet] != null)
        {
			// StopEmitting halts new particles but lets live ones finish their lifetime, whereas
			// KillParticles also clears them.
			ParticleSets [particleSet].Stop (true, ParticleSystemStopBehavior.StopEmitting);
        }
        else
        {
            logger.WarnFormat("Failed to play the particle {0}: it is not initialized", transform.parent.name);
        }
    }

    [PublicAPI]
    public void KillParticles(int particleSet)
    {
        if (ParticleSets.Length > particleSet && ParticleSets[particleSet] != null)
        {
			ParticleSets [particleSet].Stop (true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }
        else
        {
            logger.WarnFormat("Failed to play the particle {0}: it is not initialized", transform.parent.name);
        }
    }

    [PublicAPI]
    public void KillAll()
    {
        foreach(ParticleSystem system in ParticleSets)
        {
            if(system != null)
            {
				system.Stop (true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
        }
    }
}
