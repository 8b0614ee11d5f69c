/*
 * Bridges SketchUp shadow-info callbacks to .NET IShadowInfoObserver implementations in the same
 * way as SelectionObserver. The static constructor defines Eltador::ShadowInfoObserver as a
 * subclass of Sketchup::ShadowInfoObserver and binds onShadowInfoChanged. The handler wraps the
 * arguments and forwards them to the .NET observer.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
	/// <see cref="IShadowInfoObserver"/>
	internal static class ShadowInfoObserver
	{
		private static readonly RubyValue ThisClass;

		/// <summary>
		/// Needs the Eltador module to exist already, as in SelectionObserver.
		/// </summary>
		static ShadowInfoObserver()
		{
			RubyValue eltador = RubyApi.Do.rb_const_get(RubyApi.Object, "Eltador");
			RubyValue sketchupModule = RubyApi.Do.rb_const_get(RubyApi.Object, "Sketchup");
			RubyValue sketchupShadowInfoObserverParent = RubyApi.Do.rb_const_get(sketchupModule, "ShadowInfoObserver");
			ThisClass = RubyApi.Do.rb_define_class_under(eltador, "ShadowInfoObserver", sketchupShadowInfoObserverParent);

			RubyApi.Do.rb_define_alloc_func_safe(ThisClass, Allocator<IShadowInfoObserver>.Allocate);
			RubyApi.Do.rb_define_method(ThisClass, "onShadowInfoChanged", OnShadowInfoChanged);
		}

		private static RubyValue OnShadowInfoChanged(RubyValue self, RubyValue shadowInfo, RubyValue type)
		{
			var observer = Allocator<IShadowInfoObserver>.Get(self);
			// The Ruby integer is cast to int and then to ShadowInfoChangeType; enum casts do no
			// range check, so a code with no named member passes through as an unnamed value.
			observer.OnShadowInfoChanged(new ShadowInfo(shadowInfo), (ShadowInfoChangeType)(int)type);
			return RubyValue.Nil;
		}

		public static RubyValue GetRubyValue(IShadowInfoObserver observer)
		{
			return Allocator<IShadowInfoObserver>.Get(observer, ThisClass);
		}
	}
}
