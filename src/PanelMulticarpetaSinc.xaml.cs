/*
 * Shows a side panel for the synchronized folders kept in Config.ListaCarpetasSinc, opened and
 * closed by Toggle next to the main window. Folders dropped onto the panel are checked, then added
 * both to that config list and to stackCarpetas as a row. Each row's delete button removes the
 * entry from both places. Every change to the list recomputes the count label. Skin and corner
 * settings follow the global Config events.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CustomFolder4.Properties;

namespace CustomFolder4
{
/// <summary>
/// Lógica de interacción para PanelMulticarpetaSinc.xaml
/// </summary>
public partial class PanelMulticarpetaSinc : VentanaBase
{
    // =========================================================
    // --- CONSTRUCTOR E INICIALIZACIÓN ---
    // =========================================================
    public PanelMulticarpetaSinc()
    {
        // InitializeComponent must run first because every later line touches named XAML elements
        // such as RootBorder and lblTitulo.
        InitializeComponent();

        Config.OnCambiarSkin += (_, _) => ActualizarSkin();
        Config.OnCambiarBordes += OnCambiarBordes;
        // Called directly so the current border setting is applied at construction, not only when
        // the event fires.
        OnCambiarBordes(null, EventArgs.Empty);
        lblTitulo.Text = Cadenas.MultiCarpeta_CarpetasSinc;
        lblMensaje.Text = Cadenas.MultiCarpeta_MensajeArrastrarNube;
        ActualizarSkin();
        ActualizarConteo();
    }
    
    // Redondeo de esquinas respetando el toggle global de bordes.
    private void OnCambiarBordes(object? sender, EventArgs e)
    {
        double r = Config.BordesRedondeados ? 6 : 0;
        RootBorder.CornerRadius = new CornerRadius(r);
        // The clip rectangle uses Width and Height as they are at this moment, so child content
        // such as the background image is cut to the same corner radius as the border.
        RootBorder.Clip = new RectangleGeometry(new Rect(0, 0, Width, Height), r, r);
    }


    // =========================================================
    // --- MANEJO DE VISIBILIDAD Y POSICIÓN EN PANTALLA ---
    // =========================================================
    public void Toggle(Window mainWindow)
    {
        // A visible panel is simply hidden; every other path below prepares and shows it.
        if (Visibility == Visibility.Visible) { Visibility = Visibility.Hidden; return; }

        // Owner is assigned only while it is still null.
        Owner ??= mainWindow;
        PositionNextTo(mainWindow);
        ActualizarSkin();
        // The rows are rebuilt from the config list on each show, so they match
        // Config.ListaCarpetasSinc at that moment.
        CargarDesdeConfig();
        Visibility = Visibility.Visible;
        Activate();
    }


    // Posiciona la ventana a la derecha si hay espacio en pantalla, o a la izquierda si no.
    private void PositionNextTo(Window mainWindow)
    {
        // Example with a 9 px gap: main Left 100 and Width 400 give left 509. If 509+260+9 runs
        // past the working area, the panel goes to 100-260-9 = -169, which is held at the working
        // area's left edge.
        double left = mainWindow.Left + mainWindow.Width + 9;
        Rect area = AreaTrabajo(mainWindow);
        if (left + Width + 9 > area.Right)
            left = mainWindow.Left - Width - 9;
        // Math.Max keeps the panel from starting left of the working area.
        Left = Math.Max(left, area.Left);
        Top = mainWindow.Top;
    }


    // =========================================================
    // --- TEMAS ---
    // =========================================================
    public void ActualizarSkin()
    {
        RootBorder.Background = ColorToBrush(Config.ColorFondo);
        // With a theme (IdTema > 0) the text uses ColorTitulo; without one it takes the dark or
        // white contrast of the background colour.
        var brushTexto = Config.IdTema > 0 ? ColorToBrush(Config.ColorTitulo) : ColorContraste(Config.ColorFondo);
        lblTitulo.Foreground  = brushTexto;
        lblConteo.Foreground  = brushTexto;
        lblMensaje.Foreground = brushTexto;
        AplicarTemaFondo(imgFondo);
        // Existing rows are recoloured because their chip and text colours depend on the theme and
        // background just changed.
        foreach (var child in stackCarpetas.Children)
            if (child is Border item) VentanaBase.ColorearItemCarpeta(item);
    }


    // =========================================================
    // --- GESTIÓN DE CARPETAS ---
    // =========================================================
    private void CargarDesdeConfig()
    {
        stackCarpetas.Children.Clear();
        foreach (var elemento in Config.ListaCarpetasSinc)
            stackCarpetas.Children.Add(CrearItemCarpeta(elemento));
        ActualizarConteo();
    }


    private void OnDragEnter(object sender, DragEventArgs e)
    {
        // Only file drops get the copy cursor; anything else shows the no-drop cursor.
        e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
        e.Handled = true;
    }


    private void OnDrop(object sender, DragEventArgs e)
    {
        if (!e.Data.GetDataPresent(DataFormats.FileDrop)) return;
        string[]? items = e.Data.GetData(DataFormats.FileDrop) as string[];
        if (items == null) return;
        foreach (string item in items)
        {
            // Dropped files are skipped silently; each folder without permission opens its own
            // modal message, and the others are added.
            if (!Archivos.EsCarpeta(item)) continue;
            if (!Archivos.PermisosCarpeta(item))
                new Mensaje(Config.MensajeCarpetaInvalida(item), Config.ColorTitulo, MessageBoxButton.OK, 0, false).ShowDialog();
            else
                AgregarCarpetaSinc(item);
        }
    }


    private void AgregarCarpetaSinc(string ruta)
    {
        // Paths are compared ignoring case, so dropping "C:\Docs" after "c:\docs" adds nothing.
        if (Config.ListaCarpetasSinc.Exists(e => e.Camino.Equals(ruta, StringComparison.OrdinalIgnoreCase)))
            return;

        string identificador = Archivos.DevolverNombreArchivo(Archivos.ObtieneIconoCloud(Path.Combine(ruta, Config.CarpetaPortable)));
        var elemento = new ElementoCarpetaSinc(ruta, identificador);
        Config.ListaCarpetasSinc.Add(elemento);
        // The element is added to the list before Config.AgregarCarpetaSinc runs, so that call
        // already sees it.
        Config.AgregarCarpetaSinc();

        stackCarpetas.Children.Add(CrearItemCarpeta(elemento));
        ActualizarConteo();
    }


    // Crea un item de la lista de carpetas con icono, nombre truncado y botón de eliminar.
    private Border CrearItemCarpeta(ElementoCarpetaSinc elemento)
    {
        // Appending a separator makes GetDirectoryName return the folder itself, so GetFileName
        // gives its last segment: "C:\Docs\Work" becomes "C:\Docs\Work\", then "C:\Docs\Work",
        // then "Work".
        string? nombre = elemento.Carpeta ?? Path.GetFileName(Path.GetDirectoryName(elemento.Camino + "\\"));

        var item = new Border
        {
            Height = 52,
            Margin = new Thickness(2, 2, 2, 2),
            CornerRadius = new CornerRadius(3),
            ToolTip = elemento.Icono ?? elemento.Camino,
            Tag = elemento
        };

        var grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        // The three columns are a fixed 40 px for the icon, the remaining width for the name, and
        // 26 px for the delete button.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(26) });

        // Icono compartido para todas las entradas del panel.
        var iconoImg = new Image
        {
            Source = new BitmapImage(new Uri("pack://application:,,,/Resources/pngCarpetas.png")),
            Width  = 28,
            Height = 28,
            Stretch = Stretch.Uniform,
            Margin = new Thickness(4, 12, 4, 12),
            ToolTip = elemento.Icono
        };
        Grid.SetColumn(iconoImg, 0);

        // Nombre truncado para evitar desbordamiento horizontal en el panel.
        string? nombreCorto = nombre != null && nombre.Length > 22 ? nombre[..22] : nombre;
        // A 30-character name is cut to its first 22 characters; CharacterEllipsis adds "…" only
        // if even that does not fit the column.
        var lbl = new TextBlock
        {
            Text = nombreCorto,
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 11,
            TextTrimming = TextTrimming.CharacterEllipsis,
            Margin = new Thickness(0, 0, 4, 0),
            ToolTip = elemento.Icono ?? elemento.Camino,
        };
        Grid.SetColumn(lbl, 1);

        var btnEliminar = new Image
        {
            Source = new BitmapImage(new Uri("pack://application:,,,/Resources/btnEliminar.png")),
            Width   = 18,
            Height  = 18,
            Stretch = Stretch.Uniform,
            Cursor  = Cursors.Hand,
            VerticalAlignment = VerticalAlignment.Top,
            Margin  = new Thickness(0, 4, 4, 0)
        };
        Grid.SetColumn(btnEliminar, 2);
        // The lambda captures this row and its element, so the delete button removes exactly the
        // pair it was built with.
        btnEliminar.MouseLeftButtonDown += (_, _) => EliminarCarpeta(item, elemento);

        // Only the right button opens the folder; other buttons do nothing here.
        item.MouseDown += (_, e) =>
        {
            if (e.ChangedButton == MouseButton.Right)
                Archivos.AbrirCarpeta(elemento.Camino);
        };

        grid.Children.Add(iconoImg);
        grid.Children.Add(lbl);
        grid.Children.Add(btnEliminar);
        item.Child = grid;

        // Colours are set once at creation; later theme changes reach the row through
        // ActualizarSkin.
        VentanaBase.ColorearItemCarpeta(item);
        return item;
    }


    private void EliminarCarpeta(Border item, ElementoCarpetaSinc elemento)
    {
        // The row and the element are removed by reference before EliminarCarpetaSinc runs, so
        // that call sees the list without this entry.
        stackCarpetas.Children.Remove(item);
        Config.ListaCarpetasSinc.Remove(elemento);
        Config.EliminarCarpetaSinc();
        ActualizarConteo();
    }


    /// <summary>
    /// The label is the localized caption, a space and the list size, so three folders end in " 3".
    /// </summary>
    private void ActualizarConteo() => lblConteo.Text = Cadenas.MultiCarpeta_Carpetas + " " + Config.ListaCarpetasSinc.Count;


    private void OnCerrar(object sender, MouseButtonEventArgs e)
    {
        // The panel is hidden, not closed, so Toggle can show the same instance again; the main
        // window is told the panel was closed.
        Visibility = Visibility.Hidden;
        MainWindow.Instance?.OnPanelCarpetasCerrado();
    }
}
}
