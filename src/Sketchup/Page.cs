/*
 * Wraps a Ruby page object. Every property calls a Ruby method on Value when it is accessed, so no
 * value is cached and each read reflects the current Ruby state. Boolean flags call the "?"
 * methods. Each array property returns null when Ruby returns nil; otherwise it converts every
 * element.
 */
using Eltador.Ruby;
using System;
using Eltador.Sketchup.SketchupApi.Extensions;
using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.Core.Common;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    internal class Page : Entity, IPage
    {
        public Page(RubyValue value)
            : base(value)
        { }

        #region IPage
        public string Name
        {
            // nameof(Name).ToLower() yields "name", so the getter calls name and the setter calls
            // name= with the new string.
            get => (string)RubyApi.rb_funcallv(RubyApi.Do, Value, nameof(Name).ToLower());
            set => RubyApi.rb_funcallv(RubyApi.Do, Value, nameof(Name).ToLower() + '=', value);
        }

        public bool UseCamera => (bool)RubyApi.rb_funcallv(RubyApi.Do, Value, "use_camera?");
        public ICamera Camera => new Camera(RubyApi.rb_funcallv(RubyApi.Do, Value, nameof(Camera).ToLower()));

        public bool UseHiddenGeometry => (bool)RubyApi.rb_funcallv(RubyApi.Do, Value, "use_hidden_geometry?");
        public bool UseHiddenObjects => (bool)RubyApi.rb_funcallv(RubyApi.Do, Value, "use_hidden_objects?");
        public IEntity[] HiddenEntities
        {
            get
            {
                RubyValue value = RubyApi.rb_funcallv(RubyApi.Do, Value, "hidden_entities");
                // Elements go through the inherited Create rather than a fixed wrapper, so each
                // hidden entity gets whatever wrapper Create picks for it.
                if (value != RubyValue.Nil)
                    return Array.ConvertAll((RubyValue[])value, Create);
                return null;
            }
        }

        public bool UseHiddenLayers => (bool)RubyApi.rb_funcallv(RubyApi.Do, Value, "use_hidden_layers?");
        public ILayer[] HiddenLayers
        {
            get
            {
                // The Ruby method called here is layers, and each element is wrapped as a Layer.
                RubyValue value = RubyApi.rb_funcallv(RubyApi.Do, Value, "layers");
                if (value != RubyValue.Nil)
                    return Array.ConvertAll((RubyValue[])value, x => new Layer(x));
                return null;
            }
        }

        public ILayerFolder[] HiddenLayerFolders
        {
            get
            {
                RubyValue value = RubyApi.rb_funcallv(RubyApi.Do, Value, "layer_folders");
                if (value != RubyValue.Nil)
                    return Array.ConvertAll((RubyValue[])value, x => new LayerFolder(x));
                return null;
            }
        }

        public bool UseShadowInfo => (bool)RubyApi.rb_funcallv(RubyApi.Do, Value, "use_shadow_info?");
        public IShadowInfo ShadowInfo => new ShadowInfo(RubyApi.rb_funcallv(RubyApi.Do, Value, "shadow_info"));

        public bool UseSectionPlanes => (bool)RubyApi.rb_funcallv(RubyApi.Do, Value, "use_section_planes?");
        public double TransitionTime
        {
            // The Ruby method name comes from ToSnakeCase on the property name, and "=" is
            // appended for the setter. The Ruby result is cast straight to double.
            get => (double)RubyApi.rb_funcallv(RubyApi.Do, Value, nameof(TransitionTime).ToSnakeCase());
            set => RubyApi.rb_funcallv(RubyApi.Do, Value, nameof(TransitionTime).ToSnakeCase() + '=', value);
        }
        #endregion
    }
}
