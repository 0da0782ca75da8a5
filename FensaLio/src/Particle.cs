/*
 * A single moving, spinning, fading sprite: Init sets its state, Update advances it by a time
 * step, and Draw renders it while its time to live is above zero. Velocity is stored split into
 * Speed and Direction. Color is held as a Vector4 that moves linearly from the start color to the
 * end color over the lifetime.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FensaLio
{
    public class Particle
    {
        public ITile Tile { get; set; }
        public Vector2 Position { get; set; }
        public float Speed { get; set; }
        public Vector2 Direction { get; set; }
        public Vector2 Acceleration { get; set; }
        public float Angle { get; set; }
        public float AngularVelocity { get; set; }
        public float Size { get; set; }
        public float SizeChange { get; set; }
        public float TTL { get; private set; }
        /// <summary>
        /// False once TTL reaches zero or below, either by running out during Update or through
        /// Kill.
        /// </summary>
        public bool IsAlive { get { return this.TTL > 0.0f; } }
        
        private float m_maxTTL;
        private Vector4 m_color;
        private Vector4 m_colorChange;
        private Color m_renderColor;
        public Particle()
        {
        }
        public Vector2 Velocity
        {
            get
            {
                return Direction * Speed;
            }
            set
            {
                // Splits the vector into a length and a unit direction, so (3, 4) gives Speed 5
                // and Direction (0.6, 0.8). A zero vector would divide by zero, so it gets a zero
                // direction instead.
                Speed = value.Length();
                if (Speed > 0.0f)
                    Direction = value / Speed;
                else
                    Direction = new Vector2(0, 0);
            }
        }
        public void Init(ITile tile, Vector2 position, Vector2 velocity, float angle, float angularVelocity, Color colorBegin, Color colorEnd, float size = 1.0f, float sizeChange = 0.0f, float ttl = 1.0f)
        {
            this.Tile = tile;
            Position = position;
            Velocity = velocity;
            Acceleration = new Vector2(0, 0);
            Angle = angle;
            AngularVelocity = angularVelocity;
            m_color = colorBegin.ToVector4();
            // This is the change per unit of time that brings the color to colorEnd as TTL runs
            // out. With ttl 2 and a channel going from 1 to 0, the rate is -0.5, and the channel
            // reaches 0 after 2 seconds of updates.
            m_colorChange = (colorEnd.ToVector4() - m_color) / ttl;
            m_renderColor = new Color(m_color);
            Size = size;
            SizeChange = sizeChange;
            TTL = ttl;
            m_maxTTL = ttl;
        }
        public void Kill()
        {
            this.TTL = 0.0f;
        }
        public void Update(float deltaTime)
        {
            // Update keeps advancing a particle after it dies, because only Draw checks IsAlive.
            this.TTL -= deltaTime;
            // This reads through the Velocity getter and writes through its setter, so
            // acceleration changes both Speed and Direction.
            Velocity += Acceleration * deltaTime;
            Position += Velocity * deltaTime;
            Angle += AngularVelocity * deltaTime;
            m_color += m_colorChange * deltaTime;
            m_renderColor = new Color(m_color);
            Size += SizeChange * deltaTime;
        }
        public void Draw(SpriteBatch spriteBatch, Vector2 drawOffset)
        {
            if (!IsAlive)
                return;
            // Rotation and scaling happen around the tile's centre, which uses integer halves: a
            // 33-pixel-wide tile gives an origin x of 16.
            Vector2 origin = new Vector2(Tile.Rectangle.Width / 2, Tile.Rectangle.Height / 2);
            spriteBatch.Draw(Tile.Image, Position + drawOffset, Tile.Rectangle, m_renderColor, Angle, origin, Size, SpriteEffects.None, 0.0f);
        }
    }
}
