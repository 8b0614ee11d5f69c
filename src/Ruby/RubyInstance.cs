namespace Eltador.Ruby
{
	/// <summary>
	/// Anything that stands for a Ruby object.
	/// </summary>
	public interface IRubyInstance
	{
		RubyValue Value { get; }
	}

	/// <summary>
	/// Base of the wrappers: two wrappers of the same Ruby object are equal and hash alike.
	/// </summary>
	public class RubyInstance : IRubyInstance
	{
		private RubyValue _value;

		public RubyInstance(RubyValue value)
		{
			Value = value;
		}

		~RubyInstance() => RubyApi.Release(_value);

		/// <summary>
		/// The Ruby object, held from Ruby's GC for as long as this wrapper lives.
		/// </summary>
		public RubyValue Value
		{
			get => _value;
			protected set
			{
				RubyApi.Hold(value);
				if (_value != default) RubyApi.Release(_value);
				_value = value;
			}
		}

		protected static RubyId Id(string name) => name;

		public override bool Equals(object obj) => obj is IRubyInstance other && other.Value == Value;

		public override int GetHashCode() => Value.GetHashCode();

		public override string ToString() => Value.ToString();
	}
}
