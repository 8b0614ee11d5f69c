/*
 * Wraps one Ruby AttributeDictionary, reading and writing its values as strings through Ruby
 * method calls and formatting its entries for display.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;
using System;
using System.Linq;
using System.Text;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
	internal class AttributeDictionary : Entity, IAttributeDictionary
	{
		public AttributeDictionary(RubyValue value) : base(value) { }

		public string Name
		{
			get => (string)RubyApi.rb_funcallv(RubyApi.Do, Value, "name");
		}

		public string this[string key]
		{
			get => (string)RubyApi.rb_funcallv(RubyApi.Do, Value, "[]", key);
			set => RubyApi.rb_funcallv(RubyApi.Do, Value, "[]=", key, value);
		}

		public String[] GetKeys()
		{
			// keys returns a Ruby array, and each element is converted to a managed string in
			// turn.
			var pairs = (RubyValue[])RubyApi.rb_funcallv(RubyApi.Do, Value, "keys");
			var result = new string[pairs.Length];
			for (int i = 0; i < pairs.Length; ++i)
			{
				result[i] = (string)pairs[i];
			}
			return result;
		}

		public string DeleteKey(string key)
		{
			return (string)RubyApi.rb_funcallv(RubyApi.Do, Value, "delete_key", key);
		}

		public override string ToString()
		{
			// to_a yields an array of [key, value] pairs, and each pair is unpacked below as
			// kvp[0] and kvp[1].
			var entries = (RubyValue[])RubyApi.rb_funcallv(RubyApi.Do, Value, "to_a");

			var stringBuilder = new StringBuilder();
			stringBuilder.Append(base.ToString());
			// Drops the last character of the base text so the entries can go before a new closing
			// "}>"; for example, a base of "<Dict>" with two entries becomes "<Dict {a = 1, b =
			// 2}>".
			stringBuilder.Remove(stringBuilder.Length - 1, 1);
			stringBuilder.Append(" {");
			var keyValues = string.Join(", ", entries.Select(entry =>
			{
				var kvp = (RubyValue[])entry;
				return $"{kvp[0]} = {kvp[1]}";
			}));
			stringBuilder.Append(keyValues);
			stringBuilder.Append("}>");

			return stringBuilder.ToString();
		}
	}
}
