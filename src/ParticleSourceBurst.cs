/*
 * Serializable pair of a time and a particle count, with the count defaulting to 30.
 */
using System;

[Serializable]
public class ParticleSourceBurst
{
	public float time;
	public int particlesCount = 30;
}
