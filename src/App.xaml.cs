/*
 * Keeps one running copy of the program and prepares its startup state. OnStartup applies the
 * interface language, then tries to take a named mutex and waits up to three seconds if another
 * copy holds it. A copy that cannot get the mutex writes its first non-switch argument to a
 * hand-off file, signals the named event and shuts down. The owning copy listens on that event,
 * reads the file when woken and passes the folder to the main window. It also trims the log, loads
 * the configuration, handles the uninstall switches and sets the target folder from the arguments.
 */
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;

namespace CustomFolder4;

/// <summary>
/// Punto de entrada de la aplicación: instancia única, idioma y argumentos de arranque
/// </summary>
public partial class App : Application
{
    /// <summary>
    /// The mutex and event names are system-wide, so every copy of the program opens the same
    /// objects; the event name is built from the mutex name.
    /// </summary>
    private const string MutexGuid = "{8F6F0AC4-B9A1-45fd-A8DF-74F04E6BDE8F}";
    private const string EventGuid = MutexGuid + "-activar";
    /// <summary>
    /// Hand-off file in the application folder: a second copy writes a folder path here and the
    /// running copy reads it in ActivarVentanaPrincipal.
    /// </summary>
    private const string ArchivoRelanzar = "relanzar.gdz";
    private const string ParamDesinstalar = "-U";
    private const string ParamDesinstalarSilent = "-US";

    private static Mutex? _mutex;
    private static EventWaitHandle? _eventoActivar;
    private static bool _esDueño;

    protected override void OnStartup(StartupEventArgs e)
    {
        // Runs before base.OnStartup and before any window exists, so the UI culture is already
        // set when windows load their text.
        AplicarIdioma();
        base.OnStartup(e);

        // initiallyOwned is true, so creado being true means this process now holds the mutex.
        _mutex = new Mutex(true, MutexGuid, out bool creado);
        _esDueño = creado;

        // Si otra instancia se está cerrando, se espera un poco a que libere el mutex
        if (!_esDueño)
            _esDueño = EsperarMutex(TimeSpan.FromSeconds(3));

        if (!_esDueño)
        {
            string[] argumentos = e.Args;
            // Only a plain path is forwarded; switches such as -U or -US given to a second copy
            // are dropped.
            if (argumentos.Length != 0 && !argumentos[0].StartsWith("-"))
            {
                try
                {
                    File.WriteAllText(Config.CarpetaAplicacion + ArchivoRelanzar, argumentos[0]);
                }
                catch (Exception error)
                {
                    Log.EscribirError("Relanzar", error.ToString());
                }
            }

            // If the running copy has not yet created the event, nothing is signalled and the file
            // stays until the next activation.
            if (EventWaitHandle.TryOpenExisting(EventGuid, out EventWaitHandle? evento))
            {
                evento.Set();
                evento.Dispose();
            }

            Shutdown();
            return;
        }

        // AutoReset, so each Set wakes the single registered wait once.
        _eventoActivar = new EventWaitHandle(false, EventResetMode.AutoReset, EventGuid);
        EscucharActivacion();

        // 1048576 bytes is 1 MiB; a larger log is renamed to .bak before the start line is
        // written.
        if (Archivos.Tamano(Log.ArchivoLog) > 1048576)
            Archivos.EliminarLog();

        Archivos.CrearCarpeta(Config.CarpetaAplicacion);
        Log.EscribirError(Cadenas.Log_Inicia, null);
        Config.CargarConfiguracion();

        string[] args = e.Args;
        if (args.Length != 0)
        {
            // ToUpper lets "-u" and "-us" match the switch constants.
            switch (args[0].ToUpper())
            {
                case ParamDesinstalar:
                    DesinstalarMenu(1);
                    Shutdown();
                    return;
                case ParamDesinstalarSilent:
                    DesinstalarMenu(2);
                    Shutdown();
                    return;
            }

            Config.CarpetaDestino = args[0];
            // Appending a backslash makes GetDirectoryName return the folder itself:
            // "C:\Fotos\Viaje" becomes "C:\Fotos\Viaje\", giving "C:\Fotos\Viaje" and then the
            // name "Viaje".
            Config.NombreCarpetaDestino = Path.GetFileName(Path.GetDirectoryName(args[0] + "\\"));
        }

        Registro.CrearMenuContextualCustomFolder(Config.CarpetaInstalacion);
        new MainWindow().Show();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        if (_esDueño)
            Log.EscribirError(Cadenas.Log_Sale, null);

        // ReleaseMutex throws when the calling thread does not hold the mutex, so only the owner
        // releases it.
        if (_mutex is not null && _esDueño)
            _mutex.ReleaseMutex();

        _mutex?.Dispose();
        _eventoActivar?.Dispose();
        base.OnExit(e);
    }

