/*
 * Places each new particle at a random distance from the emitter origin, within a configured
 * range, along the positive X axis.
 */
using System;
using Microsoft.Xna.Framework;

namespace FensaLio
{
    public class StartingRadiusInitializer : IParticleInitializer
    {
        public float MinRadius
        {
            get;
            set;
        }

        public float MaxRadius
        {
            get;
            set;
        }

        public Random m_random = new Random();

        public StartingRadiusInitializer(float minRadius, float maxRadius)
        {
            // The bounds are ordered here, so arguments passed in either order give the same
            // range.
            MinRadius = Math.Min(minRadius, maxRadius);
            MaxRadius = Math.Max(minRadius, maxRadius);
        }

        public void Initialize(Particle particle)
        {
            // Example: min 2, max 6 and NextDouble 0.25 give 0.25 * 4 + 2 = 3.
            float n = (((float)m_random.NextDouble()) * (MaxRadius - MinRadius)) + MinRadius;
            // Y is always 0, so every particle starts on the X axis.
            particle.Position = new Vector2(n, 0);
        }

        public void Update(float deltaTime)
        {

        }
    }
}
