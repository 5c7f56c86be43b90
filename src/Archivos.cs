using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using CustomFolder4.Interop;

namespace CustomFolder4;

/// <summary>
/// Contiene los métodos asociados a las operaciones con archivos y carpetas
/// </summary>
internal static class Archivos
{
    private const string Ico = ".ico";
    private const long Zero = 0;

    public const string PatronIco = "*.ico";
    public const string PatronPng = "*.png";

    /// <summary>
    /// These values match the shell constants of the same names, used with
    /// SHGetSetFolderCustomSettings and SHChangeNotify.
    /// </summary>
    private const uint FCSM_ICONFILE = 0x10;
    private const uint FCS_FORCEWRITE = 2;
    private const uint SHCNE_ASSOCCHANGED = 0x08000000;
    private const uint SHCNF_IDLIST = 0;

    /// <summary>
    /// Cachea los permisos por carpeta para evitar recrear/borrar un archivo de prueba cada vez que se selecciona una.
    /// Con expiración para captar cambios manuales en los permisos.
    /// </summary>
    private static readonly Dictionary<string, (bool ok, DateTime exp)> _cachePermisos =
        new(StringComparer.OrdinalIgnoreCase);

    private static readonly TimeSpan TtlPermisos = TimeSpan.FromSeconds(60);


    /// <summary>
    /// Comprueba si una imagen es de extensión PNG o ICO
    /// </summary>
    /// <param name="archivo">Nombre del archivo a comprobar</param>
    /// <returns>True si es un tipo de imagen válido</returns>
    public static bool EsImagenValida(string archivo) =>
        Path.GetExtension(archivo).ToUpperInvariant() is ".PNG" or ".ICO";

    /// <summary>
    /// Comprueba si una imagen se puede admitir en drag&amp;drop
    /// </summary>
    /// <param name="archivo">Nombre del archivo a comprobar</param>
    /// <returns>True si la extensión es JPG, JPEG o PNG</returns>
    public static bool EsImagenArrastrable(string archivo) =>
        Path.GetExtension(archivo).ToUpperInvariant() is ".JPG" or ".JPEG" or ".PNG";

    /// <summary>
    /// Comprueba si una imagen es PNG (emblema).
    /// </summary>
    /// <param name="archivo">Nombre del archivo a comprobar</param>
    /// <returns>True si el archivo es PNG</returns>
    public static bool EsEmblemaPng(string archivo) =>
        Path.GetExtension(archivo).ToUpperInvariant() is ".PNG";

    /// <summary>
    /// Comprueba si la ruta es una carpeta y no un archivo
    /// </summary>
    /// <param name="carpeta">Ruta del archivo o carpeta</param>
    /// <returns>True si es una carpeta</returns>
    public static bool EsCarpeta(string carpeta)
    {
        try
        {
            // GetAttributes throws for a path that does not exist, so a missing path is logged and
            // reported as not a folder.
            FileAttributes atributos = File.GetAttributes(carpeta);
            return (atributos & FileAttributes.Directory) == FileAttributes.Directory;
        }
        catch(Exception error)
        {
            EscribirErroresLog(nameof(EsCarpeta), error.ToString());
        }

        return false;
    }

    /// <summary>
    /// Comprueba si existe la carpeta
    /// </summary>
    /// <param name="carpeta">Ruta de la carpeta</param>
    /// <returns>True si existe</returns>
    public static bool ExisteCarpeta(string carpeta)
    {
        try
        {
            return Directory.Exists(carpeta);
        }
        catch (Exception error)
        {
            EscribirErroresLog(nameof(ExisteCarpeta), error.ToString());
        }
        return false;
    }

    /// <summary>
    /// Comprueba si existe el archivo indicado
    /// </summary>
    /// <param name="archivo">Nombre completo del archivo</param>
    /// <returns>True si existe</returns>
    public static bool ExisteArchivo(string archivo)
    {
        try
        {
            return File.Exists(archivo);
        }
        catch (Exception error)
        {
            EscribirErroresLog(nameof(ExisteArchivo), error.ToString());
        }
        return false;
    }

