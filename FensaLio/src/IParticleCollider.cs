/*
 * Hook the emitter calls on each live particle after the affectors.
 */
namespace FensaLio
{
    public interface IParticleCollider
    {
        void Collide(Particle particle);
    }
}
