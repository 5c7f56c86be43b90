/*
 * Creates every control of the main window as an eagerly built field and wires each control's
 * input events to handler methods defined elsewhere in the partial class. The field initializers
 * run before any constructor body, so all controls already exist when ConstruirLayout subscribes
 * to them. ConstruirLayout builds the context menu's tree, assigns it to the window and attaches
 * mouse, keyboard, focus and drag handlers. Image buttons go through ConectarBoton and the three
 * RGB boxes go through ConectarRgb, so those controls share one set of handlers. The aliases below
 * make Rectangle and TextBox resolve to the WPF shape and control types.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Shapes;
using Rectangle = System.Windows.Shapes.Rectangle;
using TextBox = System.Windows.Controls.TextBox;

namespace CustomFolder4
{
    // ========================================================================
    // CLASE PRINCIPAL DE LA VENTANA
    // ========================================================================
    public partial class MainWindow : VentanaBase
    {
        // ===== MENÚ CONTEXTUAL =====
        internal MenuItem menuFolderSinc = new MenuItem();
        /// <summary>
        /// The menu items are internal and created up front, so other parts of the class can read
        /// or change them (for example their check state) without going through the menu tree.
        /// </summary>
        internal MenuItem menuUserGuide = new MenuItem();
        internal MenuItem menuWeb = new MenuItem();
        internal MenuItem menuFondo = new MenuItem();
        /// <summary>
        /// The eight background items from here through menuFondoSquared become children of
        /// menuFondo and share the OnAplicarFondo handler.
        /// </summary>
        internal MenuItem menuFondoSinFondo = new MenuItem();
        internal MenuItem menuFondoBreeze = new MenuItem();
        internal MenuItem menuFondoHeavySquared = new MenuItem();
        internal MenuItem menuFondoNotepad = new MenuItem();
        internal MenuItem menuFondoNotes = new MenuItem();
        internal MenuItem menuFondoCircles = new MenuItem();
        internal MenuItem menuFondoGrid = new MenuItem();
        internal MenuItem menuFondoSquared = new MenuItem();
        internal MenuItem menuTemas = new MenuItem();
        /// <summary>
        /// The 26 theme items from here through menuTemaVinoTinto all become children of menuTemas
        /// and share OnAplicarTema.
        /// </summary>
        internal MenuItem menuTemaArenaDorada = new MenuItem();
        internal MenuItem menuTemaArenaSuave = new MenuItem();
        internal MenuItem menuTemaAzulCielo = new MenuItem();
        internal MenuItem menuTemaAzulHielo = new MenuItem();
        internal MenuItem menuTemaAzulProfundo = new MenuItem();
        internal MenuItem menuTemaBlancoLimpio = new MenuItem();
        internal MenuItem menuTemaCarbon = new MenuItem();
        internal MenuItem menuTemaClaroCalido = new MenuItem();
        internal MenuItem menuTemaCoralSuave = new MenuItem();
        internal MenuItem menuTemaDurazno = new MenuItem();
        internal MenuItem menuTemaDuraznoCrema = new MenuItem();
        internal MenuItem menuTemaGrisModerno = new MenuItem();
        internal MenuItem menuTemaGrisNaranja = new MenuItem();
        internal MenuItem menuTemaGrisPizarra = new MenuItem();
        internal MenuItem menuTemaGrisPlano = new MenuItem();
        internal MenuItem menuTemaIndigoSuave = new MenuItem();
        internal MenuItem menuTemaLavanda = new MenuItem();
        internal MenuItem menuTemaLilaNiebla = new MenuItem();
        internal MenuItem menuTemaMentaFresca = new MenuItem();
        internal MenuItem menuTemaNegroCarbono = new MenuItem();
        internal MenuItem menuTemaRosaEmpolvado = new MenuItem();
        internal MenuItem menuTemaTealOscuro = new MenuItem();
        internal MenuItem menuTemaTurquesaClaro = new MenuItem();
        internal MenuItem menuTemaVerdeMenta = new MenuItem();
        internal MenuItem menuTemaVerdeOliva = new MenuItem();
        internal MenuItem menuTemaVinoTinto = new MenuItem();
        internal MenuItem menuModo = new MenuItem();
        /// <summary>
        /// The light and dark items share OnModoMenu, which receives the clicked item as its
        /// sender.
        /// </summary>
        internal MenuItem menuModoClaro = new MenuItem();
        internal MenuItem menuModoOscuro = new MenuItem();

        // ===== VENTANA Y BOTONES =====
        internal Border RootBorder = new Border();
        /// <summary>
        /// These window-level images act as buttons: every btn field here is passed to
        /// ConectarBoton, and none of them is a WPF Button.
        /// </summary>
        internal Image imgFondo = new Image();
        internal Image panelBotonesGrande = new Image();
        internal TextBlock tbVersion = new TextBlock();
        internal TextBlock tbActualizar = new TextBlock();
        internal Image btnIzquierda = new Image();
        internal Image btnDerecha = new Image();
        internal Image btnIconos = new Image();
        internal Image btnEmblemas = new Image();
        internal Image btnCarpetas = new Image();
        internal Image btnPaletas = new Image();
        internal Image btnRotar = new Image();
        internal Image btnReset = new Image();
        internal Image btnWeb = new Image();
        internal Image btnActualizar = new Image();
        internal Image btnConfig = new Image();
        internal Image btnAyuda = new Image();
        internal Image btnCerrar = new Image();
        internal Image btnGaleria = new Image();
        internal Rectangle rectGlassBg = new Rectangle();

        // ===== VISTA PREVIA, EMBLEMA Y PNG FLOTANTES =====
        internal Border fondoIcono = new Border();
        internal Image imgIconoMuestra = new Image();
        /// <summary>
        /// Emblem and PNG overlays sit in their own canvases, and each has a Border that receives
        /// the drag events.
        /// </summary>
        internal Canvas canvasFlotante = new Canvas();
        internal Border borderEmblemaFlotante = new Border();
        internal Image imgEmblemaFlotante = new Image();
        internal Canvas canvasPngFlotante = new Canvas();
        internal Border borderPngFlotante = new Border();
        internal Image imgPngFlotante = new Image();
        internal Canvas canvasPosicionEmblema = new Canvas();
        internal TextBlock lblEmblemaGroupTitulo = new TextBlock();
        internal TextBlock tbEmblemaInstruccionPos = new TextBlock();
        internal UniformGrid gridPosicion = new UniformGrid();
        /// <summary>
        /// These two are real Buttons, so they use Click, unlike the image buttons.
        /// </summary>
        internal Button btnAgregarEmblema = new Button();
        internal Button btnCancelarEmblema = new Button();
        internal Canvas canvasInstruccionPng = new Canvas();
        internal TextBlock lblPngInstruccionTitulo = new TextBlock();
        internal TextBlock tbPngInstruccion = new TextBlock();

        // ===== TRANSFORMACIÓN DEL EMBLEMA =====
        internal Canvas canvasTransformPanel = new Canvas();
        internal GroupBox grpEmblemaTransform = new GroupBox();
        internal TextBlock lblEmblemaTransformTitulo = new TextBlock();
        internal TextBlock lblGiroEmblema = new TextBlock();
        internal Canvas canvasEmblemaAngulo = new Canvas();
        internal Line lineaEmblemaAngulo = new Line();
        /// <summary>
        /// This angle box, like the other text boxes, uses PreviewTextInput to see typed characters
        /// before they reach the text, and it has no GotFocus handler.
        /// </summary>
        internal TextBox txtEmblemaAngulo = new TextBox();
        internal TextBlock tbGradosEmblema = new TextBlock();
        internal TextBlock lblZoomEmblema = new TextBlock();
        /// <summary>
        /// ValueChanged on this slider fires for every change of Value, including values set from
        /// code, so the handler is called on both user drags and programmatic updates.
        /// </summary>
        internal Slider sliderEmblemaEscala = new Slider();
        internal TextBlock lblEmblemaEscala = new TextBlock();

        // ===== SKIN, COLOR Y DEGRADADO =====
        internal Image btnSkin = new Image();
        internal TextBlock tbNombreCarpeta = new TextBlock();
        /// <summary>
        /// The color wheel uses the generic MouseDown, MouseMove and MouseUp events, so any mouse
        /// button starts an interaction here, not only the left one.
        /// </summary>
        internal Image imgRuedaColores = new Image();
        internal Ellipse indicadorColor = new Ellipse();
        internal Border panelColorTab = new Border();
        internal Border panelColor = new Border();
        internal TextBlock lblR = new TextBlock();
        /// <summary>
        /// txtR, txtG and txtB are wired identically through ConectarRgb, so the shared handlers
        /// must use the sender to know which channel changed.
        /// </summary>
        internal TextBox txtR = new TextBox();
        internal TextBlock lblG = new TextBlock();
        internal TextBox txtG = new TextBox();
        internal TextBlock lblB = new TextBlock();
        internal TextBox txtB = new TextBox();
        internal TextBox txtHex = new TextBox();
        internal GroupBox grpAngulo = new GroupBox();
        internal TextBlock lblAnguloTitulo = new TextBlock();
        /// <summary>
        /// The gradient canvas follows the same press, move, release and wheel wiring as the emblem
        /// angle canvas.
        /// </summary>
        internal Canvas canvasDegradado = new Canvas();
        internal Line lineaDegradado = new Line();
        internal Ellipse puntoCentralDegradado = new Ellipse();
        internal TextBox txtAnguloDegradado = new TextBox();
        internal TextBlock tbGrados = new TextBlock();
        internal TextBlock tbDegradado = new TextBlock();
        internal Image imgToggleDegradado = new Image();

        // ===== BANNER, PALETAS Y APLICAR =====
        internal Image imgBanner = new Image();
        internal Canvas canvasPaleta = new Canvas();
        internal TextBlock lblPaletaNombre = new TextBlock();
        internal Canvas canvasPersonal = new Canvas();
        internal TextBlock lblFavoritosNombre = new TextBlock();
        /// <summary>
        /// btnAplicar is the final image button and is wired last in ConstruirLayout.
        /// </summary>
        internal Image btnAplicar = new Image();

        // Monta el menú contextual y conecta los eventos de todos los controles.
        private void ConstruirLayout()
        {
            // Subscribing with += means that a second call to ConstruirLayout would attach every
            // handler twice, so the method is meant to run once per window.
            var menuContextual = new ContextMenu();
            menuContextual.Opened += OnContextMenuOpened;

            // menuWeb and menuUserGuide share OnAbrirWeb and OnAbrirTutorial with btnWeb and
            // btnAyuda, so the menu and the toolbar reach the same action.
            menuFolderSinc.Click += OnAbrirCarpetasNube;
            menuUserGuide.Click += OnAbrirTutorial;
            menuWeb.Click += OnAbrirWeb;

            // The array order sets the order of the entries in the background submenu.
            foreach (var item in new[] { menuFondoSinFondo, menuFondoBreeze, menuFondoHeavySquared, menuFondoNotepad,
                                         menuFondoNotes, menuFondoCircles, menuFondoGrid, menuFondoSquared })
            {
                item.Click += OnAplicarFondo;
                menuFondo.Items.Add(item);
            }

            // The themes are added in this alphabetical order, and it becomes their order in the
            // submenu.
            foreach (var item in new[] { menuTemaArenaDorada, menuTemaArenaSuave, menuTemaAzulCielo, menuTemaAzulHielo,
                                         menuTemaAzulProfundo, menuTemaBlancoLimpio, menuTemaCarbon, menuTemaClaroCalido,
                                         menuTemaCoralSuave, menuTemaDurazno, menuTemaDuraznoCrema, menuTemaGrisModerno,
                                         menuTemaGrisNaranja, menuTemaGrisPizarra, menuTemaGrisPlano, menuTemaIndigoSuave,
                                         menuTemaLavanda, menuTemaLilaNiebla, menuTemaMentaFresca, menuTemaNegroCarbono,
                                         menuTemaRosaEmpolvado, menuTemaTealOscuro, menuTemaTurquesaClaro, menuTemaVerdeMenta,
                                         menuTemaVerdeOliva, menuTemaVinoTinto })
            {
                item.Click += OnAplicarTema;
                menuTemas.Items.Add(item);
            }

            menuModoClaro.Click += OnModoMenu;
            menuModoOscuro.Click += OnModoMenu;
            menuModo.Items.Add(menuModoClaro);
            menuModo.Items.Add(menuModoOscuro);

            // The order of these Add calls sets the top-level order of the menu: cloud folders,
            // guide, web, then the background, theme and mode submenus.
            menuContextual.Items.Add(menuFolderSinc);
            menuContextual.Items.Add(menuUserGuide);
            menuContextual.Items.Add(menuWeb);
            menuContextual.Items.Add(menuFondo);
            menuContextual.Items.Add(menuTemas);
            menuContextual.Items.Add(menuModo);
            // Assigning the menu to the window's ContextMenu property makes it the right-click
            // menu for the window's content.
            ContextMenu = menuContextual;

            // A left press anywhere on RootBorder goes to OnArrastrarVentana.
            RootBorder.MouseLeftButtonDown += OnArrastrarVentana;
            tbActualizar.MouseLeftButtonDown += OnActualizacionClick;

            // The arrow buttons step backward and forward through styles through two separate
            // handlers.
            ConectarBoton(btnIzquierda, OnEstiloAnterior);
            ConectarBoton(btnDerecha, OnEstiloSiguiente);
            ConectarBoton(btnIconos, OnAbrirIconos);
            ConectarBoton(btnEmblemas, OnAbrirEmblemas);
            ConectarBoton(btnCarpetas, OnAbrirCarpetas);
            ConectarBoton(btnPaletas, OnCambiarPaleta);
            ConectarBoton(btnRotar, OnRotar);
            ConectarBoton(btnReset, OnReset);
            ConectarBoton(btnWeb, OnAbrirWeb);
            ConectarBoton(btnActualizar, OnBuscarActualizaciones);
            ConectarBoton(btnConfig, OnAbrirConfig);
            ConectarBoton(btnAyuda, OnAbrirTutorial);
            ConectarBoton(btnCerrar, OnCerrar);
            ConectarBoton(btnGaleria, OnAbrirGaleria);

            // DragOver is routed to the same handler as DragEnter. DragOver keeps firing while the
            // pointer moves over the target, so that handler runs repeatedly and not only on
            // entry.
            fondoIcono.DragEnter += OnDragEnter;
            fondoIcono.DragOver += OnDragEnter;
            fondoIcono.Drop += OnDragDrop;
            fondoIcono.MouseLeftButtonDown += OnPreviewFondoClic;
            // The wheel over the preview goes to the emblem wheel handler, separate from the wheel
            // on the angle canvas.
            fondoIcono.MouseWheel += OnEmblemaWheel;

            // Left down, move and up together form a press-drag-release sequence on the floating
            // emblem. The right button down and up pair is routed to the scale handlers instead.
            borderEmblemaFlotante.MouseLeftButtonDown += OnEmblemaFlotanteDown;
            borderEmblemaFlotante.MouseMove += OnEmblemaFlotanteMove;
            borderEmblemaFlotante.MouseLeftButtonUp += OnEmblemaFlotanteUp;
            borderEmblemaFlotante.MouseRightButtonDown += OnEmblemaEscalaDown;
            borderEmblemaFlotante.MouseRightButtonUp += OnEmblemaEscalaUp;

            // The floating PNG uses the same left-button drag sequence, but a right-button release
            // goes to OnPngFlotanteCancelar.
            borderPngFlotante.MouseLeftButtonDown += OnPngFlotanteDown;
            borderPngFlotante.MouseMove += OnPngFlotanteMove;
            borderPngFlotante.MouseLeftButtonUp += OnPngFlotanteUp;
            borderPngFlotante.MouseRightButtonUp += OnPngFlotanteCancelar;

            btnAgregarEmblema.Click += OnAgregarEmblema;
            btnCancelarEmblema.Click += OnCancelarEmblema;

            // The angle canvas takes both dragging and the wheel, so the angle can be set either
            // way.
            canvasEmblemaAngulo.MouseLeftButtonDown += OnEmblemaAnguloDown;
            canvasEmblemaAngulo.MouseMove += OnEmblemaAnguloMove;
            canvasEmblemaAngulo.MouseLeftButtonUp += OnEmblemaAnguloUp;
            canvasEmblemaAngulo.MouseWheel += OnEmblemaAnguloWheel;

            // LostFocus and KeyDown give two commit points for the typed angle, leaving the field
            // or pressing a key, while PreviewTextInput lets the handler mark input as handled
            // before it is inserted.
            txtEmblemaAngulo.LostFocus += OnEmblemaAnguloLostFocus;
            txtEmblemaAngulo.PreviewTextInput += OnEmblemaAnguloPreviewInput;
            txtEmblemaAngulo.KeyDown += OnEmblemaAnguloKeyDown;

            sliderEmblemaEscala.ValueChanged += OnEmblemaSliderChanged;

            ConectarBoton(btnSkin, OnCambiarSkin);

            // Down, move and up on the wheel give the handlers a drag sequence for picking a
            // color.
            imgRuedaColores.MouseDown += OnMouseDownRueda;
            imgRuedaColores.MouseMove += OnMouseMoveRueda;
            imgRuedaColores.MouseUp += OnMouseUpRueda;

            // The tab and the color panel itself have separate toggle handlers.
            panelColorTab.MouseLeftButtonDown += OnToggleColorTab;
            panelColor.MouseLeftButtonDown += OnToggleColor;

            ConectarRgb(txtR);
            ConectarRgb(txtG);
            ConectarRgb(txtB);

            // The hex box adds a GotFocus handler to the same LostFocus, PreviewTextInput and
            // KeyDown pattern.
            txtHex.LostFocus += OnHexLostFocus;
            txtHex.GotFocus += OnHexGotFocus;
            txtHex.PreviewTextInput += OnHexPreviewInput;
            txtHex.KeyDown += OnHexKeyDown;

            canvasDegradado.MouseLeftButtonDown += OnDegradadoDown;
            canvasDegradado.MouseMove += OnDegradadoMove;
            canvasDegradado.MouseLeftButtonUp += OnDegradadoUp;
            canvasDegradado.MouseWheel += OnDegradadoWheel;

            // The gradient angle box uses the same four-event pattern as the hex box.
            txtAnguloDegradado.LostFocus += OnAnguloDegradadoLostFocus;
            txtAnguloDegradado.GotFocus += OnAnguloDegradadoGotFocus;
            txtAnguloDegradado.PreviewTextInput += OnAnguloDegradadoPreviewInput;
            txtAnguloDegradado.KeyDown += OnAnguloDegradadoKeyDown;

            imgToggleDegradado.MouseLeftButtonDown += OnToggleDegradado;

            // The banner gets DragEnter and Drop and shares OnDragEnter and OnDragDrop with the
            // preview, but it has no DragOver subscription.
            imgBanner.DragEnter += OnDragEnter;
            imgBanner.Drop += OnDragDrop;
            imgBanner.MouseEnter += OnBannerMouseEnter;

            ConectarBoton(btnAplicar, OnAplicar);
        }

        // Botón de imagen: clic más resaltado al pasar el ratón.
        private void ConectarBoton(Image boton, MouseButtonEventHandler alPulsar)
        {
            // Image has no Click event, so a left press counts as the click, with
            // MouseButtonEventArgs passed to the handler.
            boton.MouseLeftButtonDown += alPulsar;
            // Every image button shares OnBtnEnter and OnBtnLeave, so the hover handlers must act
            // on the sender.
            boton.MouseEnter += OnBtnEnter;
            boton.MouseLeave += OnBtnLeave;
        }

        // Casilla de componente RGB.
        private void ConectarRgb(TextBox casilla)
        {
            // Every call attaches the same four handlers, so text entered in any of the three
            // boxes follows one shared path that is told apart only by the sender.
            casilla.LostFocus += OnRgbLostFocus;
            casilla.GotFocus += OnRgbGotFocus;
            casilla.PreviewTextInput += OnRgbPreviewInput;
            casilla.KeyDown += OnRgbKeyDown;
        }
    }
}
