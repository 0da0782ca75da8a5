using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FensaLio
{
    /// <summary>
    /// Adjusts the particles direction based on the emitters current direction. The emitters direction
    /// will rotate on update based on the rate and it will spread the particles out.
    /// </summary>
    public class EmitterRotateInitializer : IParticleInitializer
    {
        public float RotateRate { get; set; }
        public float Spread { get; set; }

        // update the direction relative to the initial direction
        private Vector2 m_currentDirection;

        private Random m_random = new Random();

        /// <summary>
        /// Creates a new EmitterRotateInitializer
        /// </summary>
        /// <param name="rotateRate">The amount (in rads) that will be added to the current direction on emitter update</param>
        /// <param name="spread">The randomness (in rads) that will be added to each new particles direction (from the current direction)</param>
        public EmitterRotateInitializer(float rotateRate, float spread)
        {
            this.RotateRate = rotateRate;
            this.Spread = spread;
            this.m_currentDirection = new Vector2(1.0f, 0.0f);
        }

        public void Initialize(Particle particle)
        {
            Vector2 direction = m_currentDirection;
            // Uniform in [-Spread, Spread); a Spread of 0.5 gives angles between -0.5 and 0.5
            // radians.
            float angle = (float)m_random.NextDouble() * this.Spread * 2.0f - this.Spread;

            // modify direction by angle (but don't use MathHelper.Angle - use own rotate)
            direction = MathCommon.RotateVector2(direction, angle);
            // Normalized because repeated rotation in float can slowly drift the length away from
            // 1.
            direction.Normalize();

            particle.Direction = direction;
        }

        public void Update(float deltaTime)
        {
            // Scaled by elapsed time so the sweep speed is RotateRate radians per second,
            // independent of frame rate.
            float rotate = this.RotateRate * deltaTime;

            // modify m_currentDirection by angle (but don't use MathHelper.Angle - use own rotate)
            m_currentDirection = MathCommon.RotateVector2(m_currentDirection, rotate);
        }
    }
}
