/*
 * Loads a bundled font file and exposes its first family.
 */
using System.Drawing;
using System.Drawing.Text;

namespace Typer;

internal static class Fonts
{
    static PrivateFontCollection fontCollection;
    public static FontFamily OlChiki;

    public static void Load()
    {
        fontCollection = new PrivateFontCollection();
        fontCollection.AddFontFile("Resources/ocg.otf");
        // OlChiki stays null until Load runs.
        OlChiki = fontCollection.Families[0];
    }
}