    /// <summary>
    /// Crea una carpeta
    /// </summary>
    /// <param name="carpeta">Ruta de la carpeta a crear</param>
    public static void CrearCarpeta(string carpeta)
    {
        try
        {
            if (!ExisteCarpeta(carpeta))
            {
                Directory.CreateDirectory(carpeta);
            }
        }
        catch (Exception error)
        {
            EscribirErroresLog(nameof(CrearCarpeta), error.ToString());
        }
    }

    /// <summary>
    /// Oculta una carpeta
    /// </summary>
    /// <param name="carpeta">Ruta de la carpeta</param>
    private static void OcultarCarpeta(string carpeta)
    {
        try
        {
            File.SetAttributes(carpeta, File.GetAttributes(carpeta) | FileAttributes.Hidden);
        }
        catch(Exception error)
        {
            EscribirErroresLog(nameof(OcultarCarpeta), error.ToString());
        }
    }

    /// <summary>
    /// Elimina una carpeta y su contenido
    /// </summary>
    /// <param name="carpeta">Ruta de la carpeta</param>
    private static void EliminarCarpeta(string carpeta)
    {
        try
        {
            DirectoryInfo directorio = new DirectoryInfo(carpeta);
            // Only the top folder's ReadOnly flag is cleared before the recursive delete.
            if (directorio.Attributes.HasFlag(FileAttributes.ReadOnly))
            {
                directorio.Attributes &= ~FileAttributes.ReadOnly;
            }
            Directory.Delete(carpeta, true);
        }
        catch (Exception error)
        {
            EscribirErroresLog(nameof(EliminarCarpeta), error.ToString());
        }
    }

    /// <summary>
    /// Copia un archivo concreto
    /// </summary>
    /// <param name="origen">Ruta del origen</param>
    /// <param name="destino">Ruta de destino</param>
    public static void CopiarArchivo(string origen, string destino)
    {
        try
        {
            File.Copy(origen, destino, true);
        }
        catch (Exception error)
        {
            EscribirErroresLog(nameof(CopiarArchivo), error.ToString());
        }
    }

    /// <summary>
    /// Comprueba si existe el archivo de log
    /// </summary>
    /// <returns>True si existe</returns>
    private static bool ExisteLog()
    {
        try
        {
            return File.Exists(Log.ArchivoLog);
        }
        catch (Exception error)
        {
            EscribirErroresLog(nameof(ExisteLog), error.ToString());
        }

        return false;
    }

    /// <summary>
    /// Devuelve el tamaño en bytes de un archivo
    /// </summary>
    /// <param name="archivo">Nombre completo del archivo</param>
    /// <returns>Tamaño del archivo en bytes</returns>
    public static long Tamano(string archivo)
    {
        try
        {
            // A missing file counts as 0 bytes, so the log size check at startup does nothing when
            // no log exists.
            return ExisteArchivo(archivo) ? new FileInfo(archivo).Length : Zero;
        }
        catch (Exception error)
        {
            EscribirErroresLog(nameof(Tamano), error.ToString());
        }

        return Zero;
    }

