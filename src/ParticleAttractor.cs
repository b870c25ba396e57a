/*
 * Pulls the particles of registered particle systems toward this object each frame. Attract
 * registers a system and turns the component on; LateUpdate copies each system's live particles
 * into one shared buffer, moves them, writes them back, drops dead or destroyed systems, and turns
 * itself off when none remain.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParticleAttractor : MonoBehaviour
{
    private ParticleSystem.Particle[] _particles;
    private List<ParticleSystem> _particleSystems = new List<ParticleSystem>();

    public void Attract(ParticleSystem particleSystem)
    {
        if (particleSystem == null)
        {
            return;
        }

        _particleSystems.Add(particleSystem);
        // The shared buffer only grows, to the largest maxParticles registered, so it fits any one
        // system.
        if (_particles == null || _particles.Length < particleSystem.main.maxParticles)
        {
            _particles = new ParticleSystem.Particle[particleSystem.main.maxParticles];
        }

        enabled = true;
    }

	private void LateUpdate()
	{
        var ourPosition = transform.position;
        var it = _particleSystems.Count;
        // Counting down lets RemoveAt drop an entry without skipping the next one.
        while (it-- > 0)
        {
            if (_particleSystems[it] != null && _particleSystems[it].IsAlive())
            {
                int liveParticles = _particleSystems[it].GetParticles(_particles);

                for (int i = 0; i < liveParticles; i++)
                {
                    // Unscaled time keeps particles moving at 50 units per second even when
                    // timeScale is zero.
                    _particles[i].position = Vector3.MoveTowards(_particles[i].position, ourPosition, Time.unscaledDeltaTime * 50f);
                }


                _particleSystems[it].SetParticles(_particles, liveParticles);
            }
            else
            {
                _particleSystems.RemoveAt(it);
                enabled = _particleSystems.Count > 0;
            }
        }
	}
}
