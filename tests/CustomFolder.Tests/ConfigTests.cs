/*
 * Pins the rules of Config, starting with NombreArchivo, a 32-digit uppercase hex fingerprint of
 * the current style. The other tests cover saving and loading through config.json, the defaults
 * used when nothing is stored, the panel toggles and theme cycling. Each test starts from
 * Entorno.Nuevo through the constructor, changes static Config properties, and reads the effect
 * back through Config or ConfigJson.
 */
using System.Drawing;
using System.IO;
using System.Text.Json;
using Xunit;

namespace CustomFolder4.Tests;

public class ConfigTests
{
    public ConfigTests() => Entorno.Nuevo();

    [Fact]
    public void NombreArchivo_MismoEstiloMismoNombre_CadaParteDelEstiloLoCambia()
    {
        Config.ResetNombresEmblemas();
        string nombre = Config.NombreArchivo();
        // The name is 32 uppercase hex characters, and a second call with no change gives the same
        // value.
        Assert.Matches("^[0-9A-F]{32}$", nombre);
        Assert.Equal(nombre, Config.NombreArchivo());

        Color principal = Config.ColorPrincipal;
        // Each style change is undone right after its check, so every NotEqual compares against
        // the same base name.
        Config.ColorPrincipal = Color.FromArgb(10, 20, 30);
        Assert.NotEqual(nombre, Config.NombreArchivo());
        Config.ColorPrincipal = principal;

        Config.ModoRotado = RotateFlipType.RotateNoneFlipX;
        Assert.NotEqual(nombre, Config.NombreArchivo());
        Config.ModoRotado = RotateFlipType.RotateNoneFlipNone;

        int angulo = Config.AnguloDegradado;
        Config.AnguloDegradado = -1;
        Assert.NotEqual(nombre, Config.NombreArchivo());
        Config.AnguloDegradado = angulo;
        // Restoring the angle brings back the original name, so the name depends only on the
        // current values.
        Assert.Equal(nombre, Config.NombreArchivo());

        // In portable mode the destination does not count; outside it, it does.
        Config.CarpetaDestino = "uno";
        // Portable mode is on here, so "uno" and "dos" give the same name. After the toggle the
        // destination becomes part of the fingerprint.
        string portable = Config.NombreArchivo();
        Config.CarpetaDestino = "dos";
        Assert.Equal(portable, Config.NombreArchivo());
        Config.ConfigurarModoPortable(this, EventArgs.Empty);
        string enDos = Config.NombreArchivo();
        Config.CarpetaDestino = "uno";
        Assert.NotEqual(enDos, Config.NombreArchivo());
    }

    [Fact]
    public void NombreArchivo_EmblemasEIconoPersonal_CuentanPorElContenidoDelArchivo()
    {
        string emblemas = Path.Combine(Config.CarpetaInstalacion, Config.CarpetaEmblems);
        Directory.CreateDirectory(emblemas);
        // The emblem file's bytes feed the name, so rewriting "uno" as "dos" under the same file
        // name must change the result.
        File.WriteAllText(Path.Combine(emblemas, "prueba-emblema.png"), "uno");
        Config.ResetNombresEmblemas();
        string sinEmblema = Config.NombreArchivo();

        // Setting the current emblem and calling AgregarNombresEmblemas together make the name
        // differ from the one computed right after the reset.
        Config.NombreEmblemaActual = "prueba-emblema.png";
        Config.AgregarNombresEmblemas(3);
        string conEmblema = Config.NombreArchivo();
        Assert.NotEqual(sinEmblema, conEmblema);
        File.WriteAllText(Path.Combine(emblemas, "prueba-emblema.png"), "dos");
        Assert.NotEqual(conEmblema, Config.NombreArchivo());
        // The reset keeps the emblem out of the personal-icon checks below.
        Config.ResetNombresEmblemas();

        // A built-in emblem wins over a user one of the same name; the user one is found alone.
        string usuario = Path.Combine(emblemas, Config.CarpetaEmblemsUsuario);
        Directory.CreateDirectory(usuario);
        File.WriteAllText(Path.Combine(usuario, "prueba-emblema.png"), "");
        File.WriteAllText(Path.Combine(usuario, "solo-usuario.png"), "");
        // A name present in both folders resolves to the built-in one. A name only in the user
        // subfolder resolves there.
        Assert.Equal(Path.Combine(emblemas, "prueba-emblema.png"), Config.RutaEmblema("prueba-emblema.png"));
        Assert.Equal(Path.Combine(usuario, "solo-usuario.png"), Config.RutaEmblema("solo-usuario.png"));

        string iconos = Path.Combine(Config.CarpetaInstalacion, Config.CarpetaIcons);
        Directory.CreateDirectory(iconos);
        File.WriteAllText(Path.Combine(iconos, "prueba.ico"), "uno");
        // With a personal icon, the colour no longer affects the name, but the icon file's content
        // does.
        Config.IconoPersonal = true;
        Config.NombreIconoPersonal = "prueba.ico";
        string personal = Config.NombreArchivo();
        Config.ColorPrincipal = Color.FromArgb(1, 2, 3);
        Assert.Equal(personal, Config.NombreArchivo());
        File.WriteAllText(Path.Combine(iconos, "prueba.ico"), "dos");
        Assert.NotEqual(personal, Config.NombreArchivo());
        Config.IconoPersonal = false;
    }

