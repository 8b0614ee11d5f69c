/*
 * Wraps a host group entity and exposes its definition, its entities and its transformation as a
 * dmat4. Each property read makes a fresh Ruby call and builds a new wrapper, so repeated reads do
 * not share objects.
 */
using Eltador.Ruby;
using static Eltador.Ruby.RubyApi;
using Eltador.Sketchup.SketchupApi.RubyImpl.Geom;
using Eltador.Sketchup.SketchupApi.Sketchup;
using GlmSharp;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    internal class Group : DrawingElement, IGroup
    {
        private static readonly RubyId IdDefinition = "definition";
        private static readonly RubyId IdEntities = "entities";
        private static readonly RubyId IdTransformation = "transformation";

        public Group(RubyValue value) : base(value) {}

        public IComponentDefinition Definition => new ComponentDefinition(rb_funcallv(Do, Value, IdDefinition));

        public IEntities Entities => new Entities(rb_funcallv(Do, Value, IdEntities));

        public dmat4 Transformation => Geom.Transformation.ToMat(rb_funcallv(Do, Value, IdTransformation));
    }
}
