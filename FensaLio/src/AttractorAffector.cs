/*
 * Pulls particles toward a fixed point with a strength that falls off with the square of the
 * distance, adding the change straight to each particle's velocity.
 */
using System;
using Microsoft.Xna.Framework;

namespace FensaLio
{
    public class AttractorAffector : IParticleAffector
    {
        private float Strength
        {
            get;
            set;
        }

        private Vector2 Position
        {
            get;
            set;
        }

        public AttractorAffector(Vector2 position, float strength)
        {
            Position = position;
            Strength = strength;
        }

        public void Affect(Particle particle, float deltaTime)
        {
            Vector2 vec = (Position - particle.Position);
            float distanceSquared = vec.LengthSquared();
            // With Atan2 given (X, Y), the Sin of the angle gives the X share and the Cos gives
            // the Y share, so the push points along vec. Example: a particle 2 units left of the
            // point with strength 8 gets val 2 and a velocity change of (2, 0).
            float angle = (float)Math.Atan2(vec.X, vec.Y);
            float val = Strength / distanceSquared;
            particle.Velocity += new Vector2(val * (float)Math.Sin(angle), val * (float)Math.Cos(angle));
        }
    }
}
