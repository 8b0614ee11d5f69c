using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Eltador.Ruby
{
	/// <summary>
	/// A Ruby VALUE: a pointer-sized handle, so it passes to and from native code as it is.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public readonly struct RubyValue : IEquatable<RubyValue>
	{
		private readonly IntPtr _value;

		internal RubyValue(IntPtr value)
		{
			_value = value;
		}

		internal IntPtr Handle => _value;

		// nil, true and false are read from the runtime, since their encoding differs between
		// Ruby versions.
		public static RubyValue Nil => RubyApi.Native.Nil;
		public static RubyValue True => RubyApi.Native.True;
		public static RubyValue False => RubyApi.Native.False;

		public static bool operator ==(RubyValue left, RubyValue right) => left._value == right._value;
		public static bool operator !=(RubyValue left, RubyValue right) => left._value != right._value;
		public bool Equals(RubyValue other) => _value == other._value;
		public override bool Equals(object obj) => obj is RubyValue other && Equals(other);
		public override int GetHashCode() => _value.GetHashCode();

		public static implicit operator RubyValue(string value)
		{
			if (value == null) return Nil;
			var bytes = Encoding.UTF8.GetBytes(value);
			return RubyApi.Keep(RubyApi.Native.rb_utf8_str_new(bytes, bytes.Length));
		}

		public static implicit operator RubyValue(bool value) => value ? True : False;
		public static implicit operator RubyValue(int value) => RubyApi.Native.rb_ll2inum(value);
		public static implicit operator RubyValue(long value) => RubyApi.Native.rb_ll2inum(value);
		public static implicit operator RubyValue(double value) => RubyApi.Keep(RubyApi.Native.rb_float_new(value));

		/// <summary>
		/// Ruby's truth: everything but nil and false is true.
		/// </summary>
		public static implicit operator bool(RubyValue value) => value != Nil && value != False;

		/// <summary>
		/// nil gives null; a String gives its text and any other value the text of its to_s.
		/// </summary>
		public static implicit operator string(RubyValue value)
		{
			if (value == Nil) return null;
			return Encoding.UTF8.GetString(value.AsRawByteString());
		}

		public static explicit operator int(RubyValue value) => (int)RubyApi.Native.rb_num2int(value.CheckNumeric());
		public static explicit operator long(RubyValue value) => RubyApi.Native.rb_num2long(value.CheckNumeric());
		public static explicit operator double(RubyValue value) => RubyApi.Native.rb_num2dbl(value.CheckNumeric());

		public static explicit operator RubyValue[](RubyValue value)
		{
			if (!value.IsKindOf(RubyApi.Native.ArrayClass))
				throw new InvalidCastException($"{value} is not an Array");
			var length = (int)RubyApi.rb_funcallv(RubyApi.Do, value, "length");
			var result = new RubyValue[length];
			for (var i = 0; i < length; i++)
			{
				result[i] = RubyApi.Keep(RubyApi.Native.rb_ary_entry(value, i));
			}

			return result;
		}

		/// <summary>
		/// The bytes of a String as they are; any other value is turned into its to_s text first.
		/// </summary>
		public byte[] AsRawByteString()
		{
			var text = IsKindOf(RubyApi.Native.StringClass) ? this : RubyApi.rb_funcallv(RubyApi.Do, this, "to_s");
			var length = (int)RubyApi.rb_funcallv(RubyApi.Do, text, "bytesize");
			var pointer = RubyApi.Native.rb_string_value_ptr(ref text);
			var bytes = new byte[length];
			Marshal.Copy(pointer, bytes, 0, length);
			return bytes;
		}

		public RubyValue GetRubyClass() => RubyApi.Native.rb_obj_class(this);

		internal bool IsKindOf(RubyValue rubyClass) => RubyApi.Native.rb_obj_is_kind_of(this, rubyClass) == True;

		private RubyValue CheckNumeric()
		{
			if (!IsKindOf(RubyApi.Native.NumericClass))
				throw new InvalidCastException($"{this} is not a number");
			return this;
		}

		/// <summary>
		/// Ruby's text of the value, as its to_s gives it.
		/// </summary>
		public override string ToString() => Encoding.UTF8.GetString(AsRawByteString());
	}
}
