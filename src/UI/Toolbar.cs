/*
 * Creates a Ruby UI::Toolbar with the given name and passes item, separator and visibility calls
 * on to it. Each added command is handed to Ruby as its Value and pinned with a GCHandle.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.UI;
using System;
using System.Runtime.InteropServices;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.UI
{
	internal class Toolbar : RubyInstance, IToolbar
	{
		private static readonly RubyValue ToolbarClass;

		static Toolbar()
		{
			var uiModule = RubyApi.Do.rb_const_get(RubyApi.Object, "UI");
			ToolbarClass = RubyApi.Do.rb_const_get(uiModule, "Toolbar");
		}

		public Toolbar(string name) : base(RubyValue.Nil)
		{
			Value = RubyApi.rb_funcallv(RubyApi.Do, ToolbarClass, "new", name);
		}

		public void AddItem(ICommand command)
		{
			// The cast requires a Ruby-backed ICommand such as Command; any other implementation
			// throws InvalidCastException.
			RubyApi.rb_funcallv(RubyApi.Do, Value, "add_item", ((IRubyInstance)command).Value);

			// Lock managed object to prevent it from getting garbage collected
			GCHandle.Alloc(command);
		}

		public void AddSeparator()
		{
			RubyApi.rb_funcallv(RubyApi.Do, Value, "add_separator");
		}

		public void Show()
		{
			RubyApi.rb_funcallv(RubyApi.Do, Value, "show");
		}

		public void Hide()
		{
			RubyApi.rb_funcallv(RubyApi.Do, Value, "hide");
		}

		public void Restore()
		{
			RubyApi.rb_funcallv(RubyApi.Do, Value, "restore");
		}

		public bool IsVisible => (bool)RubyApi.rb_funcallv(RubyApi.Do, Value, "visible?");
	}
}
