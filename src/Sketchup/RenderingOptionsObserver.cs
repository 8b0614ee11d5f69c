/*
 * Creates a Ruby class, Eltador::RenderingOptionsObserver, that subclasses
 * Sketchup::RenderingOptionsObserver and routes its single callback to a .NET
 * IRenderingOptionsObserver. The class is defined in the static constructor, which runs before
 * GetRubyValue first returns, so RenderingOptions.AddObserver always hands Ruby an instance of the
 * defined class. The callback forwards a new RenderingOptions wrapper and returns nil.
 */
using Eltador.Ruby;
using System;
using System.Diagnostics.CodeAnalysis;
using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.Core.Common;

#pragma warning disable IDE1006

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    internal static class RenderingOptionsObserver
    {
        static RenderingOptionsObserver()
        {
            RubyValue eltador = RubyApi.Do.rb_const_get(RubyApi.Object, "Eltador");
            RubyValue sketchup = RubyApi.Do.rb_const_get(RubyApi.Object, "Sketchup");
            // nameof gives "RenderingOptionsObserver", so the C# class name must match the
            // constant under Sketchup.
            RubyValue observer = RubyApi.Do.rb_const_get(sketchup, nameof(RenderingOptionsObserver));
            ThisClass = RubyApi.Do.rb_define_class_under(eltador, nameof(RenderingOptionsObserver), observer);

            RubyApi.rb_define_alloc_func_safe(RubyApi.Do, ThisClass, Allocator<IRenderingOptionsObserver>.Allocate);
            RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onRenderingOptionsChanged", OnRenderingOptionsChanged);
        }

        /// <summary>
        /// The observer and ThisClass are passed to Allocator&lt;IRenderingOptionsObserver&gt;.Get,
        /// which yields the Ruby object given to add_observer or remove_observer.
        /// </summary>
        public static RubyValue GetRubyValue(IRenderingOptionsObserver observer)
        {
            return Allocator<IRenderingOptionsObserver>.Get(observer, ThisClass);
        }

        #region IRenderingOptionsObserver
        private static RubyValue OnRenderingOptionsChanged(RubyValue self, RubyValue renderingOptions, RubyValue type)
        {
            // Only the rendering options object is wrapped and passed to the observer.
            Allocator<IRenderingOptionsObserver>.Get(self).OnRenderingOptionsChanged(new RenderingOptions(renderingOptions));
            return RubyValue.Nil;
        }
        #endregion

        private static readonly RubyValue ThisClass;
    }
}
