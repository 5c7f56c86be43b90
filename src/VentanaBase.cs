using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CustomFolder4.Properties;

namespace CustomFolder4
{
/// <summary>
/// Ventana base de CustomFolder. Encapsula comportamiento compartido de las
/// ventanas de configuración y menú: arrastre sin borde, cambio de cursor al
/// arrastrar, colores y temas aplicados desde <see cref="Config"/>.
/// </summary>
public class VentanaBase : Window
{
    protected static readonly SolidColorBrush _brushContrasteOscuro = new SolidColorBrush(Color.FromRgb(0x33, 0x33, 0x33));
    /// <summary>
    /// Indexed directly by theme id, so a positive IdTema must be 1–7.
    /// </summary>
    private static readonly BitmapImage?[] _temasCache = new BitmapImage[8];
    private static readonly Dictionary<string,BitmapImage> _pngCache = new();

    // Carga un png de los recursos con caché estática: cada icono se decodifica una única vez.
    protected static BitmapImage PngRecurso(string nombre)
    {
        if (_pngCache.TryGetValue(nombre, out var cached)) return cached;
        var bmp = new BitmapImage(new Uri($"pack://application:,,,/Resources/{nombre}.png"));
        // Freezing makes the shared bitmap read-only. It can then be reused by every window and
        // thread.
        bmp.Freeze();
        _pngCache[nombre] = bmp;
        return bmp;
    }


    // Pone la imagen de fondo con el theme activo; oculta la imagen si no hay theme.
    protected static void AplicarTemaFondo(System.Windows.Controls.Image imgFondo)
    {
        int temaActual = Config.IdTema;
        if (temaActual <= 0)
        {
            imgFondo.Source = null;
            imgFondo.Visibility = Visibility.Hidden;
            return;
        }
        _temasCache[temaActual] ??= new BitmapImage(new Uri($"pack://application:,,,/Resources/Theme{temaActual}.png"));
        imgFondo.Source = _temasCache[temaActual];
        imgFondo.Visibility = Visibility.Visible;
    }
    

    // Devuelve el color de fondo como SolidColorBrush, preservando el canal alpha.
    protected static SolidColorBrush ColorToBrush(System.Drawing.Color c)
        => new SolidColorBrush(Color.FromArgb(c.A, c.R, c.G, c.B));


    // Devuelve el color como SolidColorBrush semitransparente.
    protected static SolidColorBrush ColorToGlassBrush(System.Drawing.Color c)
        => new SolidColorBrush(Color.FromArgb(110, c.R, c.G, c.B));
        
    
    // Devuelve negro o blanco según el brillo del color base para garantizar legibilidad.
    protected static SolidColorBrush ColorContraste(System.Drawing.Color c)
    {
        // Weighted luminance in 0–1. Pure green (0,255,0) gives 0.715 and dark text; pure blue
        // (0,0,255) gives 0.072 and white.
        double luminancia = (0.2126 * c.R + 0.7152 * c.G + 0.0722 * c.B) / 255.0;
        return luminancia > 0.5 ? _brushContrasteOscuro : Brushes.White;
    }


    // Tono con ligera ventaja contra el fondo. Contraste ligero: claros se oscurecen, oscuros se aclaran.
    private static System.Drawing.Color TonoChip(System.Drawing.Color fondo)
    {
        static int Ajustar(int canal, double f)
            => Math.Clamp(f >= 0 ? (int)(canal + (255 - canal) * f) : (int)(canal * (1.0 + f)), 0, 255);
        // Light backgrounds darken by 10%, dark ones lighten by 12% toward white. (200,200,200)
        // becomes 180; (40,40,40) becomes 40+215*0.12 = 65.
        double factor = (0.2126 * fondo.R + 0.7152 * fondo.G + 0.0722 * fondo.B) / 255.0 > 0.5 ? -0.1 : 0.12;
        return System.Drawing.Color.FromArgb(fondo.A, Ajustar(fondo.R, factor), Ajustar(fondo.G, factor), Ajustar(fondo.B, factor));
    }


