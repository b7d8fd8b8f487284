/*
 * A mutable value type of two doubles for points and vectors, copied on each assignment. Its
 * operators work componentwise, for example Norm of (3, 4) is 5. A scalar multiplies only from the
 * left, and dividing by zero gives infinities or NaN, as double division does.
 */
using System;

namespace Streamlines.Entities
{
    /// <summary>
    /// A 2D point or vector.
    /// </summary>
    public struct Vector2D
    {
        public double X;
        public double Y;

        public Vector2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double Norm()
        {
            return Math.Sqrt(X * X + Y * Y);
        }

        public static Vector2D operator +(Vector2D a, Vector2D b)
        {
            return new Vector2D(a.X + b.X, a.Y + b.Y);
        }

        public static Vector2D operator -(Vector2D a, Vector2D b)
        {
            return new Vector2D(a.X - b.X, a.Y - b.Y);
        }

        public static Vector2D operator *(double k, Vector2D a)
        {
            return new Vector2D(k * a.X, k * a.Y);
        }

        public static Vector2D operator /(Vector2D a, double k)
        {
            return new Vector2D(a.X / k, a.Y / k);
        }
    }
}
