// Stand-in for Eto's Windows Forms platform, which the package registry does not serve: the handlers
// that src/ and Eto's core use, doing their work through System.Windows.Forms.
using System;
using System.Collections.Generic;
using System.IO;
using Eto.Drawing;
using sd = System.Drawing;

namespace Eto.WinForms
{
    /// <summary>
    /// A System.Drawing font family; Eto's serif name maps to the generic serif family.
    /// </summary>
    public class FontFamilyHandler : WidgetHandler<sd.FontFamily, FontFamily>, FontFamily.IHandler
    {
        public void Create(string familyName)
        {
            switch (familyName)
            {
                case FontFamilies.SerifFamilyName:
                    Control = sd.FontFamily.GenericSerif;
                    break;
                default:
                    Control = new sd.FontFamily(familyName);
                    break;
            }
        }

        public string Name => Control.Name;

        public string LocalizedName => Control.Name;

        // Not used by src/ or Eto's core here.
        public IEnumerable<FontTypeface> Typefaces => throw new NotSupportedException();
        public void CreateFromFiles(IEnumerable<string> fileNames) => throw new NotSupportedException();
        public void CreateFromStreams(IEnumerable<Stream> streams) => throw new NotSupportedException();
    }

    /// <summary>
    /// A System.Drawing font of a family, size and style.
    /// </summary>
    public class FontHandler : WidgetHandler<sd.Font, Font>, Font.IHandler
    {
        FontFamily family;

        public void Create(FontFamily family, float size, FontStyle style, FontDecoration decoration)
        {
            this.family = family;
            FontDecoration = decoration;
            Control = new sd.Font((sd.FontFamily)family.ControlObject, size, (sd.FontStyle)style);
        }

        public FontFamily Family => family;

        public string FamilyName => Control.FontFamily.Name;

        public float Size => Control.Size;

        public FontStyle FontStyle => (FontStyle)(Control.Style & (sd.FontStyle.Bold | sd.FontStyle.Italic));

        public FontDecoration FontDecoration { get; private set; }

        // Not used by src/ or Eto's core here.
        public void Create(SystemFont systemFont, float? fontSize, FontDecoration decoration) => throw new NotSupportedException();
        public void Create(FontTypeface typeface, float size, FontDecoration decoration) => throw new NotSupportedException();
        public SizeF MeasureString(string text) => throw new NotSupportedException();
        public FontTypeface Typeface => throw new NotSupportedException();
        public float XHeight => throw new NotSupportedException();
        public float Ascent => throw new NotSupportedException();
        public float Descent => throw new NotSupportedException();
        public float LineHeight => throw new NotSupportedException();
        public float Leading => throw new NotSupportedException();
        public float Baseline => throw new NotSupportedException();
        public float UnderlinePosition => throw new NotSupportedException();
        public float UnderlineThickness => throw new NotSupportedException();
    }

    public class SystemColorsHandler : SystemColors.IHandler
    {
        public Color ControlText => sd.SystemColors.ControlText.ToEto();

        public Color DisabledText => sd.SystemColors.GrayText.ToEto();

        // Not used by src/ or Eto's core here.
        public Color HighlightText => throw new NotSupportedException();
        public Color Control => throw new NotSupportedException();
        public Color ControlBackground => throw new NotSupportedException();
        public Color Highlight => throw new NotSupportedException();
        public Color WindowBackground => throw new NotSupportedException();
        public Color SelectionText => throw new NotSupportedException();
        public Color Selection => throw new NotSupportedException();
        public Color LinkText => throw new NotSupportedException();
    }
}
