using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CustomFolder4
{
    /// <summary>
    /// Panel flotante con los emblemas disponibles organizados por categoría, cada una
    /// en su propio expander.
    /// </summary>
    public partial class PanelEmblemas : VentanaBase
    {
        /// <summary>Guarda de los expanders de categoría: durante la carga del panel no se persiste su estado.</summary>
        private bool _aplicandoCategorias;

        /// <summary>Todos los expanders, en el mismo orden de Config.CategoriasEmblemasAbiertas.</summary>
        private Expander[] Categorias => new[] { expEstados, expColores, expDirecciones, expVarios, expNumeros, expUsuario };

        /// <summary>
        /// Constructor del panel.
        /// </summary>
        public PanelEmblemas()
        {
            // The rounded corners are applied here once because the border event only fires on
            // later changes.
            InitializeComponent();

            Config.OnCambiarBordes += OnCambiarBordes;
            Config.OnCambiarSkin += (_, _) => ActualizarSkin();

            OnCambiarBordes(null, EventArgs.Empty);

            // Saved states are applied before the Expanded/Collapsed handlers are attached, so
            // building the panel never writes the configuration back.
            AplicarCategoriasAbiertas();
            foreach (Expander categoria in Categorias)
            {
                categoria.Expanded += OnCategoriaCambiada;
                categoria.Collapsed += OnCategoriaCambiada;
            }
        }

        /// <summary>Pone los expanders de categoría con el estado guardado, sin avisar a Config.</summary>
        private void AplicarCategoriasAbiertas()
        {
            // This array's indices line up with Categorias, so reordering the expanders changes
            // which saved value each one gets.
            bool[] abiertas = Config.CategoriasEmblemasAbiertas;
            Expander[] categorias = Categorias;

            _aplicandoCategorias = true;
            try
            {
                for (int i = 0; i < categorias.Length; i++)
                {
                    // Missing entries default to open. With 4 saved values and 6 expanders,
                    // expNumeros and expUsuario open, and any extra saved values are ignored.
                    categorias[i].IsExpanded = i >= abiertas.Length || abiertas[i];
                }
            }
            finally
            {
                // The finally clears the guard even if a setter throws, so later user toggles are
                // still saved.
                _aplicandoCategorias = false;
            }
        }

        /// <summary>Guarda el nuevo estado cuando el usuario expande o colapsa una categoría.</summary>
        private void OnCategoriaCambiada(object sender, RoutedEventArgs e)
        {
            // Toggles are not persisted while categories are hidden (flat style), so the saved
            // layout survives that mode.
            if (_aplicandoCategorias || !Config.MostrarCategoriasEmblemas)
                return;

            Expander[] categorias = Categorias;
            // The saved array always gets one entry per expander, whatever length was stored
            // before.
            bool[] abiertas = new bool[categorias.Length];
            for (int i = 0; i < categorias.Length; i++)
                abiertas[i] = categorias[i].IsExpanded;

            Config.CategoriasEmblemasAbiertas = abiertas;
            Config.GuardarConfiguracion();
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
            // The clip uses the size at call time (360×480 from the XAML, radius 6 or 0) and is
            // only rebuilt when the border setting changes.
            RootBorder.Clip = new System.Windows.Media.RectangleGeometry(
                new Rect(0, 0, Width, Height), r, r);
        }

        /// <summary>
        /// Actualiza los textos visibles del panel según el idioma actual.
        /// </summary>
        internal void ActualizarTextos()
        {
            lblEmblemaTitulo.Text = Cadenas.Emblemas_Titulo;
            tbEmblemasSinEmblemas.Text = Cadenas.Emblemas_SinEmblemas;
            btnAbrirCarpeta.ToolTip = Cadenas.Emblemas_AbrirCarpeta;
            expEstados.Header = Cadenas.Emblemas_CatEstados;
            expColores.Header = Cadenas.Emblemas_CatColores;
            expDirecciones.Header = Cadenas.Emblemas_CatDirecciones;
            expVarios.Header = Cadenas.Emblemas_CatVarios;
            expNumeros.Header = Cadenas.Emblemas_CatNumeros;
            expUsuario.Header = Cadenas.Emblemas_CatUsuario;
        }

        /// <summary>
        /// Actualiza el fondo y títulos del panel y aplica el estilo de las categorías.
        /// </summary>
        internal void ActualizarSkin()
        {
            RootBorder.Background = VentanaBase.ColorToBrush(Config.ColorFondo);
            scrollEmblemas.Background = ColorToGlassBrush(Config.ColorFondoMuestra);
            lblEmblemaTitulo.Foreground = BrushTextoPanel();
            tbEmblemasSinEmblemas.Foreground = ColorContraste(Config.ColorFondoMuestra);
            VentanaBase.AplicarTemaFondo(imgFondo);
            AplicarEstiloCategorias();
        }

        /// <summary>
        /// Aplica o quita el estilo de los expanders de categoría según Config.MostrarCategoriasEmblemas:
        /// con categorías ocultas quedan planos; visibles, toman el color de contraste de la muestra.
        /// </summary>
        internal void AplicarEstiloCategorias()
        {
            bool mostrar = Config.MostrarCategoriasEmblemas;
            // A null Style falls back to the default Expander style, as does a missing
            // "ExpanderFlat" resource.
            Style? estiloPlano = mostrar ? null : TryFindResource("ExpanderFlat") as Style;
            SolidColorBrush foreground = VentanaBase.ColorContraste(Config.ColorFondoMuestra);

            expEstados.Style = estiloPlano;
            expColores.Style = estiloPlano;
            expDirecciones.Style = estiloPlano;
            expVarios.Style = estiloPlano;
            expNumeros.Style = estiloPlano;
            expUsuario.Style = estiloPlano;

            // Foreground is only set when categories are shown. The flat style is left with
            // whatever colour it already had.
            if (!mostrar)
                return;

            expEstados.Foreground = foreground;
            expColores.Foreground = foreground;
            expDirecciones.Foreground = foreground;
            expVarios.Foreground = foreground;
            expNumeros.Foreground = foreground;
            expUsuario.Foreground = foreground;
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

            // The owner is set only on the first open. An owned window stays above the main
            // window.
            if (Owner == null)
                Owner = mainWindow;

            PositionNextTo(mainWindow);
            // The skin is refreshed before showing, because it may have changed while the panel
            // was hidden.
            ActualizarSkin();
            Visibility = Visibility.Visible;
            Activate();
        }

        /// <summary>Oculta el panel y avisa a la ventana principal.</summary>
        internal void Cerrar()
        {
            Visibility = Visibility.Collapsed;
            // With no main window instance the panel just hides.
            MainWindow.Instance?.OnPanelEmblemaCerrado();
        }

        /// <summary>Coloca el panel a la derecha de la ventana principal, pasándolo a la izquierda si no cabe.</summary>
        private void PositionNextTo(Window mainWindow)
        {
            // There is a 9-unit gap. With main Left 100 and Width 500, x is 609. If 609+360+9
            // passes the work area's right edge, x becomes 100-360-9 = -269, which is held at the
            // work area's left edge.
            double x = mainWindow.Left + mainWindow.Width + 9;
            Rect area = AreaTrabajo(mainWindow);
            if (x + Width + 9 > area.Right)
                x = mainWindow.Left - Width - 9;

            Left = Math.Max(x, area.Left);
            Top = mainWindow.Top;
        }

        /// <summary>Muestra u oculta el texto de "sin emblemas" según sea necesario.</summary>
        internal void ActualizarVacio()
        {
            // Only the user category is counted, so the text shows when wrapUsuario is empty
            // whatever the other categories hold.
            tbEmblemasSinEmblemas.Visibility = wrapUsuario.Children.Count == 0
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        /// <summary>Acepta arrastres de archivos sobre el panel.</summary>
        private void OnDragEnter(object sender, DragEventArgs e)
        {
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        }

        /// <summary>Pasa el primer archivo soltado sobre el panel a la ventana principal como emblema.</summary>
        private void OnDrop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
                return;

            string[]? archivos = e.Data.GetData(DataFormats.FileDrop) as string[];
            if (archivos == null || archivos.Length == 0)
                return;

            // Only the first dropped file is used and the rest are ignored.
            MainWindow.Instance?.ProcesarEmblemaDrop(archivos[0]);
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
            // Marking the click handled stops it bubbling to RootBorder's window-drag handler.
            e.Handled = true;
            Cerrar();
        }

        /// <summary>Abre la carpeta Emblems en el explorador de archivos.</summary>
        private void OnAbrirCarpeta(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // The installation path is concatenated as is, so it must already end with a
            // separator.
            Archivos.AbrirCarpeta(Config.CarpetaInstalacion + Config.CarpetaEmblems);
        }
    }
}
