/*
 * Wraps a Ruby AttributeDictionaries collection, giving lookup by name and enumeration as managed
 * IAttributeDictionary wrappers.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;
using System.Collections.Generic;
using System.Collections;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
	internal class AttributeDictionaries : Entity, IAttributeDictionaries
	{
		public AttributeDictionaries(RubyValue value) : base(value) { }

		public IAttributeDictionary this[string name]
		{
			get
			{
				var dict = RubyApi.rb_funcallv(RubyApi.Do, Value, "[]", name);
				// A missing name comes back from Ruby as nil and is returned as null, so callers
				// must check the result.
				if (dict == RubyValue.Nil)
				{
					return null;
				}
				else
				{
					return new AttributeDictionary(dict);
				}
			}
		}

		/// <summary>
		/// Each enumeration calls Ruby's each again and builds the whole list first, so it shows
		/// the collection as it stood when enumeration began.
		/// </summary>
		public IEnumerator<IAttributeDictionary> GetEnumerator()
		{
			return GetAllAttributeDictionaries().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private List<IAttributeDictionary> GetAllAttributeDictionaries()
		{
			var values = new List<IAttributeDictionary>();

			// Ruby calls this block once for each dictionary that each yields, and the block
			// appends a wrapper to the captured list.
			RubyApi.RubyBlockFunc function = (arg, data, numberOfParameters, parameters) =>
			{
				values.Add(new AttributeDictionary(arg));
				return RubyValue.Nil;
			};

			RubyApi.Do.rb_block_call(Value, "each", 0, null, function, RubyValue.Nil);

			return values;
		}
	}
}
