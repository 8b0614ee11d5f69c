/*
 * Wraps a Ruby entities collection and edits it through Ruby calls. It lists members via
 * Entity.Create, attaches observers, replaces the contents with a triangle mesh, draws the twelve
 * edges of a box, places component instances and erases entities. Wrapper arguments are unwrapped
 * by casting to RubyInstance, so they must be wrappers from this layer.
 */
using System;
using System.Linq;
using Eltador.Ruby;
using GlmSharp;
using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.Sketchup.SketchupApi.RubyImpl.Geom;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup;

internal class Entities : RubyInstance, IEntities
{
  public Entities(RubyValue value) : base(value)
  {
  }

  public IEntity[] ToArray()
  {
    return ((RubyValue[])RubyApi.rb_funcallv(RubyApi.Do, Value, IdToArray, [])).Select(Entity.Create).ToArray();
  }

  private static readonly RubyId IdToArray = "to_a";

  public void AddObserver(IEntitiesObserver observer)
  {
    RubyValue rbObserver = EntitiesObserver.GetRubyValue(observer);
    RubyApi.rb_funcallv(RubyApi.Do, Value, "add_observer", [rbObserver]);
  }

  public void RemoveObserver(IEntitiesObserver observer)
  {
    RubyValue rbObserver = EntitiesObserver.GetRubyValue(observer);
    RubyApi.rb_funcallv(RubyApi.Do, Value, "remove_observer", [rbObserver]);
  }

  public void ClearAndAddFaces(dvec3[] points, int[] triangleIndices)
  {
    // Clearing first makes the mesh replace the existing contents instead of adding to them.
    RubyApi.rb_funcallv(RubyApi.Do, Value, "clear!", []);
    RubyApi.rb_funcallv(RubyApi.Do, Value, "add_faces_from_mesh", [PolygonMesh.ToRuby(points, triangleIndices)]);
  }

  public void AddBoundingBoxEdges(dvec3 min, dvec3 max)
  {
    RubyValue CreatePoint(bool useMaxX, bool useMaxY, bool useMaxZ)
    {
      double x = useMaxX ? max.x : min.x;
      double y = useMaxY ? max.y : min.y;
      double z = useMaxZ ? max.z : min.z;

      return Point3D.ToRuby(new dvec3(x, y, z));
    }

    // Bits 0, 1 and 2 of i choose max over min for x, y and z. From each corner, a line runs
    // toward max along every axis still at min, so each of the 12 edges is drawn once. For
    // example, i = 0 adds three lines, i = 3 adds only the z line, and i = 7 adds none.
    for (int i = 0; i < 8; ++i)
    {
      bool useMaxX = (i & 1) != 0;
      bool useMaxY = (i & 2) != 0;
      bool useMaxZ = (i & 4) != 0;

      RubyValue p1 = CreatePoint(useMaxX, useMaxY, useMaxZ);
      if (!useMaxX)
      {
        RubyValue p2 = CreatePoint(true, useMaxY, useMaxZ);
        RubyApi.rb_funcallv(RubyApi.Do, Value, "add_line", [p1, p2]);
      }

      if (!useMaxY)
      {
        RubyValue p2 = CreatePoint(useMaxX, true, useMaxZ);
        RubyApi.rb_funcallv(RubyApi.Do, Value, "add_line", [p1, p2]);
      }

      if (!useMaxZ)
      {
        RubyValue p2 = CreatePoint(useMaxX, useMaxY, true);
        RubyApi.rb_funcallv(RubyApi.Do, Value, "add_line", [p1, p2]);
      }
    }
  }

  public IComponentInstance AddInstance(IComponentDefinition definition, dmat4 transformation)
  {
    RubyValue rbDefinition = ((RubyInstance)definition).Value;
    RubyValue rbTransformation = Transformation.ToRuby(transformation);
    return new ComponentInstance(RubyApi.rb_funcallv(RubyApi.Do, Value, "add_instance", [rbDefinition, rbTransformation]));
  }

  public void EraseEntities(params IEntity[] entities)
  {
    // Each entity's Ruby value goes to erase_entities as a separate argument.
    RubyValue[] rbEntities = Array.ConvertAll<IEntity, RubyValue>(entities, entity => ((RubyInstance)entity).Value);
    RubyApi.rb_funcallv(RubyApi.Do, Value, "erase_entities", rbEntities);
  }

  public IEntitiesHost Parent
  {
    get
    {
        RubyValue model = RubyApi.rb_funcallv(RubyApi.Do, Value, "model", []);
        RubyValue parent = RubyApi.rb_funcallv(RubyApi.Do, Value, "parent", []);
        // A parent equal to the model means the collection is top level; any other parent is
        // wrapped as a component definition.
        if (parent == model)
          return new Model(model);
        return new ComponentDefinition(parent);
    }
  }
}
