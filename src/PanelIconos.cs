using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CustomFolder4
{
    /// <summary>
    /// Panel flotante con los iconos predefinidos disponibles.
    /// </summary>
    public partial class PanelIconos : VentanaBase
    {
        /// <summary>
        /// Constructor del panel.
        /// </summary>
        public PanelIconos()
        {
            InitializeComponent();

            Config.OnCambiarBordes += OnCambiarBordes;
            Config.OnCambiarSkin += (_, _) => ActualizarSkin();

            // The current border setting is applied once because OnCambiarBordes only fires on
            // later changes.
            OnCambiarBordes(null, EventArgs.Empty);
        }

        /// <summary>
        /// Aplica el redondeo de esquinas configurado a la ventana.
        /// </summary>
        /// <param name="sender">Objeto que envía el evento.</param>
        /// <param name="e">Argumentos del evento.</param>
        private void OnCambiarBordes(object sender, EventArgs e)
        {
            double r = Config.BordesRedondeados ? 6 : 0;
            RootBorder.CornerRadius = new CornerRadius(r);
            // The clip is sized from the current Width/Height (360×480) with radius 6 or 0, and is
            // rebuilt only when the border setting changes.
            RootBorder.Clip = new System.Windows.Media.RectangleGeometry(
                new Rect(0, 0, Width, Height), r, r);
        }

        /// <summary>
        /// Actualiza los textos visibles del panel según el idioma actual.
        /// </summary>
        internal void ActualizarTextos()
        {
            lblIconosTitulo.Text = Cadenas.Iconos_Titulo;
            tbIconosSinIconos.Text = Cadenas.Iconos_SinIconos;
            btnAbrirCarpetaIconos.ToolTip = Cadenas.Iconos_AbrirCarpeta;
        }

        /// <summary>
        /// Actualiza el fondo y los títulos del panel.
        /// </summary>
        internal void ActualizarSkin()
        {
            RootBorder.Background = VentanaBase.ColorToBrush(Config.ColorFondo);
            scrollIconos.Background = ColorToGlassBrush(Config.ColorFondoMuestra);
            lblIconosTitulo.Foreground = BrushTextoPanel();
            tbIconosSinIconos.Foreground = ColorContraste(Config.ColorFondoMuestra);
            VentanaBase.AplicarTemaFondo(imgFondo);
        }

        /// <summary>
        /// Muestra u oculta el panel. Al abrirse se coloca junto a la ventana principal.
        /// </summary>
        /// <param name="mainWindow">Ventana principal del programa.</param>
        internal void Toggle(Window mainWindow)
        {
            if (Visibility == Visibility.Visible)
            {
                Cerrar();
                return;
            }

            if (Owner == null)
                Owner = mainWindow;

            PositionNextTo(mainWindow);
            // The skin is refreshed before showing, since it may have changed while the panel was
            // hidden.
            ActualizarSkin();
            Visibility = Visibility.Visible;
            Activate();
        }

        /// <summary>Oculta el panel y avisa a la ventana principal.</summary>
        internal void Cerrar()
        {
            Visibility = Visibility.Collapsed;
            MainWindow.Instance?.OnPanelIconosCerrado();
        }

        /// <summary>Coloca el panel a la derecha de la ventana principal, pasándolo a la izquierda si no cabe.</summary>
        private void PositionNextTo(Window mainWindow)
        {
            // The gap is 9 units. With main Left 100 and Width 500, x is 609. If 609+360+9 exceeds
            // the work area's right edge, the panel goes to 100-360-9 = -269, which is held at the
            // work area's left edge.
            double x = mainWindow.Left + mainWindow.Width + 9;
            Rect area = AreaTrabajo(mainWindow);
            if (x + Width + 9 > area.Right)
                x = mainWindow.Left - Width - 9;

            Left = Math.Max(x, area.Left);
            Top = mainWindow.Top;
        }

        /// <summary>Muestra u oculta el texto de "sin iconos" según sea necesario.</summary>
        internal void ActualizarVacio()
        {
            // The text shares the Grid cell with wrapIconos and overlays it only while the wrap
            // panel has no children.
            tbIconosSinIconos.Visibility = wrapIconos.Children.Count == 0
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        /// <summary>Acepta arrastres de archivos o carpetas sobre el panel.</summary>
        private void OnDragEnter(object sender, DragEventArgs e)
        {
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        }

        /// <summary>Aplica el primer elemento soltado sobre el panel como ruta de icono.</summary>
        private void OnDrop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
                return;

            string[]? archivos = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (archivos == null || archivos.Length == 0)
                return;

            string ruta = archivos[0];
            // Folders are accepted as they are. A file must also pass the image check, otherwise
            // the border flashes and nothing is passed on.
            if (!Archivos.EsCarpeta(ruta) && !Archivos.EsImagenValida(ruta))
            {
                FlashError();
                return;
            }

            MainWindow.Instance?.ProcesarArchivoIconoDrop(ruta);
        }

        /// <summary>Marca brevemente el borde del panel en rojo en señal de ruta rechazada.</summary>
        private void FlashError()
        {
            // Each rejection starts its own 400 ms timer. A quicker second drop can have its red
            // border cleared early by the first timer's tick.
            RootBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(220, 53, 69));
            System.Windows.Threading.DispatcherTimer timer = new() { Interval = TimeSpan.FromMilliseconds(400) };
            timer.Tick += (_, _) =>
            {
                RootBorder.BorderBrush = Brushes.Transparent;
                // The timer stops on its first tick, so the reset runs once.
                timer.Stop();
            };
            timer.Start();
        }

        /// <summary>Cierra el panel con Enter.</summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                Cerrar();
        }

        /// <summary>Cierra el panel al hacer clic en la X.</summary>
        private void OnCerrar(object sender, MouseButtonEventArgs e)
        {
            // Marking the click handled keeps it from reaching RootBorder's window-drag handler.
            e.Handled = true;
            Cerrar();
        }

        /// <summary>Abre la carpeta Icons en el explorador de archivos.</summary>
        private void OnAbrirCarpeta(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // The path is concatenated directly, so the installation folder must end with a
            // separator.
            Archivos.AbrirCarpeta(Config.CarpetaInstalacion + Config.CarpetaIcons);
        }
    }
}
