/*
 * Bridges SketchUp selection-observer callbacks from Ruby to .NET ISelectionObserver
 * implementations. The static constructor defines a Ruby subclass of Sketchup::SelectionObserver
 * under the Eltador module, gives it an allocator tied to ISelectionObserver, and binds each
 * callback name to a static handler. Each handler finds the .NET observer behind the Ruby self,
 * wraps the Ruby arguments in Selection and Entity, forwards the call and returns nil.
 * GetRubyValue asks Allocator for the Ruby object of this class that matches a given .NET
 * observer.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
	/// <see cref="ISelectionObserver"/>
	internal static class SelectionObserver
	{
		/// <summary>
		/// Ruby class created in the static constructor; GetRubyValue passes it to Allocator so the
		/// Ruby object it gets is of this class.
		/// </summary>
		private static readonly RubyValue ThisClass;

		/// <summary>
		/// The Eltador module must already be defined before this runs; the Sketchup static
		/// constructor defines it, so touching Sketchup first keeps rb_const_get from raising.
		/// </summary>
		static SelectionObserver()
		{
			RubyValue eltador = RubyApi.Do.rb_const_get(RubyApi.Object, "Eltador");
			RubyValue sketchupModule = RubyApi.Do.rb_const_get(RubyApi.Object, "Sketchup");
			RubyValue sketchupSelectionObserverParent = RubyApi.Do.rb_const_get(sketchupModule, "SelectionObserver");
			// Creates Eltador::SelectionObserver with Sketchup::SelectionObserver as its
			// superclass, so Ruby treats its instances as selection observers.
			ThisClass = RubyApi.Do.rb_define_class_under(eltador, "SelectionObserver", sketchupSelectionObserverParent);

			RubyApi.Do.rb_define_alloc_func_safe(ThisClass, Allocator<ISelectionObserver>.Allocate);
			RubyApi.Do.rb_define_method(ThisClass, "onSelectionAdded", OnSelectionAdded);
			RubyApi.Do.rb_define_method(ThisClass, "onSelectionBulkChange", OnSelectionBulkChange);
			RubyApi.Do.rb_define_method(ThisClass, "onSelectionCleared", OnSelectionCleared);
			RubyApi.Do.rb_define_method(ThisClass, "onSelectionRemoved", OnSelectionRemoved);
			// The name onSelectedRemoved is bound to the same handler as onSelectionRemoved, so a
			// call under either name reaches OnSelectionRemoved.
			RubyApi.Do.rb_define_method(ThisClass, "onSelectedRemoved", OnSelectionRemoved);
		}

		public static RubyValue GetRubyValue(ISelectionObserver observer)
		{
			return Allocator<ISelectionObserver>.Get(observer, ThisClass);
		}

		private static RubyValue OnSelectionAdded(RubyValue self, RubyValue selection, RubyValue entity)
		{
			var observer = Allocator<ISelectionObserver>.Get(self);
			observer.OnSelectionAdded(new Selection(selection), Entity.Create(entity));
			// Ruby gets nil back, whatever the .NET observer does.
			return RubyValue.Nil;
		}

		private static RubyValue OnSelectionBulkChange(RubyValue self, RubyValue selection)
		{
			var observer = Allocator<ISelectionObserver>.Get(self);
			observer.OnSelectionBulkChange(new Selection(selection));
			return RubyValue.Nil;
		}

		private static RubyValue OnSelectionCleared(RubyValue self, RubyValue selection)
		{
			var observer = Allocator<ISelectionObserver>.Get(self);
			observer.OnSelectionCleared(new Selection(selection));
			return RubyValue.Nil;
		}

		private static RubyValue OnSelectionRemoved(RubyValue self, RubyValue selection, RubyValue entity)
		{
			var observer = Allocator<ISelectionObserver>.Get(self);
			observer.OnSelectionRemoved(new Selection(selection), Entity.Create(entity));
			return RubyValue.Nil;
		}
	}
}
