/*
 * Wraps a Ruby page collection: it lists, adds, erases and selects pages and attaches pages
 * observers. Lookups that may return nil map to null; any other result is wrapped in a new Page or
 * Model on each call. Observers are turned into Ruby objects by PagesObserver.GetRubyValue, and
 * the first use of that class defines the Ruby observer class.
 */
using Eltador.Ruby;
using System;
using Eltador.Sketchup.SketchupApi.Extensions;
using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.Core.Common;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    internal class Pages : Entity, IPages
    {
        public Pages(RubyValue value)
            : base(value)
        { }

        #region IPages
        public IModel Parent
        {
            get
            {
                RubyValue value = RubyApi.rb_funcallv(RubyApi.Do, Value, nameof(Parent).ToLower());
                if (value == RubyValue.Nil)
                    return null;
                return new Model(value);
            }
        }

        public IPage[] ToArray()
        {
            // The to_a result is cast to RubyValue[] with no nil check, and each element is
            // wrapped in a new Page.
            return Array.ConvertAll((RubyValue[])RubyApi.rb_funcallv(RubyApi.Do, Value, IdToArray), x => new Page(x));
        }

        public void AddObserver(IPagesObserver observer)
        {
            RubyValue observerRuby = PagesObserver.GetRubyValue(observer);
            // The Ruby method name comes from ToSnakeCase on the method name; the Ruby return
            // value is discarded.
            _ = RubyApi.rb_funcallv(RubyApi.Do, Value, Id(nameof(AddObserver).ToSnakeCase()), observerRuby);
        }

        public void RemoveObserver(IPagesObserver observer)
        {
            RubyValue observerRuby = PagesObserver.GetRubyValue(observer);
            _ = RubyApi.rb_funcallv(RubyApi.Do, Value, Id(nameof(RemoveObserver).ToSnakeCase()), observerRuby);
        }

        public IPage AddPage(string name)
        {
            RubyValue value = RubyApi.rb_funcallv(RubyApi.Do, Value, "add", name);
            if (value == RubyValue.Nil)
                return null;
            return new Page(value);
        }

        public bool ErasePage(IPage page)
        {
            // The page is cast to RubyInstance to reach its Ruby value, so an IPage that is not a
            // RubyInstance throws InvalidCastException.
            return (bool)RubyApi.rb_funcallv(RubyApi.Do, Value, "erase", ((RubyInstance)page).Value);
        }

        public IPage SelectedPage
        {
            get
            {
                RubyValue value = RubyApi.rb_funcallv(RubyApi.Do, Value, "selected_page");
                if (value == RubyValue.Nil)
                    return null;
                return new Page(value);
            }
            // A null value passes the cast to Page but then throws NullReferenceException when
            // Value is read, so the selection cannot be cleared through this setter.
            set => RubyApi.rb_funcallv(RubyApi.Do, Value, "selected_page=", ((Page)value).Value);
        }
        #endregion

        /// <summary>
        /// Held in a static field so the "to_a" id is built once and not on every ToArray call.
        /// </summary>
        private static readonly RubyId IdToArray = "to_a";
    }
}
