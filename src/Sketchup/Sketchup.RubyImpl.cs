/*
 * Gives .NET access to the SketchUp Ruby module. The static constructor caches the Sketchup
 * module, the GC class and the version number, defines the Eltador module and runs the Layer and
 * PolygonMesh static constructors. Most instance members forward one call to Ruby and convert the
 * result. Common observers are queued until a top-level Common constant with add_observer exists:
 * the first queued observer starts a repeating one-second UI timer whose callback,
 * SearchForCommon, stops the timer, attaches every queued observer and sets _hasCommon.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
	/// <see cref="ISketchup"/>
	public class Sketchup : ISketchup
	{
		/// <summary>
		/// Defines the Eltador module that the observer classes look up in their own static
		/// constructors.
		/// </summary>
		static Sketchup()
		{
			SketchupModule = RubyApi.Do.rb_const_get(RubyApi.Object, "Sketchup");
			GcClass = RubyApi.Do.rb_const_get(RubyApi.Object, "GC");
			VersionNumber = (long)RubyApi.Do.rb_funcallv(SketchupModule, "version_number");

			RubyApi.Do.rb_define_module("Eltador");

			InitializeRubyEvalCode();
		}

		private static void InitializeRubyEvalCode()
		{
			// RunClassConstructor runs each type's static constructor now, within this one, rather
			// than at first use; it does nothing if that constructor has already run.
			RuntimeHelpers.RunClassConstructor(typeof(Layer).TypeHandle);
			RuntimeHelpers.RunClassConstructor(typeof(Geom.PolygonMesh).TypeHandle);
		}

		/// <summary>Gets the SketchUp module object.</summary>
		public static RubyValue SketchupModule { get; }

		/// <summary>
		/// Gets the garbage collector.
		/// </summary>
		public static RubyValue GcClass { get; }

		/// <summary>
		/// Gets the SketchUp version number.
		/// </summary>
		public static long VersionNumber { get; }

		/// <summary>
		/// Gets the active <see cref="IModel" /> model.
		/// </summary>
		/// <value>
		/// The active <see cref="IModel" /> model.
		/// </value>
		public IModel ActiveModel
		{
			get
			{
				var model = RubyApi.Do.rb_funcallv(SketchupModule, "active_model");
				// active_model gives nil when no model is active, and that is returned as null.
				if (model == RubyValue.Nil)
				{
					return null;
				}

				return new Model(model);
			}
		}

		/// <summary>
		/// Gets the version.
		/// </summary>
		/// <value>
		/// The version.
		/// </value>
		public string Version
		{
			get
			{
				string appName = (string)RubyApi.Do.rb_funcallv(SketchupModule, "app_name");
				string version = (string)RubyApi.Do.rb_funcallv(SketchupModule, "version");
				// The application name and version are joined with one space.
				return appName + " " + version;
			}
		}

		long ISketchup.VersionNumber => VersionNumber;

		public void AddObserver(IAppObserver observer)
		{
			var rubyObserver = AppObserver.GetRubyValue(observer);
			RubyApi.Do.rb_funcallv(SketchupModule, "add_observer", rubyObserver);
		}

		/// <summary>
		/// Holds Common observers until Common is found; the list also serves as the lock guarding
		/// itself and _hasCommon.
		/// </summary>
		private readonly List<ICommonObserver> _unregisteredCommonObservers = new List<ICommonObserver>();
		public void AddObserver(ICommonObserver observer)
		{
			lock (_unregisteredCommonObservers)
			{
				// Once Common has been found, observers are added at once; on this path
				// OnObserverAttached is not called.
				if (_hasCommon)
				{
					var rubyObserver = CommonObserver.GetRubyValue(observer);
					var common = RubyApi.Do.rb_const_get(RubyApi.Object, "Common");
					RubyApi.Do.rb_funcallv(common, "add_observer", rubyObserver);
					return;
				}

				_unregisteredCommonObservers.Add(observer);
				// Only the first queued observer starts the timer, so one poller serves the whole
				// list.
				if (_unregisteredCommonObservers.Count == 1)
				{
					var ui = RubyApi.Do.rb_const_get(RubyApi.Object, "UI");
					// Keeping the delegate in a field keeps it referenced by this instance while
					// Ruby holds the callback.
					_timerFunc = SearchForCommon;
					// The timer fires every 1 second and repeats (True); its id is kept so
					// SearchForCommon can stop it.
					_timerId = (int)RubyApi.Do.rb_block_call(ui, "start_timer",
						2, new RubyValue[] { 1, RubyValue.True }, _timerFunc, RubyValue.Nil);
				}
			}
		}

		public int AddObserver(IFrameChangeObserver observer)
		{
			var rubyObserver = FrameChangeObserver.GetRubyValue(observer);
			var pages = RubyApi.Do.rb_const_get(SketchupModule, "Pages");
			// The returned id is what RemoveObserver(int) takes to remove this observer.
			return (int)RubyApi.Do.rb_funcallv(pages, "add_frame_change_observer", rubyObserver);
		}

		public void RemoveObserver(int frameChangeObserverId)
		{
			var pages = RubyApi.Do.rb_const_get(SketchupModule, "Pages");
			RubyApi.Do.rb_funcallv(pages, "remove_frame_change_observer", frameChangeObserverId);
		}

		private bool _hasCommon = false;
		private RubyApi.RubyBlockFunc _timerFunc;
		private int _timerId;
		private RubyValue SearchForCommon(RubyValue blockarg, RubyValue data, int numberOfParameters, RubyValue[] parameters)
		{
			// Until Common is defined and responds to add_observer, each tick does nothing and the
			// timer keeps running.
			if ((bool)RubyApi.Do.rb_funcallv(RubyApi.Object, "const_defined?", "Common"))
			{
				var common = RubyApi.Do.rb_const_get(RubyApi.Object, "Common");
				if ((bool)RubyApi.Do.rb_funcallv(common, "respond_to?", "add_observer"))
				{
					var ui = RubyApi.Do.rb_const_get(RubyApi.Object, "UI");
					// The timer is stopped before the queued observers are attached.
					RubyApi.Do.rb_funcallv(ui, "stop_timer", _timerId);

					lock (_unregisteredCommonObservers)
					{
						foreach (var observer in _unregisteredCommonObservers)
						{
							// Each queued observer is told it is attached just before its Ruby
							// object is added to Common.
							observer.OnObserverAttached();
							var rubyObserver = CommonObserver.GetRubyValue(observer);
							RubyApi.Do.rb_funcallv(common, "add_observer", rubyObserver);
						}
						// Setting the flag inside the lock means an AddObserver waiting on the
						// lock afterwards sees it and adds its observer directly instead of
						// queueing it.
						_hasCommon = true;
					}
				}
			}
			return RubyValue.Nil;
		}

		public void SetStatusText(string statusText)
		{
			RubyApi.Do.rb_funcallv(SketchupModule, "set_status_text", statusText);
		}
		public void SetVcbText(string label, string value)
		{
			// The label goes to status field 1 and the value to field 2 of set_status_text.
			RubyApi.Do.rb_funcallv(SketchupModule, "set_status_text", label, 1);
			RubyApi.Do.rb_funcallv(SketchupModule, "set_status_text", value, 2);
		}

		/// <summary>
		/// Gets a length from Sketchup.
		/// </summary>
		/// <param name="length">The length in inches, the host's own unit.</param>
		/// <returns>A string</returns>
		public string FormatLength(double length)
		{
			var lengthClass = RubyApi.Do.rb_const_get(RubyApi.Object, "Length");
			// Builds a Ruby Length from the inch value and returns its to_s string.
			var rubyObject = RubyApi.Do.rb_funcallv(lengthClass, "new", length);
			return (string)RubyApi.Do.rb_funcallv(rubyObject, "to_s");
		}

		public void RegisterTimer(Action action, TimeSpan interval)
		{
			var ui = RubyApi.Do.rb_const_get(RubyApi.Object, "UI");
			RubyApi.RubyBlockFunc callback = (RubyValue blockArg, RubyValue data, int numberOfParameters, RubyValue[] parameters) =>
			{
				action();
				return RubyValue.Nil;
			};
			// The interval is passed as fractional seconds, so 500 ms becomes 0.5; True makes the
			// timer repeat.
			RubyApi.Do.rb_block_call(ui, "start_timer", 2, new RubyValue[] { interval.TotalSeconds, RubyValue.True }, callback, RubyValue.Nil);

			// The GCHandle is not stored or freed, so the callback delegate stays alive for the
			// rest of the process while the timer may call it.
			GCHandle.Alloc(callback);
		}

		public bool OpenFile(string filename)
		{
			return (bool)RubyApi.Do.rb_funcallv(SketchupModule, "open_file", filename);
		}

		public void RefreshToolbars()
		{
			RubyValue ui = RubyApi.Do.rb_const_get(RubyApi.Object, "UI");
			RubyApi.Do.rb_funcallv(ui, "refresh_toolbars");
		}
	}
}
