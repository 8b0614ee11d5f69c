/*
 * Defines Eltador::ViewObserver, a subclass of Sketchup::ViewObserver, and routes its
 * onViewChanged callback to the IViewObserver recovered from self. View.AddObserver and
 * View.RemoveObserver get the Ruby object through GetRubyValue.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    /// <summary>
    /// Subclasses Sketchup::ViewObserver under Eltador so the view accepts it via add_observer.
    /// </summary>
    internal static class ViewObserver
    {
        private static readonly RubyValue ThisClass;

        /// <summary>
        /// The Eltador module and Sketchup::ViewObserver must already be defined in Ruby before
        /// this class is first used.
        /// </summary>
        static ViewObserver()
        {
            var eltador = RubyApi.Do.rb_const_get(RubyApi.Object, "Eltador");
            var sketchupModule = RubyApi.Do.rb_const_get(RubyApi.Object, "Sketchup");
            var rbClass = RubyApi.Do.rb_const_get(sketchupModule, "ViewObserver");
            ThisClass = RubyApi.Do.rb_define_class_under(eltador, "ViewObserver", rbClass);
            RubyApi.rb_define_alloc_func_safe(RubyApi.Do, ThisClass, Allocator<IViewObserver>.Allocate);
            RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onViewChanged", OnViewChanged);
        }
        
        public static RubyValue GetRubyValue(IViewObserver observer)
        {
            return Allocator<IViewObserver>.Get(observer, ThisClass);
        }

        /// <summary>
        /// Each notification wraps the Ruby view in a new View object, so the IView passed differs
        /// from call to call even for one Ruby view.
        /// </summary>
        private static RubyValue OnViewChanged(RubyValue self, RubyValue view)
        {
            Allocator<IViewObserver>.Get(self).OnViewChanged(new View(view));
            return RubyValue.Nil;
        }
    }
}
