/*
 * One sync entry: full path, icon name, and the path's last folder name, derived the way
 * MensajeCarpetaInvalida derives it.
 */
using System.IO;

namespace CustomFolder4;

internal class ElementoCarpetaSinc
{
    public ElementoCarpetaSinc(string camino, string icono)
    {
        Icono = icono;
        Camino = camino;
        Carpeta = Path.GetFileName(Path.GetDirectoryName(camino + Config.Retrobarra));
    }

    public string Camino { get; set; }
    public string Icono { get; set; }
    public string Carpeta { get; set; }
}
