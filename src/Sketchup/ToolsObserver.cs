/*
 * Defines Eltador::ToolsObserver as a subclass of Sketchup::ToolsObserver and binds it to
 * IToolsObserver through Allocator. Ruby's onActiveToolChanged calls are forwarded to the wrapped
 * observer.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    /// <summary>
    /// Subclasses Sketchup::ToolsObserver under the Eltador module so the application accepts it
    /// as a tools observer.
    /// </summary>
    internal static class ToolsObserver
    {
        private static readonly RubyValue ThisClass;

        static ToolsObserver()
        {
            var eltador = RubyApi.Do.rb_const_get(RubyApi.Object, "Eltador");
            var sketchupModule = RubyApi.Do.rb_const_get(RubyApi.Object, "Sketchup");
            var toolsObserver = RubyApi.Do.rb_const_get(sketchupModule, "ToolsObserver");
            ThisClass = RubyApi.Do.rb_define_class_under(eltador, "ToolsObserver", toolsObserver);
            RubyApi.rb_define_alloc_func_safe(RubyApi.Do, ThisClass, Allocator<IToolsObserver>.Allocate);
            RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onActiveToolChanged", OnActiveToolChanged);
        }

        /// <summary>
        /// Gives the Ruby-side object for an IToolsObserver, of the class defined in the static
        /// constructor.
        /// </summary>
        public static RubyValue GetRubyValue(IToolsObserver observer)
        {
            return Allocator<IToolsObserver>.Get(observer, ThisClass);
        }

        /// <summary>
        /// The third Ruby argument is passed as the int and the second as the string, and the first
        /// is not read. Fewer than three arguments throw IndexOutOfRangeException.
        /// </summary>
        private static RubyValue OnActiveToolChanged(int numberOfParameters, RubyValue[] parameters, RubyValue self)
        {
            Allocator<IToolsObserver>.Get(self).OnActiveToolChanged((int) parameters[2], (string) parameters[1]);
            return RubyValue.Nil;
        }
    }
}
