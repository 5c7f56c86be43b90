/*
 * Builds the palette and personal-color swatch grids on two canvases and handles clicks on their
 * swatches. Each rebuild first removes every canvas child after the first, then adds one clickable
 * rectangle per color starting at array index 1, wrapping into rows. Palette swatches carry their
 * color in Tag and apply it directly. Personal swatches carry their slot index instead, so the
 * mouse wheel and right click can write that slot of Config.ColoresFavoritos and save the
 * configuration. The folder-name label is derived separately from Config.ListaCarpetas.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Drawing.Color;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace CustomFolder4;

public partial class MainWindow
{
    #region Paletas
    private void ConstruirPaleta(Color[] colores)
    {
        while (canvasPaleta.Children.Count > 1) canvasPaleta.Children.RemoveAt(1);

        lblPaletaNombre.Text = $"{Cadenas.Programa_PaletaLabel} {Paletas.NombrePaletaActual}";

        var col = 0;
        var row = 0;
        // Index 0 is skipped, so an array of one color draws nothing.
        for(var i = 1; i < colores.Length; i++)
        {
            var c = colores[i];
            var rect = new Rectangle
            {
                Width = 14,
                Height = 14,
                Fill = ColorToBrush(c),
                Stroke = Brushes.Gray,
                StrokeThickness = 0.5,
                Cursor = Cursors.Hand,
                Tag = c
            };

            // Each cell is 15 px apart from a 16/15 offset, e.g. col 2, row 1 lands at left 46,
            // top 30.
            Canvas.SetLeft(rect, 16 + col * 15);
            Canvas.SetTop(rect, 15 + row * 15);
            rect.MouseLeftButtonDown += OnSeleccionaPaleta;
            canvasPaleta.Children.Add(rect);

            col++;
            // Wraps to a new row after Paletas.CantidadPorLinea swatches.
            if (col >= Paletas.CantidadPorLinea) { col = 0; row++; }
        }
    }

    private void OnSeleccionaPaleta(object sender, MouseButtonEventArgs e)
    {
        if (sender is not Rectangle { Tag: Color c }) return;
        AplicarColorSeleccionado(c);
    }
    #endregion

    #region Personales
    private void ConstruirPersonales(Color[] coloresFav)
    {
        while (canvasPersonal.Children.Count > 1) canvasPersonal.Children.RemoveAt(1);

        lblFavoritosNombre.Text = Cadenas.Programa_FavoritosNombre;

        var col = 0;
        var row = 0;
        // At most 30 slots (indexes 1 to 30), ten per row, so up to three rows.
        for(var i = 1; i < coloresFav.Length && i <= 30; i++)
        {
            var c = coloresFav[i];

            // Tag holds the slot index, not the color, because the wheel and right-click handlers
            // must know which entry of ColoresFavoritos to overwrite.
            var rect = new Rectangle
            {
                Width = 13,
                Height = 13,
                Fill = ColorToBrush(c),
                Stroke = Brushes.Gray,
                StrokeThickness = 0.5,
                Cursor = Cursors.Hand,
                Tag = i
            };

            Canvas.SetLeft(rect, 16 + col * 16);
            Canvas.SetTop(rect, 16 + row * 16);
            rect.MouseLeftButtonDown += OnUsarColorPersonal;
            rect.MouseWheel += OnGuardarColorSlot;
            rect.MouseRightButtonDown += OnEliminarColorSlot;
            canvasPersonal.Children.Add(rect);

            col++;
            if (col >= 10) { col = 0; row++; }
        }
    }

    private void OnUsarColorPersonal(object sender, MouseButtonEventArgs e)
    {
        // The color is read back from the brush because Tag holds the index; the result is rebuilt
        // as opaque RGB.
        if (sender is not Rectangle { Fill: SolidColorBrush sb }) return;
        var mc = sb.Color;
        AplicarColorSeleccionado(Color.FromArgb(mc.R, mc.G, mc.B));
    }

    private void OnGuardarColorSlot(object sender, MouseWheelEventArgs e)
    {
        if (sender is not Rectangle rect) return;
        // Which color is stored depends on whether the flap mode is active.
        var colorActual = Config.EsSolapa ? _colorSecundario : _colorPrincipal;
        rect.Fill = ColorToBrush(colorActual);
        var idx = (int)rect.Tag;
        // The bound check keeps a slot index beyond the stored favorites from throwing; the swatch
        // still repaints.
        if (idx < Config.ColoresFavoritos.Length) Config.ColoresFavoritos[idx] = colorActual;
        Config.GuardarConfiguracion();
    }

    private static void OnEliminarColorSlot(object sender, MouseButtonEventArgs e)
    {
        // Marked handled before any check so the right click is not processed further up the tree.
        e.Handled = true;
        if (sender is not Rectangle rect) return;
        rect.Fill = Brushes.White;
        var idx = (int)rect.Tag;
        if (idx < Config.ColoresFavoritos.Length) Config.ColoresFavoritos[idx] = Color.White;
        Config.GuardarConfiguracion();
    }

    internal void ActualizarNombreCarpeta()
    {
        var cantidad = Config.ListaCarpetas.Count;

        // For one folder, a trailing backslash is appended so GetDirectoryName returns the folder
        // itself, e.g. "C:\Music\Rock" gives "Rock"; names over 25 characters keep the first 25
        // plus "(...)". Several folders show the count followed by the string with colons removed.
        var nombre = cantidad switch
        {
            0 => string.Empty,
            1 => System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(Config.ListaCarpetas[0] + "\\"))
                           is string n ? (n.Length > 25 ? n[..25] + "(...)" : n) : string.Empty,
            _ => $"{cantidad} {Cadenas.MultiCarpeta_Carpetas.Replace(":", string.Empty).Trim()}",
        };

        tbNombreCarpeta.Text = nombre.ToUpperInvariant();
    }
    #endregion
}