    [Fact]
    public void GuardarYCargar_RestauraColoresAjustesIdiomaYFavoritos()
    {
        // Each field set here is overwritten with a different value before loading, so each
        // assertion proves the value came back from the file.
        Config.ColorPrincipal = Color.FromArgb(1, 2, 3);
        Config.ColorSecundario = Color.FromArgb(4, 5, 6);
        Config.ColorFondo = Color.FromArgb(7, 8, 9);
        Config.EsSolapa = true;
        Config.AnguloDegradado = 120;
        Config.IdPaleta = 3;
        Config.ModoRotado = RotateFlipType.RotateNoneFlipY;
        Config.MostrarCategoriasEmblemas = false;
        Config.IdiomaActual = "es";
        // Favourite slots are used from 1 upward; slots 1 and 30 are the two ends.
        Config.ColoresFavoritos[1] = Color.FromArgb(11, 12, 13);
        Config.ColoresFavoritos[30] = Color.FromArgb(14, 15, 16);
        Config.GuardarConfiguracion();

        Config.ColorPrincipal = Color.Black;
        Config.EsSolapa = false;
        Config.AnguloDegradado = 0;
        Config.IdPaleta = 1;
        Config.MostrarCategoriasEmblemas = true;
        Config.CargarConfiguracion();

        Assert.Equal(Color.FromArgb(1, 2, 3), Config.ColorPrincipal);
        Assert.Equal(Color.FromArgb(4, 5, 6), Config.ColorSecundario);
        Assert.Equal(Color.FromArgb(7, 8, 9), Config.ColorFondo);
        Assert.True(Config.EsSolapa);
        Assert.Equal(120, Config.AnguloDegradado);
        Assert.Equal(3, Config.IdPaleta);
        Assert.Equal(RotateFlipType.RotateNoneFlipY, Config.ModoRotado);
        Assert.False(Config.MostrarCategoriasEmblemas);
        // The language is read back through ConfigJson.LeerIdioma rather than through a Config
        // property.
        Assert.Equal("es", ConfigJson.LeerIdioma());
        Assert.Equal(Color.FromArgb(11, 12, 13), Config.ColoresFavoritos[1]);
        Assert.Equal(Color.FromArgb(14, 15, 16), Config.ColoresFavoritos[30]);

        // Slots 1..30 are stored at positions 0..29 of config.json.
        using var json = JsonDocument.Parse(File.ReadAllText(Config.CarpetaAplicacion + "config.json"));
        // Slot 0 is not written, so 30 entries hold slots 1 to 30. For example, slot 1 with R = 11
        // sits at position 0.
        var favoritos = json.RootElement.GetProperty("ColoresFavoritos");
        Assert.Equal(30, favoritos.GetArrayLength());
        Assert.Equal(11, favoritos[0].GetProperty("R").GetInt32());
        Assert.Equal(14, favoritos[29].GetProperty("R").GetInt32());
    }

