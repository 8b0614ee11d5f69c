using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Eltador.Ruby
{
	/// <summary>
	/// The type of <see cref="RubyApi.Do"/>: every call of RubyApi can be written as
	/// RubyApi.rb_x(RubyApi.Do, ...) or as RubyApi.Do.rb_x(...).
	/// </summary>
	public sealed class RubyRuntime
	{
		internal RubyRuntime()
		{
		}
	}

	/// <summary>
	/// The Do.rb_x forms of the RubyApi calls that managed code also makes as rb_x(Do, ...).
	/// </summary>
	public static class RubyRuntimeExtensions
	{
		public static RubyValue rb_funcallv(this RubyRuntime runtime, RubyValue receiver, RubyId method, params RubyValue[] args) =>
			RubyApi.rb_funcallv(runtime, receiver, method, args);

		public static void rb_define_method(this RubyRuntime runtime, RubyValue rubyClass, string name, RubyApi.RubyFunc0 function) =>
			RubyApi.rb_define_method(runtime, rubyClass, name, function);

		public static void rb_define_method(this RubyRuntime runtime, RubyValue rubyClass, string name, RubyApi.RubyFunc1 function) =>
			RubyApi.rb_define_method(runtime, rubyClass, name, function);

		public static void rb_define_method(this RubyRuntime runtime, RubyValue rubyClass, string name, RubyApi.RubyFunc2 function) =>
			RubyApi.rb_define_method(runtime, rubyClass, name, function);

		public static void rb_define_method(this RubyRuntime runtime, RubyValue rubyClass, string name, RubyApi.RubyFunc3 function) =>
			RubyApi.rb_define_method(runtime, rubyClass, name, function);

		public static void rb_define_method(this RubyRuntime runtime, RubyValue rubyClass, string name, RubyApi.RubyFunc function) =>
			RubyApi.rb_define_method(runtime, rubyClass, name, function);

		public static void rb_define_alloc_func_safe(this RubyRuntime runtime, RubyValue rubyClass, RubyApi.RubyAllocFunc function) =>
			RubyApi.rb_define_alloc_func_safe(runtime, rubyClass, function);
	}

	/// <summary>
	/// A Ruby error that reached managed code, with Ruby's class and message.
	/// </summary>
	public class RubyException(string message) : Exception(message);

	/// <summary>
	/// Ruby's C API, as the wrappers use it. Every call that can raise goes through a Ruby helper
	/// that rescues, so a Ruby error arrives as a <see cref="RubyException"/> instead of a longjmp
	/// across managed frames. All calls must happen on the thread that initialized Ruby.
	/// </summary>
	public static class RubyApi
	{
		public delegate RubyValue RubyFunc0(RubyValue self);
		public delegate RubyValue RubyFunc1(RubyValue self, RubyValue arg1);
		public delegate RubyValue RubyFunc2(RubyValue self, RubyValue arg1, RubyValue arg2);
		public delegate RubyValue RubyFunc3(RubyValue self, RubyValue arg1, RubyValue arg2, RubyValue arg3);
		public delegate RubyValue RubyFunc(int numberOfParameters, RubyValue[] parameters, RubyValue self);
		public delegate RubyValue RubyBlockFunc(RubyValue blockArg, RubyValue data, int numberOfParameters, RubyValue[] parameters);
		public delegate RubyValue RubyAllocFunc(RubyValue rubyClass);
		public delegate int RubyForeachFunc(RubyValue key, RubyValue value, RubyValue data);

		private delegate RubyValue NativeFunc(int argc, IntPtr argv, RubyValue self);
		private delegate RubyValue NativeBlockFunc(RubyValue blockArg, RubyValue data, int argc, IntPtr argv, RubyValue blockArgument);

		public static readonly RubyRuntime Do = new();

		/// <summary>Ruby's Object class.</summary>
		public static RubyValue Object => Native.ObjectClass;

		/// <summary>Delegates handed to Ruby as methods live as long as the process.</summary>
		private static readonly List<Delegate> MethodDelegates = new();

		/// <summary>The native side of each block function lives as long as the function does.</summary>
		private static readonly ConditionalWeakTable<RubyBlockFunc, NativeBlockFunc> BlockDelegates = new();

		private const string InteropScript = @"
module Eltador
	module Interop
		ERROR = Object.new
		KEEP = Array.new(4096)
		HELD = Hash.new(0).compare_by_identity
		def self.hold(value)
			HELD[value] += 1
		end
		def self.release(value)
			HELD.delete(value) if (HELD[value] -= 1) <= 0
		end
		def self.call(receiver, method, args, block)
			receiver.__send__(method, *args, &block)
		rescue Exception => e
			@error = e
			ERROR
		end
		def self.last_error
			error, @error = @error, nil
			describe(error)
		end
		def self.describe(error)
			""#{error.class}: #{error.message}""
		end
	end
end
";

		public static RubyValue rb_funcallv(RubyRuntime _, RubyValue receiver, RubyId method, params RubyValue[] args)
		{
			return Call(receiver, method, args ?? [], Native.Nil);
		}

		/// <summary>
		/// Calls the method with a block that runs <paramref name="function"/>; the block's first
		/// argument comes as blockArg, all of them as parameters.
		/// </summary>
		public static RubyValue rb_block_call(this RubyRuntime _, RubyValue receiver, RubyId method, int argc, RubyValue[] argv,
			RubyBlockFunc function, RubyValue data)
		{
			var native = BlockDelegates.GetValue(function, f => (blockArg, d, count, values, blockArgument) =>
				f(blockArg, d, count, ToArray(count, values)));
			var proc = Keep(Native.rb_proc_new(Marshal.GetFunctionPointerForDelegate(native), data));
			return Call(receiver, method, (argv ?? []).Take(argc).ToArray(), proc);
		}

		public static RubyValue rb_const_get(this RubyRuntime _, RubyValue module, RubyId name)
		{
			return Call(module, "const_get", [(RubyValue)name], Native.Nil);
		}

		public static RubyValue rb_class_new_instance(this RubyRuntime _, int argc, RubyValue[] argv, RubyValue rubyClass)
		{
			return Call(rubyClass, "new", (argv ?? []).Take(argc).ToArray(), Native.Nil);
		}

		public static RubyValue rb_class_get_superclass(this RubyRuntime _, RubyValue rubyClass)
		{
			return Call(rubyClass, "superclass", [], Native.Nil);
		}

		public static RubyValue rb_define_module(this RubyRuntime _, string name) => Native.rb_define_module(name);

		public static RubyValue rb_define_class_under(this RubyRuntime _, RubyValue outer, string name, RubyValue superClass)
		{
			return Native.rb_define_class_under(outer, name, superClass);
		}

		/// <summary>
		/// Evaluates Ruby code and gives its value; a Ruby error becomes a RubyException.
		/// </summary>
		public static RubyValue rb_eval_string(this RubyRuntime _, string code)
		{
			var result = Native.rb_eval_string_protect(code, out var state);
			if (state != 0)
			{
				var error = Native.rb_errinfo();
				Native.rb_set_errinfo(Native.Nil);
				throw new RubyException(Call(Native.InteropModule, "describe", [error], Native.Nil));
			}

			return Keep(result);
		}

		public static RubyValue rb_ary_new_from_values(this RubyRuntime _, long count, params RubyValue[] values)
		{
			return Keep(Native.rb_ary_new_from_values(count, values));
		}

		public static RubyValue rb_hash_aref(this RubyRuntime _, RubyValue hash, RubyValue key)
		{
			return Keep(Native.rb_hash_aref(hash, key));
		}

		/// <summary>
		/// Calls <paramref name="function"/> for each pair; it returns 0 to go on.
		/// </summary>
		public static void rb_hash_foreach(this RubyRuntime _, RubyValue hash, RubyForeachFunc function, RubyValue data)
		{
			Native.rb_hash_foreach(hash, Marshal.GetFunctionPointerForDelegate(function), data);
			GC.KeepAlive(function);
		}

		public static void rb_define_method(RubyRuntime _, RubyValue rubyClass, string name, RubyFunc0 function) =>
			DefineMethod(rubyClass, name, function, 0);

		public static void rb_define_method(RubyRuntime _, RubyValue rubyClass, string name, RubyFunc1 function) =>
			DefineMethod(rubyClass, name, function, 1);

		public static void rb_define_method(RubyRuntime _, RubyValue rubyClass, string name, RubyFunc2 function) =>
			DefineMethod(rubyClass, name, function, 2);

		public static void rb_define_method(RubyRuntime _, RubyValue rubyClass, string name, RubyFunc3 function) =>
			DefineMethod(rubyClass, name, function, 3);

		/// <summary>
		/// A method taking any number of arguments, handed over as a count and an array.
		/// </summary>
		public static void rb_define_method(RubyRuntime _, RubyValue rubyClass, string name, RubyFunc function)
		{
			NativeFunc native = (argc, argv, self) => function(argc, ToArray(argc, argv), self);
			DefineMethod(rubyClass, name, native, -1);
		}

		/// <summary>
		/// Sets the class's allocator and keeps the delegate alive for as long as Ruby may call it.
		/// </summary>
		public static void rb_define_alloc_func_safe(RubyRuntime _, RubyValue rubyClass, RubyAllocFunc function)
		{
			lock (MethodDelegates) MethodDelegates.Add(function);
			Native.rb_define_alloc_func(rubyClass, Marshal.GetFunctionPointerForDelegate(function));
		}

		/// <summary>
		/// For a callback that caught a managed exception: logs it and gives Ruby nil.
		/// </summary>
		public static RubyValue RecoverFromException(Exception exception)
		{
			LogException(exception);
			return RubyValue.Nil;
		}

		/// <summary>
		/// Writes the exception to the host's Ruby console (Ruby's warn).
		/// </summary>
		public static void LogException(Exception exception)
		{
			Call(Object, "warn", [(RubyValue)exception.ToString()], Native.Nil);
		}

		private static void DefineMethod(RubyValue rubyClass, string name, Delegate function, int arity)
		{
			lock (MethodDelegates) MethodDelegates.Add(function);
			Native.rb_define_method(rubyClass, name, Marshal.GetFunctionPointerForDelegate(function), arity);
		}

		private static RubyValue Call(RubyValue receiver, RubyId method, RubyValue[] args, RubyValue block)
		{
			var array = Native.rb_ary_new_from_values(args.Length, args);
			var result = Native.rb_funcallv(Native.InteropModule, Native.IdCall, 4,
				[receiver, (RubyValue)method, array, block]);
			if (result == Native.Error)
			{
				throw new RubyException(Native.rb_funcallv(Native.InteropModule, Native.IdLastError, 0, []));
			}

			Keep(result);
			while (Released.TryDequeue(out var released))
			{
				Native.rb_funcallv(Native.InteropModule, Native.IdRelease, 1, [released]);
			}

			return result;
		}

		private static RubyValue[] ToArray(int count, IntPtr values)
		{
			var result = new RubyValue[count];
			for (var i = 0; i < count; i++)
			{
				result[i] = new RubyValue(Marshal.ReadIntPtr(values, i * IntPtr.Size));
			}

			return result;
		}

		/// <summary>Holds let go by collected wrappers, waiting for the Ruby thread.</summary>
		private static readonly ConcurrentQueue<RubyValue> Released = new();

		/// <summary>
		/// Holds the value from Ruby's GC until it has been released as many times as it was held.
		/// </summary>
		internal static void Hold(RubyValue value)
		{
			Native.rb_funcallv(Native.InteropModule, Native.IdHold, 1, [value]);
		}

		/// <summary>
		/// Lets go of one hold. Any thread may call it (finalizers do): Ruby does it after its next call.
		/// </summary>
		internal static void Release(RubyValue value) => Released.Enqueue(value);

		private static int _keepIndex;

		/// <summary>
		/// Ruby's GC does not see values held in managed objects, so the latest values handed to
		/// managed code stay referenced from a ring of Ruby's own.
		/// </summary>
		internal static RubyValue Keep(RubyValue value)
		{
			_keepIndex = (_keepIndex + 1) % 4096;
			Native.rb_ary_store(Native.KeepRing, _keepIndex, value);
			return value;
		}

		internal static class Native
		{
			private const string Library = "libruby-3.1.so.3.1";

			public static readonly RubyValue Nil = Eval("nil");
			public static readonly RubyValue True = Eval("true");
			public static readonly RubyValue False = Eval("false");
			public static readonly RubyValue ObjectClass = Global("rb_cObject");
			public static readonly RubyValue ArrayClass = Global("rb_cArray");
			public static readonly RubyValue StringClass = Global("rb_cString");
			public static readonly RubyValue NumericClass = Global("rb_cNumeric");
			public static readonly RubyValue InteropModule = Eval(InteropScript + "Eltador::Interop");
			public static readonly RubyValue Error = Eval("Eltador::Interop::ERROR");
			public static readonly RubyValue KeepRing = Eval("Eltador::Interop::KEEP");
			public static readonly IntPtr IdCall = rb_intern("call");
			public static readonly IntPtr IdLastError = rb_intern("last_error");
			public static readonly IntPtr IdHold = rb_intern("hold");
			public static readonly IntPtr IdRelease = rb_intern("release");

			private static RubyValue Eval(string code)
			{
				var value = rb_eval_string_protect(code, out var state);
				if (state != 0) throw new RubyException("Could not evaluate " + code);
				return value;
			}

			private static RubyValue Global(string name)
			{
				return new RubyValue(Marshal.ReadIntPtr(NativeLibrary.GetExport(NativeLibrary.Load(Library), name)));
			}

			[DllImport(Library)] public static extern RubyValue rb_funcallv(RubyValue receiver, IntPtr method, int argc, RubyValue[] argv);
			[DllImport(Library)] public static extern RubyValue rb_eval_string_protect([MarshalAs(UnmanagedType.LPUTF8Str)] string code, out int state);
			[DllImport(Library)] public static extern RubyValue rb_errinfo();
			[DllImport(Library)] public static extern void rb_set_errinfo(RubyValue error);
			[DllImport(Library)] public static extern IntPtr rb_intern([MarshalAs(UnmanagedType.LPUTF8Str)] string name);
			[DllImport(Library)] public static extern RubyValue rb_id2sym(IntPtr id);
			[DllImport(Library, EntryPoint = "rb_id2name")] private static extern IntPtr rb_id2name_native(IntPtr id);
			public static string rb_id2name(IntPtr id) => Marshal.PtrToStringUTF8(rb_id2name_native(id));
			[DllImport(Library)] public static extern RubyValue rb_utf8_str_new(byte[] text, long length);
			[DllImport(Library)] public static extern IntPtr rb_string_value_ptr(ref RubyValue text);
			[DllImport(Library)] public static extern RubyValue rb_ll2inum(long value);
			[DllImport(Library)] public static extern RubyValue rb_float_new(double value);
			[DllImport(Library)] public static extern long rb_num2int(RubyValue value);
			[DllImport(Library)] public static extern long rb_num2long(RubyValue value);
			[DllImport(Library)] public static extern double rb_num2dbl(RubyValue value);
			[DllImport(Library)] public static extern RubyValue rb_obj_class(RubyValue value);
			[DllImport(Library)] public static extern RubyValue rb_obj_is_kind_of(RubyValue value, RubyValue rubyClass);
			[DllImport(Library)] public static extern RubyValue rb_ary_new_from_values(long count, RubyValue[] values);
			[DllImport(Library)] public static extern RubyValue rb_ary_entry(RubyValue array, long index);
			[DllImport(Library)] public static extern void rb_ary_store(RubyValue array, long index, RubyValue value);
			[DllImport(Library)] public static extern RubyValue rb_hash_aref(RubyValue hash, RubyValue key);
			[DllImport(Library)] public static extern void rb_hash_foreach(RubyValue hash, IntPtr function, RubyValue data);
			[DllImport(Library)] public static extern RubyValue rb_proc_new(IntPtr function, RubyValue data);
			[DllImport(Library)] public static extern RubyValue rb_define_module([MarshalAs(UnmanagedType.LPUTF8Str)] string name);
			[DllImport(Library)] public static extern RubyValue rb_define_class_under(RubyValue outer, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, RubyValue superClass);
			[DllImport(Library)] public static extern void rb_define_method(RubyValue rubyClass, [MarshalAs(UnmanagedType.LPUTF8Str)] string name, IntPtr function, int arity);
			[DllImport(Library)] public static extern void rb_define_alloc_func(RubyValue rubyClass, IntPtr function);
			[DllImport(Library)] public static extern RubyValue rb_data_object_wrap(RubyValue rubyClass, IntPtr data, IntPtr mark, IntPtr free);
			[DllImport(Library)] public static extern void rb_gc_register_mark_object(RubyValue value);
		}
	}
}
