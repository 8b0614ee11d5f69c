using System;

namespace Eltador.Ruby
{
	/// <summary>
	/// A Ruby ID: an interned method or constant name.
	/// </summary>
	public readonly struct RubyId
	{
		private readonly IntPtr _id;

		private RubyId(IntPtr id)
		{
			_id = id;
		}

		public static implicit operator RubyId(string name) => new(RubyApi.Native.rb_intern(name));

		/// <summary>
		/// The Symbol of the name, e.g. :transformation.
		/// </summary>
		public static explicit operator RubyValue(RubyId id) => RubyApi.Native.rb_id2sym(id._id);

		public override string ToString() => RubyApi.Native.rb_id2name(_id);
	}
}
