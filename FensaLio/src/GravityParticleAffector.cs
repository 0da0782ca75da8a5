/*
 * Adds a constant acceleration to each particle's velocity on every update.
 */
using Microsoft.Xna.Framework;

namespace FensaLio
{
    public class GravityParticleAffector : IParticleAffector
    {
        private float Strength
        {
            get;
            set;
        }
        private Vector2 Direction
        {
            get;
            set;
        }

        public GravityParticleAffector(Vector2 direction, float strength)
        {
            Direction = direction;
            Strength = strength;
        }

        public void Affect(Particle particle, float deltaTime)
        {
            // Example: direction (0, 1), strength 10 and deltaTime 0.5 add (0, 5). Direction is
            // not normalized, so its length scales the pull too.
            particle.Velocity += Strength * Direction * deltaTime;
        }
    }
}
