/*
 * Wraps a Ruby rendering options object. DisplaySectionCuts is read by key, and observers are
 * attached or detached through RenderingOptionsObserver.GetRubyValue.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Extensions;
using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.Core.Common;

#pragma warning disable IDE1006

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    internal class RenderingOptions : Entity, IRenderingOptions
    {
        public RenderingOptions(RubyValue value)
            : base(value)
        { }

        #region IRenderingOptions
        /// <summary>
        /// This is read-only: it indexes the Ruby object with "[]" and the key
        /// "DisplaySectionCuts", then casts the result to bool.
        /// </summary>
        public bool DisplaySectionCuts => (bool)RubyApi.rb_funcallv(RubyApi.Do, Value, "[]", nameof(DisplaySectionCuts));

        public void AddObserver(IRenderingOptionsObserver observer)
        {
            RubyValue observerRuby = RenderingOptionsObserver.GetRubyValue(observer);
            // The Ruby method name comes from ToSnakeCase on the method name, and the result is
            // discarded.
            _ = RubyApi.rb_funcallv(RubyApi.Do, Value, Id(nameof(AddObserver).ToSnakeCase()), observerRuby);
        }

        public void RemoveObserver(IRenderingOptionsObserver observer)
        {
            RubyValue observerRuby = RenderingOptionsObserver.GetRubyValue(observer);
            _ = RubyApi.rb_funcallv(RubyApi.Do, Value, Id(nameof(RemoveObserver).ToSnakeCase()), observerRuby);
        }
        #endregion
    }
}
