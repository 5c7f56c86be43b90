/*
 * Exercises the file side of applying an icon. AplicaIcono writes the rendered IconoMuestra image
 * into Art, keeps a copy in the destination's .cf folder in portable mode, and deletes the
 * previous icon. Other tests cover the helpers that read desktop.ini, pick the newest cloud icon,
 * probe folder permissions and move the log. xUnit builds a new instance for every test, so the
 * constructor's Entorno.Nuevo call runs before each one. Config and IconoMuestra are static, so
 * each test first sets the destination and image it relies on.
 */
using System.Drawing;
using System.IO;
using Xunit;

namespace CustomFolder4.Tests;

public class ArchivosTests
{
    public ArchivosTests() => Entorno.Nuevo();

    [Fact]
    public async Task AplicaIcono_EscribeElIcoEnArtYEnModoPortableSuCopiaEnCf()
    {
        // The icon's file name comes from the current style, so it is read after the emblems reset
        // and before applying. The same name is then expected both in Art and in the destination's
        // .cf folder.
        string destino = Entorno.CarpetaTemporal();
        Config.CarpetaDestino = destino;
        Config.ResetNombresEmblemas();
        IconoMuestra.ImagenIcono = new Bitmap(256, 256);
        string nombre = Config.NombreArchivo() + ".ico";

        await Archivos.AplicaIcono();

        Assert.True(File.Exists(Path.Combine(Config.CarpetaInstalacion, "Art", nombre)));
        Assert.True(File.Exists(Path.Combine(destino, ".cf", nombre)));
        // shell32 exists only on Windows: the call after the copy fails here and is logged.
        Assert.Contains(nameof(Archivos.AplicaIcono), Entorno.LeerLog());

        // Outside portable mode the icon stays in Art and the .cf copy goes.
        Config.ConfigurarModoPortable(this, EventArgs.Empty);
        // ConfigurarModoPortable toggles the mode, which starts as portable here, so this second
        // apply runs outside portable mode.
        await Archivos.AplicaIcono();
        Assert.False(Directory.Exists(Path.Combine(destino, ".cf")));
        Assert.True(File.Exists(Path.Combine(Config.CarpetaInstalacion, "Art", Config.NombreArchivo() + ".ico")));

        // The shell writes the icon as IconResource=<path>,<index>; the next design's apply
        // deletes that icon from Art.
        string previo = Path.Combine(Config.CarpetaInstalacion, "Art", Config.NombreArchivo() + ".ico");
        // desktop.ini is written here so that its IconResource points at the icon just applied, in
        // the shell's path-comma-index form.
        File.WriteAllLines(Path.Combine(destino, "desktop.ini"), ["[.ShellClassInfo]", $"IconResource={previo},0"]);
        // Changing the gradient angle changes NombreArchivo, so the next apply writes a
        // differently named file and the one named in desktop.ini is the previous icon.
        Config.AnguloDegradado++;
        await Archivos.AplicaIcono();
        Assert.False(File.Exists(previo));
        Assert.True(File.Exists(Path.Combine(Config.CarpetaInstalacion, "Art", Config.NombreArchivo() + ".ico")));
    }

    [Fact]
    public async Task AplicaIcono_DestinoInexistente_SoloRegistra()
    {
        // The destination is never created, so AplicaIcono must stop before writing anything.
        string destino = Path.Combine(Entorno.CarpetaTemporal(), "no-existe");
        Config.CarpetaDestino = destino;
        IconoMuestra.ImagenIcono = new Bitmap(256, 256);
        // Any Art icon left by an earlier test with the same style is removed first; otherwise the
        // False assertion below could see a file this test did not write.
        string art = Path.Combine(Config.CarpetaInstalacion, "Art", Config.NombreArchivo() + ".ico");
        if (File.Exists(art))
            File.Delete(art);

        await Archivos.AplicaIcono();

        Assert.False(File.Exists(art));
        Assert.False(Directory.Exists(destino));
        // The logged text is the message followed directly by the missing path, with nothing
        // between them.
        Assert.Contains(Cadenas.Log_CarpetaDestinoInexistente + destino, Entorno.LeerLog());
    }

