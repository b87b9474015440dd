/*
 * Helpers that run callbacks or clean-up once a particle system reaches some state. The callback
 * helpers add a SurrogateMonoBehaviour to the system's GameObject on each call and run a polling
 * coroutine on it, while the timed helpers wait duration plus startLifetime. Fire and Restart wrap
 * common playback calls.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public static class ParticleSystemExtensions
{
    public static void CallbackWhenAllParticlesCollected( this ParticleSystem particleSystem, System.Action callback, float timeout = float.NaN )
    {
        // Coroutines cannot start on an inactive object, so the callback runs at once instead.
        if( !particleSystem.gameObject.activeInHierarchy )
        {
            callback();
            return;
        }
        var surrogate = particleSystem.gameObject.AddComponent<SurrogateMonoBehaviour>();
        surrogate.StartCoroutine( CallbackWhenAllParticlesCollectedCoroutine( particleSystem, callback, timeout ) );
    }

    private static IEnumerator CallbackWhenAllParticlesCollectedCoroutine( ParticleSystem particleSystem, System.Action callback, float timeout = float.NaN )
    {
        var startTime = Time.realtimeSinceStartup;
        // Waits until no particles remain, or until the timeout passes in unscaled real time; a
        // NaN timeout waits with no limit.
        yield return new WaitWhile( () => 
            particleSystem.particleCount > 0 && (float.IsNaN(timeout) || Time.realtimeSinceStartup - startTime < timeout ) );
        callback();
    }

    public static void CallbackWhenParticlesSpawn( this ParticleSystem particleSystem, System.Action callback )
    {
        var surrogate = particleSystem.gameObject.AddComponent<SurrogateMonoBehaviour>();
        surrogate.StartCoroutine( CallbackWhenParticlesSpawnCoroutine( particleSystem, callback ) );
    }

    private static IEnumerator CallbackWhenParticlesSpawnCoroutine( ParticleSystem particleSystem, System.Action callback )
    {
        yield return new WaitWhile( () => particleSystem.particleCount == 0 );
        callback();
    }

    public static void DeactivateWhenComplete( this ParticleSystem ps )
    {
        new Task( DeactivateRoutine( ps ) );
    }

    private static IEnumerator DeactivateRoutine( ParticleSystem ps )
    {
        // Duration plus startLifetime is how long the last emitted particle can live, counted in
        // scaled time.
        yield return new WaitForSeconds( ps.duration + ps.startLifetime );
        // Unity reports destroyed objects as null, so a system destroyed during the wait is
        // skipped.
        if( ps != null && ps.gameObject != null )
        {
            ps.gameObject.SetActive( false );
        }
    }

    public static void DestroyWhenComplete( this ParticleSystem oneShotSystem )
    {
        UnityEngine.Object.Destroy( oneShotSystem.gameObject, ( oneShotSystem.duration + oneShotSystem.startLifetime ) );
    }

    public static void Fire( this IEnumerable<ParticleSystemEffect> particleSystems )
    {
        foreach( var ps in particleSystems )
        {
            ps.Fire();
        }
    }

    public static void Restart( this ParticleSystem ps )
    {
        // Simulating zero seconds with restart and children set rewinds the system before playing
        // it again.
        ps.Simulate( 0, true, true );
        ps.Play();
    }
}
