/*
 * Spawns, updates, recycles and draws a set of particles around an emitter position. Start emits
 * InitialParticles at once and sets an optional lifetime. Each Update advances every live
 * particle, runs the affectors and colliders on it, moves dead ones to a reuse cache and emits new
 * ones at EmitterRate per second below MaxParticles. Initializers shape each new particle and are
 * ticked once per Update. Particles start at zero and are drawn offset by EmitterPosition minus
 * the map offset, through either the emitter's own SpriteBatch or a caller's batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FensaLio
{
    /*
     * ParticleEmitter
     * 
     * A master class that spawns new Particle objects.
     */
    public class ParticleEmitter 
    {
        /// <summary>
        /// Frames to pick from, one chosen at random for each new particle; the constructors reject
        /// an empty list or a null tile.
        /// </summary>
        private List<ITile> m_tiles;

        /// <summary>
        /// Origin that every particle is drawn relative to.
        /// </summary>
        public Vector2 EmitterPosition { get; set; }

        // TTL Settings
        public float TTLAverage { get; set; }
        /// <summary>
        /// Each average and variance pair below feeds MathCommon.GetRandomValueVariance once per
        /// new particle.
        /// </summary>
        public float TTLVariance { get; set; }

        // Particle Settings
        public Vector2 DirectionAverage { get; set; }
        public float DirectionAngleVariance { get; set; }
        public float SpeedAverage { get; set; }
        public float SpeedVariance { get; set; }
        public float AngleAverage { get; set; }
        public float AngleVariance { get; set; }
        public float AngularVelocityAverage { get; set; }
        public float AngularVelocityVariance { get; set; }
        public float SizeAverage { get; set; }
        public float SizeVariance { get; set; }
        public float SizeChangeAverage { get; set; }
        public float SizeChangeVariance { get; set; }

        public Color StartColor { get; set; }
        public Color StartColorVariation { get; set; }
        public Color EndColor { get; set; }
        public Color EndColorVariation { get; set; }

        /// <summary>
        /// Used only by Draw(Vector2), which begins its own batch; the overload that takes a
        /// caller's SpriteBatch keeps whatever state that batch was begun with.
        /// </summary>
        public BlendState BlendState { get; set; }

        /// <summary>
        /// New particles per second while running; zero or less stops spawning.
        /// </summary>
        public float EmitterRate { get; set; }
        public int MaxParticles { get; set; }
        public int InitialParticles { get; set; }
        /// <summary>
        /// Seconds left before the emitter stops itself; -1 means no limit.
        /// </summary>
        public float EmitterTTL { get; set; }

        private Random m_random = new Random();
        private List<Particle> m_particles = new List<Particle>();
        /// <summary>
        /// Dead particles kept for reuse; GenerateNewParticle takes them from the front.
        /// </summary>
        private List<Particle> m_deadParticleCache = new List<Particle>();
        /// <summary>
        /// Owned by this emitter and released by Dispose.
        /// </summary>
        private SpriteBatch m_spriteBatch;

        private List<IParticleAffector> m_affectors = new List<IParticleAffector>();
        private List<IParticleInitializer> m_initializers = new List<IParticleInitializer>();
        private List<IParticleCollider> m_colliders = new List<IParticleCollider>();

        // Utility variables
        private bool m_isRunning;
        /// <summary>
        /// Time accumulated toward the next spawn, carried over between frames.
        /// </summary>
        private float m_particleRateCounter;

        /// <summary>
        /// Throws on an empty list; the defaults come from Initialize.
        /// </summary>
        public ParticleEmitter(List<ITile> tiles, Vector2 position, GraphicsDevice graphicsDevice)
        {
            if (tiles.Count == 0)
            {
                throw new InvalidOperationException("Tile list in Particle Emitter must have tiles");
            }         

            EmitterPosition = position;
            m_tiles = tiles;
            m_spriteBatch = new SpriteBatch(graphicsDevice);
            
            Initialize();
        }

        public ParticleEmitter(ITile tile, Vector2 position, GraphicsDevice graphicsDevice)
        {
            if (tile == null)
            {
                throw new ArgumentNullException("Tile cannot be null in ParticleEmitter constructor.");
            }

            EmitterPosition = position;
            m_tiles = new List<ITile>();
            m_tiles.Add(tile);
            m_spriteBatch = new SpriteBatch(graphicsDevice);

            Initialize();
        }

        /// <summary>
        /// Releases the emitter's own sprite batch once the emitter is no longer used.
        /// </summary>
        public void Dispose()
        {
            m_spriteBatch.Dispose();
        }

        public void AddAffector(IParticleAffector affector)
        {
            m_affectors.Add(affector);
        }

        public void AddInitializer(IParticleInitializer initializer)
        {
            m_initializers.Add(initializer);
        }

        public void AddCollider(IParticleCollider collider)
        {
            m_colliders.Add(collider);
        }

        /// <summary>
        /// Ignored while already running. Spawns InitialParticles immediately without clearing
        /// particles left from an earlier run.
        /// </summary>
        public void Start(float ttl = -1.0f)
        {
            if (m_isRunning)
            {
                return;
            }

            // The default -1 means run until Stop is called.
            this.EmitterTTL = ttl;

            // Generate the initial particles.
            for (int i = 0; i < InitialParticles; i++)
    {
        GenerateNewParticle();
    }

            m_isRunning = true;
        }

        /// <summary>
        /// Stopping halts spawning and hides particles from both Draw overloads, while Update keeps
        /// ageing the existing ones.
        /// </summary>
        public void Stop()
        {
            m_isRunning = false;
        }

        /// <summary>
        /// Properties not set here, such as TTLVariance, AngleAverage, SizeChangeVariance and
        /// EndColorVariation, keep zero or the default Color.
        /// </summary>
        private void Initialize()
        {
            TTLAverage = 2.0f;

            DirectionAverage = new Vector2(0, 1.0f);
            DirectionAngleVariance = MathHelper.TwoPi;
            SpeedAverage = 32.0f;
            SpeedVariance = 16.0f;
            AngleVariance = MathHelper.TwoPi;

            AngularVelocityAverage = 0.0f;
            AngularVelocityVariance = MathHelper.PiOver2;

            SizeAverage = 1.0f;
            SizeVariance = 0.5f;

            SizeChangeAverage = 0.1f;

            StartColor = Color.White;
            StartColorVariation = Color.White;
            EndColor = new Color(0, 0, 0, 0);

            EmitterRate = 10.0f;
            MaxParticles = 100;

            InitialParticles = 1;

            BlendState = BlendState.AlphaBlend;
        }

        /// <summary>
        /// Takes a cached particle or makes a new one, draws each attribute from its average and
        /// variance, then lets every initializer adjust it before it joins the live list.
        /// </summary>
        public void GenerateNewParticle()
        {
            Particle newParticle = null;

            //  Attempt to re-use a cached particle
            if (m_deadParticleCache.Count > 0)
            {
                newParticle = m_deadParticleCache[0];
                m_deadParticleCache.RemoveAt(0);
            }
            else
            {
                newParticle = new Particle();
            }

            int randomTileIndex = m_random.Next(m_tiles.Count);
            ITile selectedTile = m_tiles[randomTileIndex];


            // Particles start at the origin; Draw adds EmitterPosition.
            Vector2 startingPosition = new Vector2(0, 0);

            Vector2 startingDirection = DirectionAverage;
            float newDirectionAngle = MathCommon.GetRandomValueVariance(0.0f, DirectionAngleVariance);
            // DirectionAverage is turned by an angle drawn around zero, then normalised, so the
            // velocity's length is the drawn speed alone.
            startingDirection = MathCommon.RotateVector2(startingDirection, newDirectionAngle);
            startingDirection.Normalize();

            float startingSpeed = MathCommon.GetRandomValueVariance(SpeedAverage, SpeedVariance);

            float startingAngle = MathCommon.GetRandomValueVariance(AngleAverage, AngleVariance);

            float startingAngularVelocity = MathCommon.GetRandomValueVariance(AngularVelocityAverage, AngularVelocityVariance);

            Color startingColor = MathCommon.GetRandomValueVariance(StartColor, StartColorVariation);
            Color endColor = MathCommon.GetRandomValueVariance(EndColor, EndColorVariation);

            float startingSize = MathCommon.GetRandomValueVariance(SizeAverage, SizeVariance);
            float sizeChange = MathCommon.GetRandomValueVariance(SizeChangeAverage, SizeChangeVariance);

            float ttl = MathCommon.GetRandomValueVariance(TTLAverage, TTLVariance);

            newParticle.Init(selectedTile, startingPosition, startingDirection * startingSpeed, startingAngle, startingAngularVelocity, 
                startingColor, endColor, startingSize, sizeChange, ttl);

            foreach (IParticleInitializer initializer in m_initializers)
            {
                initializer.Initialize(newParticle);
            }

            m_particles.Add(newParticle);
        }

        public void Update(float deltaTime)
        {
            // The lifetime counts down only while running. EmitterTTL 0.05 with deltaTime 0.1
            // drops below zero, so the emitter stops and returns before any particle is updated or
            // spawned that frame.
            if (m_isRunning && EmitterTTL != -1.0f)
            {
                EmitterTTL -= deltaTime;
                if (EmitterTTL < 0.0f)
                {
                    EmitterTTL = 0.0f;
                    m_isRunning = false;
                    return;
                }
            }


            // =======================
            //  DELETE DEAD PARTICLES
            // =======================
            List<Particle> deadParticles = new List<Particle>();

            // Dead particles are gathered first and removed after the loop, because removing from
            // m_particles while enumerating it would throw.
            foreach (Particle particle in m_particles)
            {
                particle.Update(deltaTime);

                foreach (IParticleAffector affector in m_affectors)
                {
                    affector.Affect(particle, deltaTime);
                }

                foreach (IParticleCollider collider in m_colliders)
                {
                    collider.Collide(particle);
                }

                // IsAlive is checked after the affectors and colliders have run on the particle.
                if (!particle.IsAlive)
                {
                    deadParticles.Add(particle);
                }
            }

            foreach (Particle deadParticle in deadParticles)
            {
                m_particles.Remove(deadParticle);
                m_deadParticleCache.Add(deadParticle);
            }

            // ============================
            //  CREATE AMOUNT OF NEW PARTICLES PER SECOND
            // ============================
            if (EmitterRate > 0 && m_particles.Count < MaxParticles && m_isRunning)
            {
                // The counter grows only while spawning is allowed, so time spent at MaxParticles
                // or stopped is not made up later.
                m_particleRateCounter += deltaTime;
                // With EmitterRate 10 the interval is 0.1 s, so a 0.25 s frame spawns two
                // particles and carries 0.05 s. MaxParticles is tested once before this loop, so
                // one long frame can take the count past it.
                while (m_particleRateCounter > 1.0f / EmitterRate)
                {
                    m_particleRateCounter -= 1.0f / EmitterRate;
                    GenerateNewParticle();
                }
            }

            // Initializers tick on every Update that gets this far, running or not.
            foreach (IParticleInitializer initializer in m_initializers)
            {
                initializer.Update(deltaTime);
            }
        }

        /// <summary>
        /// Draws nothing while stopped or empty; otherwise wraps the particles in its own Begin and
        /// End with BlendState.
        /// </summary>
        public void Draw(Vector2 mapOffset)
        {
            if (m_particles.Count == 0 || !m_isRunning)
                return;

            m_spriteBatch.Begin(SpriteSortMode.Deferred, this.BlendState);

            foreach (Particle particle in m_particles)
            {
                particle.Draw(m_spriteBatch, EmitterPosition - mapOffset);
            }

            m_spriteBatch.End();
        }

        /// <summary>
        /// Draws into a batch the caller has already begun; BlendState is not applied here.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Vector2 mapOffset)
        {
            if (m_particles.Count == 0 || !m_isRunning)
                return;

            foreach (Particle particle in m_particles)
            {
                particle.Draw(spriteBatch, EmitterPosition - mapOffset);
            }

        }

    }
}
