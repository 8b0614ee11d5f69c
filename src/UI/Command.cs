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
			var uiModule = RubyApi.Do.rb_const_get(RubyApi.Object, (RubyId)"UI");
			CommandClass = RubyApi.Do.rb_const_get(uiModule, (RubyId)"Command");
		}

		public event EventHandler Executed;
		public event EventHandler<CommandAvailabilityEventArgs> CheckAvailability;

		/// <summary>
		/// Delegates are held in fields so the native callbacks stay reachable while this Command
		/// lives.
		/// </summary>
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
					// Exceptions must not unwind through the Ruby C frames, so they are converted
					// to a Ruby-side return value.
					return RubyApi.RecoverFromException(ex);
				}
				return RubyValue.Nil;
			};

			// The block given to UI::Command.new runs on each activation, so the delegate is
			// created before the Ruby object exists.
			Value = RubyApi.Do.rb_block_call(CommandClass, (RubyId)"new", 1, new RubyValue[] { (RubyValue)menuText }, _executeFunc, RubyValue.Nil);
			_availabilityFunc = (arg, data, parameters, values) =>
			{
				var args = new CommandAvailabilityEventArgs { IsEnabled = true };
				try
				{
					CheckAvailability?.Invoke(this, args);
				}
				catch (Exception ex)
				{
					RubyApi.LogException(ex);
				}

				// Availability comes back as a state code: checked wins over enabled, 0 means
				// enabled and 1 means disabled. It defaults to enabled when no handler changes it
				// or a handler throws.
				return (RubyValue)(args.IsChecked ? 8 : (args.IsEnabled ? 0 : 1));
			};
			RubyApi.Do.rb_block_call(Value, (RubyId)"set_validation_proc", 0, null, _availabilityFunc,
				RubyValue.Nil);
		}

		public string MenuText
		{
			get => (string) RubyApi.rb_funcallv(RubyApi.Do, Value, (RubyId)"menu_text");
			set => RubyApi.rb_funcallv(RubyApi.Do, Value, (RubyId)"menu_text=", (RubyValue)value);
		}

		public string StatusBarText
		{
			get => (string) RubyApi.rb_funcallv(RubyApi.Do, Value, (RubyId)"status_bar_text");
			set => RubyApi.rb_funcallv(RubyApi.Do, Value, (RubyId)"status_bar_text=", (RubyValue)value);
		}

		public string ToolTip
		{
			get => (string)RubyApi.rb_funcallv(RubyApi.Do, Value, (RubyId)"tooltip");
			set => RubyApi.rb_funcallv(RubyApi.Do, Value, (RubyId)"tooltip=", (RubyValue)value);
		}

		public string SmallIconPath
		{
			get => (string)RubyApi.rb_funcallv(RubyApi.Do, Value, (RubyId)"small_icon");
			set => RubyApi.rb_funcallv(RubyApi.Do, Value, (RubyId)"small_icon=", (RubyValue)value);
		}

		public string LargeIconPath
		{
			get => (string)RubyApi.rb_funcallv(RubyApi.Do, Value, (RubyId)"large_icon");
			set => RubyApi.rb_funcallv(RubyApi.Do, Value, (RubyId)"large_icon=", (RubyValue)value);
		}
	}
}
