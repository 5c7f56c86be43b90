/*
 * Shows a modal help dialog listing the keyboard shortcuts. The constructor turns each key/action
 * pair from Atajos into a two-column row and adds it to panelAtajos, alternating the row
 * backgrounds. Mostrar then sets the owner, the title, the column headers and the button text from
 * Cadenas and opens the dialog. F1, Escape or the close button closes it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CustomFolder4;

public partial class AyudaAtajos : Window
{
    // Fondos alternos de las filas y colores del texto de la tabla
    /// <summary>
    /// The two brushes alternate by row index, so even rows get the darker grey and odd rows the
    /// lighter one.
    /// </summary>
    private static readonly Brush[] _fondosFila =
    [
        new SolidColorBrush(Color.FromRgb(222, 222, 222)),
        new SolidColorBrush(Color.FromRgb(239, 239, 239)),
    ];

    /// <summary>
    /// Key names are drawn in black and descriptions in a mid grey, so the key column stands out.
    /// </summary>
    private static readonly Brush _brushTecla = Brushes.Black;
    private static readonly Brush _brushAccion = new SolidColorBrush(Color.FromRgb(85, 85, 85));

    public AyudaAtajos()
    {
        InitializeComponent();
        // Rows are built once per instance, reading the Cadenas texts in effect when the dialog is
        // constructed.
        ConstruirFilas();
    }

    // ── Datos de atajos de teclado ──────────────────────────────────────────

    private static (string tecla, string accion)[] Atajos() =>
    [
        (Cadenas.Ayuda_TeclaEspacio,  Cadenas.Ayuda_AlternarColor),
        ("T / Shift+T",               Cadenas.Ayuda_FondoDecorativo),
        ("C / Shift+C",               Cadenas.Ayuda_SiguientePaleta),
        ("Y / Shift+Y",               Cadenas.Ayuda_SiguienteEsquema),
        ("Z / X",                     Cadenas.Ayuda_Plantilla),
        ("V",                         Cadenas.Ayuda_Rotar),
        ("F",                         Cadenas.Ayuda_PanelCarpetas),
        ("E",                         Cadenas.Ayuda_PanelEmblemas),
        ("I",                         Cadenas.Ayuda_PanelIconos),
        ("G",                         Cadenas.Ayuda_PanelConfig),
        ("M",                         Cadenas.Ayuda_MenuContextual),
        ("F1",                        Cadenas.Ayuda_MostrarAyuda),
        ("Esc",                       Cadenas.Ayuda_CerrarPanel),
        ("Alt+F4",                    Cadenas.Ayuda_GuardarCerrar),
    ];

    // ── Construcción de las filas de la tabla ───────────────────────────────

    private void ConstruirFilas()
    {
        int idx = 0;
        foreach (var (tecla, accion) in Atajos())
        {
            // The index wraps over the two brushes: row 0 gets (222,222,222), row 1 gets
            // (239,239,239), and row 3 gets the lighter one again.
            var fondo = _fondosFila[idx % _fondosFila.Length];

            var fila = new Grid();
            // Each row is its own Grid, so the fixed 120-unit key column keeps the columns aligned
            // from row to row, and the star column takes the remaining width.
            fila.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(120) });
            fila.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            AgregarCelda(fila, 0, tecla, _brushTecla, fondo);
            AgregarCelda(fila, 1, accion, _brushAccion, fondo);

            panelAtajos.Children.Add(fila);
            idx++;
        }
    }

    private static void AgregarCelda(Grid fila, int col, string texto, Brush color, Brush fondo)
    {
        // The half-unit margin leaves a thin gap around each cell, and the padding keeps the text
        // off the cell edges.
        var borde = new System.Windows.Controls.Border
        {
            Background = fondo,
            Margin = new Thickness(0.5),
            Padding = new Thickness(6, 5, 8, 5),
        };

        var bloque = new TextBlock
        {
            Text = texto,
            FontSize = 12,
            Foreground = color,
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center,
        };

        borde.Child = bloque;
        Grid.SetColumn(borde, col);
        fila.Children.Add(borde);
    }

    // ── Cabeceras de idioma ──────────────────────────────────────────

    internal void Mostrar(Window owner)
    {
        // Setting Owner ties the modal dialog to the calling window.
        Owner = owner;
        Title = Cadenas.Ayuda_Titulo;
        lblColTecla.Text = Cadenas.Ayuda_ColTecla;
        lblColAccion.Text = Cadenas.Ayuda_ColAccion;
        btnCerrar.Content = Cadenas.Ayuda_Cerrar;
        ShowDialog();
    }

    // ── Interacción ─────────────────────────────────────────────────────────

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        // F1 opens the help and also closes it, so the same key toggles the dialog; Escape closes
        // it as well.
        if (e.Key is Key.F1 or Key.Escape)
            Close();
    }

    private void OnCerrarBoton(object sender, RoutedEventArgs e)
        => Close();
}
