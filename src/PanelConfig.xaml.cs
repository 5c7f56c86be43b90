using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CustomFolder4;

/// <summary>
/// Panel flotante de ajustes: bordes, modo portable, menú contextual, categorías de emblemas,
/// idioma, avisos y donación.
/// </summary>
public partial class PanelConfig : VentanaBase
{
    /// <summary>Guarda del combo de idioma: mientras se rellena no se pregunta por el cambio.</summary>
    private bool _cargando;

    public PanelConfig()
    {
        InitializeComponent();

        Config.OnCambiarBordes += OnCambiarBordes;
        Config.OnCambiarSkin += (_, _) => ActualizarSkin();

        // The current border setting is applied once because OnCambiarBordes only fires on later
        // changes.
        OnCambiarBordes(null, EventArgs.Empty);
    }

    private void OnCambiarBordes(object? sender, EventArgs e)
    {
        double r = Config.BordesRedondeados ? 6 : 0;
        RootBorder.CornerRadius = new CornerRadius(r);
        RootBorder.Clip = new System.Windows.Media.RectangleGeometry(new Rect(0, 0, Width, Height), r, r);
    }

    /// <summary>
    /// Actualiza el fondo y el color de los textos del panel.
    /// </summary>
    internal void ActualizarSkin()
    {
        RootBorder.Background = ColorToBrush(Config.ColorFondo);
        var texto = BrushTextoPanel();
        lblConfigTitulo.Foreground = texto;
        foreach (var control in new Control[] { chkBordes, chkPortable, chkShiftMenu, chkCategorias })
            control.Foreground = texto;
        lblIdioma.Foreground = texto;
        AplicarTemaFondo(imgFondo);
    }

    /// <summary>
    /// Muestra u oculta el panel. Al abrirse muestra los valores actuales y se coloca junto a la
    /// ventana principal.
    /// </summary>
    internal void Toggle(Window mainWindow)
    {
        if (Visibility == Visibility.Visible)
        {
            Cerrar();
            return;
        }

        Owner ??= mainWindow;
        CargarValores();
        PositionNextTo(mainWindow);
        ActualizarSkin();
        Visibility = Visibility.Visible;
        Activate();
    }

    private void CargarValores()
    {
        lblConfigTitulo.Text = Cadenas.Config_Titulo;
        chkBordes.Content = Cadenas.Programa_BordesRedondeados;
        chkPortable.Content = Cadenas.Config_UsarModoPortable;
        chkShiftMenu.Content = Cadenas.Config_UsarShiftMenu;
        chkCategorias.Content = Cadenas.Config_CategoriasEmblemas;
        lblIdioma.Text = Cadenas.Config_Idioma;
        btnRestablecerAvisos.Content = Cadenas.Config_RestablecerAvisos;
        btnPaypal.Content = Cadenas.Config_Paypal;

        chkBordes.IsChecked = Config.BordesRedondeados;
        chkPortable.IsChecked = Config.ModoPortable;
        chkShiftMenu.IsChecked = Config.UsarShiftMenuContextual;
        chkCategorias.IsChecked = Config.MostrarCategoriasEmblemas;

        cmbIdioma.ItemsSource = Idiomas.ListaIdiomas;
        SeleccionarIdiomaActual();
    }

    /// <summary>Selects the language in use without asking about a change.</summary>
    private void SeleccionarIdiomaActual()
    {
        _cargando = true;
        cmbIdioma.SelectedItem = Idiomas.ListaIdiomas.FirstOrDefault(i => i.Key == Config.IdiomaActual);
        _cargando = false;
    }

    /// <summary>Oculta el panel y avisa a la ventana principal.</summary>
    internal void Cerrar()
    {
        Visibility = Visibility.Collapsed;
        MainWindow.Instance?.OnPanelConfigCerrado();
    }

    /// <summary>Coloca el panel a la derecha de la ventana principal, pasándolo a la izquierda si no cabe.</summary>
    private void PositionNextTo(Window mainWindow)
    {
        double x = mainWindow.Left + mainWindow.Width + 9;
        Rect area = AreaTrabajo(mainWindow);
        if (x + Width + 9 > area.Right)
            x = mainWindow.Left - Width - 9;

        Left = Math.Max(x, area.Left);
        Top = mainWindow.Top;
    }

    private void OnBordes(object sender, RoutedEventArgs e) => Config.ConfigurarBordesRedondeados(sender, e);

    private void OnPortable(object sender, RoutedEventArgs e) => Config.ConfigurarModoPortable(sender, e);

    private void OnShiftMenu(object sender, RoutedEventArgs e)
    {
        Config.UsarShiftMenuContextual = !Config.UsarShiftMenuContextual;
        Registro.UsarShiftMenuContextual(Config.UsarShiftMenuContextual);
        Config.GuardarConfiguracion();
    }

    private void OnCategorias(object sender, RoutedEventArgs e)
    {
        Config.MostrarCategoriasEmblemas = !Config.MostrarCategoriasEmblemas;
        Config.GuardarConfiguracion();
        // PanelEmblemas re-applies its category style on the skin notice.
        Config.NotificarCambiarSkin();
    }

    private void OnIdioma(object sender, SelectionChangedEventArgs e)
    {
        if (_cargando || cmbIdioma.SelectedItem is not Clave idioma || idioma.Key == Config.IdiomaActual)
            return;

        var pregunta = new Mensaje(Cadenas.Config_CambioIdioma, Config.ColorTitulo, MessageBoxButton.YesNo);
        if (pregunta.ShowDialog() == true)
        {
            Config.ReiniciarConIdioma(idioma.Key);
            return;
        }

        // Declined: the combo goes back to the language in use.
        SeleccionarIdiomaActual();
    }

    private void OnRestablecerAvisos(object sender, RoutedEventArgs e)
    {
        Config.MostrarAvisoPosicionEmblema = true;
        Config.GuardarConfiguracion();
        new Mensaje(Cadenas.Config_AvisosRestablecidos, Config.ColorTitulo).ShowDialog();
    }

    private void OnPaypal(object sender, RoutedEventArgs e) => AbrirEnlace(Config.UrlPaypal);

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
}
