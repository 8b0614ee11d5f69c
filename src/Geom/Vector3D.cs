/*
 * Wraps a dvec3 as a new Ruby Geom::Vector3d by passing its three components to new.
 */
using Eltador.Ruby;
using GlmSharp;
using static Eltador.Ruby.RubyApi;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Geom;

internal static class Vector3D
{
    private static readonly RubyValue ThisClass = Do.rb_const_get(Do.rb_const_get(Object, "Geom"), "Vector3d");

    public static RubyValue ToRuby(dvec3 vector) => rb_funcallv(Do, ThisClass, "new",
        vector.x, vector.y, vector.z);
}
