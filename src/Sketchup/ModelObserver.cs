/*
 * Creates a Ruby class, Eltador::ModelObserver, that subclasses Sketchup::ModelObserver and routes
 * each of its model callbacks to a .NET IModelObserver. The static constructor defines the class
 * and its methods once, before GetRubyValue or any callback can run, so the Ruby class exists
 * before the first observer is handed to Ruby. GetRubyValue passes a .NET observer and that class
 * to Allocator<IModelObserver>.Get to obtain the Ruby object. When Ruby fires a callback, the
 * handler gets the .NET observer bound to self, wraps the Ruby model argument in a new Model,
 * forwards it and returns nil to Ruby.
 */
using Eltador.Ruby;
using GlmSharp;
using System;
using System.Diagnostics.CodeAnalysis;
using Eltador.Sketchup.SketchupApi.Extensions;
using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.Core.Common;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    internal static class ModelObserver
    {
        static ModelObserver()
        {
            // Both the Eltador and Sketchup constants must already be defined in Ruby; the class
            // is created under the first and derives from the second's ModelObserver.
            RubyValue eltador = RubyApi.Do.rb_const_get(RubyApi.Object, "Eltador");
            RubyValue sketchup = RubyApi.Do.rb_const_get(RubyApi.Object, "Sketchup");
            RubyValue observer = RubyApi.Do.rb_const_get(sketchup, "ModelObserver");
            // The new class is nested under the Eltador module and inherits from
            // Sketchup::ModelObserver, so its instances are accepted wherever the base observer
            // class is.
            ThisClass = RubyApi.Do.rb_define_class_under(eltador, nameof(ModelObserver), observer);

            // Ruby allocations of this class go through Allocator<IModelObserver>.Allocate, which
            // is what lets each callback get back to a .NET observer from self.
            RubyApi.rb_define_alloc_func_safe(RubyApi.Do, ThisClass, Allocator<IModelObserver>.Allocate);
            // Each Ruby method name is the exact callback name that Ruby invokes, and each handler
            // takes self plus one model argument.
            RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onActivePathChanged", OnActivePathChanged);
            RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onPostSaveModel", OnPostSaveModel);
            RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onPreSaveModel", OnPreSaveModel);
            RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onTransactionAbort", OnTransactionAbort);
            RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onTransactionCommit", OnTransactionCommit);
            RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onTransactionEmpty", OnTransactionEmpty);
            RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onTransactionRedo", OnTransactionRedo);
            RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onTransactionStart", OnTransactionStart);
            RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onTransactionUndo", OnTransactionUndo);
        }

        /// <summary>
        /// The static constructor runs before this first call, so ThisClass is already defined when
        /// it is passed to the allocator.
        /// </summary>
        public static RubyValue GetRubyValue(IModelObserver observer)
        {
            return Allocator<IModelObserver>.Get(observer, ThisClass);
        }

        #region IModelObserver
        /// <summary>
        /// Each handler builds a fresh Model wrapper around the Ruby model on every call and always
        /// returns nil, whatever the observer does.
        /// </summary>
        private static RubyValue OnActivePathChanged(RubyValue self, RubyValue model)
        {
            Allocator<IModelObserver>.Get(self).OnActivePathChanged(new Model(model));
            return RubyValue.Nil;
        }

        private static RubyValue OnPreSaveModel(RubyValue self, RubyValue model)
        {
            Allocator<IModelObserver>.Get(self).OnPreSaveModel(new Model(model));
            return RubyValue.Nil;
        }

        private static RubyValue OnPostSaveModel(RubyValue self, RubyValue model)
        {
            Allocator<IModelObserver>.Get(self).OnPostSaveModel(new Model(model));
            return RubyValue.Nil;
        }

        private static RubyValue OnTransactionAbort(RubyValue self, RubyValue model)
        {
            Allocator<IModelObserver>.Get(self).OnTransactionAbort(new Model(model));
            return RubyValue.Nil;
        }

        private static RubyValue OnTransactionCommit(RubyValue self, RubyValue model)
        {
            Allocator<IModelObserver>.Get(self).OnTransactionCommit(new Model(model));
            return RubyValue.Nil;
        }

        private static RubyValue OnTransactionEmpty(RubyValue self, RubyValue model)
        {
            Allocator<IModelObserver>.Get(self).OnTransactionEmpty(new Model(model));
            return RubyValue.Nil;
        }

        private static RubyValue OnTransactionRedo(RubyValue self, RubyValue model)
        {
            Allocator<IModelObserver>.Get(self).OnTransactionRedo(new Model(model));
            return RubyValue.Nil;
        }

        private static RubyValue OnTransactionStart(RubyValue self, RubyValue model)
        {
            Allocator<IModelObserver>.Get(self).OnTransactionStart(new Model(model));
            return RubyValue.Nil;
        }

        private static RubyValue OnTransactionUndo(RubyValue self, RubyValue model)
        {
            Allocator<IModelObserver>.Get(self).OnTransactionUndo(new Model(model));
            return RubyValue.Nil;
        }
        #endregion

        /// <summary>
        /// This field is assigned only in the static constructor, which defines the class under
        /// Eltador and registers all of its handlers.
        /// </summary>
        private static readonly RubyValue ThisClass;
    }
}
