/*
 * Creates a Ruby class, Eltador::PagesObserver, that subclasses Sketchup::PagesObserver and routes
 * its three callbacks to a .NET IPagesObserver. Pages.AddObserver and RemoveObserver call
 * GetRubyValue, so the first such call triggers the static constructor, which defines the class.
 * Each callback gets the .NET observer bound to self, wraps the Ruby arguments in new Pages and
 * Page objects, forwards them and returns nil.
 */
using Eltador.Ruby;
using System;
using System.Diagnostics.CodeAnalysis;
using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.Core.Common;

#pragma warning disable IDE1006

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    internal static class PagesObserver
    {
        /// <summary>
        /// Runs once on first use; Eltador and Sketchup::PagesObserver must already exist in Ruby.
        /// </summary>
        static PagesObserver()
        {
            RubyValue eltador = RubyApi.Do.rb_const_get(RubyApi.Object, "Eltador");
            RubyValue sketchup = RubyApi.Do.rb_const_get(RubyApi.Object, "Sketchup");
            // nameof gives "PagesObserver", so this C# class name must match the Ruby constant
            // under Sketchup and the name of the class defined under Eltador.
            RubyValue observer = RubyApi.Do.rb_const_get(sketchup, nameof(PagesObserver));
            ThisClass = RubyApi.Do.rb_define_class_under(eltador, nameof(PagesObserver), observer);

            // Allocation goes through Allocator<IPagesObserver>, which binds each Ruby instance to
            // a .NET observer that the handlers later get from self.
            RubyApi.rb_define_alloc_func_safe(RubyApi.Do, ThisClass, Allocator<IPagesObserver>.Allocate);
            RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onContentsModified", OnContentsModified);
            RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onElementAdded", OnElementAdded);
            RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onElementRemoved", OnElementRemoved);
        }

        /// <summary>
        /// ThisClass is passed along so that Ruby objects created here are instances of the class
        /// defined above.
        /// </summary>
        public static RubyValue GetRubyValue(IPagesObserver observer)
        {
            return Allocator<IPagesObserver>.Get(observer, ThisClass);
        }

        #region IPagesObserver
        private static RubyValue OnContentsModified(RubyValue self, RubyValue pages)
        {
            Allocator<IPagesObserver>.Get(self).OnContentsModified(new Pages(pages));
            return RubyValue.Nil;
        }

        /// <summary>
        /// The added and removed callbacks take the collection and the affected page. Both are
        /// wrapped, so the observer sees a Pages and a Page.
        /// </summary>
        private static RubyValue OnElementAdded(RubyValue self, RubyValue pages, RubyValue page)
        {
            Allocator<IPagesObserver>.Get(self).OnElementAdded(new Pages(pages), new Page(page));
            return RubyValue.Nil;
        }

        private static RubyValue OnElementRemoved(RubyValue self, RubyValue pages, RubyValue page)
        {
            Allocator<IPagesObserver>.Get(self).OnElementRemoved(new Pages(pages), new Page(page));
            return RubyValue.Nil;
        }
        #endregion

        /// <summary>
        /// This field is set once in the static constructor and is read by GetRubyValue.
        /// </summary>
        private static readonly RubyValue ThisClass;
    }
}
