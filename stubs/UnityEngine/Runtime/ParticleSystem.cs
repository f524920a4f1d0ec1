// Stand-in for the Unity engine's ParticleSystem: play state (Simulate pauses), start settings and the particles set on it (nothing is simulated or drawn).
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public struct Particle
		{
			public float lifetime;
		}

		private Particle[] mParticles = new Particle[0];
		private bool mPlaying;

		public Color startColor = Color.white;
		public float startSize = 1.0f;
		public float startSpeed = 5.0f;

		public bool isPlaying
		{
			get { return mPlaying; }
		}

		public int particleCount
		{
			get { return mParticles.Length; }
		}

		public void Play(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				ps.mPlaying = true;
			}
		}

		public void Stop()
		{
			foreach (ParticleSystem ps in Systems(true))
			{
				ps.mPlaying = false;
			}
		}

		public void Simulate(float t, bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				// Unity advances the system by t seconds and then pauses it; this stub ignores t
				// and only marks it not playing.
				ps.mPlaying = false;
			}
		}

		public int GetParticles(Particle[] particles)
		{
			int count = System.Math.Min(particles.Length, mParticles.Length);
			System.Array.Copy(mParticles, particles, count);
			return count;
		}

		public void SetParticles(Particle[] particles, int size)
		{
			mParticles = new Particle[size];
			System.Array.Copy(particles, mParticles, size);
		}

		private ParticleSystem[] Systems(bool withChildren)
		{
			return withChildren ? gameObject.GetComponentsInChildren<ParticleSystem>(true) : new ParticleSystem[] { this };
		}
	}
}
