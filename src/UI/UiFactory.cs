/*
 * Creates UI wrappers (toolbars, commands, menus, context-menu handlers and message boxes), all
 * through the Ruby UI module that the static constructor looks up once.
 */
using System;
using Eltador.Sketchup.SketchupApi.UI;
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;
using System.Runtime.InteropServices;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.UI
{
	public class UiFactory : IUiFactory
	{
		static UiFactory()
		{
			UiModule = RubyApi.Do.rb_const_get(RubyApi.Object, "UI");
		}

		public static RubyValue UiModule { get; }

		public IToolbar CreateToolbar(string name)
		{
			return new Toolbar(name);
		}

		public ICommand CreateCommand(string menuText)
		{
			return new Command(menuText);
		}

		public IMenu GetMenu(string name)
		{
			// Each call wraps the menu that Ruby returns for the name in a new Sketchup.Menu.
			return new Sketchup.Menu(RubyApi.rb_funcallv(RubyApi.Do, UiModule, "menu", name));
		}

		public void AddContextMenuHandler(Action<IMenu> contextFunction)
		{
			// Runs each time Ruby calls the context-menu handler and wraps its menu argument.
			// Exceptions go through RecoverFromException instead of escaping into Ruby.
			RubyApi.RubyBlockFunc function = (blockArg, data, numberOfParameters, parameters) =>
			{
				try
				{
					contextFunction(new Sketchup.Menu(blockArg));
					return RubyValue.Nil;
				}
				catch (Exception ex)
				{
					return RubyApi.RecoverFromException(ex);
				}
			};
			// Pinning keeps the delegate reachable after this method returns, because Ruby holds
			// on to the block for later context menus.
			GCHandle.Alloc(function);

			RubyApi.Do.rb_block_call(UiModule, "add_context_menu_handler", 0, new RubyValue[0], function, RubyValue.Nil);
		}

		public int CreateMessagebox(string message)
		{
			// Returns the result of Ruby's messagebox, converted to int.
			return (int)RubyApi.rb_funcallv(RubyApi.Do, UiModule, "messagebox", message);
		}
	}
}
