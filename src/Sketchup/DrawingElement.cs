/*
 * Adds drawing-element queries on top of Entity: visibility, layer, material, bounding box and the
 * entities collection that holds the element. Each is a Ruby call on the wrapped value.
 */
using System;
using Eltador.Ruby;
using GlmSharp;
using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.Sketchup.SketchupApi.RubyImpl.Geom;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup;

internal class DrawingElement(RubyValue value) : Entity(value), IDrawingElement
{
  public bool IsVisible
  {
    get
    {
      return (bool)RubyApi.rb_funcallv(RubyApi.Do, Value, IdVisible, []);
    }
  }

  public bool IsTopLevel
  {
    get
    {
      // An element is top level when its parent is the model itself, compared as Ruby values.
      return RubyApi.rb_funcallv(RubyApi.Do, Value, IdParent, []) == RubyApi.rb_funcallv(RubyApi.Do, Value, IdModel, []);
    }
  }

  public ILayer Layer => new Layer(RubyApi.rb_funcallv(RubyApi.Do, Value, IdLayer, []));

  public IMaterial Material => RubyImpl.Sketchup.Material.CreateMaterial(RubyApi.rb_funcallv(RubyApi.Do, Value, IdMaterial, []));

  public Tuple<dvec3, dvec3> Bounds
  {
    get
    {
      RubyValue bounds = RubyApi.rb_funcallv(RubyApi.Do, Value, "bounds", []);
      // The min and max corners of the Ruby bounds object are converted separately into a (min,
      // max) tuple.
      dvec3 min = Point3D.ToDvec(RubyApi.rb_funcallv(RubyApi.Do, bounds, "min", []));
      dvec3 max = Point3D.ToDvec(RubyApi.rb_funcallv(RubyApi.Do, bounds, "max", []));
      return new Tuple<dvec3, dvec3>(min, max);
    }
  }

  public IEntities Host
  {
    get
    {
      RubyValue parent = RubyApi.rb_funcallv(RubyApi.Do, Value, IdParent, []);
      // Reads the entities of the parent, so for a top-level element this is the model's
      // collection.
      return new Entities(RubyApi.rb_funcallv(RubyApi.Do, parent, "entities", []));
    }
  }

  private static readonly RubyId IdVisible = "visible?";
  private static readonly RubyId IdLayer = "layer";
  private static readonly RubyId IdMaterial = "material";
  private static readonly RubyId IdParent = "parent";
  private static readonly RubyId IdModel = "model";
}
