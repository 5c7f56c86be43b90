using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Image = System.Windows.Controls.Image;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;

namespace CustomFolder4;

/// <summary>
/// Parte propia de la ventana principal: su contenido, su estado inicial y los manejadores del
/// menú contextual y de los botones de la barra superior.
/// </summary>
public partial class MainWindow
{
    internal static MainWindow? Instance { get; private set; }

    private readonly PanelIconos _panelIconos;
    private readonly PanelEmblemas _panelEmblemas;
    private readonly PanelConfig _panelConfig;
    private readonly PanelMulticarpeta _panelMulticarpeta;
    private readonly PanelMulticarpetaSinc _panelMulticarpetaSinc;

    /// <summary>
    /// Position of the current theme in the sorted Temas menu, or -1 when the colours match none.
    /// </summary>
    private int _temaActual = -1;

    /// <summary>1-based palette id, as Config.IdPaleta.</summary>
    private int _idPaletaActual = 1;

    private readonly Dictionary<int, RecursosEstilo> _cacheRecursos = [];

    /// <summary>Grid positions 1 to 9; slot 0 is unused.</summary>
    private readonly bool[] _posicionesEmblema = new bool[10];
    private readonly Button[] _botonesEmblema = new Button[10];
    private int _posicionEmblemaActual = 3;

    /// <summary>1.0 is 100 %.</summary>
    private double _emblemaEscala = 1.0;
    private double _pngEscala = 1.0;

    /// <summary>
    /// Every 30 seconds the synchronised folders are checked for a newer icon in their .cf folder.
    /// </summary>
    private readonly DispatcherTimer _timerCloud = new() { Interval = TimeSpan.FromSeconds(30) };

    public MainWindow()
    {
        Instance = this;

        Title = Cadenas.CustomFolder_NombreAplicacion;
        Width = 780;
        Height = 500;
        WindowStyle = WindowStyle.None;
        AllowsTransparency = true;
        Background = Brushes.Transparent;
        ResizeMode = ResizeMode.NoResize;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        Content = RootBorder;
        ConstruirContenido();

        _panelIconos = new PanelIconos();
        _panelEmblemas = new PanelEmblemas();
        _panelConfig = new PanelConfig();
        _panelMulticarpeta = new PanelMulticarpeta();
        _panelMulticarpetaSinc = new PanelMulticarpetaSinc();

        ConstruirMenu();
        ConstruirLayout();
        InicializarTooltips();
        InicializarPosicionEmblema();
        InicializarOrdenTemas();

        // The wheel is the lookup table of the colour picker: its pixels are read once, row by row.
        _ruedaBitmap = Properties.Resources.RuedaColores;
        _ruedaPixeles = Imagenes.LeerPixeles(_ruedaBitmap);
        imgRuedaColores.Source = ToBitmapSource(_ruedaBitmap);

        _colorPrincipal = Config.ColorPrincipal;
        _colorSecundario = Config.ColorSecundario;
        _colorFondoMuestra = Config.ColorFondoMuestra;

        IconoPredefinido.Estilo = Config.IdIconoPredefinido;
        IconoPredefinido.Redibujar();
        Config.TieneSolapa = IconoPredefinido.TieneSolapa();
        fondoIcono.ToolTip = Config.NombreTemplateIcono;
        _modoRotado = Config.ModoRotado;

        // CambiarPaleta with no step also brings a stored id back into the range of palettes.
        _idPaletaActual = Config.IdPaleta;
        CambiarPaleta(0);
        ConstruirPersonales(Config.ColoresFavoritos);

        RootBorder.Background = ColorToBrush(Config.ColorFondo);
        fondoIcono.Background = ColorToGlassBrush(_colorFondoMuestra);
        AplicarTemaFondo(imgFondo);
        AplicarModoMenu(Config.ModoMenuOscuro);
        ActualizarPanelesColor();
        ActualizarIndicadorDegradado();
        ActualizarColorTextoGroupBoxes();

        Config.OnCambiarBordes += OnCambiarBordes;
        OnCambiarBordes(this, EventArgs.Empty);

        ActualizarPreviewIcono();
        ActualizarEstadoAplicar();
        ActualizarBotonesPorPanel(Config.EnumPaneles.Ninguno);

        KeyDown += OnWindowKeyDown;
        PreviewKeyDown += OnWindowPreviewKeyDown;
        _timerCloud.Tick += OnTimerCloud;
        _timerCloud.Start();
        Loaded += OnVentanaCargada;
    }

