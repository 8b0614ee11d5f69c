/*
 * Wraps a Ruby component definition. Each member forwards to the Ruby object by method name and
 * wraps any returned Ruby values in the matching C# wrapper types. Most method names are held in
 * static RubyId fields; the name setter, instances and save_as pass plain strings.
 */
using System;
using System.Linq;
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup;

internal class ComponentDefinition(RubyValue value) : DrawingElement(value), IComponentDefinition
{
  public string Name
  {
    get
    {
      return (string)RubyApi.rb_funcallv(RubyApi.Do, Value, IdName, []);
    }
    set => RubyApi.rb_funcallv(RubyApi.Do, Value, "name=", [value]);
  }

  public string Path
  {
    get
    {
      RubyValue path = RubyApi.rb_funcallv(RubyApi.Do, Value, IdPath, []);
      // Ruby's path returns false rather than a string when there is none, and that maps to null
      // here.
      if (path == RubyValue.False)
        return null;

      return (string)path;
    }
  }

  public IEntities Entities => new Entities(RubyApi.rb_funcallv(RubyApi.Do, Value, IdEntities, []));
  public IBehavior Behavior => new Behavior(RubyApi.rb_funcallv(RubyApi.Do, Value, IdBehavior, []));

  public IComponentInstance[] GetInstances()
  {
    // Each Ruby instance becomes a new wrapper, so repeated calls give distinct C# objects.
    return ((RubyValue[])RubyApi.rb_funcallv(RubyApi.Do, Value, "instances", [])).Select(x => new ComponentInstance(x) as IComponentInstance).ToArray();
  }

  public void SaveAs(string filePath)
  {
    // A false result from save_as is turned into an exception.
    if ((bool)RubyApi.rb_funcallv(RubyApi.Do, Value, "save_as", [filePath]) == false)
      throw new Exception("Could not save component");
  }

  private static readonly RubyId IdName = "name";
  private static readonly RubyId IdEntities = "entities";
  private static readonly RubyId IdBehavior = "behavior";
  private static readonly RubyId IdPath = "path";
}
