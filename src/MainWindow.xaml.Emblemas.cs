/*
 * Fills the emblem panel from the installation Emblems folder and its user subfolder, counting
 * each added emblem in Config.CantidadEmblemas. Built-in emblems are sorted into groups by file
 * name; user emblems all go to one group. Each emblem is a Border tagged with its file path,
 * holding the image at native size and a delete button that appears on hover. Left click loads the
 * emblem and shows the combined preview, right click or the delete button deletes the file after
 * confirmation, and middle click opens the emblem folder. The panel starts in waiting mode and
 * switches to selection mode to show the position grid.
 */
using System.Drawing;
using System.IO;
using System.Media;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Color = System.Drawing.Color;

namespace CustomFolder4
{
    public partial class MainWindow
    {
        #region Emblemas popup
        private void OnAbrirEmblemas(object sender, MouseButtonEventArgs e) =>
            AbrirPanel(Config.EnumPaneles.Emblemas);

        private void CargarEmblemasPanel()
        {
            // UI
            _panelEmblemas.ActualizarTextos();
            tbEmblemaInstruccionPos.Text = Cadenas.Emblemas_Instruccion;
            lblEmblemaGroupTitulo.Text = Cadenas.Emblemas_Titulo;
            lblEmblemaTransformTitulo.Text = Cadenas.Emblemas_Acciones;
            lblGiroEmblema.Text = Cadenas.Emblemas_Giro;
            tbGradosEmblema.Text = Cadenas.Angulo_Grados;
            lblZoomEmblema.Text = Cadenas.Emblemas_Zoom;
            sliderEmblemaEscala.ToolTip = Cadenas.Emblemas_ZoomTooltip;
            canvasEmblemaAngulo.ToolTip = Cadenas.Angulo_CirculoTooltip;

            // LIMPIEZA

            _panelEmblemas.wrapEstados.Children.Clear();
            _panelEmblemas.wrapColores.Children.Clear();
            _panelEmblemas.wrapDirecciones.Children.Clear();
            _panelEmblemas.wrapVarios.Children.Clear();
            _panelEmblemas.wrapNumeros.Children.Clear();
            _panelEmblemas.wrapUsuario.Children.Clear();
            // The count is reset before refilling because AgregarEmblemaItem increments it for
            // every emblem added.
            Config.CantidadEmblemas = 0;

            var files = Archivos.CargarArchivosCarpeta(Config.CarpetaInstalacion + Config.CarpetaEmblems, Archivos.PatronPng);

            foreach (var archivo in files)
            {
                var nombre = Path.GetFileNameWithoutExtension(archivo);
                // Checks run in order, so a name found in several sets goes to the first matching
                // group; unmatched names fall into wrapVarios.
                var target = _nombresEstados.Contains(nombre)
                    ? _panelEmblemas.wrapEstados
                    : _nombresColores.Contains(nombre)
                        ? _panelEmblemas.wrapColores
                        : _nombresDirecciones.Contains(nombre)
                            ? _panelEmblemas.wrapDirecciones
                            : _nombresNumericos.Contains(nombre)
                                ? _panelEmblemas.wrapNumeros
                                : _panelEmblemas.wrapVarios;

                AgregarEmblemaItem(archivo, target);
            }

            // Emblemas propios del usuario (Emblems/User/)
            var filesUser = Archivos.CargarArchivosCarpeta(
                Path.Combine(Config.CarpetaInstalacion, Config.CarpetaEmblems, Config.CarpetaEmblemsUsuario), Archivos.PatronPng);
            // User emblems are not grouped by name.
            foreach (var archivo in filesUser)
                AgregarEmblemaItem(archivo, _panelEmblemas.wrapUsuario);

            _panelEmblemas.ActualizarVacio();
            // Every refill returns the panel to waiting mode with the instructions shown.
            ModoEsperaEmblema();
        }

