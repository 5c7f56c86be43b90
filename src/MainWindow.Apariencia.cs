/*
 * Handles the main window's appearance: rounded corners, cycling colour themes, tooltips, the 3x3
 * emblem position grid and the live icon preview. The preview is drawn by Imagenes.PintarIcono
 * from the current colours and a per-style set of five bitmaps. ObtenerRecursos caches that set
 * and only ever hands out clones. Helpers load .ico files into 32bpp GDI bitmaps, convert GDI
 * bitmaps to WPF sources, pick text colours that contrast with their backgrounds, and turn a mouse
 * position into an angle. Closing the window saves the configuration and releases the colour wheel
 * bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Drawing.Color;
using FontFamily = System.Windows.Media.FontFamily;
using HatchStyle = System.Drawing.Drawing2D.HatchStyle;
using Image = System.Windows.Controls.Image;
using MediaColor = System.Windows.Media.Color;
using MediaPixelFormats = System.Windows.Media.PixelFormats;
using Pen = System.Windows.Media.Pen;
using Point = System.Windows.Point;

namespace CustomFolder4;

public partial class MainWindow : VentanaBase
{
    // Recursos compartidos (rueda, temas, predefinidos) en VentanaBase.

    #region Esquema de colores

    private void OnCambiarBordes(object sender, EventArgs e)
    {
        // Los bordes redondeados afectan a la ventana principal y al cuadro donde se dibuja el icono
        const double radioPrincipal = 9;
        const double radioIcono = 8;
        // A radius of 0 gives square corners, so turning the option off resets both the window and
        // the sample box.
        double radio = Config.BordesRedondeados ? radioPrincipal : 0;
        RootBorder.CornerRadius = new(radio);
        // The clip is built from the window's current Width and Height, so content is cut at the
        // rounded corners and does not paint past the border.
        RootBorder.Clip = new System.Windows.Media.RectangleGeometry(
            new Rect(0, 0, Width, Height), radio, radio);
        double radioMuestra = Config.BordesRedondeados ? radioIcono : 0;
        fondoIcono.CornerRadius = new(radioMuestra);
        rectGlassBg.RadiusX = radioMuestra;
        rectGlassBg.RadiusY = radioMuestra;
    }

    /// <summary>
    /// The order matters: Config moves to the new theme first, so the background image, the skin
    /// notification and the text colours (which read Config.IdTema) all see the new theme.
    /// </summary>
    public void TemaSiguiente()
    {
        Config.TemaSiguiente();
        AplicarTemaFondo(imgFondo);
        Config.NotificarCambiarSkin();
        ActualizarColorTextoGroupBoxes();
        ActualizarIndicador();
    }

    /// <summary>
    /// Mirror of TemaSiguiente, stepping backwards through the themes with the same refresh order.
    /// </summary>
    public void TemaAnterior()
    {
        Config.TemaAnterior();
        AplicarTemaFondo(imgFondo);
        Config.NotificarCambiarSkin();
        ActualizarColorTextoGroupBoxes();
        ActualizarIndicador();
    }

    private void InicializarTooltips()
    {
        btnIzquierda.ToolTip = Cadenas.ToolTip_IconoAnterior;
        btnDerecha.ToolTip = Cadenas.ToolTip_IconoSiguiente;
        btnAplicar.ToolTip = Cadenas.ToolTip_Aplicar;
        btnIconos.ToolTip = Cadenas.ToolTip_Iconos;
        btnEmblemas.ToolTip = Cadenas.ToolTip_Emblemas;
        btnCarpetas.ToolTip = Cadenas.ToolTip_Carpetas;
        btnPaletas.ToolTip = Cadenas.ToolTip_Paletas;
        btnRotar.ToolTip = Cadenas.ToolTip_Rotar;
        btnReset.ToolTip = Cadenas.ToolTip_Reset;
        btnWeb.ToolTip = Cadenas.ToolTip_Web;
        btnActualizar.ToolTip = Cadenas.ToolTip_BuscarActualizaciones;
        btnConfig.ToolTip = Cadenas.ToolTip_Config;
        btnAyuda.ToolTip = Cadenas.ToolTip_Ayuda;
        btnCerrar.ToolTip = Cadenas.ToolTip_Cerrar;
        btnGaleria.ToolTip = Cadenas.ToolTip_Galeria;
        btnSkin.ToolTip = Cadenas.Tooltip_EsquemaColores;
        canvasDegradado.ToolTip = Cadenas.Angulo_CirculoTooltip;
    }

    #endregion

    #region Panel de posición del emblema

    // Grid 3x3: cada celda tiene un símbolo Unicode que indica la dirección a la que apunta
    private void InicializarPosicionEmblema()
    {
        // Positions run from 1 to 9 and index _simbolosPosicion, _tooltipsPosicion and
        // _botonesEmblema directly, so those arrays need at least ten slots, with slot 0 unused.
        for (int i = 1; i <= 9; i++)
        {
            // A C# for loop shares one variable across all iterations, so the lambda captures this
            // per-iteration copy; capturing i would pass 10 to every click.
            int pos = i;
            Button btn = new()
            {
                Tag = i,
                Content = _simbolosPosicion[i],
                FontSize = 13,
                Padding = new Thickness(0),
                Background = Brushes.WhiteSmoke,
                ToolTip = _tooltipsPosicion[i],
            };
            btn.Click += (_, _) => OnPosicionEmblemaClick(pos);
            gridPosicion.Children.Add(btn);
            _botonesEmblema[i] = btn;
        }

        // Los textos de los botones del emblema se aplican por código
        btnAgregarEmblema.Content = Cadenas.IconoMuestra_AgregarEmblema;
        btnCancelarEmblema.Content = Cadenas.IconoMuestra_CancelarEmblema;
    }

    // Mientras se están ajustando los parámetros del emblema no se debe mover la ventana,
    // por eso se bloquea el arrastre con el panel de posición visible
    protected override void OnArrastrarVentana(object sender, MouseButtonEventArgs e)
    {
        if (canvasPosicionEmblema.Visibility == Visibility.Visible)
        {
            return;
        }

        base.OnArrastrarVentana(sender, e);
    }

    private void OnCerrar(object sender, MouseButtonEventArgs e)
    {
        // Shutdown ends the whole application, not only this window.
        Application.Current.Shutdown();
    }

    #endregion

    #region Rotar

    private void ActualizarPreviewIcono()
    {
        // If drawing fails, the error is logged and the previous preview stays on screen.
        try
        {
            using RecursosEstilo recursos = ObtenerRecursos(IconoPredefinido.Estilo);
            // The fourth colour is the secondary colour when Config.EsSolapa is set and the
            // primary colour otherwise. The recursos clones are released by the using declaration
            // once the icon is drawn.
            Bitmap img = Imagenes.PintarIcono(_colorPrincipal, _colorSecundario,
                Config.AnguloDegradado,
                Config.EsSolapa ? _colorSecundario : _colorPrincipal, _modoRotado,
                recursos.Mascara1, recursos.Mascara2, recursos.Fondo1, recursos.Fondo2, recursos.Final1);

            // The control shows a WPF copy of the pixels, while IconoMuestra keeps the GDI Bitmap
            // itself.
            imgIconoMuestra.Source = ToBitmapSource(img);
            IconoMuestra.ImagenIcono = img;
        }
        catch (Exception ex)
        {
            Log.EscribirError(System.Reflection.MethodBase.GetCurrentMethod()?.Name, ex.ToString());
        }
    }

    #endregion

    #region Carga de recursos de iconos

    // Extrae la mejor resolución del .ico como Bitmap 32bpp (soporta compresión PNG interna)
    private static Bitmap IcoToBitmap(string archivo)
    {
        var datos = File.ReadAllBytes(archivo);
        // ICO layout: a 6-byte header whose image count sits at offset 4, followed by one 16-byte
        // directory entry per image.
        ushort count = BitConverter.ToUInt16(datos, 4);
        int mejor = 0, mejorArea = 0, mejorBits = -1;
        for (int i = 0; i < count; i++)
        {
            int off = 6 + i * 16;
            // A width byte of 0 means 256. For example, entries of 48 px at 32 bits and 0 (256 px)
            // at 32 bits pick the 256 px entry.
            int w = datos[off] == 0 ? 256 : datos[off];
            int bits = BitConverter.ToUInt16(datos, off + 6);
            // A bit count of 0 is treated as 32, so such entries compete as full-colour images.
            if (bits == 0)
            {
                bits = 32;
            }
            // The widest entry wins, and a tie in width goes to the higher bit depth.
            if (w > mejorArea || (w == mejorArea && bits > mejorBits))
            {
                mejorArea = w;
                mejorBits = bits;
                mejor = i;
            }
        }
        int eOff = 6 + mejor * 16;
        // Bytes 8 and 12 of the chosen entry hold the image's size and its file offset.
        int len = BitConverter.ToInt32(datos, eOff + 8);
        int pos = BitConverter.ToInt32(datos, eOff + 12);
        var imgData = new byte[len];
        Buffer.BlockCopy(datos, pos, imgData, 0, len);

        System.Windows.Media.Imaging.BitmapSource bs;
        // Si la entrada es PNG, decode genérico; si es DIB, IconBitmapDecoder
        if (imgData.Length > 4 && imgData[0] == 0x89 && imgData[1] == 0x50
            && imgData[2] == 0x4E && imgData[3] == 0x47)
        {
            var d = new System.Windows.Media.Imaging.PngBitmapDecoder(
                new MemoryStream(imgData),
                System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat,
                System.Windows.Media.Imaging.BitmapCacheOption.OnLoad);
            bs = d.Frames[0];
        }
        else
        {
            // The DIB branch decodes the whole file again and chooses its own frame: the widest
            // frame of 32 bits or more, or the first frame if there is none.
            var d = new System.Windows.Media.Imaging.IconBitmapDecoder(
                new MemoryStream(datos),
                System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat,
                System.Windows.Media.Imaging.BitmapCacheOption.OnLoad);
            // Prioridad a los frames de 32 bits o más, el de mayor anchura primero
            bs = d.Frames
                .Where(static f => f.Format.BitsPerPixel >= 32)
                .OrderByDescending(static f => f.PixelWidth)
                .FirstOrDefault() ?? d.Frames[0];
        }
        // Bgra32 puts bytes in the same memory order as GDI's Format32bppArgb, so the copy below
        // can be a raw copy.
        if (bs.Format != System.Windows.Media.PixelFormats.Bgra32)
        {
            bs = new System.Windows.Media.Imaging.FormatConvertedBitmap(
                bs, System.Windows.Media.PixelFormats.Bgra32, null, 0);
        }
        var bmp = new Bitmap(bs.PixelWidth, bs.PixelHeight, PixelFormat.Format32bppArgb);
        var bd = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height),
            ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
        // Int32Rect.Empty copies the whole image. The buffer size is stride times height of the
        // locked GDI bitmap.
        bs.CopyPixels(System.Windows.Int32Rect.Empty, bd.Scan0, bd.Stride * bmp.Height, bd.Stride);
        bmp.UnlockBits(bd);
        return bmp;
    }

    private static Bitmap CargarBitmapDesdeArchivo(string archivo)
    {
        // Se clona el Bitmap desde el stream y se libera el stream, así el archivo no queda bloqueado
        using var ms = new MemoryStream(File.ReadAllBytes(archivo));
        using var imagen = System.Drawing.Image.FromStream(ms);
        // Image.FromStream needs its stream for the image's whole life, so copying it into a new
        // Bitmap lets the stream be disposed right away.
        return new Bitmap(imagen);
    }

    private RecursosEstilo ObtenerRecursos(int estilo)
    {
        if (_cacheRecursos.TryGetValue(estilo, out RecursosEstilo r))
        {
            // Se devuelven clones para que el que recibe pueda soltarlos y la caché quede intacta.
            return new RecursosEstilo((Bitmap)r.Mascara1.Clone(), (Bitmap)r.Mascara2.Clone(),
                (Bitmap)r.Fondo1.Clone(), (Bitmap)r.Fondo2.Clone(), (Bitmap)r.Final1.Clone());
        }

        // Resource names are built from the style number. For example, style 3 reads Mascara3_1,
        // Mascara3_2, Fondo3_1, Fondo3_2 and Final3_1.
        r = new RecursosEstilo(
            (Bitmap)Properties.Resources.ResourceManager.GetObject("Mascara" + estilo + "_1")!,
            (Bitmap)Properties.Resources.ResourceManager.GetObject("Mascara" + estilo + "_2")!,
            (Bitmap)Properties.Resources.ResourceManager.GetObject("Fondo" + estilo + "_1")!,
            (Bitmap)Properties.Resources.ResourceManager.GetObject("Fondo" + estilo + "_2")!,
            (Bitmap)Properties.Resources.ResourceManager.GetObject("Final" + estilo + "_1")!);
        // The cached originals are never returned. Both paths hand out clones, so disposing a
        // result leaves the cache usable.
        _cacheRecursos[estilo] = r;

        return new RecursosEstilo((Bitmap)r.Mascara1.Clone(), (Bitmap)r.Mascara2.Clone(),
            (Bitmap)r.Fondo1.Clone(), (Bitmap)r.Fondo2.Clone(), (Bitmap)r.Final1.Clone());
    }

    #endregion

    #region Utilidades

    private static void SetBtn(Image btn, bool enabled)
    {
        btn.IsEnabled = enabled;
        // Disabled buttons are dimmed to 40% opacity as well as refusing input.
        btn.Opacity = enabled ? 1.0 : 0.4;
    }

    internal void ActualizarColorTextoGroupBoxes()
    {
        // Cada GroupBox tiene su color de texto sobre el fondo del GroupBox: emblema sobre el fondo de muestra,
        // el resto de grupos sobre el fondo general de la ventana
        System.Windows.Media.SolidColorBrush bMuestra = ColorContraste(_colorFondoMuestra);
        // Emblem and angle labels sit on the sample background and get its contrast colour.
        // Palette, favourites and gradient labels use the general window text brush.
        System.Windows.Media.SolidColorBrush bFondo = BrushTextoFondo();

        lblEmblemaGroupTitulo.Foreground = bMuestra;
        tbEmblemaInstruccionPos.Foreground = bMuestra;
        lblEmblemaTransformTitulo.Foreground = bMuestra;
        lblPngInstruccionTitulo.Foreground = bMuestra;
        tbPngInstruccion.Foreground = bMuestra;
        lblGiroEmblema.Foreground = bMuestra;
        tbGradosEmblema.Foreground = bMuestra;
        txtEmblemaAngulo.Foreground = bMuestra;
        lblZoomEmblema.Foreground = bMuestra;
        lblEmblemaEscala.Foreground = bMuestra;

        lblAnguloTitulo.Foreground = bMuestra;
        tbGrados.Foreground = bMuestra;
        txtAnguloDegradado.Foreground = bMuestra;

        lblPaletaNombre.Foreground = bFondo;
        lblFavoritosNombre.Foreground = bFondo;
        tbDegradado.Foreground = bFondo;
        // El nombre de la carpeta se dibuja sobre el fondo original de la ventana,
        // su color depende del tema activo
        tbNombreCarpeta.Foreground = Config.IdTema > 0
            ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(95, 95, 95))
            : ColorContraste(Config.ColorFondo);
    }

    internal static int CalcularAngulo(Point origen, Point pos)
    {
        // Screen Y grows downward, so the angle grows clockwise. A point right of the origin gives
        // 0, below gives 90, left gives 180 and above gives -90, which becomes 270.
        double angulo = Math.Atan2(pos.Y - origen.Y, pos.X - origen.X) * 180.0 / Math.PI;
        if (angulo < 0)
        {
            angulo += 360.0;
        }
        // Rounding can turn values such as 359.7 into 360, so the result ranges from 0 to 360
        // inclusive. Equal points give 0.
        return (int)Math.Round(angulo);
    }

    internal static System.Windows.Media.Imaging.BitmapSource ToBitmapSource(Bitmap bmp)
    {
        var rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
        // Locking as Format32bppArgb gives BGRA bytes in memory, which matches the Bgra32 format
        // handed to BitmapSource.Create.
        var bd = bmp.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        try
        {
            return System.Windows.Media.Imaging.BitmapSource.Create(
                bmp.Width, bmp.Height,
                bmp.HorizontalResolution, bmp.VerticalResolution,
                MediaPixelFormats.Bgra32, null,
                bd.Scan0, bd.Stride * bmp.Height, bd.Stride);
        }
        finally
        {
            // The finally block unlocks the bitmap even when Create throws, so it never stays
            // locked.
            bmp.UnlockBits(bd);
        }
    }
    #endregion

    protected override void OnClosed(EventArgs e)
    {
        // The configuration is saved before the wheel bitmap is disposed and the base close
        // handling runs.
        Config.GuardarConfiguracion();
        _ruedaBitmap.Dispose();
        base.OnClosed(e);
    }
}
