/*
 * Defines a Ruby class Eltador::EntityObserver, derived from the host's Sketchup::EntityObserver,
 * whose instances stand for .NET IEntityObserver objects. The static constructor registers the
 * class, its allocator and two callbacks. When the host calls onChangeEntity or onEraseEntity, the
 * callback finds the .NET observer behind self and passes it the entity wrapped through
 * Entity.Create. The Eltador and Sketchup constants must already exist in Ruby when this class is
 * first used.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;
using static Eltador.Ruby.RubyApi;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    internal static class EntityObserver
    {
        private static readonly RubyValue ThisClass;

        static EntityObserver()
        {
            var eltador = Do.rb_const_get(Object, "Eltador");
            var sketchupModule = Do.rb_const_get(Object, "Sketchup");
            var entityObserver = Do.rb_const_get(sketchupModule, "EntityObserver");
            // Eltador::EntityObserver derives from the host's observer class so the host will
            // accept it in add_observer.
            ThisClass = Do.rb_define_class_under(eltador, "EntityObserver", entityObserver);
            rb_define_alloc_func_safe(Do, ThisClass, Allocator<IEntityObserver>.Allocate);
            rb_define_method(Do, ThisClass, "onChangeEntity", OnChangeEntity);
            rb_define_method(Do, ThisClass, "onEraseEntity", OnEraseEntity);
        }

        /// <summary>
        /// Entity.AddObserver and RemoveObserver use this to get the Ruby object for a .NET
        /// observer.
        /// </summary>
        public static RubyValue GetRubyValue(IEntityObserver observer)
        {
            return Allocator<IEntityObserver>.Get(observer, ThisClass);
        }

        private static RubyValue OnChangeEntity(RubyValue self, RubyValue entity)
        {
            var observer = Allocator<IEntityObserver>.Get(self);
            observer.OnChangeEntity(Entity.Create(entity));
            return RubyValue.Nil;
        }

        private static RubyValue OnEraseEntity(RubyValue self, RubyValue entity)
        {
            var observer = Allocator<IEntityObserver>.Get(self);
            observer.OnEraseEntity(Entity.Create(entity));
            return RubyValue.Nil;
        }
    }
}
