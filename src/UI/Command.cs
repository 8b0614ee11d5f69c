/*
 * Creates a Ruby UI::Command whose execute block and validation block call back into managed code
 * and raise Executed and CheckAvailability. The constructor starts with a nil Value, creates the
 * Ruby command with the execute block, and then registers the validation block on it. This order
 * matters because set_validation_proc is called on Value. Both blocks are kept in fields, so the
 * delegates stay referenced for as long as this object does.
 */
using System;
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.UI;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.UI
{
	internal class Command : RubyInstance, ICommand
	{
		private static readonly RubyValue CommandClass;

		static Command()
		{
			var uiModule = RubyApi.Do.rb_const_get(RubyApi.Object, "UI");
			CommandClass = RubyApi.Do.rb_const_get(uiModule, "Command");
		}

		public event EventHandler Executed;
		public event EventHandler<CommandAvailabilityEventArgs> CheckAvailability;

		private readonly RubyApi.RubyBlockFunc _availabilityFunc;
		private readonly RubyApi.RubyBlockFunc _executeFunc;

		public Command(string menuText) : base(RubyValue.Nil)
		{
			_executeFunc = (arg, data, parameters, values) =>
			{
				try
				{
					Executed?.Invoke(this, EventArgs.Empty);
				}
				catch (Exception ex)
				{
					// An exception from a handler is caught and passed to RecoverFromException,
					// and that result is what Ruby receives.
					return RubyApi.RecoverFromException(ex);
				}
				return RubyValue.Nil;
			};

			Value = RubyApi.Do.rb_block_call(CommandClass, "new", 1, new RubyValue[] { menuText }, _executeFunc, RubyValue.Nil);
			_availabilityFunc = (arg, data, parameters, values) =>
			{
				// Commands start out enabled and unchecked; handlers only change these flags.
				var args = new CommandAvailabilityEventArgs { IsEnabled = true };
				try
				{
					CheckAvailability?.Invoke(this, args);
				}
				catch (Exception ex)
				{
					// Handler errors are only logged here, and the flags as they stood at that
					// point are still returned.
					RubyApi.LogException(ex);
				}

				// A checked command returns 8 whatever IsEnabled is. Otherwise the result is 0
				// when enabled and 1 when disabled; for example, IsChecked false with IsEnabled
				// false gives 1.
				return (RubyValue)(args.IsChecked ? 8 : (args.IsEnabled ? 0 : 1));
			};
			RubyApi.Do.rb_block_call(Value, "set_validation_proc", 0, null, _availabilityFunc,
				RubyValue.Nil);
		}

		public string MenuText
		{
			get => (string) RubyApi.rb_funcallv(RubyApi.Do, Value, "menu_text");
			set => RubyApi.rb_funcallv(RubyApi.Do, Value, "menu_text=", value);
		}

		public string StatusBarText
		{
			get => (string) RubyApi.rb_funcallv(RubyApi.Do, Value, "status_bar_text");
			set => RubyApi.rb_funcallv(RubyApi.Do, Value, "status_bar_text=", value);
		}

		public string ToolTip
		{
			get => (string)RubyApi.rb_funcallv(RubyApi.Do, Value, "tooltip");
			set => RubyApi.rb_funcallv(RubyApi.Do, Value, "tooltip=", value);
		}

		public string SmallIconPath
		{
			get => (string)RubyApi.rb_funcallv(RubyApi.Do, Value, "small_icon");
			set => RubyApi.rb_funcallv(RubyApi.Do, Value, "small_icon=", value);
		}

		public string LargeIconPath
		{
			get => (string)RubyApi.rb_funcallv(RubyApi.Do, Value, "large_icon");
			set => RubyApi.rb_funcallv(RubyApi.Do, Value, "large_icon=", value);
		}
	}
}
