/*
 * A mutable three-float vector with component-wise arithmetic and static helpers that copy GLSL's
 * abs, fract, mix and clamp; every operation returns a new vec3 and leaves its operands unchanged.
 */
using System;

namespace DraveBex.Studio3
{
    // home-made vec3 class, with the GLSL functions the shader effects use
    public class vec3
    {
        public float x;
        public float y;
        public float z;

        public vec3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static vec3 operator +(vec3 a, vec3 b)
            => new vec3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static vec3 operator -(vec3 a, vec3 b)
            => new vec3(a.x - b.x, a.y - b.y, a.z - b.z);

        /// <summary>
        /// Component-wise product, not a dot or cross product.
        /// </summary>
        public static vec3 operator *(vec3 a, vec3 b)
            => new vec3(a.x * b.x, a.y * b.y, a.z * b.z);

        public static vec3 operator *(vec3 a, float f)
            => new vec3(a.x * f, a.y * f, a.z * f);

        public static vec3 absVec3(vec3 v)
            => new vec3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z));

        /// <summary>
        /// fract keeps the part above the floor, so negatives wrap upward: -1.25 gives -1.25 - (-2)
        /// = 0.75.
        /// </summary>
        public static vec3 fractVec3(vec3 v)
            => new vec3(v.x - MathF.Floor(v.x), v.y - MathF.Floor(v.y), v.z - MathF.Floor(v.z));

        /// <summary>
        /// Linear blend: t=0 gives a, t=1 gives b, and t=0.25 between (0,0,0) and (4,8,0) gives
        /// (1,2,0).
        /// </summary>
        public static vec3 mixVec3(vec3 a, vec3 b, float t)
            => a * (1 - t) + b * t;

        public static vec3 clampVec3(vec3 v, float lo, float hi)
            => new vec3(Math.Clamp(v.x, lo, hi), Math.Clamp(v.y, lo, hi), Math.Clamp(v.z, lo, hi));
    }
}
