using System;
using System.Collections.Generic;

namespace Eltador.Ruby
{
	/// <summary>
	/// Ties managed objects to Ruby objects of a class whose allocator is <see cref="Allocate"/>:
	/// one Ruby object per managed object and class, kept alive for the rest of the process.
	/// </summary>
	public static class Allocator<T> where T : class
	{
		public static RubyValue Allocate(RubyValue rubyClass) => Allocations.Allocate(rubyClass);

		/// <summary>
		/// The Ruby object for <paramref name="instance"/>, made from <paramref name="rubyClass"/>
		/// the first time.
		/// </summary>
		public static RubyValue Get(T instance, RubyValue rubyClass) => Allocations.Get(instance, rubyClass);

		/// <summary>
		/// The managed object behind a Ruby object that was made through <see cref="Get(T, RubyValue)"/>.
		/// </summary>
		public static T Get(RubyValue self) => (T)Allocations.Instances[self];
	}

	/// <summary>
	/// Shared by every Allocator&lt;T&gt;, so a class whose allocator was set by another T still
	/// works.
	/// </summary>
	internal static class Allocations
	{
		public static readonly Dictionary<RubyValue, object> Instances = new();
		private static readonly Dictionary<(object, RubyValue), RubyValue> Values = new();
		private static object _pending;

		public static RubyValue Allocate(RubyValue rubyClass)
		{
			var value = RubyApi.Native.rb_data_object_wrap(rubyClass, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
			RubyApi.Native.rb_gc_register_mark_object(value);
			if (_pending != null) Instances[value] = _pending;
			return value;
		}

		public static RubyValue Get(object instance, RubyValue rubyClass)
		{
			if (Values.TryGetValue((instance, rubyClass), out var value)) return value;
			_pending = instance;
			try
			{
				value = RubyApi.Do.rb_class_new_instance(0, [], rubyClass);
			}
			finally
			{
				_pending = null;
			}

			Values[(instance, rubyClass)] = value;
			return value;
		}
	}
}
