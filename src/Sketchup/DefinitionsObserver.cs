/*
 * Bridges host definition-change notifications to a C# IDefinitionsObserver. The static
 * constructor registers a Ruby subclass whose instances come from an Allocator. Each callback uses
 * that Allocator to recover the C# observer from self and forwards the event to it. GetRubyValue
 * supplies the Ruby object to hand to the host. Because ThisClass is set in the static
 * constructor, the Eltador module and Sketchup::DefinitionsObserver must exist before first use.
 */
using System;
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup;

internal static class DefinitionsObserver
{
  /// <summary>
  /// Registers Eltador::DefinitionsObserver, derived from the host's DefinitionsObserver, and
  /// binds the two callbacks under the camel-case names the host calls.
  /// </summary>
  static DefinitionsObserver()
  {
    RubyValue eltador = RubyApi.Do.rb_const_get(RubyApi.Object, "Eltador");
    RubyValue sketchup = RubyApi.Do.rb_const_get(RubyApi.Object, "Sketchup");
    RubyValue baseClass = RubyApi.Do.rb_const_get(sketchup, "DefinitionsObserver");

    ThisClass = RubyApi.Do.rb_define_class_under(eltador, "DefinitionsObserver", baseClass);
    RubyApi.rb_define_alloc_func_safe(RubyApi.Do, ThisClass, Allocator<IDefinitionsObserver>.Allocate);
    RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onComponentAdded", OnComponentAdded);
    RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onComponentRemoved", OnComponentRemoved);
  }

  public static RubyValue GetRubyValue(IDefinitionsObserver observer)
  {
    return Allocator<IDefinitionsObserver>.Get(observer, ThisClass);
  }

  private static RubyValue OnComponentAdded(RubyValue self, RubyValue definitions, RubyValue definition)
  {
    IDefinitionsObserver observer = Allocator<IDefinitionsObserver>.Get(self);
    var componentDefinition = new ComponentDefinition(definition);
    // A definition already deleted when the callback runs is dropped without notifying the
    // observer.
    if (componentDefinition.IsDeleted)
      return RubyValue.Nil;
    observer.OnComponentAdded(componentDefinition);
    return RubyValue.Nil;
  }

  private static RubyValue OnComponentRemoved(RubyValue self, RubyValue definitions, RubyValue definition)
  {
    IDefinitionsObserver observer = Allocator<IDefinitionsObserver>.Get(self);
    // The removed definition is not passed on; the observer only learns that a removal happened.
    observer.OnComponentRemoved();
    return RubyValue.Nil;
  }

  private static readonly RubyValue ThisClass;
}
