/*
 * Wraps a Ruby component instance. Its definition comes back as a new wrapper, and its
 * transformation as a double-precision 4x4 matrix converted both ways by Geom.Transformation.
 */
using Eltador.Ruby;
using GlmSharp;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup;

internal class ComponentInstance(RubyValue value) : DrawingElement(value), IComponentInstance
{
  public IComponentDefinition Definition => new ComponentDefinition(RubyApi.rb_funcallv(RubyApi.Do, Value, IdDefinition, []));

  public dmat4 Transformation
  {
    get => Geom.Transformation.ToMat(RubyApi.rb_funcallv(RubyApi.Do, Value, IdTransformation, []));
    // Setting assigns a fresh Ruby transformation built from the matrix.
    set => RubyApi.rb_funcallv(RubyApi.Do, Value, "transformation=", [Geom.Transformation.ToRuby(value)]);
  }

  private static readonly RubyId IdDefinition = "definition";
  private static readonly RubyId IdTransformation = "transformation";
}
