/*
 * Spins each particle's position around the origin at a fixed rate.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FensaLio
{
    public class RotationParticleAffector : IParticleAffector
    {
        public float RotationRate { get; set; }

        public RotationParticleAffector(float rotationRate)
        {
            this.RotationRate = rotationRate;
        }

        #region IParticleAffector Members

        public void Affect(Particle particle, float deltaTime)
        {
            // Turns RotationRate * deltaTime radians about (0,0); rate 2 over 0.5 seconds gives 1
            // radian.
            particle.Position = MathCommon.RotateVector2(particle.Position, this.RotationRate * deltaTime);
        }

        #endregion
    }
}
