using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup;

internal static class CommonObserver
{
  /// <summary>
  /// Defines Eltador::AppObserver as a subclass of the host's AppObserver, so it needs both the
  /// Eltador module and Sketchup::AppObserver to exist when this type is first used.
  /// </summary>
  static CommonObserver()
  {
    RubyValue eltador = RubyApi.Do.rb_const_get(RubyApi.Object, "Eltador");
    RubyValue sketchup = RubyApi.Do.rb_const_get(RubyApi.Object, "Sketchup");
    RubyValue baseClass = RubyApi.Do.rb_const_get(sketchup, "AppObserver");

    ThisClass = RubyApi.Do.rb_define_class_under(eltador, "AppObserver", baseClass);
    RubyApi.rb_define_alloc_func_safe(RubyApi.Do, ThisClass, Allocator<ICommonObserver>.Allocate);

    RubyApi.rb_define_method(RubyApi.Do, ThisClass, "on_render_instances_updated", OnRenderInstancesUpdated);
  }

  /// <summary>
  /// Takes its arguments as a count plus an array, so parameters[0], [1] and [2] must be present;
  /// they are read as an entity id, a string and a component definition.
  /// </summary>
  private static RubyValue OnRenderInstancesUpdated(int numberOfParameters, RubyValue[] parameters, RubyValue self)
  {
    Allocator<ICommonObserver>.Get(self).OnRenderInstancesUpdated(new EntityId((int)parameters[0]), (string)parameters[1], new ComponentDefinition(parameters[2]));
    return RubyValue.Nil;
  }

  /// <summary>
  /// Returns the Ruby object bound to this observer, created as an instance of ThisClass through
  /// the allocator.
  /// </summary>
  public static RubyValue GetRubyValue(ICommonObserver observer)
  {
    return Allocator<ICommonObserver>.Get(observer, ThisClass);
  }

  private static readonly RubyValue ThisClass;
}
