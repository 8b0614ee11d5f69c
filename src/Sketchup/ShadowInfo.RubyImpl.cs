/*
 * Reads and writes SketchUp shadow settings by indexing the wrapped Ruby object with string keys
 * through [] and []=, casting each result to a .NET type. ShadowTime converts between a count of
 * seconds since 1970-01-01 and DateTime. Observers are turned into Ruby objects by
 * ShadowInfoObserver before being added or removed.
 */
using System;
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.RubyImpl.Geom;
using Eltador.Sketchup.SketchupApi.Sketchup;
using GlmSharp;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    internal class ShadowInfo : Entity, IShadowInfo
    {
        public ShadowInfo(RubyValue value) : base(value) { }

        public double Latitude => (double)RubyApi.Do.rb_funcallv(Value, "[]", "Latitude");
        public double Longitude => (double)RubyApi.Do.rb_funcallv(Value, "[]", "Longitude");
        public double NorthAngle => (double)RubyApi.Do.rb_funcallv(Value, "[]", "NorthAngle");
        /// <summary>
        /// The SunDirection value is converted to a dvec3 by Point3D.ToDvec.
        /// </summary>
        public dvec3 SunDirection => Point3D.ToDvec(RubyApi.Do.rb_funcallv(Value, "[]", "SunDirection"));

        public DateTime ShadowTime
        {
            get
            {
                long timestamp = (long)RubyApi.Do.rb_funcallv(Value, "[]", "ShadowTime_time_t");
                // The key holds seconds since 1970-01-01; 86400 gives 1970-01-02 00:00, with
                // DateTimeKind Unspecified because the base date carries no kind.
                return new DateTime(1970, 1, 1) + TimeSpan.FromSeconds(timestamp);
            }
            set
            {
                // Integer division drops any fraction of a second, so 1970-01-01 00:00:01.9 is
                // stored as 1.
                long seconds = (value - new DateTime(1970, 1, 1)).Ticks / TimeSpan.TicksPerSecond;
                RubyApi.Do.rb_funcallv(Value, "[]=", "ShadowTime_time_t", seconds);
            }
        }

        public double TimeZoneOffset => (double)RubyApi.Do.rb_funcallv(Value, "[]", "TZOffset");

        public bool DisplayShadows
        {
            get => (bool)RubyApi.Do.rb_funcallv(Value, "[]", "DisplayShadows");
            set => RubyApi.Do.rb_funcallv(Value, "[]=", "DisplayShadows", value);
        }

        public void AddObserver(IShadowInfoObserver observer)
        {
            var rubyObserver = ShadowInfoObserver.GetRubyValue(observer);
            RubyApi.Do.rb_funcallv(Value, "add_observer", rubyObserver);
        }

        public void RemoveObserver(IShadowInfoObserver observer)
        {
            var rubyObserver = ShadowInfoObserver.GetRubyValue(observer);
            RubyApi.Do.rb_funcallv(Value, "remove_observer", rubyObserver);
        }
    }
}
