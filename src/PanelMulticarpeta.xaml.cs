/*
 * Keeps a list of folders in Config.ListaCarpetas and mirrors it as one Border per folder in
 * stackCarpetas, so the current icon design can be applied to all of them at once. Folders arrive
 * by drag and drop, by the folder picker, or through Cargar and AbrirYReemplazar. Every add,
 * remove or clear refreshes the count label and button state and calls
 * Config.PersistirCarpetaMulti. Applying points Config.CarpetaDestino at each folder in turn while
 * Config.AplicarMulti is set, then restores both. Config's skin and border events restyle the
 * window while it is open.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using System.Windows.Media.Imaging;

namespace CustomFolder4
{
    public partial class PanelMulticarpeta : VentanaBase
    {
        public PanelMulticarpeta()
        {
            InitializeComponent();

            Config.OnCambiarSkin += (_, _) => ActualizarSkin();
            Config.OnCambiarBordes += OnCambiarBordes;
            // Runs the handler once by hand so the corners already match the current setting
            // before any change event fires.
            OnCambiarBordes(null, EventArgs.Empty);

            lblTitulo.Text = Cadenas.MultiCarpeta_CarpetasDiseño;
            lblMensaje.Text = Cadenas.MultiCarpeta_MensajeArrastrar;
            btnLimpiar.ToolTip = Cadenas.ToolTip_Limpiar;

            ActualizarSkin();
            ActualizarConteo();
            ActualizarEstado();
        }

        private void OnCambiarBordes(object sender, EventArgs e)
        {
            double r = Config.BordesRedondeados ? 6 : 0;
            RootBorder.CornerRadius = new CornerRadius(r);
            // The clip uses the window's Width and Height at the moment the event fires, with the
            // same radius as the border, so content cannot paint past the rounded corners.
            RootBorder.Clip = new RectangleGeometry(new Rect(0, 0, Width, Height), r, r);
        }

        /// <summary>
        /// Showing rebuilds the items from Config.ListaCarpetas, so the panel also shows folders
        /// added or removed while it was hidden. Owner is set only the first time.
        /// </summary>
        public void Toggle(Window mainWindow)
        {
            if (Visibility == Visibility.Visible) Visibility = Visibility.Hidden;
            else
            {
                if (Owner == null) Owner = mainWindow;
                PositionNextTo(mainWindow);
                ActualizarSkin();
                CargarDesdeConfig();
                Visibility = Visibility.Visible;
                Activate();
            }
        }

        private void CargarDesdeConfig()
        {
            stackCarpetas.Children.Clear();
            foreach (string ruta in Config.ListaCarpetas)
            {
                // Appending a backslash makes GetDirectoryName return the full folder path, so
                // GetFileName yields its last segment. For example, "C:\Fotos\Viaje" becomes
                // "C:\Fotos\Viaje\", which gives "C:\Fotos\Viaje" and then "Viaje".
                string nombre = Path.GetFileName(Path.GetDirectoryName(ruta + "\\"));
                stackCarpetas.Children.Add(CrearItemCarpeta(nombre, ruta));
            }
            ActualizarConteo();
            ActualizarEstado();
        }

        private void PositionNextTo(Window mainWindow)
        {
            // Prefers the right side with a 9 px gap. For example, with Left 100 and Width 800 the
            // panel goes at 909; if 909 + 260 + 9 passes the screen's working area, it moves to
            // 100 - 260 - 9 = -169, which is held at the working area's left edge.
            double derecha = mainWindow.Left + mainWindow.Width + 9;
            Rect area = AreaTrabajo(mainWindow);
            // The extra 9 keeps a gap on the far side as well, so the right-side spot is used only
            // if the panel plus both gaps fit.
            if (derecha + Width + 9 > area.Right)
                derecha = mainWindow.Left - Width - 9;
            Left = Math.Max(derecha, area.Left);
            Top = mainWindow.Top;
        }

        public void ActualizarSkin()
        {
            RootBorder.Background = ColorToBrush(Config.ColorFondo);

            // Themed skins (IdTema above 0) use the title colour for text. Otherwise the text
            // colour is a contrast computed from the background colour.
            var fg = Config.IdTema > 0
                ? ColorToBrush(Config.ColorTitulo)
                : ColorContraste(Config.ColorFondo);
            lblTitulo.Foreground = fg;
            lblConteo.Foreground = fg;
            lblMensaje.Foreground = fg;

            AplicarTemaFondo(imgFondo);

            // Solo actualizar items (fondo + textos), sin recrear — para cambios de skin
            foreach (var child in stackCarpetas.Children)
                if (child is Border b) ColorearItemCarpeta(b);
        }

        public void AbrirYReemplazar(string nombre, string destino, Window mainWindow)
        {
            // The list and the items are cleared before Cargar, which then adds the single folder
            // and persists it. The skin is refreshed here only when the panel is visible, because
            // Toggle refreshes it on show.
            stackCarpetas.Children.Clear();
            Config.ListaCarpetas.Clear();
            Cargar(nombre, destino);
            if (Visibility == Visibility.Visible)
                ActualizarSkin();
        }

        // --- Drag & Drop ---

        private void OnDragEnter(object sender, DragEventArgs e)
        {
            // Only file-system drops are accepted, as copies. Anything else shows the no-drop
            // cursor.
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop)
                ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop)) return;
            if (e.Data.GetData(DataFormats.FileDrop) is not string[] paths) return;

            foreach (string ruta in paths)
            {
                // Plain files are skipped silently. A folder that fails the permission check shows
                // a modal message, and the remaining paths are still processed.
                if (!Archivos.EsCarpeta(ruta)) continue; // ignorar archivos
                if (!Archivos.PermisosCarpeta(ruta))
                { new Mensaje(Config.MensajeCarpetaInvalida(ruta), Config.ColorTitulo, MessageBoxButton.OK, 0, false).ShowDialog(); continue; }

                string nombre = Path.GetFileName(Path.GetDirectoryName(ruta + "\\"));
                Cargar(nombre, ruta);
            }
        }

        public void Cargar(string nombre, string destino)
        {
            // Duplicates are caught case-insensitively, so "C:\A" and "c:\a" count as one folder.
            // A repeat does nothing, not even a persist.
            if (Config.ListaCarpetas.Contains(destino, StringComparer.OrdinalIgnoreCase)) return;
            Config.ListaCarpetas.Add(destino);
            // The list entry and the visual item are added together so both stay the same length
            // and in the same order.
            stackCarpetas.Children.Add(CrearItemCarpeta(nombre, destino));
            ActualizarConteo();
            ActualizarEstado();
            Config.PersistirCarpetaMulti();
        }

        private Border CrearItemCarpeta(string nombre, string destino)
        {
            // Tag and ToolTip carry the full path, while the visible text shows only the folder
            // name.
            var item = new Border
            {
                Height = 38,
                Margin = new Thickness(2, 2, 2, 2),
                CornerRadius = new CornerRadius(3),
                ToolTip = destino,
                Tag = destino
            };

            var grid = new Grid();
            // The three columns are 40 px for the icon, the rest for the name, and 26 px for the
            // delete button.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(26) });

            var icono = new Image
            {
                Source = new BitmapImage(new Uri("pack://application:,,,/Resources/pngCarpetas.png")),
                Width = 28, Height = 28, Stretch = Stretch.Uniform,
                Margin = new Thickness(4, 5, 4, 5)
            };
            Grid.SetColumn(icono, 0);

            // Names are cut to 22 characters before display. A 30-character name shows its first
            // 22, and the ellipsis still trims it if the column is narrower.
            string nombreCorto = nombre.Length > 22 ? nombre[..22] : nombre;
            var txt = new TextBlock
            {
                Text = nombreCorto,
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 11,
                TextTrimming = TextTrimming.CharacterEllipsis,
                Margin = new Thickness(0, 0, 4, 0),
                ToolTip = destino
            };
            Grid.SetColumn(txt, 1);

            var btnX = new Image
            {
                Source = new BitmapImage(new Uri("pack://application:,,,/Resources/btnEliminar.png")),
                Width = 18, Height = 18, Stretch = Stretch.Uniform,
                Cursor = Cursors.Hand,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, 4, 4, 0)
            };
            Grid.SetColumn(btnX, 2);
            // The handler captures this exact Border and path, so deleting removes the right item
            // even after others were removed.
            btnX.MouseLeftButtonDown += (_, _) => EliminarCarpeta(item, destino);

            // Abrir en Explorador con click central en cualquier parte del item
            item.MouseDown += (_, e) => { if (e.ChangedButton == MouseButton.Middle) Archivos.AbrirCarpeta(destino); };

            grid.Children.Add(icono);
            grid.Children.Add(txt);
            grid.Children.Add(btnX);
            item.Child = grid;

            ColorearItemCarpeta(item);
            return item;
        }

        private void EliminarCarpeta(Border item, string destino)
        {
            stackCarpetas.Children.Remove(item);
            // List.Remove takes the first ordinal match. The path here is the same string Cargar
            // stored, so it finds the entry.
            Config.ListaCarpetas.Remove(destino);
            ActualizarConteo();
            ActualizarEstado();
            Config.PersistirCarpetaMulti();
        }

        private void ActualizarConteo()
        {
            // The count is appended after a space, for example the label text followed by " 3" for
            // three folders.
            lblConteo.Text = Cadenas.MultiCarpeta_Carpetas + " " + Config.ListaCarpetas.Count;
        }

        private void ActualizarEstado()
        {
            // With an empty list, Apply, Reset and Clear are disabled and dimmed to 0.4 opacity,
            // and the drag hint is shown. The main window is told so it can recompute its own
            // apply state.
            bool tiene = Config.ListaCarpetas.Count > 0;
            btnAplicar.IsEnabled = tiene;
            btnReset.IsEnabled   = tiene;
            btnLimpiar.IsEnabled = tiene;
            btnAplicar.Opacity   = tiene ? 1.0 : 0.4;
            btnReset.Opacity     = tiene ? 1.0 : 0.4;
            btnLimpiar.Opacity   = tiene ? 1.0 : 0.4;
            lblMensaje.Visibility = tiene ? Visibility.Collapsed : Visibility.Visible;
            MainWindow.Instance?.ActualizarEstadoAplicar();
        }

        // --- Botones inferiores ---

        private void OnAgregarCarpeta(object sender, MouseButtonEventArgs e)
        {
            var dlg = new OpenFolderDialog { Multiselect = true };
            // Anything but an explicit OK, including closing the dialog, adds nothing.
            if (dlg.ShowDialog() != true) return;
            foreach (string ruta in dlg.FolderNames)
            {
                if (!Archivos.PermisosCarpeta(ruta))
                { new Mensaje(Config.MensajeCarpetaInvalida(ruta), Config.ColorTitulo, MessageBoxButton.OK, 0, false).ShowDialog(); continue; }
                string nombre = Path.GetFileName(Path.GetDirectoryName(ruta + "\\"));
                Cargar(nombre, ruta);
            }
        }

        private void OnLimpiar(object sender, MouseButtonEventArgs e)
        {
            stackCarpetas.Children.Clear();
            Config.ListaCarpetas.Clear();
            ActualizarConteo();
            ActualizarEstado();
            Config.PersistirCarpetaMulti(); // limpia multi + restaura default
        }

        private async void OnAplicar(object sender, MouseButtonEventArgs e)
        {
            if (!btnAplicar.IsEnabled || Config.ListaCarpetas.Count == 0) return;

            // Folders that no longer exist are skipped. If none are left, an error is shown and no
            // state is changed.
            var validas = Config.ListaCarpetas.Where(Archivos.ExisteCarpeta).ToList();
            if (validas.Count == 0)
            { new Mensaje(Cadenas.Programa_ErrorCarpetaDestino, Config.ColorTitulo, MessageBoxButton.OK, 0,false).ShowDialog(); return; }

            Mouse.OverrideCursor = Cursors.Wait;
            Config.AplicarMulti = true;

            // Config.CarpetaDestino is overwritten for each folder, so the original is kept. The
            // finally block restores it, clears AplicarMulti and resets the cursor even if a step
            // throws.
            string original = Config.CarpetaDestino;
            try
            {
                foreach (string dest in validas)
                {
                    // Each folder has its own try block, so a failure is logged and the loop
                    // continues with the next one.
                    try { Config.CarpetaDestino = dest; await Archivos.AplicaIcono(); }
                    catch (Exception ex) { Log.EscribirError(System.Reflection.MethodBase.GetCurrentMethod()?.Name, ex.ToString()); }
                }
                // ActualizarMulti runs once after the loop, not once per folder.
                await Archivos.ActualizarMulti();
                new Mensaje(Cadenas.CustomFolder_Aplicado, Config.ColorTitulo, MessageBoxButton.OK, 3,false).ShowDialog();
                MainWindow.Instance?.LimpiarEstadoPostAplicar();
            }
            catch (Exception ex) { Log.EscribirError(System.Reflection.MethodBase.GetCurrentMethod()?.Name, ex.ToString()); }
            finally { Config.CarpetaDestino = original; Config.AplicarMulti = false; Mouse.OverrideCursor = null; }
        }

        private async void OnReset(object sender, MouseButtonEventArgs e)
        {
            // The list is only checked here. The reset itself is done by the main window.
            if (!btnReset.IsEnabled || Config.ListaCarpetas.Count == 0) return;
            if (MainWindow.Instance != null)
                await MainWindow.Instance.ResetearCarpetas();
        }

        // --- Cerrar ---

        private void OnCerrar(object sender, MouseButtonEventArgs e)
        {
            Visibility = Visibility.Hidden;
            MainWindow.Instance?.OnPanelCarpetasCerrado();
        }

        // --- T / Shift+T: delegados a la ventana principal ---

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.T) return;
            // The check is for Shift alone, so T with Shift goes back a theme, while T with any
            // other modifier set goes forward.
            if (Keyboard.Modifiers == ModifierKeys.Shift) MainWindow.Instance?.TemaAnterior();
            else MainWindow.Instance?.TemaSiguiente();
        }

        // --- PNGs estáticos ---

        internal void AplicarModoMenu(bool oscuro)
        {
            // Dark mode picks the resource name with the "_d" suffix for each image.
            BitmapImage Img(string n) => PngRecurso(n);
            panelBotonesGrande.Source = Img(oscuro ? "pngPanelGrande_d" : "pngPanelGrande");
            btnAplicar.Source  = Img(oscuro ? "pngAplicar_d"  : "pngAplicar");
            btnReset.Source    = Img(oscuro ? "pngReset_d"    : "pngReset");
            btnAgregar.Source  = Img(oscuro ? "btnAgregar_d"  : "btnAgregar");
            btnLimpiar.Source  = Img(oscuro ? "pngLimpiar_d"  : "pngLimpiar");
        }

    }
}
