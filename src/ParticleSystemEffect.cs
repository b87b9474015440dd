/*
 * Inspector-configurable one-shot particle effect: Fire waits a delay, spawns the prefab at the
 * root transform's pose, plays its first child ParticleSystem and schedules that system's
 * GameObject for destruction.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class ParticleSystemEffect
{
    [SerializeField] private GameObject _particleSystemPrefab;
    [SerializeField] private Transform _particleSystemRoot;
    [SerializeField] private float _delay;

    public void Fire()
    {
        new Task( Play() );
    }

    private IEnumerator Play()
    {
        yield return new WaitForSeconds( _delay );

        var go = GameObject.Instantiate( _particleSystemPrefab );
        go.transform.position = _particleSystemRoot.position;
        go.transform.rotation = _particleSystemRoot.rotation;
        var system = go.GetComponentInChildren<ParticleSystem>();
        system.Play();

        // The timed destroy targets the GameObject that holds the ParticleSystem found in
        // children.
        system.DestroyWhenComplete();
    }
}
