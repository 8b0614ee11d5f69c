/*
 * Creates new SketchUp InputPoint and Camera objects in Ruby and wraps them in their .NET types.
 * The static constructor reads both classes from Sketchup.SketchupModule, which runs Sketchup's
 * static constructor first.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
	/// <see cref="ISketchupFactory"/>
	public class SketchupFactory : ISketchupFactory
	{
		private static readonly RubyValue InputPointClass;
		private static readonly RubyValue CameraClass;

		static SketchupFactory()
		{
			InputPointClass = RubyApi.Do.rb_const_get(Sketchup.SketchupModule, "InputPoint");
			CameraClass = RubyApi.Do.rb_const_get(Sketchup.SketchupModule, "Camera");
		}

		public IInputPoint CreateInputPoint()
		{
			return new InputPoint(RubyApi.Do.rb_funcallv(InputPointClass, "new"));
		}

		public ICamera CreateCamera()
		{
			// Instantiates Camera with zero constructor arguments.
			return new Camera(RubyApi.Do.rb_class_new_instance(0, new RubyValue[0], CameraClass));
		}
	}
}
