using System.Drawing;
using System.Linq;

namespace CustomFolder4;

/// <summary>
/// Paletas de colores predefinidas que se muestran bajo la rueda de colores
/// </summary>
internal static class Paletas
{
    /// <summary>
    /// Swatches per row in the palette canvas.
    /// </summary>
    public const int CantidadPorLinea = 10;

    /// <summary>
    /// Name of the palette last returned by DevolverPaleta.
    /// </summary>
    public static string NombrePaletaActual { get; private set; } = "";

    private static readonly (string Nombre, string[] Colores)[] Lista =
    [
        ("Pastel",
        [
            "#F8B4B4", "#F9C9A6", "#FBE3A1", "#FFF3B0", "#DDF2B3", "#B8E6C1", "#A8E0D8", "#A9D6F0", "#B4C6F2", "#C9B8F0",
            "#E3B8EE", "#F2B8D9", "#F5D0D0", "#F7DEC8", "#F9EDCC", "#E8F5D4", "#D2EEDC", "#CDEBEA", "#CFE1F2", "#E0D6F2"
        ]),
        ("Vivos",
        [
            "#E53935", "#F4511E", "#FB8C00", "#FDD835", "#C0CA33", "#7CB342", "#43A047", "#00897B", "#00ACC1", "#039BE5",
            "#1E88E5", "#3949AB", "#5E35B1", "#8E24AA", "#D81B60", "#6D4C41", "#757575", "#546E7A", "#212121", "#FFFFFF"
        ]),
        ("Tierra",
        [
            "#5D4037", "#795548", "#8D6E63", "#A1887F", "#BCAAA4", "#D7CCC8", "#A0522D", "#CD853F", "#DEB887", "#F5DEB3",
            "#556B2F", "#6B8E23", "#808000", "#BDB76B", "#EEE8AA", "#8B4513", "#D2691E", "#B8860B", "#DAA520", "#F4A460"
        ]),
        ("Grises",
        [
            "#000000", "#1A1A1A", "#333333", "#4D4D4D", "#666666", "#808080", "#999999", "#B3B3B3", "#CCCCCC", "#E6E6E6",
            "#263238", "#37474F", "#455A64", "#546E7A", "#607D8B", "#78909C", "#90A4AE", "#B0BEC5", "#CFD8DC", "#ECEFF1"
        ])
    ];

    public static int CantidadPaletas() => Lista.Length;

    /// <summary>
    /// Ids run 1 to CantidadPaletas. Entry 0 of the result is not shown, so the colours start at
    /// index 1.
    /// </summary>
    public static Color[] DevolverPaleta(int id)
    {
        var paleta = Lista[id - 1];
        NombrePaletaActual = paleta.Nombre;
        return [Color.Empty, .. paleta.Colores.Select(ColorTranslator.FromHtml)];
    }
}
