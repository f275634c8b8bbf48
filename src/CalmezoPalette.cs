/*
 * Four shared brushes, each built from fixed RGB bytes the first time the class is used and then
 * frozen, so any attempt to change one throws.
 */
namespace TelteRo
{
	using System.Windows.Media;

	public static class CalmezoPalette
	{
		public static Brush GreenBrush { get; } = CreateBrush(0x60, 0xA9, 0x17);

		public static Brush BlueBrush { get; } = CreateBrush(0x1B, 0xA1, 0xE2);

		public static Brush GrayBrush { get; } = CreateBrush(0x82, 0x87, 0x8C);

		public static Brush OrangeBrush { get; } = CreateBrush(0xF0, 0x96, 0x09);

		private static Brush CreateBrush(byte r, byte g, byte b)
		{
			// Frozen, so the brushes can be used from any thread.
			var brush = new SolidColorBrush(Color.FromRgb(r, g, b));
			brush.Freeze();
			return brush;
		}
	}
}