    // Color de texto de los elementos sobre la ventana principal (botones flotantes).
    protected static SolidColorBrush BrushTextoFondo()
    {
        int tema = Config.IdTema;
        // Themes 1–7 always get dark text here, unlike BrushTextoPanel, which uses ColorTitulo.
        return tema >= 1 && tema <= Config.MaximoTema ? _brushContrasteOscuro : ColorContraste(Config.ColorFondo);
    }


    // Color de texto/fuente de los paneles de carpetas (menú, sincronizadas y no sincronizadas).
    protected static SolidColorBrush BrushTextoPanel() => Config.IdTema <= 0 ? ColorContraste(Config.ColorFondo) : ColorToBrush(Config.ColorTitulo);


    // Colorea el chip de un elemento y el texto de su contenido: en temas usa un
    // chip claro fijo con las letras negras; sin tema, chip del fondo del panel con
    // las letras en su contraste sobre ese color.
    protected static void ColorearItemCarpeta(Border item)
    {
        bool temaActivo = Config.IdTema > 0;
        item.Background = temaActivo ? new SolidColorBrush(Color.FromRgb(240, 240, 240)) : ColorToBrush(TonoChip(Config.ColorFondo));
        var colorTexto = temaActivo ? Brushes.Black : ColorContraste(Config.ColorFondo);
        if (item.Child is not Grid grid) return;
        foreach (var hijo in grid.Children)
            if (hijo is TextBlock tb) tb.Foreground = colorTexto;
    }


    // Habilita el arrastre de la ventana con el cursor de "mano cerrada" mientras dura el drag.
    protected virtual void OnArrastrarVentana(object sender, MouseButtonEventArgs e)
    {
        if (e.LeftButton != MouseButtonState.Pressed) return;
        // ownsHandle false stops the cursor resource's handle from being destroyed when the
        // SafeFileHandle is released.
        Cursor = CursorInteropHelper.Create(new Microsoft.Win32.SafeHandles.SafeFileHandle(CustomFolder4.Properties.Resources.cursor.Handle, false));
        // DragMove blocks until the button is released, so the cursor is reset afterwards. It
        // throws if the left button is not down, which is why there is a guard above.
        DragMove();
        Cursor = null;
    }

    // Área de trabajo de la pantalla que muestra la ventana, en las unidades de WPF (Left, Width):
    // Screen trabaja en píxeles físicos, que con un escalado por encima del 100 % son más.
    protected static Rect AreaTrabajo(Window ventana)
    {
        DpiScale dpi = VisualTreeHelper.GetDpi(ventana);
        System.Drawing.Rectangle area = System.Windows.Forms.Screen.FromPoint(new System.Drawing.Point(
            (int)((ventana.Left + ventana.Width / 2) * dpi.DpiScaleX), (int)(ventana.Top * dpi.DpiScaleY))).WorkingArea;
        return new Rect(area.Left / dpi.DpiScaleX, area.Top / dpi.DpiScaleY, area.Width / dpi.DpiScaleX, area.Height / dpi.DpiScaleY);
    }

    // Abre un enlace en el navegador predeterminado; un fallo solo se registra.
    protected static void AbrirEnlace(string url)
    {
        try
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            Log.EscribirError(nameof(AbrirEnlace), ex.ToString());
        }
    }

    protected void OnBtnEnter(object sender, MouseEventArgs e) { if (sender is System.Windows.Controls.Image img && img.IsEnabled) img.Opacity = 0.7; }
    protected void OnBtnLeave(object sender, MouseEventArgs e) { if (sender is System.Windows.Controls.Image img) img.Opacity = img.IsEnabled ? 1.0 : 0.4; }

    // Intercepta Alt+F4 para cerrar toda la aplicación en vez de solo la ventana de ajustes.
    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        (PresentationSource.FromVisual(this) as HwndSource)?.AddHook(WndProc);
    }

    private const int WmSysKeyDown = 0x0104;
    private const int WmSysChar    = 0x0106;
    private const int VkF4         = 0x73;

    private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        if (msg == WmSysKeyDown && wParam.ToInt32() == VkF4)
        {
            // Marking it handled stops the default close of just this window.
            handled = true;
            Application.Current.Shutdown();
        }
        else if (msg == WmSysChar)
        {
            // Suprime el sonido de aviso de las combinaciones con Alt
            handled = true;
        }
        return IntPtr.Zero;
    }


}
}