    /// <summary>
    /// Espera la señal de otra instancia para traer la ventana principal al frente
    /// </summary>
    private void EscucharActivacion()
    {
        // executeOnlyOnce is true and the timeout is -1 (infinite), so the callback fires once per
        // signal and registers itself again to keep listening.
        ThreadPool.RegisterWaitForSingleObject(_eventoActivar!, (_, _) =>
        {
            // The callback runs on a thread-pool thread, so the window work is queued to the UI
            // dispatcher.
            Dispatcher.BeginInvoke(new Action(ActivarVentanaPrincipal));
            EscucharActivacion();
        }, null, -1, true);
    }

    /// <summary>
    /// Muestra la ventana principal y carga la carpeta enviada por otra instancia, si la hay
    /// </summary>
    private static void ActivarVentanaPrincipal()
    {
        var ventana = CustomFolder4.MainWindow.Instance;
        if (ventana is null)
            return;

        if (ventana.WindowState == WindowState.Minimized)
            ventana.WindowState = WindowState.Normal;

        ventana.Show();
        ventana.Activate();
        // Turning Topmost on and then off brings the window in front of others without leaving it
        // always on top.
        ventana.Topmost = true;
        ventana.Topmost = false;

        string archivo = Config.CarpetaAplicacion + ArchivoRelanzar;
        if (!Archivos.ExisteArchivo(archivo))
            return;

        try
        {
            string carpeta = File.ReadAllText(archivo).Trim();
            // The file is deleted before loading, so a later activation without a new path does
            // not reload the same folder.
            Archivos.EliminarArchivo(archivo);
            ventana.CargarCarpetaExterna(carpeta);
        }
        catch (Exception error)
        {
            Log.EscribirError(nameof(ActivarVentanaPrincipal), error.ToString());
        }
    }

    private static bool EsperarMutex(TimeSpan timeout)
    {
        try
        {
            // AbandonedMutexException means the previous holder ended without releasing; the
            // waiting thread still gains ownership, hence true.
            return _mutex!.WaitOne(timeout, true);
        }
        catch (AbandonedMutexException)
        {
            return true;
        }
    }

    /// <summary>
    /// Aplica el idioma guardado o el del sistema si está soportado
    /// </summary>
    private static void AplicarIdioma()
    {
        // The saved JSON setting comes first, then the registry value "lang", then the two-letter
        // code of the current culture.
        string idioma = ConfigJson.LeerIdioma()
            ?? Registro.Leer(@"SOFTWARE\CustomFolder", "lang")
            ?? Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;

        // Any code not listed falls back to the default: "en" from the system culture becomes
        // Idiomas.IdiomaPorDefecto.Key.
        idioma = idioma switch
        {
            "es" or "fr" or "de" or "it" or "pt" or "ru" or "ko" or "zh" or "nl" or "cs" => idioma,
            _ => Idiomas.IdiomaPorDefecto.Key
        };

        Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture(idioma);
        Config.IdiomaActual = idioma;
    }

    /// <summary>
    /// Desinstala la versión portable; en modo 1 muestra un mensaje al terminar
    /// </summary>
    private static void DesinstalarMenu(int modo)
    {
        Registro.DesinstalarPortable();
        if (modo == 1)
        {
            // The resource text holds the two characters backslash and n, which are turned into
            // real line breaks.
            new Mensaje(Cadenas.Programa_DesinstalarPortable.Replace("\\n", "\n"), Config.ColorTitulo, MessageBoxButton.OK, 0, false).ShowDialog();
        }
    }
}
