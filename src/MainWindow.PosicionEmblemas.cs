/*
 * Places emblems and custom PNG images over the folder icon preview in the main window. Dropped
 * emblem files are checked, saved to the user emblem folder and added to its list. An emblem
 * appears as a floating overlay that the user drags, scales and rotates, or snaps to one of nine
 * slots, and OnAgregarEmblema merges it into IconoMuestra.ImagenIcono. A PNG uses a separate mode
 * flagged by _enModoPng: IniciarPosicionamientoPng shows it over the icon, and each move, zoom or
 * turn rebuilds a folder preview. A double click applies the PNG, and CancelarPngFlotante restores
 * the settings saved by GuardarDisenoPrevioPng. The zoom slider, wheel and angle dial are shared
 * by both modes and pick their target by _enModoPng.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Point = System.Windows.Point;

namespace CustomFolder4;

public partial class MainWindow
{
    /// <summary>
    /// Imports a dropped file as a user emblem and adds it to the user emblem panel. Any exception
    /// is logged and reported with one generic message, and nothing is added.
    /// </summary>
    internal void ProcesarEmblemaDrop(string archivo)
    {
        try
        {
            // Files that are not emblem PNGs are ignored with no message.
            if (!Archivos.EsEmblemaPng(archivo)) return;

            // Files larger than 2,097,152 bytes are rejected before they are decoded.
            if (new FileInfo(archivo).Length > 2097152L)
            {
                new Mensaje(Cadenas.Programa_ArchivoDemasiadoGrande, Config.ColorTitulo).ShowDialog();
                return;
            }

            string carpetaEmblemas = Path.Combine(Config.CarpetaInstalacion, Config.CarpetaEmblems, Config.CarpetaEmblemsUsuario);
            // Creates the user emblem folder if it is missing, so the save below has a target.
            Directory.CreateDirectory(carpetaEmblemas);

            string nombreArchivo = Path.GetFileName(archivo);
            string rutaDestino = Path.Combine(carpetaEmblemas, nombreArchivo);

            // A file with the same name is never overwritten. The user is told, and the import
            // stops.
            if (Archivos.ExisteArchivo(rutaDestino))
            {
                new Mensaje(Cadenas.Emblemas_EmblemaExistente, Config.ColorTitulo).ShowDialog();
                return;
            }

            System.Drawing.Bitmap original = CargarBitmapDesdeArchivo(archivo);

            System.Drawing.Bitmap bmp;
            // The image is resized only when either side is over Config.MaxResolucionEmblema. The
            // result of ValidarEmblema is copied into a new Bitmap, and the original is then
            // released. Otherwise the decoded bitmap is kept as it is.
            if (original.Width > Config.MaxResolucionEmblema || original.Height > Config.MaxResolucionEmblema)
            {
                bmp = new System.Drawing.Bitmap(Imagenes.ValidarEmblema(original));
                original.Dispose();
            }
            else
            {
                bmp = original;
            }

            // The bitmap is always encoded again as PNG, even when it was not resized, and it is
            // disposed once saved.
            using (bmp)
                bmp.Save(rutaDestino, System.Drawing.Imaging.ImageFormat.Png);

            // The new emblem is listed only after the file exists on disk, and the empty-panel
            // state is then refreshed.
            AgregarEmblemaItem(rutaDestino, _panelEmblemas.wrapUsuario);
            ActualizarVacioEmblemas();
        }
        catch (Exception ex)
        {
            Log.EscribirError(System.Reflection.MethodBase.GetCurrentMethod()?.Name, ex.ToString());
            new Mensaje(Cadenas.Emblemas_ErrorArchivoEmblema, Config.ColorTitulo).ShowDialog();
        }
    }

    /// <summary>
    /// Re-enables slots 1 to 9 and selects slot 3 as the current one. Index 0 of _posicionesEmblema
    /// is left untouched.
    /// </summary>
    private void ResetearPosicionesEmblema()
    {
        for (int i = 1; i < _posicionesEmblema.Length; i++)
            _posicionesEmblema[i] = true;

        _posicionEmblemaActual = 3;
        ActualizarBotonera();
    }

    /// <summary>
    /// Makes each slot button match its flag. A slot already used by an emblem is disabled and
    /// drawn transparent, and a free slot gets a WhiteSmoke background. Missing buttons are
    /// skipped.
    /// </summary>
    private void ActualizarBotonera()
    {
        for (int i = 1; i <= 9; i++)
        {
            if (_botonesEmblema[i] != null)
            {
                _botonesEmblema[i].IsEnabled = _posicionesEmblema[i];
                _botonesEmblema[i].Background = _posicionesEmblema[i]
                    ? System.Windows.Media.Brushes.WhiteSmoke
                    : System.Windows.Media.Brushes.Transparent;
            }
        }
    }

    /// <summary>
    /// Starts floating placement of _emblemaActual at scale 1 and angle 0. The overlay is centred
    /// on the 256-pixel icon: a 64x64 emblem goes 96 pixels right of the icon margin and 96 pixels
    /// down.
    /// </summary>
    private void PresentarEmblemaCombinado()
    {
        ModoSeleccionEmblema();
        _emblemaEscala = 1.0;
        // AplicarAnguloEmblema also refreshes the overlay. The scale is set first, so the refresh
        // uses 1.0.
        AplicarAnguloEmblema(0);
        IconoMuestra.EsFlotante = true;
        canvasPosicionEmblema.Visibility = Visibility.Visible;
        ActualizarBotonera();

        canvasFlotante.Visibility = Visibility.Visible;
        borderEmblemaFlotante.Opacity = 1.0;
        imgEmblemaFlotante.Source = null;
        imgEmblemaFlotante.Source = ToBitmapSource(_emblemaActual);

        double w = _emblemaActual.Width;
        double h = _emblemaActual.Height;
        imgEmblemaFlotante.Width = w;
        imgEmblemaFlotante.Height = h;
        // Clears any rotation left from an earlier emblem.
        imgEmblemaFlotante.RenderTransform = Transform.Identity;

        double iconoLeft = imgIconoMuestra.Margin.Left;
        double iconoTop = imgIconoMuestra.Margin.Top;
        Canvas.SetLeft(borderEmblemaFlotante, iconoLeft + (256 - w) / 2.0);
        Canvas.SetTop(borderEmblemaFlotante, iconoTop + (256 - h) / 2.0);

        btnAgregarEmblema.IsEnabled = true;
    }

    /// <summary>
    /// Snaps the overlay to the top-left corner of a grid slot and leaves floating mode. The
    /// preview is redrawn from the stored icon bitmap.
    /// </summary>
    private void OnPosicionEmblemaClick(int pos)
    {
        _posicionEmblemaActual = pos;
        IconoMuestra.EsFlotante = false;
        btnAgregarEmblema.IsEnabled = true;

        System.Drawing.Point punto = ObtenerPuntoEmblema(pos);
        double iconoLeft = imgIconoMuestra.Margin.Left;
        double iconoTop = imgIconoMuestra.Margin.Top;
        Canvas.SetLeft(borderEmblemaFlotante, iconoLeft + punto.X);
        Canvas.SetTop(borderEmblemaFlotante, iconoTop + punto.Y);

        if (IconoMuestra.ImagenIcono is System.Drawing.Bitmap canvas)
            imgIconoMuestra.Source = ToBitmapSource(canvas);
    }

    /// <summary>
    /// Merges the scaled and rotated emblem into the icon bitmap. Rotation can make the transformed
    /// bitmap larger than the overlay, so the code finds the centre of the scaled emblem and places
    /// the transformed bitmap so its centre lands there. Example: a 64x64 emblem at scale 1 in slot
    /// 5 (85, 90) has its centre at (117, 122). If the transformed bitmap is 90 wide, X becomes 117
    /// - 45 = 72.
    /// </summary>
    private void OnAgregarEmblema(object sender, RoutedEventArgs e)
    {
        System.Drawing.Bitmap transformado = TransformarEmblema();

        int emblemaAncho = (int)Math.Round(_emblemaActual.Width * _emblemaEscala);
        int emblemaAlto = (int)Math.Round(_emblemaActual.Height * _emblemaEscala);

        System.Drawing.Point posicion;
        // In floating mode the position comes from the overlay's canvas offset relative to the
        // icon margin. It is stored in Config, and the emblem is recorded under slot 0.
        if (IconoMuestra.EsFlotante)
        {
            double iconoLeft = imgIconoMuestra.Margin.Left;
            double iconoTop = imgIconoMuestra.Margin.Top;
            int emblemaEnIconoX = (int)(Canvas.GetLeft(borderEmblemaFlotante) - iconoLeft);
            int emblemaEnIconoY = (int)(Canvas.GetTop(borderEmblemaFlotante) - iconoTop);
            int centroX = emblemaEnIconoX + emblemaAncho / 2;
            int centroY = emblemaEnIconoY + emblemaAlto / 2;
            posicion = new System.Drawing.Point(
                centroX - transformado.Width / 2,
                centroY - transformado.Height / 2);
            Config.PosicionEmblemaFlotante = posicion;
            Config.AgregarNombresEmblemas(0);
        }
        else
        {
            // In slot mode the slot is recorded and disabled, so each slot takes one emblem until
            // ResetearPosicionesEmblema runs.
            System.Drawing.Point p = ObtenerPuntoEmblema(_posicionEmblemaActual);
            int centroX = p.X + emblemaAncho / 2;
            int centroY = p.Y + emblemaAlto / 2;
            posicion = new System.Drawing.Point(
                centroX - transformado.Width / 2,
                centroY - transformado.Height / 2);
            Config.AgregarNombresEmblemas(_posicionEmblemaActual);
            _posicionesEmblema[_posicionEmblemaActual] = false;
            ActualizarBotonera();
        }

        // The transformed bitmap is only needed for the merge. The merged bitmap becomes the new
        // icon and preview source.
        System.Drawing.Bitmap combinado = Imagenes.Combinar(IconoMuestra.ImagenIcono, transformado, posicion);
        transformado.Dispose();

        IconoMuestra.ImagenIcono = combinado;
        imgIconoMuestra.Source = ToBitmapSource(combinado);

        canvasFlotante.Visibility = Visibility.Collapsed;
        IconoMuestra.EsFlotante = false;
        btnAgregarEmblema.IsEnabled = false;

        ModoEsperaEmblema();
    }

    /// <summary>
    /// Drops the pending emblem and every emblem already added. The icon image, emblem names,
    /// preview, slot flags and mode are all reset.
    /// </summary>
    private void OnCancelarEmblema(object sender, RoutedEventArgs e)
    {
        _emblemaActual?.Dispose();
        _emblemaActual = null;

        canvasFlotante.Visibility = Visibility.Collapsed;

        Config.ResetNombresEmblemas();
        IconoMuestra.RestablecerImagen();

        RestaurarPreviewDesdeBackup();
        ResetearPosicionesEmblema();
        ModoEsperaEmblema();
    }

    /// <summary>
    /// Maps slots 1 to 9, row by row, to top-left points in icon pixels. Any other value, 9
    /// included, falls to the bottom-right point (170, 170).
    /// </summary>
    private static System.Drawing.Point ObtenerPuntoEmblema(int pos) => pos switch
    {
        1 => new System.Drawing.Point(0,   10),
        2 => new System.Drawing.Point(85,  10),
        3 => new System.Drawing.Point(170, 10),
        4 => new System.Drawing.Point(0,   90),
        5 => new System.Drawing.Point(85,  90),
        6 => new System.Drawing.Point(170, 90),
        7 => new System.Drawing.Point(0,   170),
        8 => new System.Drawing.Point(85,  170),
        _ => new System.Drawing.Point(170, 170),
    };

    /// <summary>
    /// Gives the top-left of the icon image in canvasPngFlotante coordinates. Initial placement and
    /// position calculation both use it, so they agree.
    /// </summary>
    private Point IconPosEnCanvas()
        => imgIconoMuestra.TranslatePoint(new Point(0, 0), canvasPngFlotante);

    /// <summary>
    /// Saves the four image-source settings that CancelarPngFlotante restores. It must run before
    /// those Config values are changed for a new PNG.
    /// </summary>
    private void GuardarDisenoPrevioPng()
    {
        _archivoImagenPrevPng       = Config.ArchivoImagen;
        _nombreArchivoImagenPrevPng = Config.NombreArchivoImagen;
        _iconoPersonalPrevPng       = Config.IconoPersonal;
        _nombreIconoPersonalPrevPng = Config.NombreIconoPersonal;
    }

    /// <summary>
    /// Enters PNG placement mode. From here pngBmp belongs to this code and is disposed on cancel
    /// or apply. Angle and scale start at 0 and 1.0, and the overlay starts centred on the icon.
    /// </summary>
    private void IniciarPosicionamientoPng(System.Drawing.Bitmap pngBmp)
    {
        _bmpPngFlotante = pngBmp;
        // A clone keeps the backup independent of later changes to ImagenIcono. It stays null when
        // there is no icon, and cancelling then leaves the preview as it is. A backup left by an
        // applied placement is released first.
        _iconoBackupPng?.Dispose();
        _iconoBackupPng = IconoMuestra.ImagenIcono != null
            ? (System.Drawing.Bitmap)IconoMuestra.ImagenIcono.Clone()
            : null;
        _enModoPng      = true;
        _pngAngulo      = 0;
        _pngEscala      = 1.0;

        double w = pngBmp.Width;
        double h = pngBmp.Height;
        imgPngFlotante.Source          = ToBitmapSource(pngBmp);
        imgPngFlotante.Width           = w;
        imgPngFlotante.Height          = h;
        imgPngFlotante.RenderTransform = Transform.Identity;

        txtEmblemaAngulo.Text         = "0";
        // Puts the dial needle at angle 0, which is 10 pixels to the right of the dial centre (14,
        // 14).
        lineaEmblemaAngulo.X2         = 24;
        lineaEmblemaAngulo.Y2         = 14;
        // The guard stops OnEmblemaSliderChanged from acting on this value set in code.
        _actualizandoSlider           = true;
        sliderEmblemaEscala.Value     = 100;
        _actualizandoSlider           = false;
        lblEmblemaEscala.Text         = "100%";

        Point iconPos = IconPosEnCanvas();
        // The border thickness taken off here is added back in CalcularPosBitmapTransformado. This
        // keeps the image centre, not the border corner, on the icon centre.
        Canvas.SetLeft(borderPngFlotante, iconPos.X + (PngIconScreen - w) / 2.0 - PngBorderThick);
        Canvas.SetTop (borderPngFlotante, iconPos.Y + (PngIconScreen - h) / 2.0 - PngBorderThick);

        lblEmblemaTransformTitulo.Text = Cadenas.Emblemas_Acciones;
        lblGiroEmblema.Text            = Cadenas.Emblemas_Giro;
        tbGradosEmblema.Text           = Cadenas.Angulo_Grados;
        lblZoomEmblema.Text            = Cadenas.Emblemas_Zoom;
        lblPngInstruccionTitulo.Text   = Cadenas.Imagen_Titulo;
        tbPngInstruccion.Text          = Cadenas.Imagen_Instruccion;

        canvasPngFlotante.Visibility    = Visibility.Visible;
        canvasInstruccionPng.Visibility = Visibility.Visible;
        canvasTransformPanel.Visibility = Visibility.Visible;

        // Draws the first folder preview, so the icon shows the PNG before any drag.
        PreviewPngEnPosicion();
    }

    /// <summary>
    /// A double click applies the PNG at once. A left press starts a drag and captures the mouse,
    /// so moves outside the border still arrive.
    /// </summary>
    private void OnPngFlotanteDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        if (e.ClickCount == 2)
        {
            AplicarPngFlotante();
            e.Handled = true;
            return;
        }
        if (e.LeftButton != System.Windows.Input.MouseButtonState.Pressed) return;
        _arrastrandoPng = true;
        _puntoDragPng   = e.GetPosition(canvasPngFlotante);
        borderPngFlotante.CaptureMouse();
        e.Handled = true;
    }

    /// <summary>
    /// Moves the PNG border by the pointer delta since the last event and rebuilds the preview. The
    /// clamp lets the border go left or up until only 20 pixels of canvas remain before its far
    /// edge, with 4 added to the image size. It can go right to 680 and down to 260. Example: an
    /// image 100 wide gives minX = 20 - 104 = -84.
    /// </summary>
    private void OnPngFlotanteMove(object sender, System.Windows.Input.MouseEventArgs e)
    {
        if (!_arrastrandoPng) return;
        Point current = e.GetPosition(canvasPngFlotante);
        double dx     = current.X - _puntoDragPng.X;
        double dy     = current.Y - _puntoDragPng.Y;

        double minX = 20 - (imgPngFlotante.Width  + 4);
        double maxX = 680;
        double minY = 20 - (imgPngFlotante.Height + 4);
        double maxY = 260;

        Canvas.SetLeft(borderPngFlotante, Math.Clamp(Canvas.GetLeft(borderPngFlotante) + dx, minX, maxX));
        Canvas.SetTop (borderPngFlotante, Math.Clamp(Canvas.GetTop(borderPngFlotante)  + dy, minY, maxY));
        _puntoDragPng = current;

        PreviewPngEnPosicion();
    }

    private void OnPngFlotanteUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        _arrastrandoPng = false;
        borderPngFlotante.ReleaseMouseCapture();
    }

    private void OnPngFlotanteCancelar(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        e.Handled = true;
        CancelarPngFlotante();
    }

    /// <summary>
    /// Leaves PNG mode without applying it. It does nothing when the mode is not active, so
    /// repeated calls are harmless.
    /// </summary>
    internal void CancelarPngFlotante()
    {
        if (!_enModoPng) return;
        canvasPngFlotante.Visibility    = Visibility.Collapsed;
        canvasInstruccionPng.Visibility = Visibility.Collapsed;
        canvasTransformPanel.Visibility = Visibility.Collapsed;
        _enModoPng = false;
        _bmpPngFlotante?.Dispose();
        _bmpPngFlotante = null;

        // All four settings are cleared first. Then at most one source is restored, and a saved
        // personal icon takes priority over a saved image file.
        Config.IconoPersonal                = false;
        Config.ArchivoImagen                = false;
        Config.NombreArchivoImagen          = null;
        Config.NombreIconoPersonal          = null;

        if (_iconoPersonalPrevPng)
        {
            Config.IconoPersonal       = true;
            Config.NombreIconoPersonal = _nombreIconoPersonalPrevPng;
        }
        else if (_archivoImagenPrevPng)
        {
            Config.ArchivoImagen       = true;
            Config.NombreArchivoImagen = _nombreArchivoImagenPrevPng;
        }

        // Without a backup the preview is left as it is. Otherwise it shows the backup, which is
        // then released.
        if (_iconoBackupPng is null) return;
        imgIconoMuestra.Source = ToBitmapSource(_iconoBackupPng);
        _iconoBackupPng.Dispose();
        _iconoBackupPng        = null;
    }

    /// <summary>
    /// This counter-rotates the 90, 180 and 270 modes. Every flip mode maps to no rotation.
    /// </summary>
    private System.Drawing.RotateFlipType ModoImagenActual() => _modoRotado switch
    {
        System.Drawing.RotateFlipType.Rotate90FlipNone  => System.Drawing.RotateFlipType.Rotate270FlipNone,
        System.Drawing.RotateFlipType.Rotate180FlipNone => System.Drawing.RotateFlipType.Rotate180FlipNone,
        System.Drawing.RotateFlipType.Rotate270FlipNone => System.Drawing.RotateFlipType.Rotate90FlipNone,
        _                                               => System.Drawing.RotateFlipType.RotateNoneFlipNone,
    };

    /// <summary>
    /// Builds the full folder preview for the PNG at its current position, scale and angle. The
    /// transformed PNG is drawn into a transparent 256x256 square at the offset from
    /// CalcularPosBitmapTransformado. The body is painted from the square over both colours and the
    /// flap over one colour, and ArmarCarpeta assembles the result. Every intermediate bitmap is
    /// disposed, and only the WPF source is kept.
    /// </summary>
    private void PreviewPngEnPosicion()
    {
        if (_bmpPngFlotante is null) return;

        using System.Drawing.Bitmap transformed = TransformarPng();
        var (bmpX, bmpY) = CalcularPosBitmapTransformado(transformed);

        using System.Drawing.Bitmap cuadrado = new(256, 256, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        using (var g = System.Drawing.Graphics.FromImage(cuadrado))
        {
            g.DrawImage(transformed, bmpX, bmpY, transformed.Width, transformed.Height);
        }

        // The square is turned the opposite way to the 90, 180 or 270 mode before ArmarCarpeta
        // receives _modoRotado.
        System.Drawing.RotateFlipType modo = ModoImagenActual();
        if (modo != System.Drawing.RotateFlipType.RotateNoneFlipNone)
            cuadrado.RotateFlip(modo);

        using RecursosEstilo recursos = ObtenerRecursos(IconoPredefinido.Estilo);
        // The flap colour is the secondary colour when Config.EsSolapa is set, and the main colour
        // otherwise.
        System.Drawing.Color colorSolapa = Config.EsSolapa ? _colorSecundario : _colorPrincipal;

        using System.Drawing.Bitmap sobreFondo = CompositarSobreFondo(cuadrado, _colorPrincipal, _colorSecundario);
        using System.Drawing.Bitmap sobreColor = CompositarSobreColor(cuadrado, colorSolapa);
        using System.Drawing.Bitmap interiorCuerpo = Imagenes.PintarConImagen(recursos.Mascara1, sobreFondo);
        using System.Drawing.Bitmap interiorSolapa = Imagenes.PintarConImagen(recursos.Mascara2, sobreColor);
        using System.Drawing.Bitmap preview  = Imagenes.ArmarCarpeta(interiorSolapa, interiorCuerpo, _modoRotado, recursos.Fondo1, recursos.Fondo2, recursos.Final1);

        imgIconoMuestra.Source = ToBitmapSource(preview);
    }

    /// <summary>
    /// Commits the PNG. Unlike the preview, the square is built without the counter-rotation. It is
    /// passed to CambiaImagenIcono and is not disposed here.
    /// </summary>
    private void AplicarPngFlotante()
    {
        canvasPngFlotante.Visibility    = Visibility.Collapsed;
        canvasInstruccionPng.Visibility = Visibility.Collapsed;
        canvasTransformPanel.Visibility = Visibility.Collapsed;
        _enModoPng = false;

        System.Drawing.Bitmap transformed = TransformarPng();
        var (bmpX, bmpY) = CalcularPosBitmapTransformado(transformed);

        var cuadrado = new System.Drawing.Bitmap(256, 256, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        using (var g = System.Drawing.Graphics.FromImage(cuadrado))
            g.DrawImage(transformed, bmpX, bmpY, transformed.Width, transformed.Height);
        transformed.Dispose();

        _bmpPngFlotante?.Dispose();
        _bmpPngFlotante = null;

        CambiaImagenIcono(cuadrado, true);
    }

    /// <summary>
    /// A press on an emblem placed in a slot switches it back to floating mode and restores the
    /// preview from the stored icon. The drag then starts with the mouse captured.
    /// </summary>
    private void OnEmblemaFlotanteDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        if (e.LeftButton != System.Windows.Input.MouseButtonState.Pressed) return;
        if (!IconoMuestra.EsFlotante)
        {
            IconoMuestra.EsFlotante      = true;
            borderEmblemaFlotante.Opacity = 1.0;
            if (IconoMuestra.ImagenIcono is System.Drawing.Bitmap fondo)
                imgIconoMuestra.Source = ToBitmapSource(fondo);
        }
        btnAgregarEmblema.IsEnabled = true;
        _arrastrandoEmblema = true;
        _puntoArrastrarEmblema = e.GetPosition(canvasFlotante);
        borderEmblemaFlotante.CaptureMouse();
        e.Handled = true;
    }

    private void OnEmblemaFlotanteMove(object sender, System.Windows.Input.MouseEventArgs e)
    {
        // While a scale drag is active, moving up enlarges the emblem by 0.01 per pixel from the
        // scale at the press, within 0.3 to 1.1. Example: starting at 1.0, moving up 20 pixels
        // gives 1.2, which is clamped to 1.1.
        if (_arrastrandoEscala)
        {
            Point posEscala = e.GetPosition(canvasFlotante);
            double deltaEscala = _puntoEscalaInicio.Y - posEscala.Y;
            _emblemaEscala = Math.Clamp(_escalaInicio + deltaEscala / 100.0, 0.3, 1.1);
            ActualizarEmblemaOverlay();
            return;
        }

        if (!_arrastrandoEmblema) return;
        Point current = e.GetPosition(canvasFlotante);
        double dx = current.X - _puntoArrastrarEmblema.X;
        double dy = current.Y - _puntoArrastrarEmblema.Y;

        // Keeps the whole emblem inside the 256-pixel icon area. It uses the displayed size, which
        // already includes the scale.
        double minX = imgIconoMuestra.Margin.Left;
        double maxX = imgIconoMuestra.Margin.Left + 256 - imgEmblemaFlotante.Width;
        double minY = imgIconoMuestra.Margin.Top;
        double maxY = imgIconoMuestra.Margin.Top + 256 - imgEmblemaFlotante.Height;

        Canvas.SetLeft(borderEmblemaFlotante, Math.Clamp(Canvas.GetLeft(borderEmblemaFlotante) + dx, minX, maxX));
        Canvas.SetTop(borderEmblemaFlotante, Math.Clamp(Canvas.GetTop(borderEmblemaFlotante) + dy, minY, maxY));
        _puntoArrastrarEmblema = current;
    }

    private void OnEmblemaFlotanteUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        _arrastrandoEmblema = false;
        borderEmblemaFlotante.ReleaseMouseCapture();
    }

    /// <summary>
    /// Slider values are percentages. Changes made in code are skipped through _actualizandoSlider,
    /// which keeps the overlay updates from calling back into this handler.
    /// </summary>
    private void OnEmblemaSliderChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (_actualizandoSlider) return;
        if (_enModoPng)
        {
            _pngEscala = e.NewValue / 100.0;
            ActualizarPngOverlay();
        }
        else
        {
            _emblemaEscala = e.NewValue / 100.0;
            ActualizarEmblemaOverlay();
        }
    }

    private void OnEmblemaWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
    {
        // Each wheel event changes the scale by 0.05, whatever the size of the delta. The clamp
        // keeps it between 0.3 and 1.1.
        double delta = e.Delta > 0 ? 0.05 : -0.05;

        // PNG mode takes the wheel first. The emblem is only scaled while its floating canvas is
        // visible.
        if (_enModoPng && canvasPngFlotante.Visibility == Visibility.Visible)
        {
            _pngEscala = Math.Clamp(_pngEscala + delta, 0.3, 1.1);
            ActualizarPngOverlay();
            e.Handled = true;
            return;
        }

        if (canvasFlotante.Visibility != Visibility.Visible) return;
        _emblemaEscala = Math.Clamp(_emblemaEscala + delta, 0.3, 1.1);
        ActualizarEmblemaOverlay();
        e.Handled = true;
    }

    /// <summary>
    /// A scale press is ignored while the emblem is being moved. The mouse is captured on the
    /// emblem border, and the scale branch of OnEmblemaFlotanteMove then reads _puntoEscalaInicio
    /// and _escalaInicio.
    /// </summary>
    private void OnEmblemaEscalaDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        if (_arrastrandoEmblema) return;
        _arrastrandoEscala   = true;
        _puntoEscalaInicio   = e.GetPosition(canvasFlotante);
        _escalaInicio        = _emblemaEscala;
        borderEmblemaFlotante.CaptureMouse();
        e.Handled = true;
    }

    /// <summary>
    /// Only ends a scale drag that is active, so ordinary releases still reach other handlers.
    /// </summary>
    private void OnEmblemaEscalaUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        if (!_arrastrandoEscala) return;
        _arrastrandoEscala = false;
        borderEmblemaFlotante.ReleaseMouseCapture();
        e.Handled = true;
    }

    /// <summary>
    /// The angle follows the pointer from the press onwards. The dial is captured so the drag
    /// continues outside it.
    /// </summary>
    private void OnEmblemaAnguloDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        _arrastrandoAnguloEmblema = true;
        canvasEmblemaAngulo.CaptureMouse();
        ActualizarAnguloEmblemaDesde(e.GetPosition(canvasEmblemaAngulo));
        e.Handled = true;
    }

    private void OnEmblemaAnguloMove(object sender, System.Windows.Input.MouseEventArgs e)
    {
        if (!_arrastrandoAnguloEmblema || e.LeftButton != MouseButtonState.Pressed) return;
        ActualizarAnguloEmblemaDesde(e.GetPosition(canvasEmblemaAngulo));
    }

    private void OnEmblemaAnguloUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        _arrastrandoAnguloEmblema = false;
        canvasEmblemaAngulo.ReleaseMouseCapture();
    }

    private void OnEmblemaAnguloWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
    {
        int step = e.Delta > 0 ? 1 : -1;
        int current = _enModoPng ? (int)_pngAngulo : (int)_emblemaAngulo;
        // Steps one degree and wraps around. Adding 360 keeps the result positive: 0 - 1 + 360
        // gives 359, and 359 + 1 + 360 gives 720 % 360 = 0.
        AplicarAnguloEmblema((current + step + 360) % 360);
        e.Handled = true;
    }

    /// <summary>
    /// Reads the angle of the pointer around the dial centre (14, 14).
    /// </summary>
    private void ActualizarAnguloEmblemaDesde(Point pos)
        => AplicarAnguloEmblema(CalcularAngulo(new Point(14, 14), pos));

    /// <summary>
    /// Stores the angle for whichever mode is active, shows it in the box, and moves the needle 10
    /// pixels from the dial centre. Screen Y grows downwards, so 90 degrees puts the needle end at
    /// (14, 24).
    /// </summary>
    private void AplicarAnguloEmblema(int angulo)
    {
        int a = angulo % 360;
        if (_enModoPng) _pngAngulo = a; else _emblemaAngulo = a;
        txtEmblemaAngulo.Text = a.ToString();
        double rad = a * Math.PI / 180.0;
        lineaEmblemaAngulo.X2 = 14 + 10 * Math.Cos(rad);
        lineaEmblemaAngulo.Y2 = 14 + 10 * Math.Sin(rad);
        if (_enModoPng) ActualizarPngOverlay();
        else            ActualizarEmblemaOverlay();
    }

    private void OnEmblemaAnguloLostFocus(object sender, RoutedEventArgs e) => AplicarAnguloEmblemaDesdeTextBox();

    /// <summary>
    /// Blocks typed input that NoEsDigito rejects.
    /// </summary>
    private void OnEmblemaAnguloPreviewInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
        => e.Handled = NoEsDigito(e);

    private void OnEmblemaAnguloKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key != Key.Enter) return;
        AplicarAnguloEmblemaDesdeTextBox();
        e.Handled = true;
    }

    /// <summary>
    /// Text that is empty or not a number becomes 0. Out-of-range values are clamped, so 400
    /// becomes 359.
    /// </summary>
    private void AplicarAnguloEmblemaDesdeTextBox()
    {
        if (!int.TryParse(txtEmblemaAngulo.Text, out int angulo)) angulo = 0;
        AplicarAnguloEmblema(Math.Clamp(angulo, 0, 359));
    }

    /// <summary>
    /// Resizes and rotates the emblem overlay about its centre and keeps the scale label and slider
    /// in step.
    /// </summary>
    private void ActualizarEmblemaOverlay()
    {
        if (_emblemaActual is null) return;
        double w = _emblemaActual.Width  * _emblemaEscala;
        double h = _emblemaActual.Height * _emblemaEscala;
        imgEmblemaFlotante.Width  = w;
        imgEmblemaFlotante.Height = h;
        imgEmblemaFlotante.RenderTransformOrigin = new Point(0.5, 0.5);
        imgEmblemaFlotante.RenderTransform       = new System.Windows.Media.RotateTransform(_emblemaAngulo);
        int pct = (int)Math.Round(_emblemaEscala * 100);
        lblEmblemaEscala.Text     = $"{pct}%";
        _actualizandoSlider       = true;
        sliderEmblemaEscala.Value = pct;
        _actualizandoSlider       = false;
    }

    /// <summary>
    /// Does the same for the PNG overlay, and also rebuilds the folder preview.
    /// </summary>
    private void ActualizarPngOverlay()
    {
        if (_bmpPngFlotante is null) return;
        double w = _bmpPngFlotante.Width  * _pngEscala;
        double h = _bmpPngFlotante.Height * _pngEscala;
        imgPngFlotante.Width  = w;
        imgPngFlotante.Height = h;
        imgPngFlotante.RenderTransformOrigin = new Point(0.5, 0.5);
        imgPngFlotante.RenderTransform       = new System.Windows.Media.RotateTransform(_pngAngulo);
        int pct = (int)Math.Round(_pngEscala * 100);
        lblEmblemaEscala.Text     = $"{pct}%";
        _actualizandoSlider       = true;
        sliderEmblemaEscala.Value = pct;
        _actualizandoSlider       = false;
        PreviewPngEnPosicion();
    }

    private System.Drawing.Bitmap TransformarPng()
        => TransformarBitmap(_bmpPngFlotante!, _pngEscala, _pngAngulo);

    /// <summary>
    /// Finds where the transformed PNG should be drawn in the 256-pixel square. The centre of the
    /// displayed image, relative to the icon, is found first, and half of the transformed size is
    /// then taken off. Example: with a centre at X 128 and a transformed width of 142, bmpX = 128 -
    /// 71 = 57. Casting to int truncates towards zero.
    /// </summary>
    private (int, int) CalcularPosBitmapTransformado(System.Drawing.Bitmap transformed)
    {
        Point iconPos = IconPosEnCanvas();
        double dispW = imgPngFlotante.Width;
        double dispH = imgPngFlotante.Height;
        double normCenterX = Canvas.GetLeft(borderPngFlotante) + PngBorderThick + dispW / 2.0 - iconPos.X;
        double normCenterY = Canvas.GetTop(borderPngFlotante)  + PngBorderThick + dispH / 2.0 - iconPos.Y;
        int bmpX = (int)(normCenterX - transformed.Width  / 2.0);
        int bmpY = (int)(normCenterY - transformed.Height / 2.0);
        return (bmpX, bmpY);
    }

    private System.Drawing.Bitmap TransformarEmblema()
        => TransformarBitmap(_emblemaActual!, _emblemaEscala, _emblemaAngulo);
}
