/*
 * Pulls the live particles of a given particle system toward this object's position each frame,
 * and switches itself off once the system is no longer alive. Attract sets the system and
 * activates the object. OnDisable drops the reference, so the next Attract must supply a system
 * again.
 */
using UnityEngine;

public class CoinParticleAttractor : MonoBehaviour
{
    ParticleSystem system;
    ParticleSystem.Particle[] particles;

    [SerializeField]
    float attraction = 2;

    public void Attract(ParticleSystem particleSystem)
    {
        if (particleSystem == null)
            return;
        system = particleSystem;
        gameObject.SetActive(true);
    }

    void InitializeIfNeeded()
    {
        if (system == null)
            return;
        // The buffer grows to the system's max particle count, so GetParticles can return every
        // live particle; it never shrinks.
        if (particles == null || particles.Length < system.main.maxParticles)
            particles = new ParticleSystem.Particle[system.main.maxParticles];
    }

    void OnDisable()
    {
        system = null;
    }

    void LateUpdate()
    {
        InitializeIfNeeded();
        if (system == null || !system.IsAlive())
        {
            gameObject.SetActive(false);
            return;
        }
        Vector3 position = transform.position;
        int numParticlesAlive = system.GetParticles(particles);

        for (int i = 0; i < numParticlesAlive; i++)
        {
            particles[i].position = Vector3.MoveTowards(particles[i].position, position,
                Time.unscaledDeltaTime * attraction);
        }

        system.SetParticles(particles, numParticlesAlive);
    }


}
