using System.Windows;

namespace CustomFolder4;

/// <summary>
/// Cuadro de mensaje de la aplicación: texto, botones Aceptar o Sí/No y, opcionalmente, la casilla
/// "no volver a mostrar".
/// </summary>
public partial class Mensaje : VentanaBase
{
    /// <summary>
    /// tipo 3 is the success look (an icon was applied); any other value shows the plain notice.
    /// </summary>
    private const int TipoAplicado = 3;

    /// <param name="texto">Texto del mensaje</param>
    /// <param name="color">Color del texto</param>
    /// <param name="buttons">OK shows Aceptar; YesNo shows Sí and No</param>
    /// <param name="tipo">Aspecto del mensaje</param>
    /// <param name="callback">Muestra la casilla "no volver a mostrar"</param>
    public Mensaje(string texto, System.Drawing.Color color, MessageBoxButton buttons = MessageBoxButton.OK, int tipo = 0, bool callback = false)
    {
        InitializeComponent();

        RootBorder.CornerRadius = new CornerRadius(Config.BordesRedondeados ? 6 : 0);
        tbTexto.Text = texto;
        tbTexto.Foreground = ColorToBrush(color);
        imgTipo.Source = PngRecurso(tipo == TipoAplicado ? "mensajeAplicado" : "mensajeAviso");

        bool siNo = buttons == MessageBoxButton.YesNo;
        btnSi.Content = siNo ? Cadenas.Mensaje_CadenaSi : Cadenas.Mensaje_CadenaAceptar;
        btnNo.Content = Cadenas.Mensaje_CadenaNo;
        btnNo.Visibility = siNo ? Visibility.Visible : Visibility.Collapsed;

        chkNoVolverAMostrar.Content = Cadenas.Mensaje_NoVolverAMostrar;
        chkNoVolverAMostrar.Visibility = callback ? Visibility.Visible : Visibility.Collapsed;

        // The owner must already be shown; at start-up (-U) there is no main window and the
        // dialog is centred on the screen instead.
        if (MainWindow.Instance is { IsLoaded: true } principal && !ReferenceEquals(principal, this))
        {
            Owner = principal;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
        else
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
    }

    /// <summary>
    /// Estado de la casilla "no volver a mostrar" al cerrar el cuadro.
    /// </summary>
    public bool NoVolverAMostrar => chkNoVolverAMostrar.IsChecked == true;

    private void OnSi(object sender, RoutedEventArgs e) => DialogResult = true;

    private void OnNo(object sender, RoutedEventArgs e) => DialogResult = false;
}
