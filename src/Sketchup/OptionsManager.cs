/*
 * Wraps a Ruby options manager. PageOptions indexes it with "[]" and the key "PageOptions" on
 * every read, and wraps the result in a new PageOptionsProvider.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Extensions;
using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.Core.Common;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    internal class OptionsManager : RubyInstance, IOptionsManager
    {
        public OptionsManager(RubyValue value)
            : base(value)
        { }

        #region IOptionsManager
        public IPageOptionsProvider PageOptions => new PageOptionsProvider(RubyApi.rb_funcallv(RubyApi.Do, Value, "[]", "PageOptions"));
        #endregion
    }
}
