/*
 * Wraps a host face entity and adds mesh export, the back material, the normal and a neighbour
 * search. AdjacentFaces reads the face's edges from Ruby, collects the faces on each edge into a
 * set, and then drops this face.
 */
using System.Collections.Generic;
using System.Linq;
using Eltador.Ruby;
using static Eltador.Ruby.RubyApi;
using Eltador.Sketchup.SketchupApi.Geom;
using Eltador.Sketchup.SketchupApi.RubyImpl.Geom;
using Eltador.Sketchup.SketchupApi.Sketchup;
using GlmSharp;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    internal class Face : DrawingElement, IFace
    {
        private static readonly RubyId IdMesh = "mesh";
        private static readonly RubyId IdBackMaterial = "back_material";

        public Face(RubyValue value) : base(value)
        {
            // Read once at construction. Each new Face, including each one built in AdjacentFaces,
            // costs one back_material call, and later changes to the material are not seen.
            BackMaterial = RubyImpl.Sketchup.Material.CreateMaterial(rb_funcallv(Do, Value, IdBackMaterial));
        }

        public IPolygonMesh Mesh(PolygonMeshFlags flags)
        {
            var meshValue = rb_funcallv(Do, Value, IdMesh, (int) flags);
            return new PolygonMesh(meshValue);
        }

        public IMaterial BackMaterial { get; }

        public IFace[] AdjacentFaces()
        {
            var faces = new HashSet<IFace>();

            var edges = rb_funcallv(Do, Value, "edges");
            foreach (var edge in (RubyValue[]) edges)
            {
                var edgeFaces = rb_funcallv(Do, edge, "faces");
                foreach (var face in (RubyValue[]) edgeFaces)
                    faces.Add(new Face(face));
            }

            // Every edge also lists this face, so removing it depends on equality treating
            // wrappers of the same Ruby face as equal.
            faces.Remove(this);

            return faces.ToArray();
        }

        public dvec3 Normal => Point3D.ToDvec(rb_funcallv(Do, Value, "normal"));
    }
}
