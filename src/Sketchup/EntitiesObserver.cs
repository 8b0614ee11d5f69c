/*
 * Bridges host entity-collection notifications to a C# IEntitiesObserver. The static constructor
 * defines Eltador::EntitiesObserver under the host's EntitiesObserver, with instances allocated
 * through Allocator so each callback can recover the C# observer from self. Every callback wraps
 * the collection in a new Entities and returns nil. GetRubyValue gives the Ruby object that
 * Entities passes to add_observer and remove_observer.
 */
using System;
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup;

internal static class EntitiesObserver
{
  /// <summary>
  /// Sets up Eltador::EntitiesObserver on the host's EntitiesObserver and binds the four
  /// entity-change callbacks.
  /// </summary>
  static EntitiesObserver()
  {
    RubyValue eltador = RubyApi.Do.rb_const_get(RubyApi.Object, "Eltador");
    RubyValue sketchup = RubyApi.Do.rb_const_get(RubyApi.Object, "Sketchup");
    RubyValue baseClass = RubyApi.Do.rb_const_get(sketchup, "EntitiesObserver");

    ThisClass = RubyApi.Do.rb_define_class_under(eltador, "EntitiesObserver", baseClass);
    RubyApi.rb_define_alloc_func_safe(RubyApi.Do, ThisClass, Allocator<IEntitiesObserver>.Allocate);

    RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onElementAdded", OnElementAdded);
    RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onElementModified", OnElementModified);
    RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onElementRemoved", OnElementRemoved);
    RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onEraseEntities", OnEraseEntities);
  }

  public static RubyValue GetRubyValue(IEntitiesObserver observer)
  {
    return Allocator<IEntitiesObserver>.Get(observer, ThisClass);
  }

  private static RubyValue OnElementAdded(RubyValue self, RubyValue entities, RubyValue entity)
  {
    IEntitiesObserver observer = Allocator<IEntitiesObserver>.Get(self);
    // Added and modified entities are wrapped through Entity.Create before reaching the observer.
    observer.OnElementAdded(new Entities(entities), Entity.Create(entity));
    return RubyValue.Nil;
  }

  private static RubyValue OnElementModified(RubyValue self, RubyValue entities, RubyValue entity)
  {
    IEntitiesObserver observer = Allocator<IEntitiesObserver>.Get(self);
    observer.OnElementModified(new Entities(entities), Entity.Create(entity));
    return RubyValue.Nil;
  }

  private static RubyValue OnElementRemoved(RubyValue self, RubyValue entities, RubyValue entityId)
  {
    IEntitiesObserver observer = Allocator<IEntitiesObserver>.Get(self);
    // Removal reports an id rather than an entity, so the third argument is read as an integer and
    // wrapped in EntityId.
    observer.OnElementRemoved(new Entities(entities), new EntityId((int)entityId));
    return RubyValue.Nil;
  }

  private static RubyValue OnEraseEntities(RubyValue self, RubyValue entities)
  {
    IEntitiesObserver observer = Allocator<IEntitiesObserver>.Get(self);
    // This callback carries only the collection, with no entity.
    observer.OnEraseEntities(new Entities(entities));
    return RubyValue.Nil;
  }

  private static readonly RubyValue ThisClass;
}