    /// <summary>
    /// Comprueba si existe permisos de escritura para la carpeta indicada.
    /// El resultado se cachea por carpeta durante TtlPermisos para no recrear/borrar un archivo de prueba
    /// cada vez que el usuario selecciona una carpeta.
    /// </summary>
    /// <param name="camino">Nombre de la carpeta</param>
    /// <returns>True si tiene permisos</returns>
    public static bool PermisosCarpeta(string camino)
    {
        // A relative path is resolved against the current directory before the cache lookup, so
        // both forms of a path share one entry.
        camino = Path.GetFullPath(camino);

        if (_cachePermisos.TryGetValue(camino, out var entrada) && DateTime.UtcNow < entrada.exp)
            return entrada.ok;

        bool ok;
        try
        {
            // The test file gets a random name and is removed when the handle closes, through
            // DeleteOnClose. Any failure to create it, for any reason, counts as no permission.
            using (_ = File.Create(Path.Combine(camino, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose))
            {
            }

            ok = true;
        }
        catch (Exception error)
        {
            EscribirErroresLog(nameof(PermisosCarpeta), error.ToString());
            // A failed check is cached too. A folder whose permissions change becomes usable after
            // up to 60 seconds.
            ok = false;
        }

        // Limpieza de entradas caducadas
        var ahora = DateTime.UtcNow;
        // Expired entries are removed only when a check misses the cache. The dictionary then
        // holds only folders checked in the last 60 seconds.
        foreach (var k in _cachePermisos.Keys.Where(k => _cachePermisos[k].exp <= ahora).ToList())
            _cachePermisos.Remove(k);

        _cachePermisos[camino] = (ok, ahora + TtlPermisos);

        return ok;
    }

    /// <summary>
    /// Elimina el contenido ICO de una carpeta sin borrar la carpeta en sí.
    /// </summary>
    /// <param name="carpeta">Ruta de la carpeta</param>
    private static void EliminarContenidoCarpeta(string carpeta)
    {
        if (!ExisteCarpeta(carpeta))
            return;

        // Only .ico files directly in the folder are deleted. Exceptions are not caught here and
        // reach the caller.
        foreach (var icono in Directory.EnumerateFiles(carpeta, PatronIco))
            File.Delete(icono);
    }

    /// <summary>
    /// Renombra el archivo de log a .bak
    /// </summary>
    public static void EliminarLog()
    {
        try
        {
            if (!ExisteLog())
                return;

            // The log is renamed rather than deleted, and each rename overwrites the previous
            // .bak.
            File.Move(Log.ArchivoLog, Log.ArchivoLog + ".bak", true);
        }
        catch (Exception error)
        {
            EscribirErroresLog(nameof(EliminarLog), error.ToString());
        }
    }

    /// <summary>
    /// Elimina un archivo de una ruta concreta
    /// </summary>
    /// <param name="archivo">Ruta del archivo a eliminar</param>
    public static void EliminarArchivo(string archivo)
    {
        try
        {
            File.Delete(archivo);
        }
        catch (Exception error)
        {
            EscribirErroresLog(nameof(EliminarArchivo), error.ToString());
        }
    }

    /// <summary>
    /// Escribe en el archivo de log el mensaje indicado
    /// </summary>
    /// <param name="metodo">Nombre del método</param>
    /// <param name="error">Texto del mensaje de error</param>
    public static void EscribirErroresLog(string? metodo, string error)
    {
        Log.EscribirError(metodo, error);
    }

    /// <summary>
    /// Lee el icono de un desktop.ini: el valor de IconFile, o el de IconResource sin su índice.
    /// </summary>
    /// <param name="carpeta">Ruta de la carpeta que contiene el desktop.ini</param>
    /// <returns>La ruta del icono, o null si no existe el archivo o la clave.</returns>
    private static string? LeerIconoDesktopIni(string carpeta)
    {
        string ini = Path.Combine(carpeta, Config.ArchivoSistema);
        if (!File.Exists(ini))
            return null;

        // Sections are ignored: the first line starting with "IconFile=" or with the
        // "IconResource=" that the shell writes wins, in any case. "IconResource=C:\Art\A.ico,0"
        // gives "C:\Art\A.ico".
        foreach (var linea in File.ReadLines(ini))
        {
            if (linea.StartsWith("IconFile=", StringComparison.OrdinalIgnoreCase))
                return linea["IconFile=".Length..].Trim();
            if (linea.StartsWith("IconResource=", StringComparison.OrdinalIgnoreCase))
            {
                string valor = linea["IconResource=".Length..].Trim();
                int coma = valor.LastIndexOf(',');
                return coma >= 0 ? valor[..coma] : valor;
            }
        }

        return null;
    }

    /// <summary>
    /// Borra el icono previo .ico que Art usaba en una carpeta, antes de generar el nuevo.
    /// El icono previo se lee del desktop.ini y solo se borra si está en el mismo directorio
    /// que el icono que se va a generar.
    /// </summary>
    /// <param name="carpetaDestino">Ruta de la carpeta a la que se aplica el icono</param>
    /// <param name="nuevoIco">Ruta completa del .ico que se va a generar</param>
    private static void EliminarIconoPrevioArt(string carpetaDestino, string nuevoIco)
    {
        try
        {
            string? dirArt = Path.GetDirectoryName(nuevoIco);
            string? previo = LeerIconoDesktopIni(carpetaDestino);

            // A relative portable value such as ".cf\Rojo.ico" has ".cf" as its directory, which
            // never equals the Art folder, so only icons inside Art are deleted. The icon about to
            // be written is never deleted.
            if (previo is not null
                && !string.Equals(previo, nuevoIco, StringComparison.OrdinalIgnoreCase)
                && string.Equals(Path.GetDirectoryName(previo), dirArt, StringComparison.OrdinalIgnoreCase)
                && File.Exists(previo))
            {
                File.Delete(previo);
            }
        }
        catch (Exception error)
        {
            EscribirErroresLog(nameof(EliminarIconoPrevioArt), error.ToString());
        }
    }

    /// <summary>
    /// Aplica el icono generado a una carpeta, de forma portable o normal según el modo
    /// </summary>
    public static async Task AplicaIcono()
    {
        if (!ExisteCarpeta(Config.CarpetaDestino))
        {
            EscribirErroresLog(nameof(AplicaIcono), Cadenas.Log_CarpetaDestinoInexistente + Config.CarpetaDestino);
            return;
        }

        string nombre = Config.NombreArchivo();
        string icoArt;   // ruta absoluta del .ico en Art (siempre necesaria, para IconFile en modo normal y para copiar en portable)
        try
        {
            // The icon is always generated in Art, even in portable mode, where it is then copied.
            // If generation fails, the method returns before the target folder is changed.
            icoArt = Path.Combine(Config.CarpetaInstalacion, Config.CarpetaArt, nombre + Ico);

            // Modo instalado: limpiar el icono que Art usaba en esta carpeta antes de generar el nuevo,
            // para que Art no acumule iconos sin referencias.
            if (!Config.ModoPortable)
                EliminarIconoPrevioArt(Config.CarpetaDestino, icoArt);

            Imagenes.ConvertirAIcono(IconoMuestra.ImagenIcono, icoArt);
        }
        catch (Exception error)
        {
            EscribirErroresLog(nameof(AplicaIcono), error.ToString());
            return;
        }

        try
        {
            string carpetaInterna = Path.Combine(Config.CarpetaDestino, Config.CarpetaPortable);

            if (Config.ModoPortable)
            {
                if (!ExisteCarpeta(carpetaInterna))
                {
                    CrearCarpeta(carpetaInterna);
                    OcultarCarpeta(carpetaInterna);
                }
                else
                    EliminarContenidoCarpeta(carpetaInterna);

                // Copia (no referencia) el icono ya generado desde Art hacia la carpeta .cf
                File.Copy(icoArt, Path.Combine(carpetaInterna, nombre + Ico), true);
            }
            else if (ExisteCarpeta(carpetaInterna))
                EliminarCarpeta(carpetaInterna);
        }
        catch (Exception error)
        {
            EscribirErroresLog(nameof(AplicaIcono), error.ToString());
            return;
        }

        OsShell.LpshFolderCustomSettings folderSettings = new()
        {
            dwMask = FCSM_ICONFILE,
            pszIconFile = Config.ModoPortable
                ? Path.Combine(Config.CarpetaPortable, nombre + Ico)
                : icoArt,
            cchIconFile = 0,
            iIconIndex = 0
        };

        try
        {
            string pszPath = Config.CarpetaDestino;
            OsShell.SHGetSetFolderCustomSettings(ref folderSettings, pszPath, FCS_FORCEWRITE);

            // Modo multi en curso: el refresco lo hace ActualizarMulti al final.
            if (Config.AplicarMulti)
                return;

            await Task.Delay(900);

            // The same settings are written again after the pause. SHCNE_ASSOCCHANGED then makes
            // the shell refresh the icons it has cached.
            OsShell.SHGetSetFolderCustomSettings(ref folderSettings, pszPath, FCS_FORCEWRITE);
            OsShell.SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, nint.Zero, nint.Zero);
        }
        catch (Exception error)
        {
            EscribirErroresLog(nameof(AplicaIcono), error.ToString());
        }
    }

