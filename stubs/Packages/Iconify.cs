// Stand-in for SkiaSharp.Extended.Iconify with its FontAwesome 4 icons: "{{fa-name}}" templates in
// drawn text become the icon's glyph, in the FontAwesome typeface when the system has it
// (Debian fonts-font-awesome), otherwise in the paint's own typeface.
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace SkiaSharp.Extended.Iconify
{
    public class SKTextRunLookup
    {
        public static SKTextRunLookup Instance { get; } = new SKTextRunLookup();

        internal readonly Dictionary<string, string> Iconos = new Dictionary<string, string>();
        internal SKTypeface Typeface;
    }

    public static class FontAwesome
    {
        public static class IconNames
        {
            public const string ChevronDown = "{{fa-chevron-down}}";
        }
    }

    public static class SKTextRunLookupExtensions
    {
        public static void AddFontAwesome(this SKTextRunLookup lookup)
        {
            lookup.Iconos["fa-chevron-down"] = "\uf078";
            lookup.Iconos["fa-save"] = "\uf0c7";
            lookup.Iconos["fa-eye"] = "\uf06e";
            string fuente = "/usr/share/fonts/truetype/font-awesome/fontawesome-webfont.ttf";
            if (File.Exists(fuente))
            {
                lookup.Typeface = SKTypeface.FromFile(fuente);
            }
        }
    }

    public static class SKCanvasExtensions
    {
        /// <summary>
        /// Draws the text run by run from x; an unknown template is drawn as written.
        /// </summary>
        public static void DrawIconifiedText(this SKCanvas canvas, string text, float x, float y, SKPaint paint)
        {
            SKTextRunLookup lookup = SKTextRunLookup.Instance;
            SKTypeface typeface = paint.Typeface;
            try
            {
                foreach (string parte in Regex.Split(text, @"(\{\{[^{}]*\}\})"))
                {
                    string texto = parte;
                    paint.Typeface = typeface;
                    if (parte.StartsWith("{{") && lookup.Iconos.TryGetValue(parte.Substring(2, parte.Length - 4), out string icono))
                    {
                        texto = icono;
                        paint.Typeface = lookup.Typeface ?? typeface;
                    }
                    if (texto.Length > 0)
                    {
                        canvas.DrawText(texto, x, y, paint);
                        x += paint.MeasureText(texto);
                    }
                }
            }
            finally
            {
                paint.Typeface = typeface;
            }
        }
    }
}