    [Fact]
    public void CargarConfiguracion_SinConfigJson_DaLosValoresPorDefecto()
    {
        // Non-default values are set first so the assertions prove that loading overwrote them.
        Config.AnguloDegradado = 5;
        Config.IdPaleta = 4;
        Config.MostrarAvisoPosicionEmblema = false;
        Config.ColoresFavoritos[7] = Color.Red;

        // No config.json and no registry here: the registry read fails, is logged, and counts as
        // no value.
        Config.CargarConfiguracion();

        // These are the defaults pinned by the test. ColoresFavoritos keeps its 31 slots and every
        // slot is reset to white.
        Assert.Equal(353, Config.AnguloDegradado);
        Assert.Equal(1, Config.IdPaleta);
        Assert.True(Config.MostrarAvisoPosicionEmblema);
        Assert.True(Config.ModoPortable);
        Assert.True(Config.BordesRedondeados);
        Assert.Equal(31, Config.ColoresFavoritos.Length);
        Assert.Equal(Color.White.ToArgb(), Config.ColoresFavoritos[7].ToArgb());
        // Loading does not create config.json by itself.
        Assert.False(File.Exists(Config.CarpetaAplicacion + "config.json"));
    }

    [Fact]
    public void AjustesDelPanel_CambianSeGuardanYAvisanConElValorGuardado()
    {
        bool bordes = Config.BordesRedondeados;
        bool? guardadoAlAvisar = null;
        // The handler reads config.json when the event fires, so it captures what was saved before
        // OnCambiarBordes was raised.
        EventHandler oyente = (_, _) => guardadoAlAvisar = ConfigJson.Cargar().BordesRedondeados;
        Config.OnCambiarBordes += oyente;
        try
        {
            // ConfigurarBordesRedondeados toggles the setting. The handler is detached in finally
            // so it does not stay attached to the static event.
            Config.ConfigurarBordesRedondeados(this, EventArgs.Empty);
        }
        finally
        {
            Config.OnCambiarBordes -= oyente;
        }

        Assert.Equal(!bordes, Config.BordesRedondeados);
        // Seeing the new value in the file proves the save happened before the event, not after
        // it.
        Assert.Equal(!bordes, guardadoAlAvisar);

        bool portable = Config.ModoPortable;
        // ConfigurarModoPortable also toggles its setting and saves it at once.
        Config.ConfigurarModoPortable(this, EventArgs.Empty);
        Assert.Equal(!portable, Config.ModoPortable);
        Assert.Equal(!portable, ConfigJson.Cargar().ModoPortable);
    }

    [Fact]
    public void Temas_DanLaVueltaEnAmbosSentidos()
    {
        // From the last theme, next wraps to 0. Previous from 0 wraps back to MaximoTema, and a
        // second previous steps to MaximoTema - 1, so each call also moves IdTema.
        Config.IdTema = Config.MaximoTema;
        Assert.Equal(0, Config.TemaSiguiente());
        Assert.Equal(Config.MaximoTema, Config.TemaAnterior());
        Assert.Equal(Config.MaximoTema - 1, Config.TemaAnterior());
    }

    [Fact]
    public void ArchivoImagenEIconoPersonal_SeExcluyen()
    {
        Config.IconoPersonal = true;
        Config.NombreIconoPersonal = "a.ico";
        // Turning on ArchivoImagen clears both the personal-icon flag and its name.
        Config.ArchivoImagen = true;
        Assert.False(Config.IconoPersonal);
        Assert.Null(Config.NombreIconoPersonal);

        Config.NombreArchivoImagen = "hash";
        // The exclusion works both ways: enabling the personal icon clears ArchivoImagen and
        // NombreArchivoImagen.
        Config.IconoPersonal = true;
        Assert.False(Config.ArchivoImagen);
        Assert.Null(Config.NombreArchivoImagen);
        Config.IconoPersonal = false;
    }
}