    [Fact]
    public void ConfiguracionIconoClonado_LeeElIconoDeIconResource()
    {
        string ini = Path.Combine(Entorno.CarpetaTemporal(), "desktop.ini");
        // With two IconResource lines the first one wins. Only the file name after the last
        // backslash is returned, without the ",0" index.
        File.WriteAllLines(ini, ["[.ShellClassInfo]", @"IconResource=.cf\Rojo.ico,0", @"IconResource=.cf\Otro.ico,0"]);
        Assert.Equal("Rojo.ico", Archivos.ConfiguracionIconoClonado(ini));

        // A value with no comma index still yields the bare file name.
        File.WriteAllLines(ini, [@"IconResource=.cf\SinIndice.ico"]);
        Assert.Equal("SinIndice.ico", Archivos.ConfiguracionIconoClonado(ini));

        // The prefix is matched case-sensitively; a missing file is logged and gives null.
        File.WriteAllLines(ini, [@"iconresource=.cf\Rojo.ico,0"]);
        Assert.Null(Archivos.ConfiguracionIconoClonado(ini));
        Assert.Null(Archivos.ConfiguracionIconoClonado(ini + ".falta"));
    }

    [Fact]
    public void ObtieneIconoCloud_TomaElMasNuevo_YDevolverNombreArchivo()
    {
        // The .cf folder does not exist yet; a missing folder and an empty one both give null.
        string cf = Path.Combine(Entorno.CarpetaTemporal(), ".cf");
        Assert.Null(Archivos.ObtieneIconoCloud(cf));
        Directory.CreateDirectory(cf);
        Assert.Null(Archivos.ObtieneIconoCloud(cf));
        File.WriteAllText(Path.Combine(cf, "Nube.ico"), "");
        // nota.txt shows that files other than .ico are ignored.
        File.WriteAllText(Path.Combine(cf, "nota.txt"), "");
        Assert.Equal(Path.Combine(cf, "Nube.ico"), Archivos.ObtieneIconoCloud(cf));

        // With an older icon still beside it, the newest one is taken, whatever the names.
        foreach (string nombre in new[] { "A.ico", "Z.ico" })
        {
            File.WriteAllText(Path.Combine(cf, nombre), "");
            // Both are backdated one hour, so Nube.ico is the newest even though Z sorts after it
            // and A before it.
            File.SetLastWriteTimeUtc(Path.Combine(cf, nombre), DateTime.UtcNow.AddHours(-1));
        }
        Assert.Equal(Path.Combine(cf, "Nube.ico"), Archivos.ObtieneIconoCloud(cf));

        // DevolverNombreArchivo returns what follows the last backslash. A path ending in a
        // backslash gives an empty string, while a bare name with no backslash gives null, as does
        // null itself.
        Assert.Equal("Nube.ico", Archivos.DevolverNombreArchivo(@"C:\Nube\.cf\Nube.ico"));
        Assert.Equal("", Archivos.DevolverNombreArchivo(@"C:\Nube\"));
        Assert.Null(Archivos.DevolverNombreArchivo("Nube.ico"));
        Assert.Null(Archivos.DevolverNombreArchivo(null!));
    }

    [Fact]
    public void PermisosCarpeta_CarpetaEscribibleSiYCarpetaQueFaltaNo()
    {
        string carpeta = Entorno.CarpetaTemporal();
        Assert.True(Archivos.PermisosCarpeta(carpeta));
        // The permission probe leaves no file behind in the folder it tests.
        Assert.Empty(Directory.GetFiles(carpeta));
        Assert.False(Archivos.PermisosCarpeta(Path.Combine(carpeta, "falta")));
    }

    [Fact]
    public void EliminarLog_MueveElLogABak()
    {
        // EliminarLog renames rather than deletes, so the line written here must survive in the
        // .bak copy.
        Log.EscribirError("Prueba", "uno");
        Archivos.EliminarLog();

        Assert.False(File.Exists(Log.ArchivoLog));
        Assert.Contains("Prueba: uno", File.ReadAllText(Log.ArchivoLog + ".bak"));
    }

    [Fact]
    public void Log_AnadeLineasYNoLanzaSinCarpeta()
    {
        Log.EscribirError("Metodo", "error");
        Log.EscribirError("SoloMensaje", null);
        // Each EscribirError call appends one line. With a null message the line ends with the
        // method name alone, with no separator.
        string[] lineas = File.ReadAllLines(Log.ArchivoLog);
        Assert.EndsWith("Metodo: error", lineas[^2]);
        Assert.EndsWith("SoloMensaje", lineas[^1]);

        // Deleting the data folder checks that logging without it neither throws nor recreates the
        // log file.
        Directory.Delete(Entorno.Datos, true);
        try
        {
            Log.EscribirError("SinCarpeta", "error");
            Assert.False(File.Exists(Log.ArchivoLog));
        }
        finally
        {
            // The folder is recreated even when an assertion fails, so the state after this test
            // has it again.
            Directory.CreateDirectory(Entorno.Datos);
        }
    }
}