    /// <summary>
    ///  Carga los archivos de un directorio concreto
    /// </summary>
    /// <param name="carpeta">Ruta del directorio</param>
    /// <param name="patron">Patrón de los archivos</param>
    /// <returns>Lista de archivos indicados</returns>
    public static IEnumerable<string> CargarArchivosCarpeta(string carpeta, string patron)
    {
        try
        {
            List<string> archivos = [];
            if (ExisteCarpeta(carpeta))
            {
                // The enumeration is fully read inside the try, so errors while listing are logged
                // here and not thrown to the caller. A missing folder gives an empty list.
                archivos.AddRange(Directory.EnumerateFiles(carpeta, patron));
            }

            return archivos;
        }
        catch (Exception error)
        {
            EscribirErroresLog(nameof(CargarArchivosCarpeta), error.ToString());
        }
        return [];
    }

    /// <summary>
    /// Quita el icono personalizado de la carpeta destino y elimina la carpeta .cf.
    /// </summary>
    public static async Task RestaurarCarpeta()
    {
        OsShell.LpshFolderCustomSettings folderSettings = new()
        {
            dwMask = FCSM_ICONFILE,
            pszIconFile = null,
            cchIconFile = 0,
            iIconIndex = 0
        };

        try
        {
            string pszPath = Config.CarpetaDestino;
            OsShell.SHGetSetFolderCustomSettings(ref folderSettings, pszPath, FCS_FORCEWRITE);

            await Task.Delay(900);

            // Se vuelve a aplicar la configuración sin icono antes de borrar la carpeta .cf
            OsShell.SHGetSetFolderCustomSettings(ref folderSettings, pszPath, FCS_FORCEWRITE);

            // .cf is removed only after the second write, so the folder is never left pointing at
            // a deleted icon.
            string carpetaInterna = Path.Combine(Config.CarpetaDestino, Config.CarpetaPortable);
            if (ExisteCarpeta(carpetaInterna))
                EliminarCarpeta(carpetaInterna);
        }
        catch (Exception error)
        {
            EscribirErroresLog(nameof(RestaurarCarpeta), error.ToString());
        }
    }

