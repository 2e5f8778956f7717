/*
 * Keeps child particle start sizes proportional to the parent's vertical scale. Awake records each
 * original size, and every rescale multiplies those stored sizes rather than the current ones, so
 * repeated rescales never compound.
 */
using UnityEngine;

public class ParticleSystemScaler : MonoBehaviour
{
	private Transform                     m_transform;
	private ParticleSystem[]              m_particle_systems;
	private float[]                       m_start_sizes;

	private void rescale_particles()
	{
		if (m_particle_systems == null)
		{
			return;
		}
		float local_scale = 1f;

		if (m_transform.parent != null)
		{
			// Only the y of the parent's local scale is used: a parent y of 2 turns a start size
			// of 0.5 into 1.
			local_scale = m_transform.parent.localScale.y;
		}

		for (int particle_index = 0; particle_index < m_particle_systems.Length; particle_index++)
		{
			m_particle_systems[particle_index].startSize = m_start_sizes[particle_index] * local_scale;
		}
	}
	
	private void OnEnable()
	{
		rescale_particles();
	}

	private void OnTransformParentChanged()
	{
		rescale_particles();
	}

	private void Awake()
	{
		m_transform = transform;
		// Passing true includes inactive children, so disabled systems get scaled too.
		m_particle_systems = GetComponentsInChildren<ParticleSystem>(true);
		m_start_sizes = new float[m_particle_systems.Length];
		for (int particle_index = 0; particle_index < m_particle_systems.Length; particle_index++)
		{
			m_start_sizes[particle_index] = m_particle_systems[particle_index].startSize;
		}
	}
}
