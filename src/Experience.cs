/*
 * Builds dialog fonts and colors once in the static constructor and applies them to controls on
 * request: a 12-point main style and a 9-point black body style. On OS major version 6 the system
 * dialog font is first switched to the Segoe UI family.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Stalker_Mod_Manager {
	static class Experience {
		static readonly Font _dialog_body_font;
		static readonly Font _dialog_main_font;
		static readonly Color _dialog_body_color;
		static readonly Color _dialog_main_color;

		static Experience() {
			var font =
				6 == System.Environment.OSVersion.Version.Major
					? MakeFont(System.Drawing.SystemFonts.DialogFont, familyName: "Segoe UI")
					: System.Drawing.SystemFonts.DialogFont;
			_dialog_body_font = MakeFont(font, emSize: 9f);
			_dialog_body_color = Color.FromArgb(0, 0, 0);
			_dialog_main_font = MakeFont(font, emSize: 12f);
			_dialog_main_color = Color.FromArgb(0x00, 0x33, 0x99);
		}

		public static void MakeDialogBody(Control control) {
			control.ForeColor = _dialog_body_color;
			control.Font = _dialog_body_font;
		}

		public static void MakeDialogMain(Control control) {
			control.ForeColor = _dialog_main_color;
			control.Font = _dialog_main_font;
		}

		/// <summary>
		/// Each null argument falls back to the source font's own value, so passing only emSize
		/// keeps its name, style, unit and charset.
		/// </summary>
		static Font MakeFont(
			Font font,
			string familyName = null,
			float? emSize = null,
			FontStyle? style = null,
			GraphicsUnit? unit = null,
			byte? gdiCharSet = null) {
			return new Font(
				familyName ?? font.Name,
				emSize ?? font.Size,
				style ?? font.Style,
				unit ?? font.Unit,
				gdiCharSet ?? font.GdiCharSet);
		}
	}
}
