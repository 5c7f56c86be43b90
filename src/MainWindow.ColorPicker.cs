/*
 * Colour picker for the main window: it holds a main and a secondary colour and a gradient angle,
 * edited from a colour wheel bitmap, R/G/B boxes, a hex box and a small angle dial. Every colour
 * edit path writes the colour both to a field and to Config, repaints its swatch panel, leaves
 * personal-image mode, then refreshes the icon preview and the emblem backup. Config.EsSolapa
 * picks which of the two colours the text fields and indicator show. A gradient angle of -1 means
 * no gradient, and 0 to 359 is an active angle. Mouse drags on the wheel and the dial capture the
 * mouse on press, read the position on each move while the left button is down, and release on
 * button up.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WpfPoint = System.Windows.Point;
using WpfColor = System.Windows.Media.Color;
using DrawingColor = System.Drawing.Color;
using InputKey = System.Windows.Input.Key;
using InputModifierKeys = System.Windows.Input.ModifierKeys;

namespace CustomFolder4
{
    public partial class MainWindow : VentanaBase
    {
        private const double PngIconScreen = 256d;
        private const double PngIconBitmap = 256d;
        private const double PngBorderThick = 2d;

        private bool _actualizandoSlider;
        private bool _arrastrandoAnguloEmblema;
        private bool _arrastrandoEscala;
        private double _emblemaAngulo;
        private bool _enModoPng;
        private double _escalaInicio;
        private double _pngAngulo;
        private WpfPoint _puntoEscalaInicio;
        private int[] _ordenTemas = null!;
        private bool _procesandoCloud;
        /// <summary>
        /// Wheel image whose pixels LeerColorRueda reads through _ruedaPixeles.
        /// </summary>
        private readonly System.Drawing.Bitmap _ruedaBitmap = null!;
        /// <summary>
        /// Packed ARGB pixels of _ruedaBitmap in row-major order, indexed as py * Width + px.
        /// </summary>
        private readonly int[] _ruedaPixeles = null!;
        private bool _archivoImagenPrevPng;
        private bool _arrastrandoDegradado;
        private bool _arrastrandoEmblema;
        private bool _arrastrandoPng;
        private bool _arrastrandoRueda;
        private System.Drawing.Bitmap? _bmpPngFlotante;
        private int _colorActualFondo;
        private DrawingColor _colorFondoMuestra;
        /// <summary>
        /// Kept equal to Config.ColorPrincipal by every edit path below, and painted on panelColor.
        /// </summary>
        private DrawingColor _colorPrincipal;
        /// <summary>
        /// Kept equal to Config.ColorSecundario, and painted on panelColorTab.
        /// </summary>
        private DrawingColor _colorSecundario;
        private System.Drawing.Bitmap? _emblemaActual;
        private System.Drawing.Bitmap? _iconoBackupPng;
        private bool _iconoPersonalPrevPng;
        /// <summary>
        /// Personal image used for the preview; DescartarModoImagenPersonal disposes it and sets it
        /// to null.
        /// </summary>
        private System.Drawing.Bitmap? _imagenArrastrada;
        private bool _imagenArrastradaPosicionada;
        private System.Drawing.RotateFlipType _modoRotado;
        private string? _nombreArchivoImagenPrevPng;
        private string? _nombreIconoPersonalPrevPng;
        private WpfPoint _puntoArrastrarEmblema;
        private WpfPoint _puntoDragPng;

        // El secundario solo se puede editar cuando hay solapa o un degradado activo.
        private static bool PuedeEditarSecundario => Config.TieneSolapa || Config.AnguloDegradado >= 0;

        /// <summary>
        /// Dims the secondary swatch to 40% opacity and turns off its hit testing when it cannot be
        /// edited, so clicks on it do nothing.
        /// </summary>
        private void ActualizarEstadoColorSecundario()
        {
            bool habilitado = PuedeEditarSecundario;
            panelColorTab.Opacity = habilitado ? 1.0 : 0.4;
            panelColorTab.IsHitTestVisible = habilitado;

            // Si se quedó marcado como solapa activa pero ya no aplica, lo volvemos al principal
            // para que el RGB/Hex y el indicador no queden mostrando un color que no se usa.
            if (habilitado || !Config.EsSolapa) return;
            Config.EsSolapa = false;
            ActualizarRgb();
            ActualizarIndicador();
        }

        /// <summary>
        /// Repaints both swatches from the fields, then the text fields and indicator. The enable
        /// check runs last because it may clear EsSolapa and refresh the fields again.
        /// </summary>
        private void ActualizarPanelesColor()
        {
            panelColor.Background = ColorToBrush(_colorPrincipal);
            panelColorTab.Background = ColorToBrush(_colorSecundario);
            ActualizarRgb();
            ActualizarIndicador();
            ActualizarEstadoColorSecundario();
        }

        private void OnToggleDegradado(object? sender, MouseButtonEventArgs e)
        {
            // Switches between off (-1) and on. Turning it on always starts at 0 degrees, not at
            // an earlier angle.
            AplicarAnguloDegradado(Config.AnguloDegradado >= 0 ? -1 : 0);
        }

        private void OnDegradadoDown(object sender, MouseButtonEventArgs e)
        {
            _arrastrandoDegradado = true;
            // Capturing the mouse keeps move and up events coming while the pointer is outside the
            // dial. The angle is set right away on press, so a plain click also works.
            canvasDegradado.CaptureMouse();
            ActualizarAnguloDesdePunto(e.GetPosition(canvasDegradado));
            e.Handled = true;
        }

        private void OnDegradadoMove(object sender, MouseEventArgs e)
        {
            if (!_arrastrandoDegradado || e.LeftButton != MouseButtonState.Pressed) return;
            ActualizarAnguloDesdePunto(e.GetPosition(canvasDegradado));
        }

        private void OnDegradadoUp(object sender, MouseButtonEventArgs e)
        {
            _arrastrandoDegradado = false;
            canvasDegradado.ReleaseMouseCapture();
        }

        private void OnDegradadoWheel(object sender, MouseWheelEventArgs e)
        {
            if (Config.AnguloDegradado < 0) return;  // degradado deshabilitado
            int paso = e.Delta > 0 ? 1 : -1;  // fino: 1 grado
            // Adding 360 before the modulo keeps the result in 0..359 when stepping down. For
            // example, 0 with a downward notch gives (0 - 1 + 360) % 360 = 359, and 359 with an
            // upward notch gives 0.
            AplicarAnguloDegradado((Config.AnguloDegradado + paso + 360) % 360);
            e.Handled = true;
        }

        private void ActualizarAnguloDesdePunto(WpfPoint pos)
        {
            // The point 14,14 is the dial centre, the same centre ActualizarIndicadorDegradado
            // draws the line from.
            AplicarAnguloDegradado(CalcularAngulo(new WpfPoint(14.0, 14.0), pos));
        }

        /// <summary>
        /// Single entry point for angle changes from the toggle, dial, wheel and text box. It
        /// stores the angle, then re-renders either the personal image or the normal preview. In
        /// the personal-image case the early return skips the emblem backup refresh.
        /// </summary>
        private void AplicarAnguloDegradado(int angulo)
        {
            Config.AnguloDegradado = angulo;
            ActualizarIndicadorDegradado();
            ActualizarEstadoColorSecundario();

            // Con un PNG personal cargado para preview, el degradado se aplica sobre esa imagen.
            if (Config.ArchivoImagen && _imagenArrastrada is not null)
            {
                CambiaImagenIcono(_imagenArrastrada, _imagenArrastradaPosicionada);
                return;
            }

            ActualizarPreviewIcono();
            RefrescarBackupEmblemaSiAbierto();
        }

        private void ActualizarIndicadorDegradado()
        {
            bool on = Config.AnguloDegradado >= 0;
            imgToggleDegradado.Source = new BitmapImage(new Uri(on ? "pack://application:,,,/Resources/si.png" : "pack://application:,,,/Resources/no.png"));

            // Sin degradado activado no hay ángulo que mostrar ni que ajustar: se ocultan el
            // título y la línea indicadora para no dar una pista visual equivocada.
            grpAngulo.Visibility = on ? Visibility.Visible : Visibility.Collapsed;
            if (!on) return;

            txtAnguloDegradado.Text = Config.AnguloDegradado.ToString();
            // Converts degrees to radians and draws a 10-unit line from the centre. WPF's Y axis
            // points down, so 90 degrees gives X2 = 14, Y2 = 24, a line pointing straight down.
            double rad = Config.AnguloDegradado * Math.PI / 180.0;
            const double cx = 14.0, cy = 14.0;
            const double linea = 10.0;
            lineaDegradado.X2 = cx + linea * Math.Cos(rad);
            lineaDegradado.Y2 = cy + linea * Math.Sin(rad);
        }

        private void OnAnguloDegradadoGotFocus(object? sender, RoutedEventArgs e)
        {
            if (sender is TextBox tb)
                tb.SelectAll();
        }

        /// <summary>
        /// Blocks any typed character that is not a digit, so a minus sign can never reach the box.
        /// </summary>
        private void OnAnguloDegradadoPreviewInput(object? sender, TextCompositionEventArgs e) => e.Handled = NoEsDigito(e);

        private void OnAnguloDegradadoKeyDown(object? sender, KeyEventArgs e)
        {
            if (e.Key != InputKey.Enter)
                return;
            AplicarAnguloDesdeCasilla();
            e.Handled = true;
        }

        /// <summary>
        /// Leaving the box commits the value, just as Enter does.
        /// </summary>
        private void OnAnguloDegradadoLostFocus(object? sender, RoutedEventArgs e) => AplicarAnguloDesdeCasilla();

        private void AplicarAnguloDesdeCasilla()
        {
            // Empty text, or a number too large for int, flashes the box and puts back the stored
            // angle.
            if (!int.TryParse(txtAnguloDegradado.Text, out int angulo))
            {
                FlashCampoAngulo();
                txtAnguloDegradado.Text = Config.AnguloDegradado.ToString();
                return;
            }

            // Out-of-range values are pulled into range rather than rejected, so 400 becomes 359.
            angulo = Math.Clamp(angulo, 0, 359);
            AplicarAnguloDegradado(angulo);
        }

        private void FlashCampoAngulo()
        {
            txtAnguloDegradado.Background = new SolidColorBrush(WpfColor.FromRgb(255, 180, 180));

            // The timer stops itself inside its first tick, so the red flash lasts one 400 ms
            // interval and then the box turns white.
            System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromMilliseconds(400) };
            timer.Tick += (_, _) =>
            {
                txtAnguloDegradado.Background = System.Windows.Media.Brushes.White;
                timer.Stop();
            };
            timer.Start();
        }

        private void ActualizarRgb()
        {
            // Shows the selected colour as decimals and as uppercase #RRGGBB. For example, 255,
            // 128, 0 shows as #FF8000.
            DrawingColor color = Config.EsSolapa ? _colorSecundario : _colorPrincipal;
            txtR.Text = color.R.ToString();
            txtG.Text = color.G.ToString();
            txtB.Text = color.B.ToString();
            txtHex.Text = $"#{color.R:X2}{color.G:X2}{color.B:X2}";
        }

        private void ActualizarIndicador()
        {
            // Moves the marker over the secondary swatch (x 112) or the main swatch (x 180).
            Canvas.SetLeft(indicadorColor, Config.EsSolapa ? 112 : 180);
            indicadorColor.Fill = BrushTextoFondo();
        }

        private void AplicarColorDesdeRgb()
        {
            // If any box fails to parse, all three are reset from the current colour, so a
            // half-edited value is thrown away.
            if (!int.TryParse(txtR.Text, out int r) || !int.TryParse(txtG.Text, out int g) || !int.TryParse(txtB.Text, out int b))
            {
                ActualizarRgb();
                return;
            }

            // Clamping then writing back means typing 300 leaves 255 in the box.
            r = Math.Clamp(r, 0, 255);
            g = Math.Clamp(g, 0, 255);
            b = Math.Clamp(b, 0, 255);

            txtR.Text = r.ToString();
            txtG.Text = g.ToString();
            txtB.Text = b.ToString();

            System.Drawing.Color colorActual = Config.EsSolapa ? _colorSecundario : _colorPrincipal;
            // Re-committing an unchanged colour, for example on every focus loss, returns here.
            // The theme index and personal-image mode stay as they were.
            if (r == colorActual.R && g == colorActual.G && b == colorActual.B)
                return;

            // -1 marks that the colour no longer matches a predefined theme.
            _temaActual = -1;
            txtHex.Text = $"#{r:X2}{g:X2}{b:X2}";

            // The three-argument FromArgb gives full alpha (255).
            System.Drawing.Color color = System.Drawing.Color.FromArgb(r, g, b);
            if (Config.EsSolapa)
            {
                _colorSecundario = color;
                Config.ColorSecundario = color;
                panelColorTab.Background = ColorToBrush(color);
            }
            else
            {
                _colorPrincipal = color;
                Config.ColorPrincipal = color;
                panelColor.Background = ColorToBrush(color);
            }

            DescartarModoImagenPersonal();

            ActualizarPreviewIcono();
            RefrescarBackupEmblemaSiAbierto();
        }

        private void OnToggleColor(object? sender, MouseButtonEventArgs e)
        {
            // Going back to the main colour is always allowed, so no editability check is needed.
            Config.EsSolapa = false;
            ActualizarRgb();
            ActualizarIndicador();
            ActualizarPreviewIcono();
        }

        private void OnToggleColorTab(object? sender, MouseButtonEventArgs e)
        {
            // Selecting the secondary colour does nothing while there is no tab and no gradient.
            if (!PuedeEditarSecundario)
                return;

            Config.EsSolapa = true;
            ActualizarRgb();
            ActualizarIndicador();
            ActualizarPreviewIcono();
        }

        private void OnRgbLostFocus(object? sender, RoutedEventArgs e) => AplicarColorDesdeRgb();

        private void OnRgbGotFocus(object? sender, RoutedEventArgs e)
        {
            if (sender is TextBox tb) tb.SelectAll();
        }

        private void OnRgbPreviewInput(object? sender, TextCompositionEventArgs e)
        {
            e.Handled = NoEsDigito(e);
        }

        /// <summary>
        /// Only the first character is checked. The result is true for empty input, so the handler
        /// marks that input as handled and blocks it.
        /// </summary>
        private static bool NoEsDigito(TextCompositionEventArgs e) => string.IsNullOrEmpty(e.Text) || !char.IsDigit(e.Text, 0);

        /// <summary>
        /// Switching to the main colour always works. Switching to the secondary colour needs
        /// PuedeEditarSecundario. Otherwise the method returns without refreshing anything.
        /// </summary>
        private void AlternarPrincipalSolapa()
        {
            if (Config.EsSolapa)
            {
                Config.EsSolapa = false;
            }
            else if (PuedeEditarSecundario)
            {
                Config.EsSolapa = true;
            }
            else
            {
                return;
            }

            ActualizarRgb();
            ActualizarIndicador();
            ActualizarPreviewIcono();
        }

        /// <summary>
        /// As a tunnelling preview handler it sees Space before the focused control does, so Space
        /// toggles the colour wherever the focus is.
        /// </summary>
        private void OnWindowPreviewKeyDown(object? sender, KeyEventArgs e)
        {
            if (e.Key == InputKey.Space)
            {
                AlternarPrincipalSolapa();
                e.Handled = true;
            }
        }

        private void OnWindowKeyDown(object? sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case InputKey.F1:
                    MostrarAyudaAtajos();
                    e.Handled = true;
                    return;
                // Alt+F4 arrives as Key.System with the real key in SystemKey. The configuration
                // is saved before the application shuts down.
                case InputKey.System:
                    if (e.SystemKey == InputKey.F4)
                    {
                        Config.GuardarConfiguracion();
                        Application.Current.Shutdown();
                        e.Handled = true;
                        return;
                    }
                    break;
            }

            // Con el foco en el campo Hex, las teclas de dígitos hexadecimales se dejan como
            // entrada de texto normal.
            if (!(txtHex.IsKeyboardFocused && EsTeclaHex(e.Key)))
                e.Handled = ProcesarAtajo(e.Key);
        }

        /// <summary>
        /// Relies on the contiguous order of the digit-row, numpad and A-to-F members of the Key
        /// enum.
        /// </summary>
        private static bool EsTeclaHex(InputKey key) => (key >= InputKey.D0 && key <= InputKey.D9) || (key >= InputKey.NumPad0 && key <= InputKey.NumPad9) || (key >= InputKey.A && key <= InputKey.F);

        private void OnRgbKeyDown(object? sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Tab and Enter both commit. Tab is left unhandled so focus still moves on, and
                // Enter is consumed.
                case InputKey.Tab:
                case InputKey.Enter:
                    AplicarColorDesdeRgb();
                    e.Handled = e.Key == InputKey.Enter;
                    return;
            }

            // Digit keys are not shortcuts, so they fall through unhandled and still type into the
            // box.
            e.Handled = ProcesarAtajo(e.Key);
        }

        /// <summary>
        /// Returns true when the key was used, which callers put into e.Handled, and false to let
        /// the key continue. V is consumed even when rotation is disabled. For T and C, reversing
        /// needs exactly Shift, so Ctrl+Shift counts as the forward direction.
        /// </summary>
        private bool ProcesarAtajo(InputKey key)
        {
            switch (key)
            {
                case InputKey.E:
                    AbrirPanel(Config.EnumPaneles.Emblemas);
                    return true;
                case InputKey.G:
                    AbrirPanel(Config.EnumPaneles.Config);
                    return true;
                case InputKey.F:
                    _panelMulticarpeta.Toggle(this);
                    ReposicionarPaneles();
                    DevolverFocoColor();
                    return true;
                case InputKey.I:
                    AbrirPanel(Config.EnumPaneles.Iconos);
                    return true;
                case InputKey.V:
                    if (btnRotar.IsEnabled)
                        OnRotar(null, null);
                    return true;
                case InputKey.Z:
                    OnEstiloAnterior(null, null);
                    return true;
                case InputKey.X:
                    OnEstiloSiguiente(null, null);
                    return true;
                case InputKey.Space:
                    AlternarPrincipalSolapa();
                    return true;
                case InputKey.T:
                    if (System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Shift)
                        TemaAnterior();
                    else
                        TemaSiguiente();
                    return true;
                case InputKey.C:
                    CambiarPaleta(System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Shift ? -1 : 1);
                    return true;
                case InputKey.M:
                    // Flips between dark and light menu mode and saves the setting at once.
                    AplicarModoMenu(!Config.ModoMenuOscuro);
                    Config.GuardarConfiguracion();
                    return true;
                case InputKey.Y:
                    OnCambiarSkin(null, null);
                    return true;
                case InputKey.Escape:
                    CerrarPanelesVisibles();
                    return true;
            }
            return false;
        }

        private void MostrarAyudaAtajos()
        {
            AyudaAtajos ventana = new AyudaAtajos();
            ventana.Mostrar(this);
            DevolverFocoColor();
        }

        private void AplicarColorDesdeHex()
        {
            // TrimStart removes every leading '#'. Exactly six hex digits must remain, otherwise
            // the fields are reset from the current colour.
            string hex = txtHex.Text.TrimStart('#');
            if (hex.Length != 6 || !int.TryParse(hex, System.Globalization.NumberStyles.HexNumber, null, out int valorHex))
            {
                ActualizarRgb();
                return;
            }

            // Splits the 24-bit value into bytes. For example, #1A2B3C gives r = 0x1A = 26, g =
            // 0x2B = 43, b = 0x3C = 60.
            int r = (valorHex >> 16) & 0xFF;
            int g = (valorHex >> 8) & 0xFF;
            int b = valorHex & 0xFF;

            DrawingColor colorActual = Config.EsSolapa ? _colorSecundario : _colorPrincipal;
            if (r == colorActual.R && g == colorActual.G && b == colorActual.B)
                return;

            _temaActual = -1;
            txtR.Text = r.ToString();
            txtG.Text = g.ToString();
            txtB.Text = b.ToString();

            DrawingColor color = DrawingColor.FromArgb(r, g, b);
            if (Config.EsSolapa)
            {
                _colorSecundario = color;
                Config.ColorSecundario = color;
                panelColorTab.Background = ColorToBrush(color);
            }
            else
            {
                _colorPrincipal = color;
                Config.ColorPrincipal = color;
                panelColor.Background = ColorToBrush(color);
            }

            DescartarModoImagenPersonal();

            ActualizarPreviewIcono();
            RefrescarBackupEmblemaSiAbierto();
        }

        private void OnHexLostFocus(object? sender, RoutedEventArgs e) => AplicarColorDesdeHex();

        private void OnHexGotFocus(object? sender, RoutedEventArgs e)
        {
            if (sender is TextBox tb) tb.SelectAll();
        }

        private void OnHexPreviewInput(object? sender, TextCompositionEventArgs e)
        {
            if (string.IsNullOrEmpty(e.Text)) return;
            char c = e.Text[0];
            TextBox tb = (TextBox)sender!;
            // A '#' is accepted only at the very start and only when the text has none yet. Any
            // other character must be a hex digit. The sender is assumed to be a TextBox.
            if (c == '#' && tb.CaretIndex == 0 && !tb.Text.Contains('#')) return;
            e.Handled = !Uri.IsHexDigit(c);
        }

        private void OnHexKeyDown(object? sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case InputKey.Enter:
                    AplicarColorDesdeHex();
                    e.Handled = true;
                    break;
                // Space switches the main/secondary selection instead of typing a space.
                case InputKey.Space:
                    AlternarPrincipalSolapa();
                    e.Handled = true;
                    break;
            }
        }

        private void OnMouseDownRueda(object? sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed) return;
            _arrastrandoRueda = true;
            // Captures the mouse so the drag keeps sampling outside the wheel image; the first
            // sample is taken on press.
            imgRuedaColores.CaptureMouse();
            LeerColorRueda(e.GetPosition(imgRuedaColores));
            e.Handled = true;
        }

        private void OnMouseMoveRueda(object? sender, MouseEventArgs e)
        {
            if (!_arrastrandoRueda || e.LeftButton != MouseButtonState.Pressed) return;
            LeerColorRueda(e.GetPosition(imgRuedaColores));
        }

        private void OnMouseUpRueda(object? sender, MouseButtonEventArgs e)
        {
            _arrastrandoRueda = false;
            imgRuedaColores.ReleaseMouseCapture();
        }

        private void LeerColorRueda(WpfPoint posWpf)
        {
            try
            {
                // Maps rendered coordinates to bitmap pixels by the size ratio. For example, a
                // 300-pixel-wide bitmap drawn 150 wide gives a scale of 2, so x = 40.6 maps to px
                // = 81.
                double escalaX = _ruedaBitmap.Width / imgRuedaColores.ActualWidth;
                double escalaY = _ruedaBitmap.Height / imgRuedaColores.ActualHeight;
                int px = (int)(posWpf.X * escalaX);
                int py = (int)(posWpf.Y * escalaY);

                // Clamping keeps the index inside the array when the pointer is dragged past the
                // image edge.
                px = Math.Clamp(px, 0, _ruedaBitmap.Width - 1);
                py = Math.Clamp(py, 0, _ruedaBitmap.Height - 1);

                int argb = _ruedaPixeles[py * _ruedaBitmap.Width + px];
                byte a = (byte)(argb >> 24);
                // Fully transparent pixels are ignored, so picking there leaves the colour
                // unchanged.
                if (a == 0) return;

                // The byte casts keep only the low eight bits of each shift, which pulls out R, G
                // and B.
                AplicarColorSeleccionado(DrawingColor.FromArgb((byte)(argb >> 16), (byte)(argb >> 8), (byte)argb));
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so a bad sample during a drag is dropped.
                Log.EscribirError(System.Reflection.MethodBase.GetCurrentMethod()?.Name, ex.ToString());
            }
        }

        // Al elegir un color a mano dejamos de estar en modo imagen personal.
        private void DescartarModoImagenPersonal()
        {
            // Calling this twice is harmless: the null-conditional Dispose skips an image already
            // cleared.
            Config.NombreIconoPersonal = null;
            Config.IconoPersonal = false;
            Config.ArchivoImagen = false;
            _imagenArrastrada?.Dispose();
            _imagenArrastrada = null;
            _imagenArrastradaPosicionada = false;
        }

        /// <summary>
        /// Routes a picked colour by the modifier held. Ctrl sets the window background, and Shift
        /// sets the sample background behind the icon. No modifier or Alt sets the main or
        /// secondary colour, and Alt forces the secondary one. The Ctrl and Shift paths neither
        /// leave personal-image mode nor refresh the preview.
        /// </summary>
        private void AplicarColorSeleccionado(DrawingColor color)
        {
            // Apenas se elige un color a mano deja de coincidir con los temas predefinidos.
            _temaActual = -1;

            // Worked out before the switch. Modifiers is compared for exact equality, so a
            // combination such as Ctrl+Shift falls to the default case as a main or secondary
            // pick.
            bool esSecundario = Config.EsSolapa || System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Alt;

            switch (System.Windows.Input.Keyboard.Modifiers)
            {
                case System.Windows.Input.ModifierKeys.Control:
                {
                    // The window background also drives the text colour of the group boxes and
                    // both multi-folder panels, so those are refreshed and a skin change is
                    // announced.
                    Config.ColorFondo = color;
                    RootBorder.Background = ColorToBrush(color);

                    ActualizarColorTextoGroupBoxes();
                    _panelMulticarpeta.ActualizarSkin();
                    _panelMulticarpetaSinc.ActualizarSkin();

                    Config.NotificarCambiarSkin();
                    break;
                }
                case System.Windows.Input.ModifierKeys.Shift:
                {
                    // The sample background is painted with the glass brush and saved, and the
                    // group box text colour is recomputed from it.
                    _colorFondoMuestra = color;
                    Config.ColorFondoMuestra = color;
                    fondoIcono.Background = ColorToGlassBrush(color);

                    ActualizarColorTextoGroupBoxes();
                    Config.NotificarCambiarSkin();
                    break;
                }
                default:
                {
                    if (esSecundario)
                    {
                        // An Alt pick writes the secondary colour even when the main colour is the
                        // one selected.
                        _colorSecundario = color;
                        Config.ColorSecundario = color;
                        panelColorTab.Background = ColorToBrush(color);
                    }
                    else
                    {
                        _colorPrincipal = color;
                        Config.ColorPrincipal = color;
                        panelColor.Background = ColorToBrush(color);
                    }

                    // The fields are filled directly from the picked colour, so no parse or clamp
                    // is needed here. They show only the colour EsSolapa selects: an Alt pick while
                    // the main colour is selected leaves them on the main colour.
                    if (esSecundario == Config.EsSolapa)
                    {
                        txtR.Text = color.R.ToString();
                        txtG.Text = color.G.ToString();
                        txtB.Text = color.B.ToString();
                        txtHex.Text = $"#{color.R:X2}{color.G:X2}{color.B:X2}";
                    }

                    // Si venía un PNG personal cargado para preview, lo descartamos: el color manual
                    // manda y la preview vuelve a la rueda/degradado normal.
                    DescartarModoImagenPersonal();

                    ActualizarPreviewIcono();
                    RefrescarBackupEmblemaSiAbierto();
                    break;
                }
            }
        }
    }
}
