/*
 * Rejects a printer name that is not installed, then prints Data line by line in a 10-point
 * monospace font. The PrintPage handler keeps its place in nextLine, fills the margin area of each
 * page and asks for another page until every line is out. Print runs the whole job before the
 * command returns.
 */
namespace Modules.PrintingModule
{
	using System;
	using System.Drawing;
	using System.Drawing.Printing;
	using System.Linq;

	using TelteRo;
	using TelteRo.Modularity;
	using TelteRo.Modularity.Commands;

	/// <summary>
	/// Prints a command's Data as text on the printer named by its DeviceName.
	/// </summary>
	public class PrintingPlugin : PluginBase
	{
		public override string DeviceTypeName => "Printer";

		protected override void ExecuteCommand(ReadOnlyPluginCommand command)
		{
			if (!PrinterSettings.InstalledPrinters.Cast<string>().Contains(command.DeviceName))
			{
				throw new InvalidOperationException("Printer '{0}' does not exist.".ToInvariantFormat(command.DeviceName));
			}

			using (var document = new PrintDocument())
			{
				document.PrinterSettings.PrinterName = command.DeviceName;
				document.DocumentName = command.DisplayName ?? command.Id;
				// CRLF is folded to LF first so no stray CR characters are drawn. Null Data prints
				// a page with one empty line.
				string[] lines = (command.Data ?? string.Empty).Replace("\r\n", "\n").Split('\n');
				int nextLine = 0;
				document.PrintPage += (sender, e) =>
				{
					using (var font = new Font(FontFamily.GenericMonospace, 10))
					{
						float lineHeight = font.GetHeight(e.Graphics);
						float y = e.MarginBounds.Top;
						// A line is drawn only if it fits fully above the bottom margin. With a
						// margin height of 400 and a line height of 15, for example, 26 lines fit,
						// since 26 × 15 = 390.
						while (nextLine < lines.Length && y + lineHeight <= e.MarginBounds.Bottom)
						{
							e.Graphics.DrawString(lines[nextLine++], font, Brushes.Black, e.MarginBounds.Left, y);
							y += lineHeight;
						}
					}

					e.HasMorePages = nextLine < lines.Length;
				};

				document.Print();
			}
		}
	}
}
