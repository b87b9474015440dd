/*
 * Each LateUpdate, sways every live particle sideways along x in a cosine wave of amplitude
 * _magnitude. Only the change in the wave since the last frame is added, so the particle's own
 * motion is kept.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
[ExecuteInEditMode]
public class ParticleSCurve : MonoBehaviour
{
	private ParticleSystem _system = null;
	
	private ParticleSystem.Particle[] _particles = null;
	private float[] _phase = null;
	
	[SerializeField]
	private float _magnitude = 1f;
	
	[SerializeField]
	private float _frequency = 10f;
	
	void LateUpdate()
	{
		InitializeIfNeeded();

		int particleCount = _system.GetParticles(_particles);
		
		// At frequency 10 and a frame of 0.02 s, each phase moves 0.2 radians.
		float phaseShift = Time.deltaTime;
		phaseShift *= _frequency;
		
		for(int i = 0; i < particleCount; i++)
        {
			float previousX = Mathf.Cos(_phase[i]) * _magnitude;
			// Phases are kept per buffer slot, not per particle, so a slot keeps its phase when a
			// new particle takes it.
			_phase[i] += phaseShift;
			float currentX = Mathf.Cos(_phase[i]) * _magnitude;
			
			_particles[i].position += new Vector3(currentX - previousX, 0f, 0f);
        }

		_system.SetParticles(_particles, particleCount);
	}
	
	private void InitializeIfNeeded()
	{
		if (_system == null)
			_system = GetComponent<ParticleSystem>();
		
		// Buffers are rebuilt only when maxParticles grows, and every phase is then randomized
		// again.
		if (_particles == null || _particles.Length < _system.main.maxParticles) {
			_particles = new ParticleSystem.Particle[_system.main.maxParticles];
			_phase = new float[_system.main.maxParticles];
			
			for(int i = 0; i < _phase.Length; i++)
				_phase[i] = UnityEngine.Random.Range(0f, 2f * Mathf.PI);
		}
	}
}
