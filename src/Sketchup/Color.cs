/*
 * Converts colors between the host's Ruby Sketchup::Color objects and four-byte GlmSharp vectors
 * in r, g, b, a order. Each channel is read with its own Ruby method call, and the other direction
 * calls Color.new. The Ruby class is resolved once, on first use of the type.
 */
using System;
using Eltador.Ruby;
using GlmSharp;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup;

internal static class Color
{
  static Color()
  {
    ThisClass = RubyApi.Do.rb_const_get(RubyApi.Do.rb_const_get(RubyApi.Object, "Sketchup"), "Color");
  }

  public static gvec4<byte> ToGlm(RubyValue value)
  {
    byte alpha = (byte)(int)RubyApi.rb_funcallv(RubyApi.Do, value, "alpha", []);
    byte red = (byte)(int)RubyApi.rb_funcallv(RubyApi.Do, value, "red", []);
    byte green = (byte)(int)RubyApi.rb_funcallv(RubyApi.Do, value, "green", []);
    byte blue = (byte)(int)RubyApi.rb_funcallv(RubyApi.Do, value, "blue", []);

    // Channels are fetched alpha first but packed as red, green, blue, alpha.
    return new(red, green, blue, alpha);
  }

  public static RubyValue ToRuby(gvec4<byte> color)
  {
    return RubyApi.rb_funcallv(RubyApi.Do, ThisClass, "new", [(RubyValue)(int)color.r, (RubyValue)(int)color.g, (RubyValue)(int)color.b, (RubyValue)(int)color.a]);
  }

  private static readonly RubyValue ThisClass;
}
