/*
 * Sets up each newly spawned particle and is ticked once per emitter update.
 */
namespace FensaLio
{
    public interface IParticleInitializer
    {
        void Initialize(Particle particle);
        void Update(float deltaTime);
    }
}
