namespace Eltador.Sketchup.SketchupApi.UnitConversion
{
	/// <summary>
	/// The host measures lengths in inches; the API speaks metres.
	/// </summary>
	public static class LengthUnitConverter
	{
		private const double MetersPerInch = 0.0254;

		public static double InchToMeter(double inches) => inches * MetersPerInch;

		public static double MeterToInch(double meters) => meters / MetersPerInch;
	}
}
