using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// Config is static: tests that change it must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CustomFolder4.Tests;

/// <summary>
/// Points the data folder (Config.CarpetaAplicacion) at a temporary folder before Config is first
/// read, so no test touches the real home folder. The install folder is the test output.
/// </summary>
internal static class Entorno
{
    private static readonly string Inicio = Path.Combine(Path.GetTempPath(), "customfolder-tests-" + Guid.NewGuid().ToString("N"));

    internal static string Datos => Path.Combine(Inicio, ".config");

    [ModuleInitializer]
    internal static void Iniciar()
    {
        // The folder must exist: otherwise GetFolderPath(ApplicationData) answers "".
        Directory.CreateDirectory(Datos);
        Environment.SetEnvironmentVariable("HOME", Inicio);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Datos);
    }

    /// <summary>
    /// Empties the data folder and reloads the settings, so a test starts from the defaults.
    /// </summary>
    internal static void Nuevo()
    {
        Directory.CreateDirectory(Datos);
        foreach (string carpeta in Directory.GetDirectories(Datos))
            Directory.Delete(carpeta, true);
        foreach (string archivo in Directory.GetFiles(Datos))
            File.Delete(archivo);
        Directory.CreateDirectory(Config.CarpetaAplicacion);
        Config.CargarConfiguracion();
    }

    internal static string CarpetaTemporal()
    {
        string carpeta = Path.Combine(Inicio, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(carpeta);
        return carpeta;
    }

    internal static string LeerLog() => File.Exists(Log.ArchivoLog) ? File.ReadAllText(Log.ArchivoLog) : "";
}
