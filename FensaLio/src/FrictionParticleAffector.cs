using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FensaLio
{
    /// <summary>
    /// Represents friction. Particle velocity will reduce over time and eventually the particle will die.
    /// </summary>
    public class FrictionParticleAffector : IParticleAffector
    {
        private float Friction { get; set; }

        /// <param name="friction">Between 0 and 1. Any value higher than 1 will do bad things.</param>
        public FrictionParticleAffector(float friction)
        {
            this.Friction = friction;
        }

        public void Affect(Particle particle, float deltaTime)
        {
            // Removes a fixed fraction of velocity each call, regardless of deltaTime; 0.1 keeps
            // 90% per update.
            Vector2 velocity = particle.Velocity * -Friction;
            particle.Velocity += velocity;

            // The particle is killed once its speed falls below about 0.03, so friction always
            // ends it.
            if (particle.Velocity.LengthSquared() < 0.001)
                particle.Kill();
        }
    }
}
