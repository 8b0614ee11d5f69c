/*
 * Wraps a Ruby selection object. Listing, toggling and observing go through Ruby methods on Value,
 * and each entity is wrapped by Entity.Create.
 */
using Eltador.Ruby;
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.Core.Common;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    internal class Selection : RubyInstance, ISelection
    {
        public Selection(RubyValue value)
            : base(value)
        { }

        #region ISelection
        public IEntity[] ToArray()
        {
            return Array.ConvertAll((RubyValue[])RubyApi.rb_funcallv(RubyApi.Do, Value, "to_a"), Entity.Create);
        }

        /// <summary>
        /// Copies the current selection into a list and removes the entity if it is present (by
        /// Equals), otherwise appends it. Then the whole list is passed to Ruby toggle. For
        /// example, with selection [A, B], Set(C) passes [A, B, C], and Set(B) passes [A].
        /// </summary>
        public void Set(IEntity entity)
        {
            var entities = ToArray().ToList();
            if (!entities.Remove(entity))
                entities.Add(entity);

            // Each entity must implement IRubyInstance for the cast to succeed. Its Ruby value
            // goes into a new Ruby array sized to the list count.
            RubyValue entitiesRuby = RubyApi.Do.rb_ary_new_from_values(entities.Count, entities.Select(x => ((IRubyInstance)x).Value).ToArray());
            _ = RubyApi.rb_funcallv(RubyApi.Do, Value, "toggle", entitiesRuby);
        }

        public void AddObserver(ISelectionObserver observer)
        {
            RubyValue observerRuby = SelectionObserver.GetRubyValue(observer);
            // Unlike the other wrappers, this one calls the Ruby method by its literal name,
            // "add_observer", and discards the result.
            _ = RubyApi.rb_funcallv(RubyApi.Do, Value, "add_observer", observerRuby);
        }
        #endregion
    }
}
