/*
 * Registers a Ruby class Eltador::AppObserver, derived from Sketchup::AppObserver, whose instances
 * each carry a managed IAppObserver and pass SketchUp's application callbacks on to it. The static
 * constructor runs once and defines the class, its allocator and the callback methods.
 * GetRubyValue then gets the Ruby object for a given observer through Allocator. Each callback
 * fetches the managed observer from self, wraps the model argument and returns nil to Ruby.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
	internal static class AppObserver
	{
		private static readonly RubyValue ThisClass;

		static AppObserver()
		{
			// The Eltador module and the Sketchup::AppObserver class must already be defined in
			// Ruby, because rb_const_get only looks them up.
			var eltadorModule = RubyApi.Do.rb_const_get(RubyApi.Object, "Eltador");
			var sketchupModule = RubyApi.Do.rb_const_get(RubyApi.Object, "Sketchup");
			var observerClass = RubyApi.Do.rb_const_get(sketchupModule, "AppObserver");

			ThisClass = RubyApi.Do.rb_define_class_under(eltadorModule, "AppObserver", observerClass);
			// The allocator ties each Ruby instance to a managed IAppObserver, and every callback
			// below fetches that observer back from self.
			RubyApi.rb_define_alloc_func_safe(RubyApi.Do, ThisClass, Allocator<IAppObserver>.Allocate);

			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "expectsStartupModelNotifications", ExpectsStartupModelNotifications);
			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onActivateModel", OnActivateModel);
			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onNewModel", OnNewModel);
			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onOpenModel", OnOpenModel);
			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onQuit", OnQuit);
		}

		public static RubyValue GetRubyValue(IAppObserver observer)
		{
			return Allocator<IAppObserver>.Get(observer, ThisClass);
		}

		private static RubyValue OnActivateModel(RubyValue self, RubyValue model)
		{
			var observer = Allocator<IAppObserver>.Get(self);
			// Unlike onNewModel and onOpenModel, this callback does not turn a nil model into
			// null; it wraps the value as it is.
			observer.OnActivateModel(new Model(model));
			return RubyValue.Nil;
		}

		private static RubyValue OnNewModel(RubyValue self, RubyValue model)
		{
			var observer = Allocator<IAppObserver>.Get(self);
			// A nil model from Ruby reaches the observer as null, not as a Model that wraps nil.
			observer.OnNewModel(model == RubyValue.Nil ? null : new Model(model));
			return RubyValue.Nil;
		}

        private static RubyValue OnOpenModel(RubyValue self, RubyValue model)
        {
            var observer = Allocator<IAppObserver>.Get(self);
            observer.OnOpenModel(model == RubyValue.Nil ? null : new Model(model));
            return RubyValue.Nil;
        }

        private static RubyValue OnQuit(RubyValue self)
		{
			var observer = Allocator<IAppObserver>.Get(self);
			observer.OnQuit();
			return RubyValue.Nil;
		}

		private static RubyValue ExpectsStartupModelNotifications(RubyValue self)
		{
			// Always answers true, so SketchUp also sends model notifications for the model that
			// is loaded at startup.
			return RubyValue.True;
		}
	}
}
