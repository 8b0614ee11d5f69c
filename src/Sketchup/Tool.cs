/*
 * Registers a Ruby class Eltador::Tool whose allocator and eleven instance methods route each Ruby
 * tool callback back to the ITool it wraps. GetRubyValue hands an ITool to Ruby through Allocator.
 * Every callback recovers that ITool from self with Allocator.Get, wraps any view argument in a
 * new View, forwards the call and returns nil. The exception is getExtents, which builds and
 * returns a Geom::BoundingBox. All Ruby classes are resolved and all methods defined once, in the
 * static constructor, so it runs before any method here.
 */
using System;

using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;
using GlmSharp;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    /// <summary>
    /// Exposes ITool implementations to Ruby as Eltador::Tool, whose methods forward each callback
    /// to the wrapped ITool.
    /// </summary>
    public static class Tool
    {
        private static readonly RubyValue ThisClass;
        private static readonly RubyValue BboxClass;

        /// <summary>
        /// The Eltador module and Geom::BoundingBox must already be defined in Ruby when this
        /// class is first touched, since the constructor looks them up.
        /// </summary>
        static Tool()
        {
            var eltador = RubyApi.Do.rb_const_get(RubyApi.Object, "Eltador");
            ThisClass = RubyApi.Do.rb_define_class_under(eltador, "Tool", RubyApi.Object);
            BboxClass = RubyApi.Do.rb_const_get(RubyApi.Do.rb_const_get(RubyApi.Object, "Geom"), "BoundingBox");
            
            RubyApi.rb_define_alloc_func_safe(RubyApi.Do, ThisClass, Allocator<ITool>.Allocate);
            // Handlers shaped (count, array, self) receive their Ruby arguments as an array, while
            // the others take self plus fixed arguments.
            RubyApi.rb_define_method(RubyApi.Do, ThisClass, "activate", Activate);
            RubyApi.rb_define_method(RubyApi.Do, ThisClass, "deactivate", Deactivate);
            RubyApi.rb_define_method(RubyApi.Do, ThisClass, "suspend", Suspend);
            RubyApi.rb_define_method(RubyApi.Do, ThisClass, "resume", Resume);
            RubyApi.rb_define_method(RubyApi.Do, ThisClass, "getExtents", GetExtents);
            RubyApi.rb_define_method(RubyApi.Do, ThisClass, "draw", Draw);
            RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onCancel", OnCancel);
            RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onLButtonDown", OnLButtonDown);
            RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onKeyDown", OnKeyDown);
            RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onKeyUp", OnKeyUp);
            RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onMouseMove", OnMouseMove);
        }

        public static RubyValue GetRubyValue(ITool tool)
        {
            // Returns the Ruby object of class Eltador::Tool that stands for this ITool.
            return Allocator<ITool>.Get(tool, ThisClass);
        }

        private static RubyValue Activate(RubyValue self)
        {
            Allocator<ITool>.Get(self).Activate();
            return RubyValue.Nil;
        }

        private static RubyValue Deactivate(RubyValue self, RubyValue view)
        {
            Allocator<ITool>.Get(self).Deactivate(new View(view));
            return RubyValue.Nil;
        }

        private static RubyValue Suspend(RubyValue self, RubyValue view)
        {
            Allocator<ITool>.Get(self).Suspend(new View(view));
            return RubyValue.Nil;
        }

        private static RubyValue Resume(RubyValue self, RubyValue view)
        {
            Allocator<ITool>.Get(self).Resume(new View(view));
            return RubyValue.Nil;
        }

        private static RubyValue GetExtents(RubyValue self)
        {
            var tool = Allocator<ITool>.Get(self);

            // A new BoundingBox is returned even when the tool reports null extents, so Ruby
            // always gets a box, empty in that case. Otherwise both tuple points are added, so
            // (0,0,0) and (1,2,3) give a box spanning those two corners.
            var bbox = RubyApi.rb_funcallv(RubyApi.Do, BboxClass, "new");
            var extents = tool.GetExtents();
            if (extents != null)
            {
                RubyApi.rb_funcallv(RubyApi.Do, bbox, "add", Geom.Point3D.ToRuby(extents.Item1));
                RubyApi.rb_funcallv(RubyApi.Do, bbox, "add", Geom.Point3D.ToRuby(extents.Item2));
            }

            return bbox;
        }

        private static RubyValue Draw(RubyValue self, RubyValue view)
        {
            Allocator<ITool>.Get(self).Draw(new View(view));
            return RubyValue.Nil;
        }

        private static RubyValue OnCancel(RubyValue self, RubyValue reason, RubyValue view)
        {
            // The reason is converted to int and then cast to CancelReason with no range check, so
            // an integer outside the enum still reaches the tool.
            Allocator<ITool>.Get(self).OnCancel((CancelReason) (int) reason, new View(view));
            return RubyValue.Nil;
        }

        private static RubyValue OnLButtonDown(int numberofparameters, RubyValue[] parameters, RubyValue self)
        {
            var tool = Allocator<ITool>.Get(self);

            // An InvalidOperationException from the tool is caught and discarded, so the click
            // still returns nil to Ruby, while any other exception propagates.
            try
            {
                // Reads the first three arguments as ints and the fourth as the view, so fewer
                // than four arguments throw IndexOutOfRangeException.
                tool.OnLeftButtonDown((int) parameters[0], (int) parameters[1], (int) parameters[2],
                    new View(parameters[3]));
            }
            catch (InvalidOperationException)
            {
            }

            return RubyValue.Nil;
        }

        private static RubyValue OnKeyDown(int numberofparameters, RubyValue[] parameters, RubyValue self)
        {
            var tool = Allocator<ITool>.Get(self);

            // Arguments arrive as key code, repeat count, flags and view, and the key code is cast
            // straight to Keys.
            var key =
                (Keys)(int)parameters[0];
            var repeat = (int)parameters[1];
            var flags = (int)parameters[2];
            var view = new View(parameters[3]);

            tool.OnKeyDown(key, repeat, flags, view);
            return RubyValue.Nil;
        }

        private static RubyValue OnKeyUp(int numberofparameters, RubyValue[] parameters, RubyValue self)
        {
            var tool = Allocator<ITool>.Get(self);

            // Same argument order as onKeyDown: key, repeat, flags, view.
            var key =
                (Keys)(int)parameters[0];
                
            var repeat = (int)parameters[1];
            var flags = (int)parameters[2];
            var view = new View(parameters[3]);

            tool.OnKeyUp(key, repeat, flags, view);
            return RubyValue.Nil;
        }

        private static RubyValue OnMouseMove(int numberofparameters, RubyValue[] parameters, RubyValue self)
        {
            var tool = Allocator<ITool>.Get(self);

            // Mouse-move arguments are read as flags, x and y, then the view.
            var flags = (int) parameters[0];
            var x = (int) parameters[1];
            var y = (int) parameters[2];
            var view = new View(parameters[3]);

            tool.OnMouseMove(flags, x, y, view);
            return RubyValue.Nil;
        }
    }
}
