using System.IO;

namespace CustomFolder4;

/// <summary>
/// Registro de errores y avisos de la aplicación en un archivo de texto
/// </summary>
internal static class Log
{
    /// <summary>
    /// Ruta completa del archivo de log en la carpeta de datos de la aplicación
    /// </summary>
    public static string ArchivoLog => Config.CarpetaAplicacion + Cadenas.Log_NombreArchivo;

    /// <summary>
    /// Añade una línea con la fecha, el método y el mensaje. A null error writes the method or
    /// message alone. It runs inside catch blocks, so it never throws: a failed write is dropped.
    /// </summary>
    /// <param name="metodo">Nombre del método o mensaje</param>
    /// <param name="error">Texto del error</param>
    public static void EscribirError(string? metodo, string? error)
    {
        try
        {
            string linea = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {metodo}";
            if (error is not null)
            {
                linea += ": " + error;
            }

            File.AppendAllText(ArchivoLog, linea + Environment.NewLine);
        }
        catch
        {
            // Nothing is left to report the failure to.
        }
    }
}
