/*
 * Wraps a host image entity and exposes only its transformation, converted to a dmat4 on every
 * read.
 */
using Eltador.Ruby;
using static Eltador.Ruby.RubyApi;
using Eltador.Sketchup.SketchupApi.RubyImpl.Geom;
using Eltador.Sketchup.SketchupApi.Sketchup;
using GlmSharp;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    internal class Image : DrawingElement, IImage
    {
        private static readonly RubyId IdTransformation = "transformation";

        public Image(RubyValue value) : base(value) {}

        public dmat4 Transformation => Geom.Transformation.ToMat(rb_funcallv(Do, Value, IdTransformation));
    }
}
