/*
 * Wraps a Ruby edge and lists its bordering faces, one new Face wrapper per Ruby face returned.
 */
using System.Linq;
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup;

internal class Edge(RubyValue value) : DrawingElement(value), IEdge
{
  public IFace[] AdjacentFaces()
  {
    return ((RubyValue[])RubyApi.rb_funcallv(RubyApi.Do, Value, "faces", [])).Select(x => new Face(x) as IFace).ToArray();
  }
}
