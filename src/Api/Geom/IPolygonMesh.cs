using System;
using GlmSharp;

namespace Eltador.Sketchup.SketchupApi.Geom
{
	public interface IPolygonMesh
	{
		vec3[] GetPoints();
		/// <summary>Three 0-based point indices a triangle.</summary>
		int[] GetPolygons();
		vec3[] GetNormals();
		vec2[] GetUvs(bool front);
	}

	/// <summary>
	/// What a face's mesh holds besides its points, as the host's flags.
	/// </summary>
	[Flags]
	public enum PolygonMeshFlags
	{
		Points = 0,
		UvqFront = 1,
		UvqBack = 2,
		Normals = 4
	}
}
