/*
 * Static helpers for rotating 2D vectors and for picking random values within a spread around a
 * base value.
 */
using System;
using Microsoft.Xna.Framework;

namespace FensaLio
{
    public class MathCommon
    {
        // ctor
        private MathCommon() { }

        /// <summary>
        /// Rotates a Vector2 by the given angle (in Radians)
        /// </summary>
        public static Vector2 RotateVector2(Vector2 vector, float angleInRads)
        {
            // Math.Sin/Cos take in radians
            float cos = (float)Math.Cos(angleInRads);
            // Applies the standard 2D rotation; for example (1,0) turned by pi/2 comes out as
            // about (0,1).
            float sin = (float)Math.Sin(angleInRads);

            // X = vector.x * cos(angle) - vector.y * sin(angle);
            // Y = vector.x * sin(angle) + vector.y * cos(angle);
            vector = new Vector2(vector.X * cos - vector.Y * sin, vector.X * sin + vector.Y * cos);

            return vector;
        }

        /// <summary>
        /// One generator shared by both overloads.
        /// </summary>
        private static Random m_random = new Random();

        public static float GetRandomValueVariance(float value, float variance)
        {
            // Uniform in [value - variance, value + variance); value 10 with variance 2 gives 8 up
            // to just under 12.
            return value + (float)m_random.NextDouble() * variance * 2.0f - variance;
        }

        public static Color GetRandomValueVariance(Color value, Color variance)
        {
            // Each channel shifts by Next(2v) - v, an integer from -v to v-1; a zero-variance
            // channel stays unchanged.
            return new Color(
                value.R + m_random.Next(variance.R * 2) - variance.R,
                value.G + m_random.Next(variance.G * 2) - variance.G,
                value.B + m_random.Next(variance.B * 2) - variance.B,
                value.A + m_random.Next(variance.A * 2) - variance.A
            );
        }
    }
}
