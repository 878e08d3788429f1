/*
 * Creates a ParticleSystem, a ParticleSystemRenderer and an Animation with their constructors in
 * Start, and passes each to Destroy in OnDestroy.
 */
using BELREDOR.Net.Http;
using UnityEngine;

public class BuildUtil:MonoBehaviour
{
    ParticleSystem particleSystem;
    ParticleSystemRenderer systemRenderer;
    Animation animation;
    void Start()
    {
        particleSystem = new ParticleSystem();
        systemRenderer = new ParticleSystemRenderer();
        animation = new Animation();
    }

    private void OnDestroy()
    {
        Destroy(particleSystem);
        Destroy(systemRenderer);
        Destroy(animation);
    }
}