        private void ModoEsperaEmblema()
        {
            // Mostrar canvas de instrucción y ocultar controles de grilla/acciones
            canvasPosicionEmblema.Visibility = Visibility.Visible;
            tbEmblemaInstruccionPos.Visibility = Visibility.Visible;
            gridPosicion.Visibility = Visibility.Collapsed;
            btnAgregarEmblema.Visibility = Visibility.Hidden;
            canvasTransformPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Unlike waiting mode, this leaves canvasPosicionEmblema untouched.
        /// </summary>
        private void ModoSeleccionEmblema()
        {
            // Ocultar instrucción y mostrar grilla/acciones
            tbEmblemaInstruccionPos.Visibility = Visibility.Collapsed;
            gridPosicion.Visibility = Visibility.Visible;
            btnAgregarEmblema.Visibility = Visibility.Visible;
            canvasTransformPanel.Visibility = Visibility.Visible;
        }

        private void AgregarEmblemaItem(string archivo, WrapPanel target)
        {
            try
            {
                // Leer dimensiones con using separado para soltar el bitmap despues del Freeze
                BitmapSource baseFrozen;
                int w, h;
                {
                    // The block scope disposes the bitmap at its closing brace, so size is read
                    // and the BitmapSource created before that.
                    using var bmp = CargarBitmapDesdeArchivo(archivo);
                    baseFrozen = ToBitmapSource(bmp);
                    w = bmp.Width;
                    h = bmp.Height;
                }

                // Grid contenedor: ancho/alto exactos de la imagen para que
                // el ancho nativo del WrapPanel sea exactamente w×h.
                var container = new Grid { Width = w, Height = h };

                // Imagen a tamaño original
                var img = new System.Windows.Controls.Image
                {
                    Source = baseFrozen,
                    Width = w,
                    Height = h,
                    Stretch = System.Windows.Media.Stretch.None,
                };
                container.Children.Add(img);

                // Botón eliminar
                var btnElim = new System.Windows.Controls.Image
                {
                    Source = new BitmapImage(
                        new Uri("pack://application:,,,/Resources/btnEliminar.png")),
                    Width = 18, Height = 18,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    VerticalAlignment = VerticalAlignment.Top,
                    Margin = new Thickness(0),
                    Cursor = Cursors.Hand,
                    Opacity = 0,
                    ToolTip = Cadenas.Emblemas_Eliminar,
                };
                container.Children.Add(btnElim);

                var border = new Border
                {
                    Margin = new Thickness(6),
                    Cursor = Cursors.Hand,
                    Tag = archivo,
                    Child = container,
                    ToolTip = $"{w} × {h} px",
                };

                // The delete button exists on every item but only becomes visible while the
                // pointer is over it.
                border.MouseEnter += (_, _) => btnElim.Opacity = 1;
                border.MouseLeave += (_, _) => btnElim.Opacity = 0;
                btnElim.MouseLeftButtonDown += (_, ev) =>
                {
                    // Marking the event handled stops it bubbling to the Border, so deleting does
                    // not also select the emblem.
                    ev.Handled = true;
                    var confirma = new Mensaje(Cadenas.Emblemas_EliminarEmblema, Config.ColorTitulo, MessageBoxButton.YesNo);
                    if (confirma.ShowDialog() == true)
                        EliminarEmblema(border, archivo);
                };

                border.MouseLeftButtonDown += OnEmblemaClick;
                border.MouseRightButtonDown += OnEmblemaRightClick;
                // MouseDown fires for every button; OnEmblemaMiddleClick filters for the middle
                // one.
                border.MouseDown += OnEmblemaMiddleClick;
                target.Children.Add(border);
                // Incremented only after the item is added, so files that fail to load are not
                // counted.
                Config.CantidadEmblemas++;
            }
            catch (Exception ex)
            {
                Log.EscribirError(MethodBase.GetCurrentMethod()?.Name, ex.ToString());
            }
        }
        private void ActualizarVacioEmblemas()
        {
            _panelEmblemas.ActualizarVacio();
        }

        private void OnEmblemaClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is not Border { Tag: string archivo }) return;
            if (!Archivos.ExisteArchivo(archivo))
            {
                new Mensaje(Cadenas.Programa_ErrorArchivoImagen, Config.ColorTitulo).ShowDialog();
                return;
            }

            // The previous emblem bitmap is released before being replaced.
            _emblemaActual?.Dispose();
            _emblemaActual = CargarBitmapDesdeArchivo(archivo);
            // Only the file name is stored, not the full path.
            Config.NombreEmblemaActual = Path.GetFileName(archivo);
            Config.UsoEmblemas = true;
            PresentarEmblemaCombinado();

            MostrarAvisoPosicionEmblemaSiCorresponde();
        }

        private static void MostrarAvisoPosicionEmblemaSiCorresponde()
        {
            if (!Config.MostrarAvisoPosicionEmblema) return;
            var dlg = new Mensaje(Cadenas.Emblemas_AvisoPosicion, Config.ColorTitulo, callback: true);
            dlg.ShowDialog();
            // The warning is turned off and saved only if the user ticked the option in the
            // dialog.
            if (!dlg.NoVolverAMostrar) return;
            Config.MostrarAvisoPosicionEmblema = false;
            Config.GuardarConfiguracion();
        }

        private void OnEmblemaRightClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is not Border { Tag: string archivo }) return;
            if (!Archivos.ExisteArchivo(archivo))
            {
                new Mensaje(Cadenas.Programa_ErrorArchivoImagen, Config.ColorTitulo).ShowDialog();
                return;
            }
            var confirma = new Mensaje(Cadenas.Emblemas_EliminarEmblema, Config.ColorTitulo, MessageBoxButton.YesNo);
            if (confirma.ShowDialog() == true)
                EliminarEmblema((Border)sender, archivo);
        }

        private void EliminarEmblema(Border border, string archivo)
        {
            // Removes the item from whichever group panel holds it, then deletes the file and
            // updates the count and empty state.
            if (border.Parent is WrapPanel panel) panel.Children.Remove(border);
            Archivos.EliminarArchivo(archivo);
            Config.CantidadEmblemas--;
            ActualizarVacioEmblemas();
        }

        private static void OnEmblemaMiddleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Middle) return;
            // Opens the built-in emblem folder, whichever group was clicked.
            Archivos.AbrirCarpeta(Config.CarpetaInstalacion + Config.CarpetaEmblems);
            e.Handled = true;
        } 
        #endregion
    }
}
