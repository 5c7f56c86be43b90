/*
 * Static store for the app's shared settings and working state: colours, icon mode, emblem slots,
 * theme, panel and folder lists. CargarConfiguracion fills it from ConfigJson and from two JSON
 * folder lists, and GuardarConfiguracion writes it back. CargarConfiguracion must run first,
 * because it creates the favourite-colours array that GuardarConfiguracion reads. NombreArchivo
 * turns the current look into an MD5 hex name, so equal settings give equal names. A shared
 * HttpClient checks a remote version number and downloads a notification file into the
 * application-data folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using CustomFolder4.Interop;
using System.Text.Json;
using System.Threading.Tasks;
using Application = System.Windows.Application;

namespace CustomFolder4;

internal static class Config
{
    /// <summary>
    /// Registry key that ConfigJson.MigrarDesdeRegistro reads older settings from.
    /// </summary>
    public const string Rama = "SOFTWARE\\CustomFolder";
    public const string Retrobarra = "\\";
    public const string Vacio = "";
    public const char Espacio = ' ';
    public const string ArchivoSistema = "desktop.ini";
    private const string Separador = "-";
    public const string VersionComercial = "4.0.3";
    /// <summary>
    /// Numeric form of the version; BuscarActualizaciones compares the remote integer against it.
    /// </summary>
    public const int Version = 403;
    public const string CarpetaPortable = ".cf";
    public const string Explorer = "explorer.exe";
    public const int Templates = 5;
    public const int MaximoTema = 7;
    public const int MaxResolucionEmblema = 160;

    #region Globales de Emblemas

    /// <summary>
    /// Ten emblem slots. Slot 0 holds the floating emblem, whose position goes into the name hash.
    /// Slots 1–9 are fixed positions filled by AgregarNombresEmblemas.
    /// </summary>
    public static readonly string[] NombresEmblemas = new string[10];
    private const string Numeral = "#";
    public const string CarpetaArt = "Art";
    public const string CarpetaIcons = "Icons";
    public const string CarpetaEmblems = "Emblems";
    public const string CarpetaEmblemsUsuario = "User";

    #endregion

    #region Enlaces

    private const string RegistrarUso = "download.php?ver=";
    public const int Zero = 0;
    public const string Url = "https://www.vendor.example/";
    public const string UrlCustomFolder = "https://www.vendor.example/cf/";
    private const string UrlVersion = "https://www.vendor.example/cf/update/";
    public const string UrlTutorial = "https://www.vendor.example/cf/guide";
    public const string UrlCheckVersion = "https://www.vendor.example/cf/update/?ver=";
    internal const string UrlPaypal = "https://www.paypal.com/donate?hosted_button_id=DONATION_BUTTON_ID&source=url";
    private const string UrlPush = "https://www.vendor.example/cf/update/";
    private const string ArchivoVersionWeb = "cfversion.fenmevel";
    public const string ArchivoPush = "cfpush.fenmevel";

    #endregion

    #region Globales para Aplicar

    private static readonly string NuevaLinea = Environment.NewLine;
    #endregion

    #region Configuración

    /// <summary>
    /// Ends with a backslash, so plain concatenation such as CarpetaAplicacion + ArchivoPush forms
    /// a valid file path.
    /// </summary>
    public static string CarpetaAplicacion { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CustomFolder") + "\\";
    /// <summary>
    /// Favourites are stored as 30 entries in config.json but kept here in a 31-entry array whose
    /// index 0 is never filled.
    /// </summary>
    private const int CantidadColoresFavoritos = 30;

    public static string CarpetaInstalacion { get; } = AppContext.BaseDirectory;

    private static bool _iconoPersonal;

    private static bool _archivoImagen;
    public const string RegIdioma = "lang";
    private const string JsonSinc = "cfsinc.json";
    private const string JsonMulti = "cfmulti.json";
    private const string XmlConfig = "cfsinc.xml";
    private const string XmlItemPath = "camino";
    private const string XmlItemIcon = "icono";

    /// <summary>
    /// Kept in the range 0..MaximoTema by TemaSiguiente and TemaAnterior, which wrap at both ends.
    /// </summary>
    public static int IdTema;
    
    public static int IdPaleta { get; set; } = 1;

    public static Size DimensionesImagenArrastrada { get; set; }

    public static int IdIconoPredefinido { get; set; } = 1;

    public static string IdiomaActual { get; set; }

    public static Point UbicacionImagenArrastrada { get; set; }

    private static Color _colorPrincipal = Color.FromArgb(250, 217, 177);

    // naranja suavecito medio
    private static Color _colorSecundario = Color.FromArgb(231, 99, 59);

    public static Color ColorPrincipal
    {
        get => _colorPrincipal;
        set => _colorPrincipal = value;
    }

    public static Color ColorSecundario
    {
        get => _colorSecundario;
        set => _colorSecundario = value;
    }

    public static Color ColorFondo { get; set; } = Color.FromArgb(222, 222, 222);

    public static Color ColorFondoMuestra { get; set; } = Color.FromArgb(229, 229, 229);

    private static Color _colorIconoInicio = Color.FromArgb(255, 213, 130);

    private static Color _colorIconoSolapaInicio = Color.FromArgb(255, 255, 255);
    /// <summary>
    /// Stays null until CargarConfiguracion builds it with 31 entries. Slots 1–30 hold the
    /// favourites.
    /// </summary>
    public static Color[] ColoresFavoritos { get; private set; }

    public static RotateFlipType ModoRotado { get; set; } = RotateFlipType.RotateNoneFlipNone;

    public static bool EsSolapa { get; set; }

    public static bool TieneSolapa { get; set; } = true;

    internal static bool UsarShiftMenuContextual { get; set; } = false;

    public static bool ModoMenuOscuro { get; set; } = false;

    public static bool ModoPortable { get; private set; } = true;

    public static event EventHandler OnCambiarBordes;

    public static event EventHandler OnCambiarSkin;

    public static bool BordesRedondeados { get; private set; } = true;

    public static bool CarpetaInvalida { get; set; }

    public static string NombreCarpetaDestino { get; set; }

    public static string NombreTemplateIcono { get; set; }

    public static bool MostrarCategoriasEmblemas { get; set; } = true;

    public static bool MostrarAvisoPosicionEmblema { get; set; } = true;

    /// <summary>
    /// One open/closed flag per emblem category. CargarConfiguracion only replaces it when the file
    /// holds exactly six flags.
    /// </summary>
    public static bool[] CategoriasEmblemasAbiertas { get; set; } = [true, true, true, true, true, true];

    public static int AnguloDegradado { get; set; } = 353;

    public static Color ColorTitulo { get; } = Color.FromArgb(90, 90, 90);

    public static EnumPaneles PanelAbierto { get; set; } = EnumPaneles.Ninguno;

    public static Point PosicionEmblemaFlotante { get; set; }

    public static List<string> ListaCarpetas { get; } = [];

    public static List<ElementoCarpetaSinc> ListaCarpetasSinc { get; } = [];

    public static string CarpetaDestino { get; set; }

    public static bool AplicarMulti { get; set; }

    public static string NombreArchivoImagen { get; set; }

    public static int CantidadIconosPersonales { get; set; }

    public static string NombreIconoPersonal { get; set; }
    public static long IdNotificacion { get; set; }

    public static int CantidadEmblemas { get; set; }

    public static bool UsoEmblemas { get; set; }

    public static string NombreEmblemaActual { get; set; }

    /// <summary>
    /// The image-file mode and the personal-icon mode exclude each other. Turning this on switches
    /// the personal icon off, and that setter also clears its name. Turning it off keeps
    /// NombreArchivoImagen.
    /// </summary>
    public static bool ArchivoImagen
    {
        get => _archivoImagen;
        set
        {
            _archivoImagen = value;
            if (!value)
            {
                return;
            }

            IconoPersonal = false;
            NombreIconoPersonal = null;
        }
    }

    /// <summary>
    /// Turning this off forgets the chosen icon name. Turning it on switches image-file mode off
    /// and forgets the image name, so NombreArchivo never sees both modes.
    /// </summary>
    internal static bool IconoPersonal
    {
        get => _iconoPersonal;
        set
        {
            _iconoPersonal = value;
            if (!value)
            {
                NombreIconoPersonal = null;
                return;
            }

            _archivoImagen = false;
            NombreArchivoImagen = null;
        }
    }
    #endregion

    /// <summary>
    /// Saves first so the new process starts with the chosen language, then starts it before
    /// shutting this one down. If anything fails, the save included (it logs its own errors, so
    /// config.json is read back), the current instance keeps running.
    /// </summary>
    internal static void ReiniciarConIdioma(string codigo)
    {
        try
        {
            IdiomaActual = codigo;
            GuardarConfiguracion();
            if (ConfigJson.LeerIdioma() != codigo)
                return;
            Process.Start(Environment.ProcessPath);
            Application.Current.Shutdown();
        }
        catch (Exception ex)
        {
            Archivos.EscribirErroresLog(MethodBase.GetCurrentMethod()?.Name, ex.ToString());
        }
    }

    /// <summary>
    /// Builds a ConfigData snapshot of the current state and hands it to ConfigJson.Guardar. Any
    /// exception, for example ColoresFavoritos still being null before CargarConfiguracion ran, is
    /// logged and nothing is written.
    /// </summary>
    internal static void GuardarConfiguracion()
    {
        try
        {
            // Shifts the 1-based in-memory favourites to a 0-based array: slot 1 is stored at
            // index 0 and slot 30 at index 29.
            ColorData[] favoritos = new ColorData[CantidadColoresFavoritos];

            for (int i = 0; i < CantidadColoresFavoritos; i++)
            {
                favoritos[i] = ColorData.FromColor(ColoresFavoritos[i + 1]);
            }

            ConfigJson.Guardar(new ConfigData
            {
                ColorPrincipal = ColorData.FromColor(_colorPrincipal),
                ColorSecundario = ColorData.FromColor(_colorSecundario),
                ColorFondo = ColorData.FromColor(ColorFondo),
                ColorFondoMuestra = ColorData.FromColor(ColorFondoMuestra),
                ColorIconoInicio = ColorData.FromColor(_colorIconoInicio),
                ColorIconoSolapaInicio = ColorData.FromColor(_colorIconoSolapaInicio),
                IdPaleta = IdPaleta,
                ModoRotado = IconoPredefinido.ObtenerIndiceModoRotado(ModoRotado),
                IdIconoPredefinido = IdIconoPredefinido,
                EsSolapa = EsSolapa,
                UsarShiftMenuContextual = UsarShiftMenuContextual,
                ModoPortable = ModoPortable,
                IdNotificacion = IdNotificacion,
                IdTema = IdTema,
                BordesRedondeados = BordesRedondeados,
                AnguloDegradado = AnguloDegradado,
                MostrarCategoriasEmblemas = MostrarCategoriasEmblemas,
                MostrarAvisoPosicionEmblema = MostrarAvisoPosicionEmblema,
                CategoriasEmblemasAbiertas = CategoriasEmblemasAbiertas,
                Idioma = IdiomaActual ?? "en",
                ColoresFavoritos = favoritos,
                ModoMenuOscuro = ModoMenuOscuro,
            });

            Archivos.EscribirErroresLog(MethodBase.GetCurrentMethod()?.Name, null);
        }
        catch (Exception ex)
        {
            Archivos.EscribirErroresLog(MethodBase.GetCurrentMethod()?.Name, ex.ToString());
        }
    }

    /// <summary>
    /// Applies config.json to the static state, then reloads both folder lists. An exception aborts
    /// every later step, including creating ColoresFavoritos and reading the lists. Color.FromArgb
    /// throwing on a stored component outside 0–255 is one such case.
    /// </summary>
    internal static void CargarConfiguracion()
    {
        try
        {
            ConfigData datos = ConfigJson.Cargar();

            // Colours are only replaced when present in the file, so a missing colour keeps its
            // built-in default.
            if (datos.ColorPrincipal != null)
            {
                _colorPrincipal = datos.ColorPrincipal.ToColor();
            }

            if (datos.ColorSecundario != null)
            {
                _colorSecundario = datos.ColorSecundario.ToColor();
            }

            if (datos.ColorFondo != null)
            {
                ColorFondo = datos.ColorFondo.ToColor();
            }

            if (datos.ColorFondoMuestra != null)
            {
                ColorFondoMuestra = datos.ColorFondoMuestra.ToColor();
            }

            if (datos.ColorIconoInicio != null)
            {
                _colorIconoInicio = datos.ColorIconoInicio.ToColor();
            }

            if (datos.ColorIconoSolapaInicio != null)
            {
                _colorIconoSolapaInicio = datos.ColorIconoSolapaInicio.ToColor();
            }

            // Non-colour values are assigned directly. Keys missing from the JSON already carry
            // ConfigData's initializer defaults.
            IdPaleta = datos.IdPaleta;
            ModoRotado = IconoPredefinido.ModoRotado(datos.ModoRotado);
            IdIconoPredefinido = datos.IdIconoPredefinido;
            EsSolapa = datos.EsSolapa;
            UsarShiftMenuContextual = datos.UsarShiftMenuContextual;
            ModoPortable = datos.ModoPortable;
            IdNotificacion = datos.IdNotificacion;
            IdTema = datos.IdTema;
            BordesRedondeados = datos.BordesRedondeados;
            AnguloDegradado = datos.AnguloDegradado;
            MostrarCategoriasEmblemas = datos.MostrarCategoriasEmblemas;
            MostrarAvisoPosicionEmblema = datos.MostrarAvisoPosicionEmblema;
            if (datos.CategoriasEmblemasAbiertas is { Length: 6 })
            {
                CategoriasEmblemasAbiertas = datos.CategoriasEmblemasAbiertas;
            }

            ModoMenuOscuro = datos.ModoMenuOscuro;
            // Rebuilt on every load. Example: a file with 10 favourites gives slots 1–10 from the
            // file and slots 11–30 white. Null entries also become white.
            ColoresFavoritos = new Color[31];

            for (int i = 0; i < CantidadColoresFavoritos; i++)
            {
                ColoresFavoritos[i + 1] = datos.ColoresFavoritos is not null
                                          && i < datos.ColoresFavoritos.Length
                                          && datos.ColoresFavoritos[i] is not null
                    ? datos.ColoresFavoritos[i].ToColor()
                    : Color.White;
            }

            // Both folder lists are re-read from disk after the settings, replacing whatever was
            // in memory.
            LeerCarpetaSinc();
            LeerCarpetaMulti();
        }
        catch (Exception ex)
        {
            Archivos.EscribirErroresLog(MethodBase.GetCurrentMethod()?.Name, ex.ToString());
        }
    }
    /// <summary>
    /// One client is shared by every request here. The timeout is 115 seconds.
    /// </summary>
    private static readonly HttpClient _httpClient = new()
    {
        Timeout = TimeSpan.FromSeconds(115)
    };

    /// <summary>
    /// Returns false without a request when no network interface is up.
    /// </summary>
    public static async Task<bool> BuscarActualizaciones()
    {
        if (!NetworkInterface.GetIsNetworkAvailable())
        {
            return false;
        }

        try
        {
            string plain = await _httpClient
                .GetStringAsync(UrlVersion + ArchivoVersionWeb);

            RegistrarEjecucion(); // fire-and-forget, no afecta el retorno

            // The remote text must be a bare integer. Example: "404\n" trims to 404 > 403, which
            // gives true. Text such as "4.0.4" fails to parse and gives false, as does any request
            // error.
            return int.TryParse(plain.Trim(), out int remoteVersion)
                   && remoteVersion > Version;
        }
        catch (Exception ex)
        {
            Archivos.EscribirErroresLog(MethodBase.GetCurrentMethod()?.Name, ex.ToString());
            return false;
        }
    }

    /// <summary>
    /// Builds a text key from everything that affects the look, then hashes it. With the defaults
    /// (no image, no personal icon, no emblems, portable) the key is
    /// "1#250-217-177#231-99-59#RotateNoneFlipNone#g353". Concatenating the enum writes its name.
    /// </summary>
    public static string NombreArchivo()
    {
        string combinado = Numeral;
        if (!_archivoImagen && !IconoPersonal)
        {
            combinado = _colorPrincipal.R + Separador + _colorPrincipal.G + Separador + _colorPrincipal.B;
            // The second colour enters the key for the tab style or for any gradient.
            // AnguloDegradado is 353 by default, so both colours are usually included.
            if (EsSolapa || AnguloDegradado >= 0)
            {
                combinado += Numeral + _colorSecundario.R + Separador + _colorSecundario.G + Separador +
                             _colorSecundario.B;
            }

            combinado += Numeral + ModoRotado;
            if (AnguloDegradado >= 0)
            {
                combinado += Numeral + "g" + AnguloDegradado;
            }
        }

        if (_archivoImagen)
        {
            combinado = NombreArchivoImagen + Numeral + ModoRotado;
        }

        // A personal icon is identified by the MD5 of its file contents, not its name. Changing
        // the file therefore changes the result, and a missing file makes ObtenerMd5 throw out of
        // this method.
        if (IconoPersonal)
        {
            string rutaIcono = Path.Combine(CarpetaInstalacion, CarpetaIcons, NombreIconoPersonal!);
            combinado = ObtenerMd5(rutaIcono);
            combinado += Numeral + ModoRotado;
        }

        // Example: icon 2 with no emblems gives "2#" followed by the part built above.
        combinado = IdIconoPredefinido + Numeral + combinado + NombreEmblemas();
        // Outside portable mode the destination folder joins the key, so the same look gives a
        // different name for each folder.
        if (!ModoPortable)
        {
            combinado += Numeral + CarpetaDestino;
        }

        return HashEstable(combinado);
    }

    /// <summary>
    /// MD5 of the UTF-8 bytes as 32 uppercase hex characters. The same text gives the same result
    /// in every run.
    /// </summary>
    private static string HashEstable(string texto)
    {
        using MD5 md5 = MD5.Create();
        byte[] inputBytes = Encoding.UTF8.GetBytes(texto);
        byte[] hashBytes = md5.ComputeHash(inputBytes);
        return Convert.ToHexString(hashBytes);
    }

    public static bool CarpetaDestinoValida()
    {
        // The null-or-empty check avoids calling the file-system helpers with no path.
        if (CarpetaDestino is null or Vacio)
        {
            return false;
        }

        return Archivos.ExisteCarpeta(CarpetaDestino) && Archivos.PermisosCarpeta(CarpetaDestino);
    }

    /// <summary>
    /// Appending a backslash makes GetDirectoryName return the path itself, so GetFileName yields
    /// its last folder. Example: "C:\Fotos\Viaje" gives "Viaje". A null or empty path shows only
    /// the message.
    /// </summary>
    public static string MensajeCarpetaInvalida(string ruta)
    {
        return (string.IsNullOrEmpty(ruta) ? Vacio : Path.GetFileName(Path.GetDirectoryName(ruta + Retrobarra))) +
               NuevaLinea + NuevaLinea + Cadenas.CustomFolder_CarpetaNoAgregada;
    }

    /// <summary>
    /// Menu handler: flips the setting, saves it at once and then tells subscribers to redraw
    /// borders.
    /// </summary>
    internal static void ConfigurarBordesRedondeados(object sender, EventArgs e)
    {
        BordesRedondeados = !BordesRedondeados;
        GuardarConfiguracion();
        OnCambiarBordes?.Invoke(EventArgs.Empty, e);
    }

    internal static void ConfigurarModoPortable(object sender, EventArgs e)
    {
        ModoPortable = !ModoPortable;
        GuardarConfiguracion();
    }

    /// <summary>
    /// Clears every slot, the current emblem and the floating position, so the next NombreArchivo
    /// key has no emblem part.
    /// </summary>
    public static void ResetNombresEmblemas()
    {
        for (int i = 0; i < NombresEmblemas.Length; i++)
        {
            NombresEmblemas[i] = null;
            UsoEmblemas = false;
        }

        NombreEmblemaActual = null;
        PosicionEmblemaFlotante = Point.Empty;
    }

    /// <summary>
    /// The position must be 0–9; any other value throws on the array. Slot 0 is the floating
    /// emblem.
    /// </summary>
    public static void AgregarNombresEmblemas(int posicion)
    {
        NombresEmblemas[posicion] = NombreEmblemaActual;
        UsoEmblemas = true;
    }

    /// <summary>
    /// Emblems shipped with the app take precedence over user ones of the same name. When neither
    /// file exists the shipped path is returned anyway, and hashing it later fails.
    /// </summary>
    public static string RutaEmblema(string nombre)
    {
        string rutaBase = Path.Combine(CarpetaInstalacion, CarpetaEmblems, nombre);
        if (Archivos.ExisteArchivo(rutaBase))
        {
            return rutaBase;
        }

        string rutaUsuario = Path.Combine(CarpetaInstalacion, CarpetaEmblems, CarpetaEmblemsUsuario, nombre);
        return Archivos.ExisteArchivo(rutaUsuario) ? rutaUsuario : rutaBase;
    }
    /// <summary>
    /// Builds the emblem part of the name key from file hashes, so replacing an emblem file changes
    /// the name. Example: only slot 3 set gives "#3-&lt;md5&gt;-".
    /// </summary>
    private static string NombreEmblemas()
    {
        string semilla = Vacio;
        // The floating emblem needs both a hash and its X and Y position, because moving it
        // changes the result.
        if (!string.Equals(NombresEmblemas[0], Vacio, StringComparison.Ordinal) && NombresEmblemas[0] is not null)
        {
            semilla = 0 + Separador + ObtenerMd5(RutaEmblema(NombresEmblemas[0])) + Numeral + PosicionEmblemaFlotante.X + Numeral + PosicionEmblemaFlotante.Y + Numeral;
        }

        // Fixed slots contribute index and hash. Empty slots are skipped, so gaps don't change the
        // key.
        for (int i = 1; i < NombresEmblemas.Length; i++)
        {
            if (NombresEmblemas[i] is null)
            {
                continue;
            }

            semilla += (i + Separador + ObtenerMd5(RutaEmblema(NombresEmblemas[i])) + Separador);
        }

        // A non-empty part gets a leading "#" to separate it from the preceding key text. With no
        // emblems nothing is added.
        if (!string.Equals(semilla, Vacio, StringComparison.Ordinal))
        {
            semilla = Numeral + semilla;
        }

        return semilla;
    }

    /// <summary>
    /// Offline, the answer is whether a previously downloaded file exists. Online, the file is
    /// downloaded and overwrites the cached copy. A failed download or write gives false even when
    /// an older copy is on disk.
    /// </summary>
    public static async Task<bool> BuscarNotificaciones()
    {
        if (!NetworkInterface.GetIsNetworkAvailable())
        {
            return Archivos.ExisteArchivo(CarpetaAplicacion + ArchivoPush);
        }

        try
        {
            byte[] bytes = await _httpClient
                .GetByteArrayAsync(UrlPush + ArchivoPush);

            await File.WriteAllBytesAsync(CarpetaAplicacion + ArchivoPush, bytes);
        }
        catch (Exception ex)
        {
            Archivos.EscribirErroresLog(MethodBase.GetCurrentMethod()?.Name, ex.ToString());
            return false;
        }

        return Archivos.ExisteArchivo(CarpetaAplicacion + ArchivoPush);
    }

    /// <summary>
    /// Hashes the file contents and returns uppercase hex. A missing or locked file makes
    /// File.OpenRead throw to the caller.
    /// </summary>
    public static string ObtenerMd5(string archivo)
    {
        using MD5 md5 = MD5.Create();
        using FileStream stream = File.OpenRead(archivo);
        byte[] hash = md5.ComputeHash(stream);
        return Convert.ToHexString(hash);
    }

    /// <summary>
    /// Wraps from MaximoTema (7) back to 0, cycling through eight themes.
    /// </summary>
    public static int TemaSiguiente()
    {
        IdTema = IdTema == MaximoTema ? 0 : IdTema + 1;
        return IdTema;
    }

    /// <summary>
    /// Wraps from 0 to MaximoTema (7).
    /// </summary>
    public static int TemaAnterior()
    {

        IdTema = IdTema == 0 ? MaximoTema : IdTema - 1;
        return IdTema;
    }

    /// <summary>
    /// Callers change ListaCarpetasSinc first; this only writes the list to disk, as does
    /// EliminarCarpetaSinc.
    /// </summary>
    public static void AgregarCarpetaSinc()
    {
        PersistirCarpetaSinc();
    }

    /// <summary>
    /// Paths are compared case-insensitively. Nothing is saved when no entry matches.
    /// </summary>
    public static void ActualizaListaCarpetasSinc(ElementoCarpetaSinc carpeta, string nombreIcono)
    {
        ElementoCarpetaSinc elemento = null;
        bool existeCarpeta = false;
        try
        {
            //Look for the element with the same path, replace its icon if it already exists
            foreach (ElementoCarpetaSinc buscarCarpeta in
                     ListaCarpetasSinc.Where(buscar => buscar.Camino.Equals(carpeta.Camino, StringComparison.OrdinalIgnoreCase)))
            {
                // With several matching entries the loop ends on the last one, so only that one
                // gets the new icon.
                elemento = buscarCarpeta;
                existeCarpeta = true;
            }

            if (!existeCarpeta)
            {
                return;
            }

            elemento.Icono = nombreIcono;
            PersistirCarpetaSinc();
        }
        catch (Exception ex)
        {
            Archivos.EscribirErroresLog(MethodBase.GetCurrentMethod()?.Name, ex.ToString());
        }
    }
    public static void EliminarCarpetaSinc()
    {
        PersistirCarpetaSinc();
    }

    /// <summary>
    /// Writes the whole list to the application-data folder, replacing the file. Errors are logged
    /// and the in-memory list is kept.
    /// </summary>
    public static void PersistirCarpetaSinc()
    {
        try
        {
            // Lowercase property names produce the JSON keys that SincItem reads back in
            // LeerCarpetaSinc.
            var datos = ListaCarpetasSinc.ConvertAll(e => new { camino = e.Camino, icono = e.Icono });
            string json = JsonSerializer.Serialize(datos, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(Path.Combine(CarpetaAplicacion, JsonSinc), json);
        }
        catch (Exception ex)
        {
            Archivos.EscribirErroresLog(MethodBase.GetCurrentMethod()?.Name, ex.ToString());
        }
    }

    /// <summary>
    /// Rebuilds ListaCarpetasSinc from disk, migrating the older XML file when no JSON file exists.
    /// </summary>
    public static void LeerCarpetaSinc()
    {
        try
        {
            // Clearing first lets repeated loads replace the list instead of appending duplicates.
            ListaCarpetasSinc.Clear();

            string jsonPath = Path.Combine(CarpetaAplicacion, JsonSinc);
            string xmlPath = Path.Combine(CarpetaInstalacion, XmlConfig);

            // The JSON file wins. The XML in the install folder is migrated only when no JSON
            // exists yet, and it is deleted only once it was read whole and its entries are
            // written as JSON; otherwise it stays for the next start.
            if (File.Exists(jsonPath))
            {
                string json = File.ReadAllText(jsonPath);
                var datos = JsonSerializer.Deserialize<List<SincItem>>(json);

                // A file containing JSON null leaves the list empty.
                if (datos is null)
                {
                    return;
                }

                foreach (SincItem item in datos)
                {
                    ListaCarpetasSinc.Add(new ElementoCarpetaSinc(item.camino, item.icono));
                }
            }
            else if (File.Exists(xmlPath) && MigrarXmlASinc(xmlPath))
            {
                PersistirCarpetaSinc();
                if (File.Exists(jsonPath))
                    Archivos.EliminarArchivo(xmlPath);
            }
        }
        catch (Exception ex)
        {
            Archivos.EscribirErroresLog(MethodBase.GetCurrentMethod()?.Name, ex.ToString());
        }
    }

    /// <summary>
    /// Overwrites the multi-folder JSON with the current ListaCarpetas. Errors are only logged.
    /// </summary>
    public static void PersistirCarpetaMulti()
    {
        try
        {
            string json = JsonSerializer.Serialize(ListaCarpetas, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(Path.Combine(CarpetaAplicacion, JsonMulti), json);
        }
        catch (Exception ex)
        {
            Archivos.EscribirErroresLog(MethodBase.GetCurrentMethod()?.Name, ex.ToString());
        }
    }

    /// <summary>
    /// Rebuilds ListaCarpetas from disk. A missing file or a JSON null leaves it empty.
    /// </summary>
    public static void LeerCarpetaMulti()
    {
        try
        {
            ListaCarpetas.Clear();

            string jsonPath = Path.Combine(CarpetaAplicacion, JsonMulti);
            if (!File.Exists(jsonPath))
            {
                return;
            }

            string json = File.ReadAllText(jsonPath);
            var datos = JsonSerializer.Deserialize<List<string>>(json);

            if (datos is null)
            {
                return;
            }

            // Null or empty paths in the file are dropped.
            foreach (string ruta in datos)
            {
                if (!string.IsNullOrEmpty(ruta))
                {
                    ListaCarpetas.Add(ruta);
                }
            }
        }
        catch (Exception ex)
        {
            Archivos.EscribirErroresLog(MethodBase.GetCurrentMethod()?.Name, ex.ToString());
        }
    }

    /// <summary>
    /// Only child elements carrying both path and icon attributes are kept. An error midway keeps
    /// the entries read so far and answers false.
    /// </summary>
    private static bool MigrarXmlASinc(string xmlPath)
    {
        try
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(xmlPath);

            // A document without a root element counts as a successful migration with no entries.
            // An empty JSON list is then written and the XML file removed.
            if (doc.DocumentElement is null)
            {
                return true;
            }

            foreach (XmlNode item in doc.DocumentElement.ChildNodes)
            {
                // Nodes without attributes, such as comments or text, are skipped.
                if (item.Attributes is null)
                {
                    continue;
                }

                string? camino = item.Attributes[XmlItemPath]?.Value;
                string? icono = item.Attributes[XmlItemIcon]?.Value;
                if (camino != null && icono != null)
                {
                    ListaCarpetasSinc.Add(new ElementoCarpetaSinc(camino, icono));
                }
            }
            return true;
        }
        catch (Exception ex)
        {
            Archivos.EscribirErroresLog(MethodBase.GetCurrentMethod()?.Name, ex.ToString());
            return false;
        }
    }

    /// <summary>
    /// Requests the usage URL with the release version appended. Its result is not used by
    /// BuscarActualizaciones.
    /// </summary>
    private static async Task RegistrarEjecucion()
    {
        try
        {
            using HttpResponseMessage response = await _httpClient
                .GetAsync($"{UrlVersion}{RegistrarUso}{VersionComercial}");

            // Turns a non-success status into an exception, so failures reach the log instead of
            // passing silently.
            response.EnsureSuccessStatusCode();
        }
        catch (Exception ex)
        {
            Archivos.EscribirErroresLog(MethodBase.GetCurrentMethod()?.Name, ex.ToString());
        }
    }

    /// <summary>
    /// Raised with a null sender for subscribers that reapply the skin.
    /// </summary>
    public static void NotificarCambiarSkin() => OnCambiarSkin?.Invoke(null, EventArgs.Empty);
    /// <summary>
    /// Which side panel is open. PanelAbierto starts at Ninguno.
    /// </summary>
    public enum EnumPaneles : ushort
    {
        Ninguno,
        Config,
        Iconos,
        Emblemas,
        Flotante
    }
    /// <summary>
    /// Record shape of the sync JSON file. The lowercase names must match the keys
    /// PersistirCarpetaSinc writes.
    /// </summary>
    private sealed class SincItem(string camino, string icono)
    {
        public string camino { get; } = camino;
        public string icono { get; } = icono;
    }
}
