using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FensaLio
{
    /// <summary>
    /// A collider determines whether a particle has collided with a given point on a specific plane
    /// </summary>
    public class PlanarParticleCollider : IParticleCollider
    {
        public enum PlaneType
        {
            X,
            Y,
        }

        public enum ComparisonType
        {
            Greater,
            Lesser
        }

        public PlaneType Plane { get; set; }
        public ComparisonType Comparison { get; set; }

        public float Value { get; set; }

        /// <summary>
        /// A collider determines whether a particle has collided with a given point on a specific plane
        /// </summary>
        /// <param name="value">The point on the given axis we're considering for collisions</param>
        /// <param name="plane">Which axis the point falls on</param>
        /// <param name="comparison">Should we treat "greater" values as below or above the invisible line.</param>
        public PlanarParticleCollider(float value, PlaneType plane, ComparisonType comparison)
        {
            this.Comparison = comparison;
            this.Plane = plane;
            this.Value = value;
        }

        /// <summary>
        /// Checks whether a particle has exceeded the constraints of this planar collider
        /// </summary>
        public void Collide(Particle particle)
        {
            switch (this.Comparison)
            {
                // Kills particles strictly beyond Value; a particle exactly on the plane survives.
                case ComparisonType.Greater: // the valid collision space is GREATER than the plane
                    if (this.Plane == PlaneType.Y && particle.Position.Y > this.Value) // particle hit vertical plane
                        particle.Kill();
                    else if (this.Plane == PlaneType.X && particle.Position.X > this.Value) // particle hit horizontal plane
                        particle.Kill();
                    break;

                // Mirror of the Greater case: kills particles strictly below Value.
                case ComparisonType.Lesser: // the valid collision space is LESSER than the plane
                    if (this.Plane == PlaneType.Y && particle.Position.Y < this.Value) // particle hit vertical plane
                        particle.Kill();
                    else if (this.Plane == PlaneType.X && particle.Position.X < this.Value) // particle hit horizontal plane
                        particle.Kill();
                    break;
            }
        }
    }
}
