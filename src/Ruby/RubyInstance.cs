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
		public RubyInstance(RubyValue value)
		{
			Value = value;
		}

		public RubyValue Value { get; protected set; }

		protected static RubyId Id(string name) => name;

		public override bool Equals(object obj) => obj is IRubyInstance other && other.Value == Value;

		public override int GetHashCode() => Value.GetHashCode();

		public override string ToString() => Value.ToString();
	}
}