    /// <summary>
    /// Once shown: the folder given on the command line, then the update check, which also counts
    /// the run.
    /// </summary>
    private async void OnVentanaCargada(object sender, RoutedEventArgs e)
    {
        if (!string.IsNullOrEmpty(Config.CarpetaDestino))
            CargarCarpetaExterna(Config.CarpetaDestino);

        if (await Config.BuscarActualizaciones())
            tbActualizar.Visibility = Visibility.Visible;
    }

    #region Contenido

    /// <summary>
    /// Places every control on a fixed canvas. The preview box (fondoIcono) holds the icon, the
    /// emblem and image overlays, and the angle and emblem groups, which are drawn on the sample
    /// background.
    /// </summary>
    private void ConstruirContenido()
    {
        var raiz = new Grid();
        imgFondo.Stretch = Stretch.Fill;
        raiz.Children.Add(imgFondo);
        var lienzo = new Canvas();
        raiz.Children.Add(lienzo);
        RootBorder.Child = raiz;

        // Barra superior
        imgBanner.Source = PngRecurso("BannerH");
        imgBanner.Width = 160;
        imgBanner.Height = 36;
        imgBanner.AllowDrop = true;
        Poner(lienzo, imgBanner, 16, 8);
        tbNombreCarpeta.FontSize = 14;
        tbNombreCarpeta.FontWeight = FontWeights.SemiBold;
        Poner(lienzo, tbNombreCarpeta, 190, 18);
        tbActualizar.Text = Cadenas.Programa_ActualizarAplicacionMensaje;
        tbActualizar.Cursor = Cursors.Hand;
        tbActualizar.TextDecorations = TextDecorations.Underline;
        tbActualizar.Visibility = Visibility.Collapsed;
        Poner(lienzo, tbActualizar, 400, 18);
        tbVersion.Text = Config.VersionComercial;
        tbVersion.FontSize = 10;
        Poner(lienzo, tbVersion, 730, 38);
        (Image, string)[] superiores =
        [
            (btnWeb, nameof(btnWeb)), (btnActualizar, nameof(btnActualizar)), (btnGaleria, nameof(btnGaleria)),
            (btnConfig, nameof(btnConfig)), (btnAyuda, nameof(btnAyuda)), (btnSkin, nameof(btnSkin)), (btnCerrar, nameof(btnCerrar))
        ];
        for (int i = 0; i < superiores.Length; i++)
            Boton(lienzo, superiores[i].Item1, superiores[i].Item2, 540 + 32 * i, 10, 24);

        // Vista previa sobre el fondo de muestra
        fondoIcono.Width = 460;
        fondoIcono.Height = 320;
        fondoIcono.AllowDrop = true;
        var muestra = new Grid();
        fondoIcono.Child = muestra;
        Poner(lienzo, fondoIcono, 16, 56);
        // Above the rest of the window, so a dragged image stays visible past the preview box.
        Panel.SetZIndex(fondoIcono, 1);

        rectGlassBg.Fill = new SolidColorBrush(Color.FromArgb(40, 255, 255, 255));
        rectGlassBg.Stroke = new SolidColorBrush(Color.FromArgb(90, 255, 255, 255));
        rectGlassBg.IsHitTestVisible = false;
        muestra.Children.Add(rectGlassBg);

        imgIconoMuestra.Width = 256;
        imgIconoMuestra.Height = 256;
        imgIconoMuestra.HorizontalAlignment = HorizontalAlignment.Left;
        imgIconoMuestra.VerticalAlignment = VerticalAlignment.Top;
        // The margin is the icon's origin in the coordinates of both overlay canvases, which
        // start at the same corner of the preview box.
        imgIconoMuestra.Margin = new Thickness(20, 32, 0, 0);
        muestra.Children.Add(imgIconoMuestra);

        borderEmblemaFlotante.Child = imgEmblemaFlotante;
        borderEmblemaFlotante.Cursor = Cursors.SizeAll;
        canvasFlotante.Children.Add(borderEmblemaFlotante);
        canvasFlotante.Visibility = Visibility.Collapsed;
        muestra.Children.Add(canvasFlotante);

        // The image may be dragged well past the preview box: the canvas does not clip its child.
        borderPngFlotante.BorderThickness = new Thickness(PngBorderThick);
        borderPngFlotante.BorderBrush = Brushes.DodgerBlue;
        borderPngFlotante.Child = imgPngFlotante;
        borderPngFlotante.Cursor = Cursors.SizeAll;
        canvasPngFlotante.Children.Add(borderPngFlotante);
        canvasPngFlotante.Visibility = Visibility.Collapsed;
        muestra.Children.Add(canvasPngFlotante);

        var columna = new Canvas();
        muestra.Children.Add(columna);
        ConstruirGrupoAngulo(columna);
        ConstruirPanelesEmblema(columna);

        // Flechas de plantilla y giro bajo la vista previa
        Boton(lienzo, btnIzquierda, nameof(btnIzquierda), 100, 386, 32);
        Boton(lienzo, btnRotar, nameof(btnRotar), 148, 386, 32);
        Boton(lienzo, btnDerecha, nameof(btnDerecha), 196, 386, 32);

        // Rueda, componentes y muestras de color
        imgRuedaColores.Width = 180;
        imgRuedaColores.Height = 180;
        imgRuedaColores.Cursor = Cursors.Cross;
        Poner(lienzo, imgRuedaColores, 492, 56);
        (TextBlock, TextBox, string)[] componentes =
        [
            (lblR, txtR, Cadenas.Programa_MuestraToolTipRojo),
            (lblG, txtG, Cadenas.Programa_MuestraToolTipVerde),
            (lblB, txtB, Cadenas.Programa_MuestraToolTipAzul)
        ];
        for (int i = 0; i < componentes.Length; i++)
        {
            var (etiqueta, casilla, ayuda) = componentes[i];
            etiqueta.Text = "RGB"[i].ToString();
            etiqueta.ToolTip = ayuda;
            casilla.ToolTip = ayuda;
            casilla.Width = 48;
            casilla.MaxLength = 3;
            Poner(lienzo, etiqueta, 684, 64 + 30 * i);
            Poner(lienzo, casilla, 700, 62 + 30 * i);
        }
        txtHex.Width = 64;
        txtHex.MaxLength = 7;
        Poner(lienzo, txtHex, 684, 156);

        var canvasColor = new Canvas { Width = 260, Height = 52 };
        Poner(lienzo, canvasColor, 492, 246);
        panelColorTab.Width = panelColorTab.Height = 28;
        panelColor.Width = panelColor.Height = 28;
        panelColorTab.BorderBrush = panelColor.BorderBrush = Brushes.Gray;
        panelColorTab.BorderThickness = panelColor.BorderThickness = new Thickness(1);
        panelColorTab.Cursor = panelColor.Cursor = Cursors.Hand;
        Poner(canvasColor, panelColorTab, 102, 0);
        Poner(canvasColor, panelColor, 170, 0);
        // ActualizarIndicador moves it to X 112 or 180, under the centre of either swatch.
        indicadorColor.Width = indicadorColor.Height = 8;
        Poner(canvasColor, indicadorColor, 180, 34);
        imgToggleDegradado.Width = imgToggleDegradado.Height = 24;
        imgToggleDegradado.Cursor = Cursors.Hand;
        Poner(canvasColor, imgToggleDegradado, 222, 2);
        tbDegradado.Text = Cadenas.Angulo_Degradado;
        tbDegradado.FontSize = 10;
        Poner(canvasColor, tbDegradado, 206, 30);

        // Paleta y favoritos: each canvas keeps its title as child 0.
        lblPaletaNombre.FontSize = 11;
        canvasPaleta.Children.Add(lblPaletaNombre);
        Poner(lienzo, canvasPaleta, 478, 300);
        lblFavoritosNombre.FontSize = 11;
        canvasPersonal.Children.Add(lblFavoritosNombre);
        Poner(lienzo, canvasPersonal, 478, 352);
        Canvas.SetLeft(lblPaletaNombre, 16);
        Canvas.SetLeft(lblFavoritosNombre, 16);

        // Barra inferior
        panelBotonesGrande.Width = 780;
        panelBotonesGrande.Height = 68;
        panelBotonesGrande.Stretch = Stretch.Fill;
        Poner(lienzo, panelBotonesGrande, 0, 432);
        (Image, string)[] inferiores =
        [
            (btnIconos, nameof(btnIconos)), (btnEmblemas, nameof(btnEmblemas)), (btnCarpetas, nameof(btnCarpetas)),
            (btnPaletas, nameof(btnPaletas))
        ];
        for (int i = 0; i < inferiores.Length; i++)
            Boton(lienzo, inferiores[i].Item1, inferiores[i].Item2, 16 + 56 * i, 446, 40);
        Boton(lienzo, btnReset, "pngReset", 248, 446, 40);
        Boton(lienzo, btnAplicar, "pngAplicar", 700, 442, 48);
    }

