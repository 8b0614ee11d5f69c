/*
 * Wraps a SketchUp Texture Ruby object. Height, Width and SetSize convert between the Ruby side's
 * inches and the meters used in .NET, while pixel sizes, file name and average color are read
 * without unit conversion. Write and ImageRep pass the colorize flag to the Ruby methods of the
 * same name. Create returns null for a nil Ruby value, so callers can pass a texture lookup result
 * straight through.
 */
using Eltador.Ruby;
using Eltador.Sketchup.SketchupApi.Sketchup;
using GlmSharp;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    internal class Texture : Entity, ITexture
    {
        public Texture(RubyValue value)
            : base(value)
        {
        }

        /// <summary>
        /// The inch value from Ruby is converted to meters by LengthUnitConverter.
        /// </summary>
        public double Height => UnitConversion.LengthUnitConverter.InchToMeter((double)RubyApi.Do.rb_funcallv(Value, IdHeight));
        public double Width => UnitConversion.LengthUnitConverter.InchToMeter((double)RubyApi.Do.rb_funcallv(Value, IdWidth));

        public int ImageHeight => (int)RubyApi.Do.rb_funcallv(Value, "image_height");
        public int ImageWidth => (int)RubyApi.Do.rb_funcallv(Value, "image_width");

        public void Write(string filename, bool colorize = false)
        {
            RubyApi.Do.rb_funcallv(Value, "write", filename, colorize);
        }

        public IImageRep ImageRep(bool colorize = false)
        {
            return RubyImpl.Sketchup.ImageRep.Create(RubyApi.Do.rb_funcallv(Value, "image_rep", colorize));
        }

        public void SetSize(double width, double height)
        {
            // size= takes a two-element array, width first, each converted from meters to inches.
            var sizeArray = RubyApi.Do.rb_ary_new_from_values(2, new RubyValue[]
            {
                UnitConversion.LengthUnitConverter.MeterToInch(width),
                UnitConversion.LengthUnitConverter.MeterToInch(height)
            });
            RubyApi.Do.rb_funcallv(Value, "size=", sizeArray);
        }

        /// <summary>
        /// Method names are held as static RubyId values, assigned from strings by implicit
        /// conversion.
        /// </summary>
        private static readonly RubyId IdHeight = "height";
        private static readonly RubyId IdWidth = "width";

        public string FileName => (string)RubyApi.Do.rb_funcallv(Value, IdFilename);
        private static readonly RubyId IdFilename = "filename";

        /// <summary>
        /// average_color is converted to a four-byte vector by Color.ToGlm.
        /// </summary>
        public gvec4<byte> AverageColor => Color.ToGlm(RubyApi.Do.rb_funcallv(Value, IdAverageColor));
        private static readonly RubyId IdAverageColor = "average_color";

        public static ITexture Create(RubyValue value)
        {
            // A nil Ruby value, such as a material with no texture, becomes null rather than a
            // wrapper.
            if (value == RubyValue.Nil)
            {
                return null;
            }
            return new Texture(value);
        }
    }
}
