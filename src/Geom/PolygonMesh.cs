/*
 * Reads a Ruby Geom::PolygonMesh into GlmSharp arrays, and builds such a mesh from vertices and
 * triangle indices. The static constructor first evaluates Ruby helpers that flatten a mesh's
 * points, polygons, normals or UVs into one flat array. Each getter then makes a single Ruby call
 * and regroups the values in C#. ToRuby goes the other way: it adds every point first, then the
 * triangles that refer to the indices those points were given.
 */
using System;
using System.Collections.Generic;
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Geom;
using Eltador.Sketchup.SketchupApi.RubyImpl.Geom;
using GlmSharp;
using static Eltador.Ruby.RubyApi;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Geom;

// Geom::PolygonMesh
internal class PolygonMesh(RubyValue value) : RubyInstance(value), IPolygonMesh
{
    private static readonly RubyId IdPoints = "point_values";
    private static readonly RubyId IdPolygons = "polygon_values";
    private static readonly RubyId IdNormals = "normal_values";
    private static readonly RubyId IdUvs = "uv_values";
    private static readonly RubyId IdAddPoint = "add_point";
    private static readonly RubyId IdAddPolygon = "add_polygon";

    private static readonly RubyValue PolygonMeshClass;
    private static readonly RubyValue ThisClass;

    /// <summary>
    /// The helpers must be evaluated before PolygonMeshClass is looked up, because the
    /// Eltador::PolygonMesh constant only exists after the eval.
    /// </summary>
    static PolygonMesh()
    {
        ThisClass = Do.rb_const_get(Do.rb_const_get(RubyApi.Object, "Geom"), "PolygonMesh");
        Do.rb_eval_string(@"
module Eltador
	class PolygonMesh
		def self.point_values(mesh)
			mesh.points.flat_map { |p| p.to_a }
		end
		def self.polygon_values(mesh)
			mesh.polygons.flat_map { |p| p }
		end
		def self.normal_values(mesh)
		    (0...mesh.count_points).flat_map { |i| mesh.normal_at(i + 1).to_a }
		end
		def self.uv_values(mesh, front)
			mesh.uvs(front).flat_map { |p| p.to_a }
		end
	end
end
");
        var eltador = Do.rb_define_module("Eltador");
        PolygonMeshClass = Do.rb_const_get(eltador, "PolygonMesh");
    }

    public vec3[] GetPoints()
    {
        var pointValues = (RubyValue[])rb_funcallv(Do, PolygonMeshClass, IdPoints, Value);
        // Values come as x,y,z triples, so 9 values give 3 points; the doubles are narrowed to
        // float vec3.
        var count = pointValues.Length / 3;
        var points = new vec3[count];
        for (var i = 0; i < count; i++)
        {
            points[i] = (vec3)new dvec3(
                (double)pointValues[3 * i],
                (double)pointValues[3 * i + 1],
                (double)pointValues[3 * i + 2]
            );
        }

        return points;
    }

    public int[] GetPolygons()
    {
        var polygonValues = (RubyValue[])rb_funcallv(Do, PolygonMeshClass, IdPolygons, Value);
        // Ruby indices are 1-based and may be negative, so the sign is dropped and one is
        // subtracted: -3 and 3 both become 2. The flat result does not record how many indices
        // each polygon has.
        return Array.ConvertAll(polygonValues, index => Math.Abs((int)index) - 1);
    }

    public vec3[] GetNormals()
    {
        // The helper asks normal_at for 1..count_points, so normal i matches point i from
        // GetPoints.
        var normalValues = (RubyValue[])rb_funcallv(Do, PolygonMeshClass, IdNormals, Value);
        var count = normalValues.Length / 3;
        var normals = new vec3[count];
        for (var i = 0; i < count; i++)
        {
            normals[i] = (vec3)new dvec3(
                (double)normalValues[3 * i],
                (double)normalValues[3 * i + 1],
                (double)normalValues[3 * i + 2]
            );
        }

        return normals;
    }

    public vec2[] GetUvs(bool front)
    {
        var uvValues = (RubyValue[])rb_funcallv(Do, PolygonMeshClass, IdUvs, Value, front);
        var count = uvValues.Length / 3;
        var uvs = new vec2[count];
        for (var i = 0; i < count; i++)
        {
            // UVs come as homogeneous triples; dividing by the third value gives 2D coordinates,
            // e.g. (2,4,2) becomes (1,2).
            var z = (double)uvValues[3 * i + 2];
            uvs[i] = (vec2)new dvec2(
                (double)uvValues[3 * i] / z,
                (double)uvValues[3 * i + 1] / z
            );
        }

        return uvs;
    }

    public static RubyValue ToRuby(dvec3[] vertices, int[] triangleIndices)
    {
        if (triangleIndices.Length % 3 != 0)
        {
            throw new ArgumentException("must contain 3n indices", nameof(triangleIndices));
        }

        // The point and polygon counts are passed to new as sizes for the mesh.
        var mesh = rb_funcallv(Do, ThisClass, "new", vertices.Length, triangleIndices.Length / 3);
        // Maps each 0-based C# vertex position to the index value that add_point returned for it,
        // so triangles refer to the mesh's own indices.
        var indices = new Dictionary<int, RubyValue>();
        for (var i = 0; i < vertices.Length; i++)
        {
            var vertex = vertices[i];
            var index = rb_funcallv(Do, mesh, IdAddPoint, Point3D.ToRuby(vertex));
            indices.Add(i, index);
        }

        for (var i = 0; i < triangleIndices.Length; i += 3)
        {
            // A triangle index with no matching vertex makes the Dictionary indexer throw
            // KeyNotFoundException.
            var p1 = indices[triangleIndices[i]];
            var p2 = indices[triangleIndices[i + 1]];
            var p3 = indices[triangleIndices[i + 2]];
            rb_funcallv(Do, mesh, IdAddPolygon, p1, p2, p3);
        }

        return mesh;
    }
}