    /// <summary>
    /// Aplica el icono ya generado a una carpeta incluida en Add Multi.
    /// </summary>
    public static async Task ActualizarMulti()
    {
        string nombre = Config.NombreArchivo();

        OsShell.LpshFolderCustomSettings folderSettings = new()
        {
            dwMask = FCSM_ICONFILE,
            pszIconFile = Config.ModoPortable
                ? Path.Combine(Config.CarpetaPortable, nombre + Ico)
                : Path.Combine(Config.CarpetaInstalacion, Config.CarpetaArt, nombre + Ico),
            cchIconFile = 0,
            iIconIndex = 0
        };

        try
        {
            string pszPath = Config.CarpetaDestino;
            await Task.Delay(900);
            OsShell.SHGetSetFolderCustomSettings(ref folderSettings, pszPath, FCS_FORCEWRITE);

            // Notificar el cambio al sistema para actualizar la imagen
            OsShell.SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, nint.Zero, nint.Zero);
        }
        catch (Exception error)
        {
            EscribirErroresLog(nameof(ActualizarMulti), error.ToString());
        }
    }

    /// <summary>
    /// Abre el explorador de archivos en la carpeta indicada
    /// </summary>
    /// <param name="carpeta">Ruta completa de la carpeta</param>
    public static void AbrirCarpeta(string carpeta)
    {
        try
        {
            // The permission check creates a test file in the folder. A folder that can't be
            // written to is not opened, even when it exists.
            if (!ExisteCarpeta(carpeta) || !PermisosCarpeta(carpeta))
                return;

            Process.Start(new ProcessStartInfo()
            {
                FileName = Config.Explorer,
                ArgumentList = { carpeta }
            });
        }
        catch (Exception error)
        {
            EscribirErroresLog(nameof(AbrirCarpeta), error.ToString());
        }
    }

    /// <summary>
    /// Extrae el nombre del icono de la clave IconResource de un desktop.ini existente.
    /// Devuelve el nombre del icono, o null si no se puede leer.
    /// </summary>
    internal static string? ConfiguracionIconoClonado(string archivo)
    {
        const string prefijo = @"IconResource=.cf\";
        string? nombre = null;
        try
        {
            foreach (var linea in File.ReadAllLines(archivo))
            {
                if (!linea.StartsWith(prefijo, StringComparison.Ordinal))
                    continue;

                int fin = linea.IndexOf(',', prefijo.Length);
                // For example, "IconResource=.cf\Rojo.ico,0" gives "Rojo.ico". The prefix match is
                // case-sensitive and only the first matching line is used. The result is null when
                // no line matches or the file can't be read.
                nombre = fin >= 0 ? linea[prefijo.Length..fin] : linea[prefijo.Length..];
                break;
            }
        }
        catch (Exception error)
        {
            EscribirErroresLog(nameof(ConfiguracionIconoClonado), error.ToString());
        }

        return nombre;
    }

    /// <summary>
    /// Actualiza el icono de una carpeta con el icono de la carpeta interna .cf
    /// </summary>
    /// <param name="carpeta">Carpeta a actualizar</param>
    public static async Task ActualizaIconoCloud(string carpeta)
    {
        string? icoGenerico = ObtieneIconoCloud(Path.Combine(carpeta, Config.CarpetaPortable));
        if (string.IsNullOrEmpty(icoGenerico))
            return;

        OsShell.LpshFolderCustomSettings folderSettings = new()
        {
            dwMask = FCSM_ICONFILE,
            pszIconFile = Path.Combine(Config.CarpetaPortable, DevolverNombreArchivo(icoGenerico)),
            cchIconFile = 0,
            iIconIndex = 0
        };

        try
        {
            OsShell.SHGetSetFolderCustomSettings(ref folderSettings, carpeta, FCS_FORCEWRITE);
            await Task.Delay(900);
            OsShell.SHGetSetFolderCustomSettings(ref folderSettings, carpeta, FCS_FORCEWRITE);

            MarcarCarpetaPersonalizada(carpeta);
            OsShell.SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, nint.Zero, nint.Zero);
        }
        catch (Exception error)
        {
            EscribirErroresLog(nameof(ActualizaIconoCloud), error.ToString());
        }
    }

    /// <summary>
    /// Aplica los atributos de carpeta personalizada (System en la carpeta, System|Hidden en desktop.ini).
    /// Los atributos se aplican sobre los existentes sin eliminarlos.
    /// </summary>
    /// <param name="carpeta">Ruta de la carpeta a marcar</param>
    private static void MarcarCarpetaPersonalizada(string carpeta)
    {
        try
        {
            // The shell reads desktop.ini only for folders marked System or ReadOnly. The flags
            // are added with OR, so existing attributes are kept.
            File.SetAttributes(carpeta, File.GetAttributes(carpeta) | FileAttributes.System);

            string desktopIni = Path.Combine(carpeta, Config.ArchivoSistema);
            if (File.Exists(desktopIni))
                File.SetAttributes(desktopIni, File.GetAttributes(desktopIni) | FileAttributes.Hidden | FileAttributes.System);
        }
        catch (Exception error)
        {
            EscribirErroresLog(nameof(MarcarCarpetaPersonalizada), error.ToString());
        }
    }

    /// <summary>
    /// Busca en una carpeta el último icono .ICO disponible
    /// </summary>
    /// <param name="ubicacion">Ruta de la carpeta a analizar</param>
    /// <returns>Ruta del último icono .ICO o null si no se ha podido encontrar ninguno</returns>
    public static string? ObtieneIconoCloud(string ubicacion)
    {
        var iconos = CargarArchivosCarpeta(ubicacion, PatronIco);
        string? ultimo = null;
        // The newest icon wins: a synchronised .cf may still hold the old icon beside the new one,
        // and the order the file system lists them in says nothing about which came last.
        foreach (var icono in iconos)
        {
            if (ultimo is null || File.GetLastWriteTimeUtc(icono) > File.GetLastWriteTimeUtc(ultimo))
                ultimo = icono;
        }
        return ultimo;
    }

    /// <summary>
    /// Extrae el último texto de una ruta. Ej: C:\Imagenes\Temas\MiTema 
    /// Resultado -> MiTema
    /// </summary>
    /// <param name="archivo">Nombre de la ruta</param>
    /// <returns>Nombre del archivo</returns>
    public static string? DevolverNombreArchivo(string archivo)
    {
        if (archivo is null)
            return null;

        int indice = archivo.LastIndexOf(@"\", StringComparison.Ordinal);
        string? aDevolver = null;

        if (indice > 0)
        {
            // For example, "C:\Imagenes\Temas\MiTema" gives "MiTema". A trailing backslash gives
            // an empty string. With no backslash, or one only at position 0, the result is null.
            aDevolver = archivo.Substring(indice + 1, (archivo.Length - indice - 1));
        }

        return aDevolver;

    }
}
