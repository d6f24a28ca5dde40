// Replacement for OpenTK.Mathematics (OpenTK is not served here): only the members GraphicsManager calls.
// Matrix4 uses row vectors with the translation in the fourth row, so `a * b` applies a, then b.
using System;

namespace OpenTK.Mathematics
{
    public struct Vector2
    {
        public float X, Y;
        public Vector2(float x, float y) { X = x; Y = y; }
    }

    public struct Vector3
    {
        public float X, Y, Z;
        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
    }

    public struct Vector2i : IEquatable<Vector2i>
    {
        public int X, Y;
        public Vector2i(int value) { X = value; Y = value; }
        public Vector2i(int x, int y) { X = x; Y = y; }
        public static Vector2i operator +(Vector2i a, Vector2i b) => new(a.X + b.X, a.Y + b.Y);
        public static Vector2i operator -(Vector2i a, Vector2i b) => new(a.X - b.X, a.Y - b.Y);
        public static bool operator ==(Vector2i a, Vector2i b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Vector2i a, Vector2i b) => !(a == b);
        public bool Equals(Vector2i other) => this == other;
        public override bool Equals(object obj) => obj is Vector2i v && this == v;
        public override int GetHashCode() => HashCode.Combine(X, Y);
        public override string ToString() => $"({X}, {Y})";
    }

    public struct Vector4i
    {
        public int X, Y, Z, W;
        public Vector4i(int x, int y, int z, int w) { X = x; Y = y; Z = z; W = w; }
    }

    public struct Box2i
    {
        public Vector2i Min, Max;
        public Box2i(int minX, int minY, int maxX, int maxY) { Min = new(minX, minY); Max = new(maxX, maxY); }
    }

    public struct Color4
    {
        public float R, G, B, A;
        public Color4(float r, float g, float b, float a) { R = r; G = g; B = b; A = a; }
        public Color4(byte r, byte g, byte b, byte a) : this(r / 255f, g / 255f, b / 255f, a / 255f) { }
        public static Color4 Transparent => new(1f, 1f, 1f, 0f);
        public static Color4 Green => new((byte)0, (byte)128, (byte)0, (byte)255);
        public static Color4 DarkCyan => new((byte)0, (byte)139, (byte)139, (byte)255);
        public override string ToString() => $"({R}, {G}, {B}, {A})";
    }

    public struct Matrix4
    {
        // M[row * 4 + column]
        internal float[] M;

        public static Matrix4 Identity => FromRows(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);

        /// <summary>
        /// In this stub a Matrix4 with no array, such as default(Matrix4), acts as the identity in
        /// multiplication, while OpenTK's default Matrix4 is all zeros.
        /// </summary>
        internal float[] Values => M ?? Identity.M;

        private static Matrix4 FromRows(params float[] m) => new() { M = m };

        public static Matrix4 CreateOrthographicOffCenter(float left, float right, float bottom, float top, float depthNear, float depthFar)
        {
            var m = Identity;
            m.M[0] = 2 / (right - left);
            m.M[5] = 2 / (top - bottom);
            m.M[10] = -2 / (depthFar - depthNear);
            m.M[12] = -(right + left) / (right - left);
            m.M[13] = -(top + bottom) / (top - bottom);
            m.M[14] = -(depthFar + depthNear) / (depthFar - depthNear);
            return m;
        }

        public static Matrix4 CreateTranslation(Vector3 v) => FromRows(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, v.X, v.Y, v.Z, 1);

        public static Matrix4 CreateScale(Vector3 v) => FromRows(v.X, 0, 0, 0, 0, v.Y, 0, 0, 0, 0, v.Z, 0, 0, 0, 0, 1);

        public static Matrix4 CreateRotationZ(float angle)
        {
            float c = MathF.Cos(angle), s = MathF.Sin(angle);
            return FromRows(c, s, 0, 0, -s, c, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);
        }

        public static Matrix4 operator *(Matrix4 a, Matrix4 b)
        {
            float[] x = a.Values, y = b.Values, r = new float[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i * 4 + j] += x[i * 4 + k] * y[k * 4 + j];
            return new Matrix4 { M = r };
        }
    }
}
