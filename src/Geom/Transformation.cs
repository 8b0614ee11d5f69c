/*
 * Converts between GlmSharp dmat4 and Ruby Geom::Transformation through a flat array of 16
 * numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Ruby;
using GlmSharp;
using static Eltador.Ruby.RubyApi;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Geom;

internal static class Transformation
{
    private static readonly RubyId IdToArray = "to_a";
    private static readonly RubyValue ThisClass = Do.rb_const_get(Do.rb_const_get(RubyApi.Object, "Geom"), "Transformation");

    public static RubyValue ToRuby(dmat4 transformation)
    {
        // The matrix's 16 values are passed to Transformation.new in the order the dmat4
        // enumerates them.
        var array = Do.rb_ary_new_from_values(16,
            transformation.Select(x => (RubyValue)x).ToArray());
        return rb_funcallv(Do, ThisClass, "new", array);
    }

    public static dmat4 ToMat(RubyValue value)
    {
        var values = (RubyValue[])rb_funcallv(Do, value, IdToArray);
        // Every value is divided by element 15, so a last element of 2 turns a stored 10 into 5,
        // and the last entry is then set to exactly 1.
        var scale = (double)values[15];
        var numbers = Array.ConvertAll(values, x => (double)x / scale);

        return new dmat4(
            numbers[0], numbers[1], numbers[2], numbers[3],
            numbers[4], numbers[5], numbers[6], numbers[7],
            numbers[8], numbers[9], numbers[10], numbers[11],
            numbers[12], numbers[13], numbers[14], 1
        );
    }
}
