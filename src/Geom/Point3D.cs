/*
 * Converts between GlmSharp dvec3 values and Ruby Geom::Point3d objects, resolving the Point3d
 * class once in the static constructor.
 */
using Eltador.Ruby;
using GlmSharp;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Geom
{
    internal static class Point3D
    {
        private static readonly RubyId IdToArray = "to_a";
        private static readonly RubyValue ThisClass;

        static Point3D()
        {
            ThisClass = RubyApi.Do.rb_const_get(RubyApi.Do.rb_const_get(RubyApi.Object, "Geom"), "Point3d");
        }

        public static RubyValue ToRuby(dvec3 point)
        {
            return RubyApi.rb_funcallv(RubyApi.Do, ThisClass, "new", point.x, point.y, point.z);
        }

        public static dvec3 ToDvec(RubyValue value)
        {
            // to_a must yield an array of at least three numeric elements, and the first three
            // become x, y and z.
            var xyz = (RubyValue[]) RubyApi.rb_funcallv(RubyApi.Do, value, IdToArray);
            return new dvec3((double) xyz[0], (double) xyz[1], (double) xyz[2]);
        }
    }
}
