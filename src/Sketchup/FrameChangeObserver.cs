/*
 * Defines a plain Ruby class Eltador::FrameChangeObserver whose instances stand for .NET
 * IFrameChangeObserver objects, and routes the host's frameChange calls to them. The callback
 * finds the .NET observer behind self and passes it the destination page and the progress value.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;
using static Eltador.Ruby.RubyApi;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    internal static class FrameChangeObserver
    {
        private static readonly RubyValue ThisClass;

        static FrameChangeObserver()
        {
            var eltador = Do.rb_const_get(Object, "Eltador");
            ThisClass = Do.rb_define_class_under(eltador, "FrameChangeObserver", Object);
            rb_define_alloc_func_safe(Do, ThisClass, Allocator<IFrameChangeObserver>.Allocate);
            rb_define_method(Do, ThisClass, "frameChange", OnFrameChange);
        }

        public static RubyValue GetRubyValue(IFrameChangeObserver observer)
        {
            return Allocator<IFrameChangeObserver>.Get(observer, ThisClass);
        }

        private static RubyValue OnFrameChange(RubyValue self, RubyValue fromScene, RubyValue toScene, RubyValue percentDone)
        {
            var observer = Allocator<IFrameChangeObserver>.Get(self);
            // fromScene is not passed on, and toScene is wrapped as a Page directly rather than
            // through Entity.Create.
            observer.OnFrameChange(new Page(toScene), (double) percentDone);
            return RubyValue.Nil;
        }
    }
}
