// Stand-in for the GlmSharp vector library, which the package registry here does not serve:
// only the types and members this project uses.
using System.Collections;
using System.Collections.Generic;

namespace GlmSharp
{
    public record struct dvec2(double x, double y)
    {
        public dvec2 xy => this;

        public override string ToString() => $"({x}, {y})";
    }

    public record struct dvec3(double x, double y, double z)
    {
        public dvec3(dvec2 v) : this(v.x, v.y, 0) { }

        public dvec2 xy => new(x, y);

        public override string ToString() => $"({x}, {y}, {z})";
    }

    public record struct dvec4(double x, double y, double z, double w);

    public record struct vec2(float x, float y)
    {
        public static explicit operator vec2(dvec2 v) => new((float)v.x, (float)v.y);
    }

    public record struct vec3(float x, float y, float z)
    {
        public static explicit operator vec3(dvec3 v) => new((float)v.x, (float)v.y, (float)v.z);
    }

    public record struct gvec4<T>(T x, T y, T z, T w)
    {
        public T r => x;
        public T g => y;
        public T b => z;
        public T a => w;
    }

    /// <summary>
    /// A 4x4 matrix of sixteen values, enumerated in the order the constructor takes them.
    /// </summary>
    public readonly struct dmat4 : IEnumerable<double>
    {
        private readonly double[] _values;

        public dmat4(double m00, double m01, double m02, double m03, double m10, double m11, double m12, double m13,
            double m20, double m21, double m22, double m23, double m30, double m31, double m32, double m33)
        {
            _values = [m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33];
        }

        public IEnumerator<double> GetEnumerator() => ((IEnumerable<double>)(_values ?? new double[16])).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
