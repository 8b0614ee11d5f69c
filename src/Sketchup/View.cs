/*
 * Wraps a Ruby Sketchup view as an IView, turning each member into a call on the Ruby object held
 * in Value. Points travel as Geom::Point3d through Point3D, and colors go through Color. Other
 * Ruby objects, such as cameras and input points, cross by casting them to IRubyInstance and
 * passing their Value. Drawing with several vertices goes through Ruby's draw or draw2d with a
 * primitive mode from OpenGlConstants and a Ruby array of points. pickray, screen_coords and the
 * pick helper turn screen positions into model data.
 */
using System;
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.RubyImpl.Geom;
using Eltador.Sketchup.SketchupApi.Sketchup;
using GlmSharp;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    internal class View : RubyInstance, IView
    {
        /// <summary>
        /// Values are passed as integers, as the first argument of draw and draw2d, to choose how
        /// the vertex array is joined.
        /// </summary>
        private enum OpenGlConstants
        {
            GL_LINE_STRIP = 3, // LineStrip
            GL_TRIANGLES = 4, // TriangleList
            GL_TRIANGLE_FAN = 6
        }

        public View(RubyValue value)
            : base(value)
        {
        }

        public ICamera Camera
        {
            get { return new Camera(RubyApi.rb_funcallv(RubyApi.Do, Value, "camera")); }
                
            // The assigned camera must implement IRubyInstance or the cast throws
            // InvalidCastException, and a camera read back is a new Camera wrapper on each access.
            set { RubyApi.rb_funcallv(RubyApi.Do, Value, "camera=", ((IRubyInstance) value).Value); }
        }

        public void AddObserver(IViewObserver observer)
        {
            // The observer is wrapped through ViewObserver.GetRubyValue, so RemoveObserver passes
            // the Ruby object found for the same IViewObserver.
            RubyApi.rb_funcallv(RubyApi.Do, Value, "add_observer", ViewObserver.GetRubyValue(observer));
        }

        public void RemoveObserver(IViewObserver observer)
        {
            RubyApi.rb_funcallv(RubyApi.Do, Value, "remove_observer", ViewObserver.GetRubyValue(observer));
        }

        public void Invalidate()
        {
            RubyApi.rb_funcallv(RubyApi.Do, Value, "invalidate");
        }

        public void SetToolTip(string toolTip)
        {
            RubyApi.rb_funcallv(RubyApi.Do, Value, "tooltip=", toolTip);
        }

        public void SetDrawingColor(gvec4<byte> color)
        {
            RubyApi.rb_funcallv(RubyApi.Do, Value, "drawing_color=", Color.ToRuby(color));
        }

        public void SetLineStipple(LineStipplePattern pattern)
        {
            RubyApi.rb_funcallv(RubyApi.Do, Value, "line_stipple=", GetPattern(pattern));
        }

        public void SetLineWidth(int width)
        {
            RubyApi.rb_funcallv(RubyApi.Do, Value, "line_width=", width);
        }

        public void DrawPoints(dvec3 point, int sizeInPixel, PointStyle style, gvec4<byte> color)
        {
            RubyApi.rb_funcallv(RubyApi.Do, Value, "draw_points", Point3D.ToRuby(point), sizeInPixel,
                (int) style, Color.ToRuby(color));
        }

        public void DrawLine(dvec3 point1, dvec3 point2)
        {
            RubyApi.rb_funcallv(RubyApi.Do, Value, "draw_lines", Point3D.ToRuby(point1), Point3D.ToRuby(point2));
        }

        /// <summary>
        /// A GL_TRIANGLE_FAN is sent, so every triangle shares the first vertex: a square is given
        /// around its edge, 0,1,2,3.
        /// </summary>
        public void DrawTriangleFan(dvec3[] points)
        {
            // Unlike DrawTriangles, no vertex count is checked here.
            var rubyPoints = Array.ConvertAll(points, Point3D.ToRuby);
            RubyApi.rb_funcallv(RubyApi.Do, Value, "draw", (int) OpenGlConstants.GL_TRIANGLE_FAN,
                RubyApi.Do.rb_ary_new_from_values(rubyPoints.Length, rubyPoints));
        }

        public void DrawTriangles(dvec3[] points)
        {
            // Triangle lists need a multiple of three vertices: 6 points draw two triangles, while
            // 7 throw ArgumentException before any conversion.
            if (points.Length % 3 != 0)
            {
                throw new ArgumentException("3n points required", "points");
            }

            var rubyPoints = Array.ConvertAll(points, Point3D.ToRuby);
            RubyApi.rb_funcallv(RubyApi.Do, Value, "draw", (int) OpenGlConstants.GL_TRIANGLES,
                RubyApi.Do.rb_ary_new_from_values(rubyPoints.Length, rubyPoints));
        }

        public void DrawPolyline(params dvec3[] points)
        {
            var rubyPoints = Array.ConvertAll(points, Point3D.ToRuby);
            RubyApi.rb_funcallv(RubyApi.Do, Value, "draw", (int) OpenGlConstants.GL_LINE_STRIP,
                RubyApi.Do.rb_ary_new_from_values(rubyPoints.Length, rubyPoints));
        }

        public void DrawTriangles2D(params dvec2[] points)
        {
            // Each 2D point is widened to a dvec3 from its xy so Point3D.ToRuby can convert it.
            var rubyPoints =
                Array.ConvertAll(points, x => { return Point3D.ToRuby(new dvec3(x.xy)); });

            RubyApi.rb_funcallv(RubyApi.Do, Value, "draw2d", (int) OpenGlConstants.GL_TRIANGLES,
                RubyApi.Do.rb_ary_new_from_values(rubyPoints.Length, rubyPoints));
        }

        public dvec2 ScreenCoords(dvec3 point)
        {
            // Ruby returns a point, and only its x and y are kept as screen coordinates, so z is
            // dropped.
            return Point3D.ToDvec(RubyApi.rb_funcallv(RubyApi.Do, Value, "screen_coords", Point3D.ToRuby(point))).xy;
        }

        public Tuple<dvec3, dvec3> PickRay(int x, int y)
        {
            // The result is read as an array whose first two elements become the tuple's Item1 and
            // Item2.
            var result = (RubyValue[]) RubyApi.rb_funcallv(RubyApi.Do, Value, "pickray", x, y);
            return new Tuple<dvec3, dvec3>(Point3D.ToDvec(result[0]), Point3D.ToDvec(result[1]));
        }

        public IComponentInstance PickInstance(int x, int y)
        {
            // Picking takes three steps on one pick helper: fetch it, call do_pick at the screen
            // position, then call best_picked. The as cast yields null when the created entity is
            // not an IComponentInstance.
            var pickHelper = RubyApi.rb_funcallv(RubyApi.Do, Value, "pick_helper");
            RubyApi.rb_funcallv(RubyApi.Do, pickHelper, "do_pick", x, y);
            var result = RubyApi.rb_funcallv(RubyApi.Do, pickHelper, "best_picked");
            return Entity.Create(result) as IComponentInstance;
        }

        public void LockInference(IInputPoint inputPoint = null, IInputPoint inputPoint2 = null)
        {
            // The Ruby call gets zero, one or two input points, and inputPoint2 is ignored when
            // inputPoint is null.
            if (inputPoint == null)
            {
                RubyApi.rb_funcallv(RubyApi.Do, Value, "lock_inference");
            }
            else if (inputPoint2 == null)
            {
                RubyApi.rb_funcallv(RubyApi.Do, Value, "lock_inference", ((IRubyInstance) inputPoint).Value);
            }
            else
            {
                RubyApi.rb_funcallv(RubyApi.Do, Value, "lock_inference", ((IRubyInstance) inputPoint).Value,
                    ((IRubyInstance) inputPoint2).Value);
            }
        }

        public void SetColorFromLine(dvec3 point1, dvec3 point2)
        {
            RubyApi.rb_funcallv(RubyApi.Do, Value, "set_color_from_line", Point3D.ToRuby(point1),
                Point3D.ToRuby(point2));
        }

        public int ViewportWidth
        {
            // Both viewport sizes are read from Ruby on every access, not cached.
            get { return (int) RubyApi.rb_funcallv(RubyApi.Do, Value, "vpwidth"); }
        }

        public int ViewportHeight
        {
            get { return (int) RubyApi.rb_funcallv(RubyApi.Do, Value, "vpheight"); }
        }

        /// <summary>
        /// Maps each pattern to the string that line_stipple= takes. Any other value throws
        /// ArgumentException, so a new LineStipplePattern member needs a case here.
        /// </summary>
        private static string GetPattern(LineStipplePattern pattern)
        {
            switch (pattern)
            {
                case LineStipplePattern.Dots:
                    return ".";
                case LineStipplePattern.Dashes:
                    return "-";
                case LineStipplePattern.Underline:
                    return "_";
                case LineStipplePattern.DashDotDash:
                    return "-.-";
                case LineStipplePattern.Solid:
                    return "";
                default:
                    throw new ArgumentException();
            }
        }
    }
}
