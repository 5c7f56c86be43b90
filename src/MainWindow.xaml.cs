/*
 * Handles the main window's icon work: scaling and rotating bitmaps, the custom-icon panel, icon
 * import by drag and drop, theme menu order, predefined icon styles and rotation, apply and reset
 * over the folder list, the cloud-sync timer, and opening and closing panels. Most state is shared
 * through static Config fields, which these handlers read and write alongside the window's own
 * fields. Apply and reset take no folder argument, so they temporarily point Config.CarpetaDestino
 * at each folder and put back the original afterwards. The emblem and floating panels take a
 * preview backup when they open, and every close path restores the image and preview from that
 * backup.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Border = System.Windows.Controls.Border;
using Button = System.Windows.Controls.Button;
using DataObject = System.Windows.DataObject;
using DragDropEffects = System.Windows.DragDropEffects;
using Grid = System.Windows.Controls.Grid;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Image = System.Windows.Controls.Image;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using Size = System.Drawing.Size;
using TextBox = System.Windows.Controls.TextBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Cursors = System.Windows.Input.Cursors;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace CustomFolder4;

public partial class MainWindow
{
    // ═════════════════════════════════════════════════════════════════════════
    // Transformación de imagen
    // ═════════════════════════════════════════════════════════════════════════

    private static Bitmap TransformarBitmap(Bitmap src, double escala, double angulo)
    {
        // Scale first. Each side is rounded and clamped to at least 1, because a zero-size Bitmap
        // throws. For example, a width of 256 at scale 0.3 gives 76.8, which rounds to 77.
        int newW0 = (int)Math.Max(1, Math.Round(src.Width  * escala));
        int newH0 = (int)Math.Max(1, Math.Round(src.Height * escala));

        // 32bpp ARGB keeps transparency through both the scale pass and the rotate pass.
        var escalado = new Bitmap(newW0, newH0, PixelFormat.Format32bppArgb);
        using (var g = Graphics.FromImage(escalado))
        {
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.SmoothingMode     = SmoothingMode.HighQuality;
            g.DrawImage(src, 0, 0, newW0, newH0);
        }

        // With no rotation the scaled bitmap is returned as is. In both branches the caller owns
        // the returned bitmap and must dispose it.
        if (angulo == 0) return escalado;

        double rad = angulo * Math.PI / 180.0;
        double cos = Math.Abs(Math.Cos(rad));
        double sin = Math.Abs(Math.Sin(rad));
        // This is the bounding box of the rotated rectangle, w·|cos|+h·|sin| by w·|sin|+h·|cos|,
        // rounded up so the corners are not clipped. Example: 100×50 at 30° gives 86.6+25 = 111.6,
        // so 112 wide, and 50+43.3 = 93.3, so 94 high.
        int newW = (int)Math.Ceiling(newW0 * cos + newH0 * sin);
        int newH = (int)Math.Ceiling(newW0 * sin + newH0 * cos);

        var rotado = new Bitmap(newW, newH, PixelFormat.Format32bppArgb);
        using (var g = Graphics.FromImage(rotado))
        {
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.SmoothingMode     = SmoothingMode.HighQuality;
            // The origin moves to the canvas centre and is then rotated, so drawing the scaled
            // image at (−w/2, −h/2) turns it about its own centre.
            g.TranslateTransform(newW / 2f, newH / 2f);
            g.RotateTransform((float)angulo);
            g.DrawImage(escalado, -newW0 / 2, -newH0 / 2, newW0, newH0);
        }
        // The intermediate scaled bitmap is disposed here; only the rotated copy leaves the
        // method.
        escalado.Dispose();
        return rotado;
    }

    // ═════════════════════════════════════════════════════════════════════════
    // Panel de iconos
    // ═════════════════════════════════════════════════════════════════════════

    private void OnAbrirIconos(object sender, MouseButtonEventArgs e) => AbrirPanel(Config.EnumPaneles.Iconos);

    /// <summary>
    /// Rebuilds the grid from scratch. The tiles are cleared and the counter is zeroed, then
    /// AgregarIconoItem increments it only for tiles it builds, so the count matches the visible
    /// tiles.
    /// </summary>
    private void CargarIconosPanel()
    {
        _panelIconos.ActualizarTextos();
        _panelIconos.wrapIconos.Children.Clear();
        Config.CantidadIconosPersonales = 0;

        var archivos = Archivos.CargarArchivosCarpeta(Config.CarpetaInstalacion + Config.CarpetaIcons, Archivos.PatronIco).ToList();
        foreach (var archivo in archivos)
            AgregarIconoItem(archivo);

        _panelIconos.ActualizarVacio();
    }

    /// <summary>
    /// Builds one 96×96 tile for an icon file: the image, a delete button that appears on hover,
    /// and handlers for left, right and middle clicks. The file path is stored in Tag for those
    /// handlers. Any failure is logged and the tile is skipped, so the counter is not incremented.
    /// </summary>
    private void AgregarIconoItem(string archivo)
    {
        try
        {
            // The icon bitmap lives until the end of the try block, which keeps its size available
            // for the tooltip built below.
            using var icoBmp = IcoToBitmap(archivo);
            var bs = ToBitmapSource(icoBmp);

            var container = new Grid()
            {
                Width  = 96, Height = 96
            };
    
            var img = new Image
            {
                Source  = bs,
                Width   = 96, Height = 96,
                Stretch = Stretch.Uniform,
            };
            RenderOptions.SetBitmapScalingMode(img, BitmapScalingMode.HighQuality);
            container.Children.Add(img);
    
            var btnElim = new Image
            {
                Source              = new BitmapImage(new Uri("pack://application:,,,/Resources/btnEliminar.png")),
                Width               = 18,
                Height              = 18,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment   = VerticalAlignment.Top,
                Cursor              = Cursors.Hand,
                Opacity             = 0,  // invisible por defecto, visible en hover
                ToolTip             = Cadenas.Emblemas_Eliminar
            };
            container.Children.Add(btnElim);
    
            // Borde para estilo y click
            var border = new Border
            {
                Margin    = new Thickness(8),
                Cursor    = Cursors.Hand,
                Tag       = archivo,
                Child     = container,
                ToolTip   = $"{icoBmp.Width} × {icoBmp.Height} px",
            };
            
            border.MouseEnter += (_, _   ) => btnElim.Opacity = 1;
            border.MouseLeave += (_, _   ) => btnElim.Opacity = 0;
    
            // Marking the press handled keeps the border's own left-click handler from also
            // loading the icon that is being deleted.
            btnElim.MouseLeftButtonDown += (_, ev) =>
            {
                ev.Handled = true;
                var msg = new Mensaje(Cadenas.Iconos_EliminarIcono, Config.ColorTitulo, MessageBoxButton.YesNo);
                msg.ShowDialog();
                // DialogResult is nullable, so only an explicit Yes deletes; closing the dialog
                // any other way does nothing.
                if(msg.DialogResult == true) EliminarIcono(border, archivo);
            };
    
            border.MouseLeftButtonDown  += OnIconoClick;
            border.MouseRightButtonDown += OnIconoRightClick;
            // MouseDown fires for every button, so OnIconoMiddleClick filters on ChangedButton
            // itself.
            border.MouseDown            += OnIconoMiddleClick;
    
            _panelIconos.wrapIconos.Children.Add(border);
            Config.CantidadIconosPersonales++;
        }
        catch (Exception ex) { Log.EscribirError(MethodBase.GetCurrentMethod()?.Name, ex.ToString()); }
    }

    /// <summary>
    /// Removes the tile, deletes the file, decrements the counter and then refreshes the empty
    /// state, so the panel reflects the new count.
    /// </summary>
    private void EliminarIcono(Border border, string archivo)
    {
        _panelIconos.wrapIconos.Children.Remove(border);
        Archivos.EliminarArchivo(archivo);
        Config.CantidadIconosPersonales--;
        _panelIconos.ActualizarVacio();                       // ← actualiza estado del panel
    }
    
    /// <summary>
    /// The file can vanish after the panel was built, so its existence is checked again before
    /// loading. Only the file name is stored; VerificaIntegridad later joins it back to the icons
    /// folder.
    /// </summary>
    private void OnIconoClick(object sender, MouseButtonEventArgs e)
    {
        if (sender is not Border border) return;
        var rutaIco = (string)border.Tag;
        if (!Archivos.ExisteArchivo(rutaIco))
        {
            new Mensaje(Cadenas.Programa_ErrorArchivoImagen, Config.ColorTitulo).ShowDialog();
            return;
        }
        CargarImagenComoIcono(rutaIco);
        // The same sequence of load, backup, flag and name is repeated at the end of
        // ClonarIconoDesdeCarpeta.
        IconoMuestra.BackupImagen();
        Config.IconoPersonal      = true;
        Config.NombreIconoPersonal = Path.GetFileName(rutaIco);
    }

    /// <summary>
    /// A right click asks the same yes/no question as the hover button, but checks first that the
    /// file still exists.
    /// </summary>
    private void OnIconoRightClick(object sender, MouseButtonEventArgs e)
    {
        if (sender is not Border border) return;
        var rutaIco = (string)border.Tag;
        if (!Archivos.ExisteArchivo(rutaIco)) { new Mensaje(Cadenas.Programa_ErrorArchivoImagen, Config.ColorTitulo).ShowDialog();  return; }
        var msg = new Mensaje(Cadenas.Iconos_EliminarIcono, Config.ColorTitulo, MessageBoxButton.YesNo);
        msg.ShowDialog();
        if(msg.DialogResult == true) EliminarIcono(border, rutaIco);
    }

    private static void OnIconoMiddleClick(object sender, MouseButtonEventArgs e)
    {
        // The handler is attached to MouseDown, so left and right presses also arrive here and are
        // left unhandled for their own handlers.
        if (e.ChangedButton != MouseButton.Middle) return;
        Archivos.AbrirCarpeta(Config.CarpetaInstalacion + Config.CarpetaIcons);
        e.Handled = true;
    }

    /// <summary>
    /// A dropped folder is sent to cloning. Any other file must pass EsImagenValida, be at most
    /// 0x200000 bytes, and not clash with an existing .ico of the same base name. For example,
    /// "logo.png" and "logo.ico" both map to "logo.ico", so the second one dropped is refused.
    /// </summary>
    internal void ProcesarArchivoIconoDrop(string archivo)
    {
        try
        {
            // Carpeta CustomFolder → clonar su icono
            if (Archivos.EsCarpeta(archivo))
            {
                ClonarIconoDesdeCarpeta(archivo);
                return;
            }
            if (!Archivos.EsImagenValida(archivo)) return;

            var ext     = Path.GetExtension(archivo).ToUpperInvariant().TrimStart('.');
            var fi      = new FileInfo(archivo);
            if (fi.Length > 0x200000) { new Mensaje(Cadenas.Programa_ArchivoDemasiadoGrande, Config.ColorTitulo).ShowDialog();  return; }

            var nombreIco = Path.GetFileNameWithoutExtension(archivo) + ".ico";
            var destino   = Path.Combine(Config.CarpetaInstalacion, Config.CarpetaIcons, nombreIco);
            if (Archivos.ExisteArchivo(destino)) { new Mensaje(Cadenas.Iconos_IconoExistente, Config.ColorTitulo).ShowDialog();  return; }

            if (ext == "PNG")
            {
                // The bytes are read into memory first, so the Image is built from a copy rather
                // than holding the dropped file open.
                using var ms  = new MemoryStream(File.ReadAllBytes(archivo));
                using var img = System.Drawing.Image.FromStream(ms);
                using var ic  = Imagenes.ValidarImagen(img, 256, 256);
                // A null result from ValidarImagen ends the import here, and no tile is added.
                if (ic == null) return;
                Imagenes.ConvertirAIcono(ic, destino);
            }
            else Archivos.CopiarArchivo(archivo, destino);

            // AgregarIconoItem increments the counter, so the empty-state refresh that follows
            // sees the new tile.
            AgregarIconoItem(destino);
            _panelIconos.ActualizarVacio();
        }
        catch (Exception ex) { Log.EscribirError(MethodBase.GetCurrentMethod()?.Name, ex.ToString()); new Mensaje(Cadenas.Iconos_ErrorArchivoIcono, Config.ColorTitulo).ShowDialog(); }
    }

    /// <summary>
    /// Cloning needs both the Config.CarpetaPortable subfolder and the Config.ArchivoSistema file;
    /// the icon name read from that file must also exist in the subfolder. Any missing piece
    /// returns silently, and only a name clash shows a message. On success the icon is copied,
    /// added to the panel and selected at once, as a left click would.
    /// </summary>
    private void ClonarIconoDesdeCarpeta(string carpeta)
    {
        var cf  = Path.Combine(carpeta, Config.CarpetaPortable);
        var ini = Path.Combine(carpeta, Config.ArchivoSistema);
        if (!Archivos.ExisteCarpeta(cf) || !Archivos.ExisteArchivo(ini)) return;
        var nombreIco = Archivos.ConfiguracionIconoClonado(ini);
        if (string.IsNullOrEmpty(nombreIco)) return;
        var rutaIco = Path.Combine(cf, nombreIco);
        if (!Archivos.ExisteArchivo(rutaIco)) return;
        var destino = Path.Combine(Config.CarpetaInstalacion, Config.CarpetaIcons, nombreIco);
        if (Archivos.ExisteArchivo(destino)) { new Mensaje(Cadenas.Iconos_IconoExistente, Config.ColorTitulo).ShowDialog();  return; }
        Archivos.CopiarArchivo(rutaIco, destino);
        AgregarIconoItem(destino);
        _panelIconos.ActualizarVacio();
        CargarImagenComoIcono(destino);
        IconoMuestra.BackupImagen();
        Config.IconoPersonal       = true;
        Config.NombreIconoPersonal = Path.GetFileName(destino);
    }

    // ═════════════════════════════════════════════════════════════════════════
    // Temas (menú contextual)
    // ═════════════════════════════════════════════════════════════════════════

    internal void InicializarOrdenTemas()
    {
        // Items are sorted by header text using the current culture and then re-added in that
        // order. Each Tag must be a numeric string, or int.Parse throws.
        var items = menuTemas.Items.Cast<MenuItem>()
            .OrderBy(m => m.Header?.ToString(), StringComparer.CurrentCulture).ToList();
        menuTemas.Items.Clear();
        foreach (var m in items)
        {
            menuTemas.Items.Add(m);
        }
        // _ordenTemas maps a menu position to a theme index. For example, if the first header
        // after sorting has Tag "3", then _ordenTemas[0] is 3.
        _ordenTemas = items.Select(m => int.Parse((string)m.Tag)).ToArray();

        var actual = EncontrarTemaActual();
        // _temaActual is a position in the sorted order, not an index into Temas. It is -1 when
        // the current colours match no theme.
        _temaActual = actual >= 0 ? Array.IndexOf(_ordenTemas, actual) : -1;
    }

    private int EncontrarTemaActual()
    {
        // A theme matches only when all five values are equal, and the first match wins.
        for (int i = 0; i < Temas.Length; i++)
        {
            var t = Temas[i];
            if (t.Principal == Config.ColorPrincipal && t.Secundario == Config.ColorSecundario &&
                t.Fondo == Config.ColorFondo && t.FondoMuestra == Config.ColorFondoMuestra &&
                t.Angulo == Config.AnguloDegradado) return i;
        }
        return -1;
    }

    // ═════════════════════════════════════════════════════════════════════════
    // Flechas de icono predefinido
    // ═════════════════════════════════════════════════════════════════════════

    private void OnEstiloAnterior(object sender, MouseButtonEventArgs e)
    {
        // Styles run from 1 to Config.Templates and wrap around: stepping back from 1 goes to
        // Config.Templates.
        IconoPredefinido.Estilo = IconoPredefinido.Estilo == 1 ? Config.Templates : IconoPredefinido.Estilo - 1;
        AplicarEstilo();
    }

    private void OnEstiloSiguiente(object sender, MouseButtonEventArgs e)
    {
        // Stepping forward from Config.Templates wraps to 1.
        IconoPredefinido.Estilo = IconoPredefinido.Estilo == Config.Templates ? 1 : IconoPredefinido.Estilo + 1;
        AplicarEstilo();
    }

    /// <summary>
    /// Order matters here. The style id is stored and the rotation is reset to the style's initial
    /// mode before redrawing, and the flap and rotate capabilities are read after the redraw. When
    /// rotation is unsupported, the rotate button is dimmed to 0.4 and disabled.
    /// </summary>
    private void AplicarEstilo()
    {
        Config.IdIconoPredefinido = IconoPredefinido.Estilo;
        _modoRotado    = IconoPredefinido.ObtenerModoInicial();
        Config.ModoRotado = _modoRotado;
        IconoPredefinido.Redibujar();
        Config.TieneSolapa = IconoPredefinido.TieneSolapa();
        btnRotar.Opacity   = IconoPredefinido.RotarEnabled ? 1.0 : 0.4;
        btnRotar.IsEnabled = IconoPredefinido.RotarEnabled;
        DescartarModoImagenPersonal();
        fondoIcono.ToolTip = Config.NombreTemplateIcono;
        ActualizarEstadoColorSecundario();
        ActualizarPreviewIcono();
    }

    private void OnRotar(object sender, MouseButtonEventArgs e)
    {
        // If a dragged image is active, it is rebuilt with the new mode and its stored position
        // flag. Otherwise only the preview is refreshed.
        _modoRotado       = IconoPredefinido.ObtenerModoRotadoSiguiente(_modoRotado);
        Config.ModoRotado = _modoRotado;
        if (Config.ArchivoImagen && _imagenArrastrada != null)
            CambiaImagenIcono(_imagenArrastrada, _imagenArrastradaPosicionada);
        else
            ActualizarPreviewIcono();
    }

    // ═════════════════════════════════════════════════════════════════════════
    // Aplicar / Reset / Paletas
    // ═════════════════════════════════════════════════════════════════════════

    internal void ActualizarEstadoAplicar()
    {
        // Apply and Reset are enabled only when the list holds at least one folder; 0.4 opacity
        // marks the disabled state, as elsewhere.
        bool enabled = Config.ListaCarpetas.Count > 0;
        btnAplicar.IsEnabled = enabled;
        btnAplicar.Opacity   = enabled ? 1.0 : 0.4;
        btnReset.IsEnabled   = enabled;
        btnReset.Opacity     = enabled ? 1.0 : 0.4;
        ActualizarNombreCarpeta();
    }

    private async void OnAplicar(object sender, MouseButtonEventArgs e)
    {
        if (!btnAplicar.IsEnabled) return;
        if (!VerificaIntegridad()) return;

        // Folders that no longer exist are dropped. If none remain, an error is shown and nothing
        // is changed.
        var carpetas = Config.ListaCarpetas.Where(Archivos.ExisteCarpeta).ToList();
        if (carpetas.Count == 0) { new Mensaje(Cadenas.Programa_ErrorCarpetaDestino, Config.ColorTitulo).ShowDialog();  return; }

        Mouse.OverrideCursor = Cursors.Wait;
        // Archivos.AplicaIcono takes no folder argument. The loop sets Config.CarpetaDestino
        // before each call, and the value saved here is restored in finally.
        var carpetaOriginal  = Config.CarpetaDestino;

        try
        {
            Config.AplicarMulti = true;
            foreach (var carpeta in carpetas)
            {
                // Each folder has its own try block, so one failure is logged and the remaining
                // folders are still processed.
                try { Config.CarpetaDestino = carpeta; await Archivos.AplicaIcono(); }
                catch (Exception ex) { Log.EscribirError(MethodBase.GetCurrentMethod()?.Name, ex.ToString()); }
            }
            // ActualizarMulti runs once, after all folders are done, while AplicarMulti is still
            // true.
            await Archivos.ActualizarMulti();
            new Mensaje(Cadenas.CustomFolder_Aplicado, Config.ColorTitulo, buttons: MessageBoxButton.OK, tipo: 3).ShowDialog();
            LimpiarEstadoPostAplicar();
        }
        catch (Exception ex) { Log.EscribirError(MethodBase.GetCurrentMethod()?.Name, ex.ToString()); }
        finally
        {
            Config.CarpetaDestino = carpetaOriginal;
            Config.AplicarMulti   = false;
            Mouse.OverrideCursor  = null;
        }
    }

    /// <summary>
    /// Clears the emblem names and closes the emblem or floating panel if one is open. When emblems
    /// were used, the image and preview are restored from the backup before the flag is cleared.
    /// </summary>
    internal void LimpiarEstadoPostAplicar()
    {
        Config.ResetNombresEmblemas();
        if (Config.PanelAbierto is Config.EnumPaneles.Emblemas or Config.EnumPaneles.Flotante)
        {
            CerrarTodosLosPaneles();
            Config.PanelAbierto = Config.EnumPaneles.Ninguno;
            ActualizarBotonesPorPanel(Config.EnumPaneles.Ninguno);
        }
        if (Config.UsoEmblemas) { IconoMuestra.RestablecerImagen(); RestaurarPreviewDesdeBackup(); }
        Config.UsoEmblemas = false;
    }

    /// <summary>
    /// Checks that the personal icon file and each named emblem among the first 10 slots still
    /// exist, stopping at the first missing one. For example, if the file for NombresEmblemas[3]
    /// was deleted, a message is shown and Apply stops.
    /// </summary>
    private bool VerificaIntegridad()
    {
        bool faltaImagen = false;
        if (Config.NombreIconoPersonal != null)
            faltaImagen = !Archivos.ExisteArchivo(Path.Combine(Config.CarpetaInstalacion, Config.CarpetaIcons, Config.NombreIconoPersonal));
        if (!faltaImagen)
            for (int i = 0; i < 10; i++)
                if (Config.NombresEmblemas[i] != null) { faltaImagen = !Archivos.ExisteArchivo(Config.RutaEmblema(Config.NombresEmblemas[i])); if (faltaImagen) break; }
        if (!faltaImagen) return true;
        new Mensaje(Cadenas.Programa_ErrorImagenEliminada, Config.ColorTitulo).ShowDialog();
        return false;
    }

    private async void OnReset(object sender, MouseButtonEventArgs e)
    {
        if (!btnReset.IsEnabled) return;
        await ResetearCarpetas();
    }

    internal async Task ResetearCarpetas()
    {
        // An empty list returns before the wait cursor is set or the destination folder is
        // touched.
        if (Config.ListaCarpetas.Count == 0) return;
        Mouse.OverrideCursor = Cursors.Wait;
        var carpetaOriginal  = Config.CarpetaDestino;
        try
        {
            // ToList takes a snapshot, so the loop is not affected if the list changes across the
            // awaits.
            foreach (var carpeta in Config.ListaCarpetas.ToList())
            {
                try { Config.CarpetaDestino = carpeta; await Archivos.RestaurarCarpeta(); }
                catch (Exception ex) { Log.EscribirError(MethodBase.GetCurrentMethod()?.Name, ex.ToString()); }
            }
        }
        catch (Exception ex) { Log.EscribirError(MethodBase.GetCurrentMethod()?.Name, ex.ToString()); }
        finally { Config.CarpetaDestino = carpetaOriginal; Mouse.OverrideCursor = null; }
    }

    private void OnCambiarPaleta(object sender, MouseButtonEventArgs e) => CambiarPaleta(1);

    internal void CambiarPaleta(int delta)
    {
        int total = Paletas.CantidadPaletas();
        // The id is 1-based with wrap-around and needs at least one palette. With 5 palettes, id 5
        // and delta 1 gives (4+1+5)%5+1 = 1, and id 1 with delta -1 gives (0-1+5)%5+1 = 5. Adding
        // total keeps a negative sum from going below zero.
        _idPaletaActual = ((_idPaletaActual - 1 + delta + total) % total) + 1;
        Config.IdPaleta = _idPaletaActual;
        ConstruirPaleta(Paletas.DevolverPaleta(_idPaletaActual));
    }

    // ═════════════════════════════════════════════════════════════════════════
    // Multicarpeta / Cloud sync
    // ═════════════════════════════════════════════════════════════════════════

    private void OnAbrirCarpetasNube(object sender, RoutedEventArgs e)
    {
        _panelMulticarpetaSinc.Toggle(this);
        ReposicionarPaneles();
        DevolverFocoColor();
    }

    private async void OnTimerCloud(object sender, EventArgs e)
    {
        // The timer works only in portable mode. The flag skips a tick while an earlier run is
        // still awaiting, and finally clears it even when the run throws.
        if (!Config.ModoPortable || _procesandoCloud) return;
        _procesandoCloud = true;
        try { await ActualizaIconosCarpetasCloud(); }
        finally { _procesandoCloud = false; }
    }

    /// <summary>
    /// For each sync folder that exists and passes PermisosCarpeta, compares the current cloud icon
    /// name with the stored one, and updates the folder only when the name differs. A message
    /// listing the changed folders is shown only when at least one changed.
    /// </summary>
    private async Task ActualizaIconosCarpetasCloud()
    {
        var mensaje    = string.Empty;
        bool actualizado = false;
        try
        {
            if (Config.ListaCarpetasSinc.Count == 0) return;
            foreach (var carpeta in Config.ListaCarpetasSinc)
            {
                if (!Archivos.ExisteCarpeta(carpeta.Camino) || !Archivos.PermisosCarpeta(carpeta.Camino)) continue;
                var nuevoIcono = Archivos.DevolverNombreArchivo(Archivos.ObtieneIconoCloud(Path.Combine(carpeta.Camino, Config.CarpetaPortable)));
                if (nuevoIcono == null || nuevoIcono == carpeta.Icono) continue;
                await Archivos.ActualizaIconoCloud(carpeta.Camino);
                // With no backslash, LastIndexOf returns -1, so idx+1 is 0 and the whole path is
                // listed. For "D:\Nube\Fotos" the listed name is "Fotos".
                var idx = carpeta.Camino.LastIndexOf("\\", StringComparison.Ordinal);
                Config.ActualizaListaCarpetasSinc(carpeta, nuevoIcono);
                mensaje += carpeta.Camino[(idx + 1)..] + Environment.NewLine;
                actualizado = true;
            }
            if (!actualizado) return;
            new Mensaje(Cadenas.MultiCarpetaSinc_aviso + Environment.NewLine + Environment.NewLine + mensaje, Config.ColorTitulo, tipo: 3).ShowDialog();
            // The same summary is also written through Log.EscribirError under the tag
            // "CloudSync".
            Log.EscribirError("CloudSync", mensaje);
        }
        catch (Exception ex) { Log.EscribirError(MethodBase.GetCurrentMethod()?.Name, ex.ToString()); }
    }

    private void OnAbrirCarpetas(object sender, MouseButtonEventArgs e)
    {
        _panelMulticarpeta.Toggle(this);
        ReposicionarPaneles();
        DevolverFocoColor();
    }

    // ═════════════════════════════════════════════════════════════════════════
    // Gestión de paneles
    // ═════════════════════════════════════════════════════════════════════════

    private void CerrarTodosLosPaneles()
    {
        // Unapplied emblem work is discarded and the preview is restored before the panels are
        // hidden. Config.PanelAbierto is left unchanged here, which lets AbrirPanel notice a
        // second click on the same panel.
        if (Config.PanelAbierto is Config.EnumPaneles.Emblemas or Config.EnumPaneles.Flotante)
        { Config.ResetNombresEmblemas(); IconoMuestra.RestablecerImagen(); RestaurarPreviewDesdeBackup(); }
        _panelIconos.Visibility         = Visibility.Collapsed;
        _panelEmblemas.Visibility       = Visibility.Collapsed;
        canvasFlotante.Visibility       = Visibility.Collapsed;
        canvasPosicionEmblema.Visibility = Visibility.Collapsed;
        canvasTransformPanel.Visibility  = Visibility.Collapsed;
        canvasInstruccionPng.Visibility  = Visibility.Collapsed;
        CancelarPngFlotante();
        ActualizarBotonesPorPanel(Config.EnumPaneles.Ninguno);
    }

    /// <summary>
    /// The Config panel is toggled on its own and never recorded in PanelAbierto, so closing it
    /// only repositions the panels and returns focus.
    /// </summary>
    internal void OnPanelConfigCerrado()   { ReposicionarPaneles(); DevolverFocoColor(); }
    internal void OnPanelIconosCerrado()
    {
        Config.PanelAbierto = Config.EnumPaneles.Ninguno;
        ActualizarBotonesPorPanel(Config.EnumPaneles.Ninguno);
        ReposicionarPaneles(); DevolverFocoColor();
    }

    internal void OnPanelEmblemaCerrado()
    {
        // Returns early unless the emblem or floating panel is the one recorded, so a second close
        // does not restore the backup again.
        if (Config.PanelAbierto != Config.EnumPaneles.Emblemas && Config.PanelAbierto != Config.EnumPaneles.Flotante) return;
        Config.ResetNombresEmblemas();
        IconoMuestra.RestablecerImagen();
        RestaurarPreviewDesdeBackup();
        canvasFlotante.Visibility        = Visibility.Collapsed;
        canvasPosicionEmblema.Visibility = Visibility.Collapsed;
        canvasTransformPanel.Visibility  = Visibility.Collapsed;
        canvasInstruccionPng.Visibility  = Visibility.Collapsed;
        CancelarPngFlotante();
        Config.PanelAbierto = Config.EnumPaneles.Ninguno;
        ActualizarBotonesPorPanel(Config.EnumPaneles.Ninguno);
        ReposicionarPaneles(); DevolverFocoColor();
    }

    /// <summary>Los botones principales se deshabilitan cuando un panel está abierto (excepto Config y los propios paneles).</summary>
    private void ActualizarBotonesPorPanel(Config.EnumPaneles panel)
    {
        // The colour text boxes stay enabled whatever panel is open.
        bool enabled = panel == Config.EnumPaneles.Ninguno;
        SetBtn(btnConfig,    true);                           // siempre accesible
        SetBtn(btnIconos,    true);                           // se maneja desde su propio panel
        SetBtn(btnEmblemas,  true);                           // se maneja desde su propio panel
        SetBtn(btnPaletas,   enabled);
        SetBtn(btnIzquierda, enabled);
        SetBtn(btnDerecha,   enabled);
        SetBtn(btnRotar,     enabled && IconoPredefinido.RotarEnabled);
        txtR.IsEnabled = txtG.IsEnabled = txtB.IsEnabled = txtHex.IsEnabled = true;
    }

    /// <summary>Refresca el backup si el panel de emblemas está abierto (p.ej. nuevo archivo cargado vía drag&amp;drop).</summary>
    private void RefrescarBackupEmblemaSiAbierto()
    {
        if (Config.PanelAbierto is Config.EnumPaneles.Emblemas or Config.EnumPaneles.Flotante)
            IconoMuestra.BackupImagen();
    }

    /// <summary>Restaura el preview del icono principal desde el backup guardado.</summary>
    private void RestaurarPreviewDesdeBackup()
    {
        var bak = IconoMuestra.ImagenIcono;
        if (bak == null) return;
        try
        {
            // A new Bitmap is made from the backup and disposed after conversion. Any error is
            // swallowed, which leaves the current preview in place.
            using var bmp = new Bitmap(bak);
            imgIconoMuestra.Source = ToBitmapSource(bmp);
        }
        catch { }
    }

    private void AbrirPanel(Config.EnumPaneles panel)
    {
        // Config toggles independently, without closing the other panels.
        if (panel == Config.EnumPaneles.Config) { _panelConfig.Toggle(this); ReposicionarPaneles(); DevolverFocoColor(); return; }

        // Cerrar emblema/flotante si estaban abiertos
        CerrarTodosLosPaneles();

        // Clicking the button of the panel already open closes it; CerrarTodosLosPaneles has
        // already reset the buttons.
        if (Config.PanelAbierto == panel)
        {
            Config.PanelAbierto = Config.EnumPaneles.Ninguno;
            ReposicionarPaneles(); DevolverFocoColor(); return;
        }

        switch (panel)
        {
            case Config.EnumPaneles.Iconos:
                _panelIconos.Toggle(this);
                CargarIconosPanel();
                break;
            // The preview is backed up on opening, so every close path can restore it.
            case Config.EnumPaneles.Emblemas or Config.EnumPaneles.Flotante:
                _panelEmblemas.Toggle(this);
                CargarEmblemasPanel();
                Config.ResetNombresEmblemas();
                IconoMuestra.BackupImagen();
                ResetearPosicionesEmblema();
                break;
        }

        Config.PanelAbierto = panel;
        ActualizarBotonesPorPanel(panel);
        ReposicionarPaneles(); DevolverFocoColor();
    }
}
