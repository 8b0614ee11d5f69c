/*
 * Wraps SketchUp Ruby layer, layer folder and layer collection objects as .NET interface
 * implementations, and forwards Ruby layer-collection callbacks to .NET observers. Every property
 * makes a Ruby method call on the wrapped value through RubyApi.rb_funcallv and casts or wraps
 * what comes back, so no result is cached. Layer's static constructor evaluates a Ruby helper
 * class once, before any Layer member runs. LayersObserver registers a Ruby subclass whose
 * callback methods find the .NET observer behind the Ruby receiver and pass it freshly wrapped
 * arguments.
 */
using System;
using GlmSharp;
using Eltador.Ruby;

using IG = Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
	internal class Layer : Entity, IG.ILayer
	{
		/// <summary>
		/// Method-name symbols are built once per type and reused on every call.
		/// </summary>
		static readonly RubyId IdVisible = "visible?";
		static readonly RubyId IdName = "name";
		static readonly RubyId IdFolder = "folder";

		/// <summary>
		/// Set once by the static constructor to the Ruby class defined by the evaluated script.
		/// </summary>
		static readonly RubyValue LayerHelperClass;

		/// <summary>
		/// The string constant must stay equal to the method name defined in the Ruby script below,
		/// or IsLayerZero calls an undefined method.
		/// </summary>
		const string CheckLayerZeroName = "check_layer_zero";
		static readonly RubyId CheckLayerZero = CheckLayerZeroName;

		static Layer()
		{
			// check_layer_zero returns the result of comparing the layer with nil, or -1 if that
			// comparison raises.
			const string ScriptCreateLayerHelperClass = @"
module Eltador
	class LayerHelperClass
		def self.check_layer_zero(layer)
            begin
	            layer <=> nil
            rescue
                -1
            end
        end
	end
end
";

			// The script has to be evaluated before the constant lookup below, since it is what
			// defines LayerHelperClass.
			RubyApi.Do.rb_eval_string(ScriptCreateLayerHelperClass);

			// rb_define_module returns the existing Eltador module that the eval just created,
			// rather than defining a new one.
			var eltador = RubyApi.Do.rb_define_module("Eltador");

			LayerHelperClass = RubyApi.Do.rb_const_get(eltador, "LayerHelperClass");
		}

		public Layer(RubyValue value) : base(value)
		{
		}

		public bool IsVisible => (bool)RubyApi.rb_funcallv(RubyApi.Do, Value, IdVisible);// visible?

		/// <summary>
		/// True only when the Ruby helper's result converts to 0. A raised comparison yields -1 and
		/// so reads as false.
		/// </summary>
		public bool IsLayerZero => (int)RubyApi.rb_funcallv(RubyApi.Do, LayerHelperClass, CheckLayerZero, Value) == 0;

		public string Name => (string)RubyApi.rb_funcallv(RubyApi.Do, Value, IdName);

		/// <summary>
		/// A Ruby nil folder becomes a null .NET folder through CreateLayerFolder.
		/// </summary>
		public IG.ILayerFolder Folder => LayerFolder.CreateLayerFolder(RubyApi.rb_funcallv(RubyApi.Do, Value, IdFolder));
	}

	internal class LayerFolder : Entity, IG.ILayerFolder
	{
		static readonly RubyId IdVisible = "visible?";

		static readonly RubyId IdFolders = "folders";
		static readonly RubyId IdFolder = "folder";
		static readonly RubyId IdLayers = "layers";

		public LayerFolder(RubyValue value) : base(value)
		{
		}

		/// <summary>
		/// Maps Ruby nil to null so callers get null rather than a wrapper around nil.
		/// </summary>
		public static IG.ILayerFolder CreateLayerFolder(RubyValue value)
		{
			if (value == RubyValue.Nil)
				return null;
			else
				return new LayerFolder(value);
		}

		public bool IsVisible => (bool)RubyApi.rb_funcallv(RubyApi.Do, Value, IdVisible);// visible?

		/// <summary>
		/// Each element is wrapped directly, without the nil-to-null mapping used by
		/// CreateLayerFolder.
		/// </summary>
		public IG.ILayerFolder[] Folders => Array.ConvertAll(
			(RubyValue[])RubyApi.rb_funcallv(RubyApi.Do, Value, IdFolders),
			value => new LayerFolder(value));

		public IG.ILayerFolder Folder => CreateLayerFolder(
			RubyApi.rb_funcallv(RubyApi.Do, Value, IdFolder));

		public IG.ILayer[] Layers => Array.ConvertAll(
			(RubyValue[])RubyApi.rb_funcallv(RubyApi.Do, Value, IdLayers),
			value => new Layer(value));
	}

	internal class Layers : Entity, IG.ILayers
	{
		static readonly RubyId IdAt = "at";

		public Layers(RubyValue value) : base(value)
		{
		}

		public void AddObserver(IG.ILayersObserver observer)
		{
			RubyApi.rb_funcallv(RubyApi.Do, Value, "add_observer", LayersObserver.GetRubyValue(observer));
		}

		public void RemoveObserver(IG.ILayersObserver observer)
		{
			RubyApi.rb_funcallv(RubyApi.Do, Value, "remove_observer", LayersObserver.GetRubyValue(observer));
		}

		/// <summary>
		/// Builds the array by index: it reads length once, then calls at(i) for 0 to length-1.
		/// With a length of 3 it calls at(0), at(1) and at(2).
		/// </summary>
		public IG.ILayer[] GetAllLayers()
		{
			var length = (int)RubyApi.rb_funcallv(RubyApi.Do, Value, "length");
			var values = new RubyValue[length];
			for (int i = 0; i < length; i++) {
				values[i] = RubyApi.rb_funcallv(RubyApi.Do, Value, IdAt, i);
			}
			return Array.ConvertAll(values, value => new Layer(value));
		}
	}

	/// <summary>
	/// Creates the Ruby class Eltador::LayersObserver, a subclass of Sketchup::LayersObserver, and
	/// routes each of its callbacks to the .NET observer tied to the Ruby instance.
	/// </summary>
	internal static class LayersObserver
	{
		private static readonly RubyValue ThisClass;

		static LayersObserver()
		{
			var eltador = RubyApi.Do.rb_const_get(RubyApi.Object, "Eltador");
			var sketchup = RubyApi.Do.rb_const_get(RubyApi.Object, "Sketchup");
			var layersObserver = RubyApi.Do.rb_const_get(sketchup, "LayersObserver");

			// Requires the Eltador and Sketchup constants to exist already, or the static
			// constructor throws on first use.
			ThisClass = RubyApi.Do.rb_define_class_under(eltador, "LayersObserver", layersObserver);

			// The allocation function lets Allocator associate each Ruby instance of this class
			// with a .NET observer, which the callbacks look up later.
			RubyApi.rb_define_alloc_func_safe(RubyApi.Do, ThisClass, Allocator<IG.ILayersObserver>.Allocate);

			// Each Ruby callback name is bound to the static method below that takes the same
			// arguments.
			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onCurrentLayerChanged", OnCurrentLayerChanged);
			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onLayerAdded", OnLayerAdded);
			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onLayerChanged", OnLayerChanged);
			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onLayerRemoved", OnLayerRemoved);
			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onRemoveAllLayers", OnRemoveAllLayers);
			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onLayerFolderChanged", OnLayerFolderChanged);
			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onLayerFolderRemoved", OnLayerFolderRemoved);
			RubyApi.rb_define_method(RubyApi.Do, ThisClass, "onParentFolderChanged", OnParentFolderChanged);
		}

		/// <summary>
		/// Returns the Ruby object of class ThisClass for the given .NET observer, so add_observer
		/// and remove_observer receive a Ruby value.
		/// </summary>
		public static RubyValue GetRubyValue(IG.ILayersObserver observer)
		{
			return Allocator<IG.ILayersObserver>.Get(observer, ThisClass);
		}

		/// <summary>
		/// Every callback wraps the Ruby arguments in new .NET wrappers, calls the matching
		/// observer method and returns Ruby nil.
		/// </summary>
		static RubyValue OnCurrentLayerChanged(RubyValue self, RubyValue layers, RubyValue layer)
		{
			Allocator<IG.ILayersObserver>.Get(self).OnCurrentLayerChanged(new Layers(layers), new Layer(layer));
			return RubyValue.Nil;
		}

		static RubyValue OnLayerAdded(RubyValue self, RubyValue layers, RubyValue layer)
		{
			Allocator<IG.ILayersObserver>.Get(self).OnLayerAdded(new Layers(layers), new Layer(layer));
			return RubyValue.Nil;
		}

		static RubyValue OnLayerChanged(RubyValue self, RubyValue layers, RubyValue layer)
		{
			Allocator<IG.ILayersObserver>.Get(self).OnLayerChanged(new Layers(layers), new Layer(layer));
			return RubyValue.Nil;
		}

		/// <summary>
		/// The layer argument is received but only the collection is passed to the observer.
		/// </summary>
		static RubyValue OnLayerRemoved(RubyValue self, RubyValue layers, RubyValue layer)
		{
			Allocator<IG.ILayersObserver>.Get(self).OnLayerRemoved(new Layers(layers));
			return RubyValue.Nil;
		}

		static RubyValue OnRemoveAllLayers(RubyValue self, RubyValue layers)
		{
			Allocator<IG.ILayersObserver>.Get(self).OnRemoveAllLayers(new Layers(layers));
			return RubyValue.Nil;
		}

		static RubyValue OnLayerFolderChanged(RubyValue self, RubyValue layers, RubyValue folder)
		{
			Allocator<IG.ILayersObserver>.Get(self).OnLayerFolderChanged(new Layers(layers), new LayerFolder(folder));
			return RubyValue.Nil;
		}

		static RubyValue OnLayerFolderRemoved(RubyValue self, RubyValue layers, RubyValue folder)
		{
			// As with OnLayerRemoved, the folder argument is not passed on.
			Allocator<IG.ILayersObserver>.Get(self).OnLayerFolderRemoved(new Layers(layers));
			return RubyValue.Nil;
		}

		static RubyValue OnParentFolderChanged(RubyValue self, RubyValue layers, RubyValue layer)
		{
			Allocator<IG.ILayersObserver>.Get(self).OnParentFolderChanged(new Layers(layers), new Layer(layer));
			return RubyValue.Nil;
		}
	}
}
