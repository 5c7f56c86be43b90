/*
 * Holds the preview icon image as shared static state, disposes each image it replaces, and keeps
 * a cloned backup that can be restored.
 */
using System.Drawing;

namespace CustomFolder4;

internal static class IconoMuestra
{
    public static bool EsFlotante { get; set; } = false;

    private static Image? _imagenIcono;
    private static Image? _backup;

    public static Image? ImagenIcono
    {
        get => _imagenIcono;
        set
        {
            // libera la imagen anterior solo si es distinta
            if (!ReferenceEquals(_imagenIcono, value))
            {
                _imagenIcono?.Dispose();
            }

            _imagenIcono = value;
        }
    }

    public static void BackupImagen()
    {
        _backup?.Dispose();
        // Cloning keeps the backup independent of ImagenIcono, which the setter may later dispose.
        _backup = ImagenIcono?.Clone() as Image;
    }

    public static void RestablecerImagen()
    {
        // Restoring hands out a fresh clone, so the backup stays reusable; with no backup the
        // image becomes null.
        ImagenIcono = _backup?.Clone() as Image;
    }
}
