/*
 * Describes the built-in folder icon templates indexed by Estilo and derives from the selected one
 * its resource image, rotation availability, starting and next flip mode, and the size and
 * position for an image dragged onto it. Redibujar loads the resource and copies the template
 * values into these properties and into Config. Estilo must hold a template index before the other
 * methods are used.
 */
using System.Drawing;
using CustomFolder4.Properties;
using RotateFlipType = System.Drawing.RotateFlipType;

namespace CustomFolder4;

internal static class IconoPredefinido
{
    private const string Predefinido = nameof(Predefinido);

    private record PlantillaInfo
    (
        string Nombre,
        bool Rota,
        bool TieneSolapaIcono,
        Size Dimensiones,
        Point Ubicacion,
        int ModoInicial,
        int MaxModo
    );

    /// <summary>
    /// The position of each mode here is the index that ModoInicial and MaxModo refer to.
    /// </summary>
    private static readonly RotateFlipType[] ModosRotados =
    {
        RotateFlipType.RotateNoneFlipNone,
        RotateFlipType.RotateNoneFlipX,
        RotateFlipType.RotateNoneFlipY,
        RotateFlipType.RotateNoneFlipXY
    };

    /// <summary>
    /// Slot 0 is left empty so that Estilo values 1 to 5 index the templates directly.
    /// </summary>
    private static readonly PlantillaInfo[] Plantillas =
    {
        null!,
        new("Classic", true, true, new Size(256, 256), new Point(0, 0), 0, 2),
        new("Paper", true, true, new Size(256, 256), new Point(0, 0), 1, 1),
        new("Steel", true, true, new Size(256, 256), new Point(0, 0), 0, 1),
        new("Disc", false, false, new Size(202, 202), new Point(37, 27), 0, 0),
        new("Mobil", false, true, new Size(256, 256), new Point(0, 0), 0, 0)
    };

    public static Image? Icono { get; private set; }
    public static int Estilo { get; set; }

    public static bool RotarEnabled { get; private set; } = true;
    public static string NombreIcono { get; private set; } = "";
    
    public static Point UbicacionImagenArrastrada { get; set; }
    
    public static Size DimensionesImagenArrastrada { get; set; }
    
    public static void Redibujar()
    {
        // The resource name is the prefix followed by the number, for example Predefinido3 for
        // Estilo 3.
        Icono = (Image?)Resources.ResourceManager.GetObject(Predefinido + Estilo)!;
        EstablecerValoresIcono();
    }

    public static RotateFlipType ModoRotado(int modo) => ModosRotados[modo];

    public static RotateFlipType ObtenerModoRotadoSiguiente(RotateFlipType modoRotado)
    {
        var plantilla = Plantillas[Estilo];
        var indice = ObtenerIndiceModoRotado(modoRotado);

        // Cycles through indexes 0 to MaxModo; with Classic (MaxModo 2), FlipY at index 2 goes
        // back to None, and with Disc (MaxModo 0) the result is always None.
        var siguienteIndice = indice >= plantilla.MaxModo ? 0 : indice + 1;

        // Refreshes RotarEnabled from the current template as a side effect of asking for the next
        // mode.
        RotarEnabled = plantilla.Rota;

        return ModosRotados[siguienteIndice];
    }

    public static RotateFlipType ObtenerModoInicial() =>
        ModosRotados[Plantillas[Estilo].ModoInicial];

    public static bool TieneSolapa() => Plantillas[Estilo].TieneSolapaIcono;

    public static int ObtenerIndiceModoRotado(RotateFlipType tipo)
    {
        for (var i = 0; i < ModosRotados.Length; i++)
            if (ModosRotados[i] == tipo)
                return i;

        // Any mode not in ModosRotados maps to index 0.
        return 0;
    }

    private static void EstablecerValoresIcono()
    {
        var plantilla = Plantillas[Estilo];

        RotarEnabled = plantilla.Rota;
        NombreIcono = plantilla.Nombre;
        DimensionesImagenArrastrada = plantilla.Dimensiones;
        UbicacionImagenArrastrada = plantilla.Ubicacion;

        Config.NombreTemplateIcono = plantilla.Nombre;
        Config.DimensionesImagenArrastrada = plantilla.Dimensiones;
        Config.UbicacionImagenArrastrada = plantilla.Ubicacion;
    }
}
