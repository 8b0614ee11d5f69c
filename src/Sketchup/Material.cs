/*
 * Wraps SketchUp Ruby material objects and the material collection as .NET interface
 * implementations, and forwards Ruby material-collection callbacks to .NET observers. Properties
 * and setters map directly to Ruby method calls on the wrapped value, converting numbers, enums,
 * colors and arrays on the way. Material can only be built through CreateMaterial, which turns
 * Ruby nil into null. MaterialsObserver defines a Ruby subclass of Sketchup::MaterialsObserver
 * whose callbacks find the .NET observer for the Ruby receiver and pass it the wrapped material.
 */
using System;
using Eltador.Ruby;
using GlmSharp;
using System.Linq;

using IG = Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
	internal class Material : Entity, IG.IMaterial
	{
		/// <summary>
		/// Private, so every instance comes from CreateMaterial and never wraps Ruby nil.
		/// </summary>
		Material(RubyValue value) : base(value)
		{
		}

		public double Alpha
		{
			get => (double)RubyApi.rb_funcallv(RubyApi.Do, Value, "alpha");
			set => RubyApi.rb_funcallv(RubyApi.Do, Value, "alpha=", value);
		}

		/// <summary>
		/// Reads and writes go through the Color helper, which converts between the Ruby color
		/// value and a four-byte vector.
		/// </summary>
		public gvec4<byte> Color
		{
			get => RubyImpl.Sketchup.Color.ToGlm(
				RubyApi.rb_funcallv(RubyApi.Do, Value, "color"));

			set => RubyApi.rb_funcallv(RubyApi.Do, Value, "color=", RubyImpl.Sketchup.Color.ToRuby(value));
		}

		/// <summary>
		/// The Ruby integer result is cast straight to the enum, so its numeric values must match
		/// the ones Ruby returns.
		/// </summary>
		public IG.MaterialType MaterialType =>
			(IG.MaterialType)(int)RubyApi.rb_funcallv(RubyApi.Do, Value, "materialType");

		public IG.ColorizeType ColorizeType
		{
			get => (IG.ColorizeType)(int)RubyApi.rb_funcallv(RubyApi.Do, Value, "colorize_type");
			// The enum is converted to int first so the Ruby side receives a plain integer.
			set => RubyApi.rb_funcallv(RubyApi.Do, Value, "colorize_type=", (RubyValue)(int)value);
		}

		/// <summary>
		/// Each element of the returned Ruby array is converted to double separately.
		/// </summary>
		public double[] ColorizeDeltas => ((RubyValue[])RubyApi.rb_funcallv(RubyApi.Do, Value, "colorize_deltas"))
			.Select(x => (double)x)
			.ToArray();

		public string Name => (string)RubyApi.rb_funcallv(RubyApi.Do, Value, "name");

		public string DisplayName => (string)RubyApi.rb_funcallv(RubyApi.Do, Value, "display_name");

		public IG.ITexture Texture => 
			RubyImpl.Sketchup.Texture.Create(
				RubyApi.rb_funcallv(RubyApi.Do, Value, "texture"));

		private static readonly RubyValue ColorClass = RubyApi.Do.rb_const_get(Sketchup.SketchupModule, "Color");

		public bool UsesAlpha => (bool)RubyApi.rb_funcallv(RubyApi.Do, Value, "use_alpha?");

		/// <summary>
		/// The file name string is passed as is to the Ruby texture= method.
		/// </summary>
		public void SetTexture(string filename)
		{
			RubyApi.rb_funcallv(RubyApi.Do, Value, "texture=", filename);
		}

		public static IG.IMaterial CreateMaterial(RubyValue value)
		{
			if (value == RubyValue.Nil)
				return null;
			else
				return new Material(value);
		}
	}

	internal class Materials : RubyInstance, IG.IMaterials
	{
		static readonly RubyId IdAt = "at";
		static readonly RubyId IdLength = "length";

		public Materials(RubyValue value) : base(value)
		{
		}

		/// <summary>
		/// Reads length once, then calls at(i) for each index. Each element goes through
		/// CreateMaterial, so a nil entry becomes null in the result array.
		/// </summary>
		public IG.IMaterial[] GetAllMaterials()
		{
			var length = (int)RubyApi.rb_funcallv(RubyApi.Do, Value, IdLength);
			var values = new RubyValue[length];
			for (int i = 0; i < length; i++) {
				values[i] = RubyApi.rb_funcallv(RubyApi.Do, Value, IdAt, i);
			}

			return Array.ConvertAll(values, Material.CreateMaterial);
		}

		public IG.IMaterial Add(string name)
		{
			return Material.CreateMaterial(RubyApi.rb_funcallv(RubyApi.Do, Value, "add", name));
		}

		public void AddObserver(IG.IMaterialsObserver observer)
		{
			var rubyValue = MaterialsObserver.GetRubyValue(observer);
			RubyApi.rb_funcallv(RubyApi.Do, Value, "add_observer", rubyValue);
		}

		public void RemoveObserver(IG.IMaterialsObserver observer)
		{
			var rubyValue = MaterialsObserver.GetRubyValue(observer);
			RubyApi.rb_funcallv(RubyApi.Do, Value, "remove_observer", rubyValue);
		}

		static readonly RubyId IdCurrentGet = "current";
		static readonly RubyId IdCurrentSet = "current=";

		/// <summary>
		/// The setter only passes a real material when the value is this Material type; null or any
		/// other IMaterial implementation clears the current material by sending Ruby nil.
		/// </summary>
		public IG.IMaterial Current
		{
			get => Material.CreateMaterial(RubyApi.rb_funcallv(RubyApi.Do, Value, IdCurrentGet));
			set
			{
				var material = value as Material;
				if (material != null)
					RubyApi.rb_funcallv(RubyApi.Do, Value, IdCurrentSet, material.Value);
				else
					RubyApi.rb_funcallv(RubyApi.Do, Value, IdCurrentSet, RubyValue.Nil);
			}
		}
	}

	/// <summary>
	/// Creates the Ruby class Eltador::MaterialsObserver, a subclass of
	/// Sketchup::MaterialsObserver, and routes its callbacks to the .NET observer tied to each Ruby
	/// instance.
	/// </summary>
	internal static class MaterialsObserver
	{
		private static readonly RubyValue ThisClass;

		static MaterialsObserver()
		{
			var eltador = RubyApi.Do.rb_const_get(RubyApi.Object, "Eltador");
			var sketchup = RubyApi.Do.rb_const_get(RubyApi.Object, "Sketchup");
			var materialsObserver = RubyApi.Do.rb_const_get(sketchup, "MaterialsObserver");
			
			ThisClass = RubyApi.Do.rb_define_class_under(eltador, "MaterialsObserver", materialsObserver);

			// The allocation function gives Allocator the link between each Ruby instance and its
			// .NET observer, which Get(self) relies on in every callback.
			RubyApi.rb_define_alloc_func_safe(RubyApi.Do, ThisClass, Allocator<IG.IMaterialsObserver>.Allocate);

			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onMaterialAdd", OnMaterialAdd);
			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onMaterialChange", OnMaterialChange);
			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onMaterialRemove", OnMaterialRemove);
			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onMaterialUndoRedo", OnMaterialUndoRedo);
			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onMaterialSetCurrent", OnMaterialSetCurrent);
		}

		/// <summary>
		/// AddObserver and RemoveObserver both use this to obtain the Ruby object for the same .NET
		/// observer.
		/// </summary>
		public static RubyValue GetRubyValue(IG.IMaterialsObserver observer)
		{
			return Allocator<IG.IMaterialsObserver>.Get(observer, ThisClass);
		}

		/// <summary>
		/// The observer is called only when the material's IsDeleted is false, so add events for
		/// deleted materials are dropped.
		/// </summary>
		static RubyValue OnMaterialAdd(RubyValue self, RubyValue materials, RubyValue material)
		{
			var observer = Allocator<IG.IMaterialsObserver>.Get(self);
			var m = Material.CreateMaterial(material);
			if (!m.IsDeleted)
			{
				observer.OnMaterialAdd(m);
			}
			return RubyValue.Nil;
		}

		/// <summary>
		/// Uses the same deleted check as OnMaterialAdd before forwarding.
		/// </summary>
		static RubyValue OnMaterialChange(RubyValue self, RubyValue materials, RubyValue material)
		{
			var observer = Allocator<IG.IMaterialsObserver>.Get(self);
			var m = Material.CreateMaterial(material);
			if (!m.IsDeleted)
			{
				observer.OnMaterialChange(m);
			}
			return RubyValue.Nil;
		}

		/// <summary>
		/// Unlike add and change, remove, undo/redo and set-current events are forwarded with no
		/// deleted check.
		/// </summary>
		static RubyValue OnMaterialRemove(RubyValue self, RubyValue materials, RubyValue material)
		{
			Allocator<IG.IMaterialsObserver>.Get(self).OnMaterialRemove(Material.CreateMaterial(material));
			return RubyValue.Nil;
		}

		static RubyValue OnMaterialUndoRedo(RubyValue self, RubyValue materials, RubyValue material)
		{
			Allocator<IG.IMaterialsObserver>.Get(self).OnMaterialUndoRedo(Material.CreateMaterial(material));
			return RubyValue.Nil;
		}

		static RubyValue OnMaterialSetCurrent(RubyValue self, RubyValue materials, RubyValue material)
		{
			Allocator<IG.IMaterialsObserver>.Get(self).OnMaterialSetCurrent(Material.CreateMaterial(material));
			return RubyValue.Nil;
		}
	}
}
