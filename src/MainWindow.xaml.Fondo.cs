/*
 * Double-clicking the preview background cycles through a fixed set of sample colors, stores the
 * choice, clears the theme and repaints.
 */
using System.Drawing;
using System.Windows.Input;
using Color = System.Drawing.Color;

namespace CustomFolder4
{
    public partial class MainWindow
    {
        private void OnPreviewFondoClic(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount != 2) return;
            Color[] colores =
            [
                Color.White,
                Color.FromArgb(90, 89, 91),
                Color.FromArgb(255, 214, 125),
                Color.FromArgb(47, 63, 96),
                Color.Salmon,
                Color.FromArgb(130, 130, 130)
            ];

            // From the last index (5) it wraps to 1, not 0, so White is skipped once the cycle
            // wraps.
            if (_colorActualFondo >= colores.Length - 1)
                _colorActualFondo = 1;
            else
                _colorActualFondo++;

            // Setting the theme to -1 marks that a sample color, not a theme, now sets the
            // background.
            _temaActual = -1;
            _colorFondoMuestra = colores[_colorActualFondo];
            Config.ColorFondoMuestra = _colorFondoMuestra;
            fondoIcono.Background = ColorToGlassBrush(_colorFondoMuestra);
            ActualizarColorTextoGroupBoxes();
            Config.NotificarCambiarSkin();
        }
    }
}