    /// <summary>
    /// Grupo del ángulo del degradado: a 28×28 dial whose line starts at its centre (14, 14).
    /// </summary>
    private void ConstruirGrupoAngulo(Canvas columna)
    {
        lblAnguloTitulo.Text = Cadenas.Angulo_Titulo;
        grpAngulo.Header = lblAnguloTitulo;
        grpAngulo.Width = 150;
        var contenido = new Canvas { Height = 34 };
        grpAngulo.Content = contenido;
        Poner(columna, grpAngulo, 292, 6);

        Dial(canvasDegradado, lineaDegradado);
        puntoCentralDegradado.Width = puntoCentralDegradado.Height = 4;
        puntoCentralDegradado.Fill = Brushes.DimGray;
        Poner(canvasDegradado, puntoCentralDegradado, 12, 12);
        Poner(contenido, canvasDegradado, 4, 3);
        txtAnguloDegradado.Width = 40;
        txtAnguloDegradado.MaxLength = 3;
        Poner(contenido, txtAnguloDegradado, 44, 7);
        tbGrados.Text = Cadenas.Angulo_Grados;
        Poner(contenido, tbGrados, 90, 9);
    }

    /// <summary>
    /// Paneles del emblema y de la imagen arrastrada, all collapsed until their mode starts.
    /// </summary>
    private void ConstruirPanelesEmblema(Canvas columna)
    {
        GrupoConTitulo(columna, canvasPosicionEmblema, lblEmblemaGroupTitulo, tbEmblemaInstruccionPos);
        gridPosicion.Rows = 3;
        gridPosicion.Columns = 3;
        gridPosicion.Width = gridPosicion.Height = 84;
        Poner(canvasPosicionEmblema, gridPosicion, 0, 22);
        btnAgregarEmblema.Width = btnCancelarEmblema.Width = 60;
        Poner(canvasPosicionEmblema, btnAgregarEmblema, 90, 22);
        Poner(canvasPosicionEmblema, btnCancelarEmblema, 90, 52);

        GrupoConTitulo(columna, canvasInstruccionPng, lblPngInstruccionTitulo, tbPngInstruccion);

        canvasTransformPanel.Width = 150;
        canvasTransformPanel.Height = 80;
        Poner(columna, canvasTransformPanel, 292, 236);
        grpEmblemaTransform.Header = lblEmblemaTransformTitulo;
        grpEmblemaTransform.Width = 150;
        var contenido = new Canvas { Height = 58 };
        grpEmblemaTransform.Content = contenido;
        canvasTransformPanel.Children.Add(grpEmblemaTransform);
        Poner(contenido, lblGiroEmblema, 2, 8);
        Dial(canvasEmblemaAngulo, lineaEmblemaAngulo);
        Poner(contenido, canvasEmblemaAngulo, 40, 0);
        txtEmblemaAngulo.Width = 36;
        txtEmblemaAngulo.MaxLength = 3;
        Poner(contenido, txtEmblemaAngulo, 72, 4);
        Poner(contenido, tbGradosEmblema, 112, 6);
        Poner(contenido, lblZoomEmblema, 2, 36);
        sliderEmblemaEscala.Minimum = 30;
        sliderEmblemaEscala.Maximum = 110;
        sliderEmblemaEscala.Value = 100;
        sliderEmblemaEscala.Width = 70;
        Poner(contenido, sliderEmblemaEscala, 40, 34);
        Poner(contenido, lblEmblemaEscala, 112, 36);

        foreach (var panel in new UIElement[] { canvasPosicionEmblema, canvasInstruccionPng, canvasTransformPanel })
            panel.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// A group in the preview's side column: a bold title with a wrapped text under it. The
    /// emblem grid and the image instructions share the same place, one mode at a time.
    /// </summary>
    private static void GrupoConTitulo(Canvas columna, Canvas grupo, TextBlock titulo, TextBlock texto)
    {
        grupo.Width = grupo.Height = 150;
        Poner(columna, grupo, 292, 84);
        titulo.FontWeight = FontWeights.SemiBold;
        Poner(grupo, titulo, 0, 0);
        texto.Width = 150;
        texto.TextWrapping = TextWrapping.Wrap;
        Poner(grupo, texto, 0, 20);
    }

    private static void Dial(Canvas dial, System.Windows.Shapes.Line linea)
    {
        dial.Width = dial.Height = 28;
        dial.Background = Brushes.Transparent;
        dial.Cursor = Cursors.Hand;
        dial.Children.Add(new System.Windows.Shapes.Ellipse { Width = 28, Height = 28, Stroke = Brushes.Gray });
        linea.X1 = linea.Y1 = 14;
        linea.X2 = 24;
        linea.Y2 = 14;
        linea.Stroke = Brushes.DimGray;
        linea.StrokeThickness = 2;
        dial.Children.Add(linea);
    }

    private static void Poner(Panel padre, UIElement hijo, double x, double y)
    {
        Canvas.SetLeft(hijo, x);
        Canvas.SetTop(hijo, y);
        padre.Children.Add(hijo);
    }

    private static void Boton(Panel padre, Image boton, string png, double x, double y, double lado)
    {
        boton.Source = PngRecurso(png);
        boton.Width = boton.Height = lado;
        boton.Cursor = Cursors.Hand;
        Poner(padre, boton, x, y);
    }

    #endregion

    #region Menú contextual, temas y fondos

    /// <summary>
    /// Headers of the context menu. Each theme's Tag is its index in Temas, which
    /// InicializarOrdenTemas reads back after sorting the items by name.
    /// </summary>
    private void ConstruirMenu()
    {
        menuFolderSinc.Header = Cadenas.Menu_FolderSinc;
        menuUserGuide.Header = Cadenas.Menu_GuiaUsuario;
        menuWeb.Header = Cadenas.ToolTip_Web;
        menuFondo.Header = Cadenas.Menu_Fondo;
        menuFondoSinFondo.Header = Cadenas.Fondo_SinFondo;
        menuFondoBreeze.Header = Cadenas.Fondo_Breeze;
        menuFondoHeavySquared.Header = Cadenas.Fondo_HeavySquared;
        menuFondoNotepad.Header = Cadenas.Fondo_Notepad;
        menuFondoNotes.Header = Cadenas.Fondo_Notes;
        menuFondoCircles.Header = Cadenas.Fondo_Circles;
        menuFondoGrid.Header = Cadenas.Fondo_Grid;
        menuFondoSquared.Header = Cadenas.Fondo_Squared;
        menuTemas.Header = Cadenas.Menu_Temas;
        (MenuItem, string)[] temas =
        [
            (menuTemaArenaDorada, Cadenas.Tema_ArenaDorada), (menuTemaArenaSuave, Cadenas.Tema_ArenaSuave),
            (menuTemaAzulCielo, Cadenas.Tema_AzulCielo), (menuTemaAzulHielo, Cadenas.Tema_AzulHielo),
            (menuTemaAzulProfundo, Cadenas.Tema_AzulProfundo), (menuTemaBlancoLimpio, Cadenas.Tema_BlancoLimpio),
            (menuTemaCarbon, Cadenas.Tema_Carbon), (menuTemaClaroCalido, Cadenas.Tema_ClaroCalido),
            (menuTemaCoralSuave, Cadenas.Tema_CoralSuave), (menuTemaDurazno, Cadenas.Tema_Durazno),
            (menuTemaDuraznoCrema, Cadenas.Tema_DuraznoCrema), (menuTemaGrisModerno, Cadenas.Tema_GrisModerno),
            (menuTemaGrisPizarra, Cadenas.Tema_GrisPizarra), (menuTemaGrisPlano, Cadenas.Tema_GrisPlano),
            (menuTemaIndigoSuave, Cadenas.Tema_IndigoSuave), (menuTemaLavanda, Cadenas.Tema_Lavanda),
            (menuTemaLilaNiebla, Cadenas.Tema_LilaNiebla), (menuTemaMentaFresca, Cadenas.Tema_MentaFresca),
            (menuTemaNegroCarbono, Cadenas.Tema_NegroCarbono), (menuTemaRosaEmpolvado, Cadenas.Tema_RosaEmpolvado),
            (menuTemaTealOscuro, Cadenas.Tema_TealOscuro), (menuTemaTurquesaClaro, Cadenas.Tema_TurquesaClaro),
            (menuTemaVerdeMenta, Cadenas.Tema_VerdeMenta), (menuTemaVerdeOliva, Cadenas.Tema_VerdeOliva),
            (menuTemaVinoTinto, Cadenas.Tema_VinoTinto), (menuTemaGrisNaranja, Cadenas.Tema_GrisNaranja)
        ];
        for (int i = 0; i < temas.Length; i++)
        {
            temas[i].Item1.Header = temas[i].Item2;
            temas[i].Item1.Tag = i.ToString();
        }

        menuModo.Header = Cadenas.Menu_ModoMenu;
        menuModoClaro.Header = Cadenas.Menu_ModoClaro;
        menuModoOscuro.Header = Cadenas.Menu_ModoOscuro;
    }

    private void OnContextMenuOpened(object sender, RoutedEventArgs e)
    {
        for (int i = 0; i < menuFondo.Items.Count; i++)
            ((MenuItem)menuFondo.Items[i]).IsChecked = i == Config.IdTema;
        for (int i = 0; i < menuTemas.Items.Count; i++)
            ((MenuItem)menuTemas.Items[i]).IsChecked = i == _temaActual;
        menuModoClaro.IsChecked = !Config.ModoMenuOscuro;
        menuModoOscuro.IsChecked = Config.ModoMenuOscuro;
    }

    /// <summary>
    /// Item position in the Fondo submenu (SinFondo 0 … Squared 7) is the background id, the same
    /// ids that T and Shift+T cycle through.
    /// </summary>
    private void OnAplicarFondo(object sender, RoutedEventArgs e)
    {
        int fondo = menuFondo.Items.IndexOf(sender);
        // TemaSiguiente steps one id on and redraws, so it starts from the id before the chosen one.
        Config.IdTema = fondo == 0 ? Config.MaximoTema : fondo - 1;
        TemaSiguiente();
    }

    private void OnAplicarTema(object sender, RoutedEventArgs e)
    {
        if (sender is MenuItem { Tag: string indice })
            AplicarTema(int.Parse(indice));
    }

    /// <summary>
    /// Y goes to the next theme in menu order, Shift+Y to the previous one.
    /// </summary>
    private void OnCambiarSkin(object? sender, MouseButtonEventArgs? e)
    {
        int total = _ordenTemas.Length;
        int posicion = Keyboard.Modifiers == ModifierKeys.Shift
            ? (_temaActual < 0 ? total - 1 : (_temaActual - 1 + total) % total)
            : (_temaActual + 1) % total;
        AplicarTema(_ordenTemas[posicion]);
    }

    /// <summary>
    /// Applies Temas[indice]: colours, background, angle, menu mode, template, rotation and, when
    /// the theme names one, the palette.
    /// </summary>
    private void AplicarTema(int indice)
    {
        TemaColor tema = Temas[indice];

        _colorPrincipal = Config.ColorPrincipal = tema.Principal;
        _colorSecundario = Config.ColorSecundario = tema.Secundario;
        Config.ColorFondo = tema.Fondo;
        RootBorder.Background = ColorToBrush(tema.Fondo);
        _colorFondoMuestra = Config.ColorFondoMuestra = tema.FondoMuestra;
        fondoIcono.Background = ColorToGlassBrush(tema.FondoMuestra);
        Config.AnguloDegradado = tema.Angulo;
        AplicarModoMenu(tema.MenuOscuro);

        IconoPredefinido.Estilo = tema.Plantilla;
        AplicarEstilo();
        _modoRotado = Config.ModoRotado = IconoPredefinido.ModoRotado(tema.Giro);
        if (tema.Paleta > 0)
        {
            _idPaletaActual = tema.Paleta;
            CambiarPaleta(0);
        }

        _temaActual = Array.IndexOf(_ordenTemas, indice);
        ActualizarPanelesColor();
        ActualizarIndicadorDegradado();
        ActualizarColorTextoGroupBoxes();
        ActualizarPreviewIcono();
        Config.NotificarCambiarSkin();
    }

    private void OnModoMenu(object sender, RoutedEventArgs e)
    {
        AplicarModoMenu(sender == menuModoOscuro);
        Config.GuardarConfiguracion();
    }

    /// <summary>
    /// Light or dark images for the bottom bar, here and in the folders panel.
    /// </summary>
    private void AplicarModoMenu(bool oscuro)
    {
        Config.ModoMenuOscuro = oscuro;
        string sufijo = oscuro ? "_d" : "";
        panelBotonesGrande.Source = PngRecurso("pngPanelGrande" + sufijo);
        btnAplicar.Source = PngRecurso("pngAplicar" + sufijo);
        btnReset.Source = PngRecurso("pngReset" + sufijo);
        _panelMulticarpeta.AplicarModoMenu(oscuro);
    }

    #endregion

    #region Botones y enlaces

    private void OnAbrirWeb(object sender, RoutedEventArgs e) => AbrirEnlace(Config.UrlCustomFolder);

    private void OnAbrirTutorial(object sender, RoutedEventArgs e) => AbrirEnlace(Config.UrlTutorial);

    private void OnAbrirConfig(object sender, MouseButtonEventArgs e) => AbrirPanel(Config.EnumPaneles.Config);

    private void OnAbrirGaleria(object sender, MouseButtonEventArgs e)
    {
        try
        {
            Galeria.Pagina(Config.CarpetaInstalacion);
        }
        catch (Exception ex)
        {
            Log.EscribirError(nameof(OnAbrirGaleria), ex.ToString());
        }
    }

    private async void OnBuscarActualizaciones(object sender, MouseButtonEventArgs e)
    {
        if (await Config.BuscarActualizaciones())
            tbActualizar.Visibility = Visibility.Visible;
    }

    private void OnActualizacionClick(object sender, MouseButtonEventArgs e) =>
        AbrirEnlace(Config.UrlCheckVersion + Config.VersionComercial);

    private void OnBannerMouseEnter(object sender, MouseEventArgs e)
    {
        string tema = _temaActual < 0
            ? Cadenas.Tema_Personalizado
            : ((MenuItem)menuTemas.Items[_temaActual]).Header.ToString()!;
        imgBanner.ToolTip = $"{Cadenas.Tooltip_LabelTema} {tema}{Environment.NewLine}{Cadenas.Tooltip_F1Atajos}";
    }

    #endregion

    #region Paneles

    /// <summary>
    /// Lines the visible panels up beside the main window, one after another: to the right while
    /// they fit on its screen, then to the left, never past the screen's left edge.
    /// </summary>
    private void ReposicionarPaneles()
    {
        Rect pantalla = AreaTrabajo(this);
        double derecha = Left + Width + 9;
        double izquierda = Left - 9;
        foreach (Window panel in new Window[] { _panelIconos, _panelEmblemas, _panelConfig, _panelMulticarpeta, _panelMulticarpetaSinc })
        {
            if (panel.Visibility != Visibility.Visible)
                continue;

            if (derecha + panel.Width <= pantalla.Right)
            {
                panel.Left = derecha;
                derecha += panel.Width + 9;
            }
            else
            {
                izquierda -= panel.Width;
                panel.Left = Math.Max(izquierda, pantalla.Left);
                izquierda -= 9;
            }

            panel.Top = Top;
        }
    }

    /// <summary>
    /// Gives the keyboard back to the main window, so its shortcuts keep working after a panel
    /// opens or closes.
    /// </summary>
    private void DevolverFocoColor()
    {
        Activate();
        Keyboard.Focus(this);
    }

    internal void OnPanelCarpetasCerrado() => OnPanelConfigCerrado();

    /// <summary>
    /// Esc: each open panel is closed as its own close button would.
    /// </summary>
    private void CerrarPanelesVisibles()
    {
        if (_panelIconos.IsVisible) _panelIconos.Cerrar();
        if (_panelEmblemas.IsVisible) _panelEmblemas.Cerrar();
        if (_panelConfig.IsVisible) _panelConfig.Cerrar();
        if (_panelMulticarpeta.IsVisible) _panelMulticarpeta.Toggle(this);
        if (_panelMulticarpetaSinc.IsVisible) _panelMulticarpetaSinc.Toggle(this);
        ReposicionarPaneles();
        DevolverFocoColor();
    }

    #endregion
}
