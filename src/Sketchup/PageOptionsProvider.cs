/*
 * Wraps a Ruby provider indexed by string keys. ShowTransition reads through "[]" and writes
 * through "[]=" with the key "ShowTransition", converting the value to or from bool.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Extensions;
using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.Core.Common;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    internal class PageOptionsProvider : RubyInstance, IPageOptionsProvider
    {
        public PageOptionsProvider(RubyValue value)
            : base(value)
        { }

        #region IPageOptionsProvider
        public bool ShowTransition
        {
            get => (bool)RubyApi.rb_funcallv(RubyApi.Do, Value, "[]", nameof(ShowTransition));
            set => RubyApi.rb_funcallv(RubyApi.Do, Value, "[]=", nameof(ShowTransition), value);
        }
        #endregion
    }
}
