/*
 * Wraps a Ruby camera and reads or changes its projection, field of view and orientation.
 * Properties that apply to only one projection first check IsPerspective through the Verify
 * helpers and throw InvalidOperationException if it does not match, which costs one extra Ruby
 * call per access. Vectors pass between GlmSharp dvec3 values and Ruby points and vectors through
 * the Point3D and Vector3D helpers.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.RubyImpl.Geom;
using Eltador.Sketchup.SketchupApi.Sketchup;
using System;
using System.Runtime.CompilerServices;
using GlmSharp;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
	internal class Camera : RubyInstance, ICamera
	{
		public Camera(RubyValue value) : base(value) { }

		/// <summary>
		/// CallerMemberName fills in the name of the calling property, so the message names Fov or
		/// AspectRatio without the caller passing it.
		/// </summary>
		private void VerifyIsOrthographic([CallerMemberName] string propertyName = "")
		{
			if (IsPerspective)
			{
				throw new InvalidOperationException(propertyName + " is only valid for an orthographic camera.");
			}
		}

		private void VerifyIsPerspective([CallerMemberName] string propertyName = "")
		{
			if (!IsPerspective)
			{
				throw new InvalidOperationException(propertyName + " is only valid for a perspective camera.");
			}
		}

		/// <summary>
		/// Readable only on a perspective camera; on an orthographic camera it throws before Ruby
		/// is called.
		/// </summary>
		public double AspectRatio {
			get
			{
				VerifyIsPerspective();
				return (double)RubyApi.rb_funcallv(RubyApi.Do, Value, "aspect_ratio");
			}
		}
		public bool IsPerspective {
			get => (bool)RubyApi.rb_funcallv(RubyApi.Do, Value, "perspective?");
			set => RubyApi.rb_funcallv(RubyApi.Do, Value, "perspective=", value);
		}

		public bool IsTwoPoint => (bool)RubyApi.rb_funcallv(RubyApi.Do, Value, "is_2d?");

		/// <summary>
		/// Orthographic only: on a perspective camera both the getter and the setter throw.
		/// </summary>
		public double OrthographicHeight {
			get
			{
				VerifyIsOrthographic();
				return (double) RubyApi.rb_funcallv(RubyApi.Do, Value, "height");
			}
			set
			{
				VerifyIsOrthographic();
				RubyApi.rb_funcallv(RubyApi.Do, Value, "height=", value);
			}
		}

		/// <summary>
		/// Perspective only, for both reading and writing; set IsPerspective first to change the
		/// projection.
		/// </summary>
		public double Fov {
			get
			{
				VerifyIsPerspective();
				return (double)RubyApi.rb_funcallv(RubyApi.Do, Value, "fov");
			}
			set
			{
				VerifyIsPerspective();
				RubyApi.rb_funcallv(RubyApi.Do, Value, "fov=", value);
			}
		}

		public bool FovIsHeight => (bool)RubyApi.rb_funcallv(RubyApi.Do, Value, "fov_is_height?");

		public dvec3 Eye => Point3D.ToDvec(RubyApi.rb_funcallv(RubyApi.Do, Value, "eye"));

		public dvec3 Direction => Point3D.ToDvec(RubyApi.rb_funcallv(RubyApi.Do, Value, "direction"));

		public dvec3 Up => Point3D.ToDvec(RubyApi.rb_funcallv(RubyApi.Do, Value, "up"));

		/// <summary>
		/// Example: an eye at (1,2,3) with direction (0,1,0) sends the target (1,3,3). A zero
		/// direction makes the target equal to the eye.
		/// </summary>
		public void Set(dvec3 eye, dvec3 direction, dvec3 up)
		{
			// Ruby's set takes a target point, so the point one direction ahead of the eye is sent.
			RubyApi.rb_funcallv(RubyApi.Do, Value, "set", Point3D.ToRuby(eye), Point3D.ToRuby(new dvec3(eye.x + direction.x, eye.y + direction.y, eye.z + direction.z)), Vector3D.ToRuby(up));
		}
	}
}
