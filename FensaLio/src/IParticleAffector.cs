/*
 * Hook that adjusts each live particle once per emitter update.
 */
namespace FensaLio
{
    public interface IParticleAffector
    {
        void Affect(Particle particle, float deltaTime);
    }
}
