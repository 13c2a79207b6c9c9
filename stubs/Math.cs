// Stand-in for the XNA Framework's math types: they compute for real, handing the work on to System.Numerics.
// Only the members that the game calls. Not the XNA Framework; see README.
using System;
using System.Runtime.CompilerServices;

namespace Microsoft.Xna.Framework
{
    public struct Vector2
    {
        public float X, Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b)
        {
            return new Vector2(a.X + b.X, a.Y + b.Y);
        }
    }

    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 Zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 One { get { return new Vector3(1, 1, 1); } }
        public static Vector3 Up { get { return new Vector3(0, 1, 0); } }
        public static Vector3 Forward { get { return new Vector3(0, 0, -1); } }

        internal System.Numerics.Vector3 N { get { return new System.Numerics.Vector3(X, Y, Z); } }

        internal static Vector3 From(System.Numerics.Vector3 v)
        {
            return new Vector3(v.X, v.Y, v.Z);
        }

        public float Length()
        {
            return N.Length();
        }

        public void Normalize()
        {
            this = From(System.Numerics.Vector3.Normalize(N));
        }

        public static float Dot(Vector3 a, Vector3 b)
        {
            return System.Numerics.Vector3.Dot(a.N, b.N);
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            return System.Numerics.Vector3.Distance(a.N, b.N);
        }

        public static Vector3 Transform(Vector3 v, Quaternion rotation)
        {
            return From(System.Numerics.Vector3.Transform(v.N, rotation.N));
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return From(a.N + b.N); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return From(a.N - b.N); }
        public static Vector3 operator -(Vector3 v) { return From(-v.N); }
        public static Vector3 operator *(Vector3 v, float scale) { return From(v.N * scale); }
    }

    public struct Quaternion
    {
        public float X, Y, Z, W;

        internal System.Numerics.Quaternion N { get { return new System.Numerics.Quaternion(X, Y, Z, W); } }

        static Quaternion From(System.Numerics.Quaternion q)
        {
            return new Quaternion { X = q.X, Y = q.Y, Z = q.Z, W = q.W };
        }

        public static Quaternion Identity { get { return From(System.Numerics.Quaternion.Identity); } }

        public static Quaternion CreateFromAxisAngle(Vector3 axis, float angle)
        {
            return From(System.Numerics.Quaternion.CreateFromAxisAngle(axis.N, angle));
        }
    }

    /// <summary>Row-vector matrix laid out as XNA's and System.Numerics' Matrix4x4 (public fields, so content XML can hold it).</summary>
    public struct Matrix
    {
        public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

        static System.Numerics.Matrix4x4 N(Matrix m) { return Unsafe.As<Matrix, System.Numerics.Matrix4x4>(ref m); }
        static Matrix From(System.Numerics.Matrix4x4 m) { return Unsafe.As<System.Numerics.Matrix4x4, Matrix>(ref m); }

        public static Matrix Identity { get { return From(System.Numerics.Matrix4x4.Identity); } }

        public Vector3 Translation { get { return new Vector3(M41, M42, M43); } }
        public Vector3 Forward { get { return new Vector3(-M31, -M32, -M33); } }
        public Vector3 Up { get { return new Vector3(M21, M22, M23); } }

        public static Matrix CreateRotationX(float radians)
        {
            return From(System.Numerics.Matrix4x4.CreateRotationX(radians));
        }

        public static Matrix CreateTranslation(Vector3 position)
        {
            return From(System.Numerics.Matrix4x4.CreateTranslation(position.N));
        }

        public static Matrix CreateScale(Vector3 scale)
        {
            return From(System.Numerics.Matrix4x4.CreateScale(scale.N));
        }

        public static Matrix CreateFromQuaternion(Quaternion rotation)
        {
            return From(System.Numerics.Matrix4x4.CreateFromQuaternion(rotation.N));
        }

        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float near, float far)
        {
            return From(System.Numerics.Matrix4x4.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, near, far));
        }

        public static Matrix CreateLookAt(Vector3 camera, Vector3 target, Vector3 up)
        {
            return From(System.Numerics.Matrix4x4.CreateLookAt(camera.N, target.N, up.N));
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            return From(N(a) * N(b));
        }
    }

    public static class MathHelper
    {
        public static float ToDegrees(float radians) { return radians * 180f / MathF.PI; }
        public static float ToRadians(float degrees) { return degrees * MathF.PI / 180f; }
    }

    public struct Rectangle
    {
        public int X, Y, Width, Height;

        public Rectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public int Top { get { return Y; } }
    }
}
