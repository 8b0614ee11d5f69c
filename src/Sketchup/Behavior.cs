/*
 * Exposes a SketchUp behavior's camera-facing, sun-shadow and scale-mask settings by calling the
 * matching Ruby methods.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
	internal class Behavior : Entity, IBehavior
	{
		/// <summary>
		/// The Ruby ids for the two query methods are created once and reused on every read.
		/// </summary>
		private static readonly RubyId IdAlwaysFaceCamera = "always_face_camera?";
		private static readonly RubyId IdShadowsFaceSun = "shadows_face_sun?";

		public Behavior(RubyValue value) : base(value) { }

		public bool AlwaysFaceCamera
		{
			get => (bool)RubyApi.rb_funcallv(RubyApi.Do, Value, IdAlwaysFaceCamera);
			set => RubyApi.rb_funcallv(RubyApi.Do, Value, "always_face_camera=", value);
		}

		public bool ShadowsFaceSun => (bool)RubyApi.rb_funcallv(RubyApi.Do, Value, IdShadowsFaceSun);

		public ScaleMask NoScaleMask
		{
			// The Ruby integer is cast through int to ScaleMask. The setter sends the enum's int
			// value back the same way.
			get => (ScaleMask) (int) RubyApi.rb_funcallv(RubyApi.Do, Value, "no_scale_mask?");
			set => RubyApi.rb_funcallv(RubyApi.Do, Value, "no_scale_mask=", (RubyValue)(int) value);
		}
	}
}
