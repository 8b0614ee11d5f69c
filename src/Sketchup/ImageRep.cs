/*
 * Wraps a host image representation, exposing its size and layout values and its raw pixel bytes,
 * each read from Ruby on access.
 */
using Eltador.Ruby;
using static Eltador.Ruby.RubyApi;
using Eltador.Sketchup.SketchupApi.Sketchup;

namespace Eltador.Sketchup.SketchupApi.RubyImpl.Sketchup
{
    internal class ImageRep : RubyInstance, IImageRep
    {
        /// <summary>
        /// The constructor is private, so Create, which maps nil to null, is the only way to build
        /// one.
        /// </summary>
        private ImageRep(RubyValue value) : base(value) {}
        
        public static IImageRep Create(RubyValue value)
        {
            return value == RubyValue.Nil ? null : new ImageRep(value);
        }

        public int BitsPerPixel => (int) rb_funcallv(Do, Value, "bits_per_pixel");

        public int Height => (int) rb_funcallv(Do, Value, "height");

        public int Width => (int) rb_funcallv(Do, Value, "width");

        public int RowPadding => (int) rb_funcallv(Do, Value, "row_padding");

        public byte[] GetData()
        {
            return rb_funcallv(Do, Value, "data").AsRawByteString();
        }
    }
}
