using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace CustomFolder4;

/// <summary>
/// Contiene los métodos que pintan la plantilla de la carpeta y escriben el icono .ico.
/// Every method returns a new 32 bpp ARGB bitmap and leaves its inputs usable.
/// </summary>
internal static class Imagenes
{
    private const int Lado = 256;

    /// <summary>
    /// Sizes written into each .ico, largest first. 256 is stored as 0 in the directory entry.
    /// </summary>
    private static readonly int[] TamanosIcono = [256, 48, 32, 16];

    /// <summary>
    /// Degradado lineal de 256×256 de c1 a c2. The angle runs clockwise from the +X axis, as the
    /// gradient dial draws it: 90 goes from top to bottom.
    /// </summary>
    public static Bitmap CrearGradiente(Color c1, Color c2, int angulo)
    {
        var bmp = new Bitmap(Lado, Lado, PixelFormat.Format32bppArgb);
        using var g = Graphics.FromImage(bmp);
        using var brush = new LinearGradientBrush(new Rectangle(0, 0, Lado, Lado), c1, c2, angulo);
        g.FillRectangle(brush, 0, 0, Lado, Lado);
        return bmp;
    }

    /// <summary>
    /// Pinta la máscara con la imagen: the result has the mask's size, the image's colours (scaled
    /// to that size) and the mask's alpha times the image's, so it is transparent outside the mask.
    /// </summary>
    public static Bitmap PintarConImagen(Bitmap mascara, Bitmap imagen)
    {
        var resultado = new Bitmap(mascara.Width, mascara.Height, PixelFormat.Format32bppArgb);
        using (var g = Graphics.FromImage(resultado))
        {
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.DrawImage(imagen, 0, 0, mascara.Width, mascara.Height);
        }

        int[] colores = LeerPixeles(resultado);
        int[] alfas = LeerPixeles(mascara);
        for (int i = 0; i < colores.Length; i++)
        {
            // Alpha is the top byte of each packed ARGB pixel.
            uint alfa = ((uint)alfas[i] >> 24) * ((uint)colores[i] >> 24) / 255;
            colores[i] = (int)((alfa << 24) | ((uint)colores[i] & 0x00FFFFFF));
        }

        EscribirPixeles(resultado, colores);
        return resultado;
    }

    /// <summary>
    /// Monta la carpeta por capas sobre 256×256, always in the order fondo1, body, fondo2, tab,
    /// final1, then turns the whole by modo.
    /// </summary>
    public static Bitmap ArmarCarpeta(Image interiorSolapa, Image interiorCuerpo, RotateFlipType modo,
        Bitmap fondo1, Bitmap fondo2, Bitmap final1)
    {
        var carpeta = new Bitmap(Lado, Lado, PixelFormat.Format32bppArgb);
        using (var g = Graphics.FromImage(carpeta))
        {
            foreach (Image capa in new[] { fondo1, interiorCuerpo, fondo2, interiorSolapa, final1 })
            {
                g.DrawImage(capa, 0, 0, Lado, Lado);
            }
        }

        carpeta.RotateFlip(modo);
        return carpeta;
    }

    /// <summary>
    /// Pinta la plantilla con colores: the body (mascara1) gets the gradient principal→secundario,
    /// or plain principal when anguloDegradado is negative; the tab (mascara2) gets colorSolapa.
    /// </summary>
    public static Bitmap PintarIcono(Color principal, Color secundario, int anguloDegradado, Color colorSolapa,
        RotateFlipType modo, Bitmap mascara1, Bitmap mascara2, Bitmap fondo1, Bitmap fondo2, Bitmap final1)
    {
        using Bitmap relleno = anguloDegradado < 0
            ? ColorSolido(principal)
            : CrearGradiente(principal, secundario, anguloDegradado);
        using Bitmap colorTab = ColorSolido(colorSolapa);
        using Bitmap cuerpo = PintarConImagen(mascara1, relleno);
        using Bitmap solapa = PintarConImagen(mascara2, colorTab);
        return ArmarCarpeta(solapa, cuerpo, modo, fondo1, fondo2, final1);
    }

    /// <summary>
    /// Ajusta la imagen a ancho×alto keeping its proportions, centred on a transparent bitmap of
    /// that size. Null when there is no image to read; the caller then keeps what it showed.
    /// </summary>
    public static Image? ValidarImagen(Image? imagen, int ancho, int alto)
    {
        try
        {
            if (imagen is null || imagen.Width == 0 || imagen.Height == 0)
            {
                return null;
            }

            double escala = Math.Min((double)ancho / imagen.Width, (double)alto / imagen.Height);
            int w = Math.Max(1, (int)Math.Round(imagen.Width * escala));
            int h = Math.Max(1, (int)Math.Round(imagen.Height * escala));

            var resultado = new Bitmap(ancho, alto, PixelFormat.Format32bppArgb);
            using var g = Graphics.FromImage(resultado);
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.DrawImage(imagen, (ancho - w) / 2, (alto - h) / 2, w, h);
            return resultado;
        }
        catch (Exception ex)
        {
            Log.EscribirError(nameof(ValidarImagen), ex.ToString());
            return null;
        }
    }

    /// <summary>
    /// Reduce el emblema, proportions kept, so that neither side passes Config.MaxResolucionEmblema.
    /// </summary>
    public static Bitmap ValidarEmblema(Bitmap original)
    {
        double escala = Math.Min(1.0, (double)Config.MaxResolucionEmblema / Math.Max(original.Width, original.Height));
        int w = Math.Max(1, (int)Math.Round(original.Width * escala));
        int h = Math.Max(1, (int)Math.Round(original.Height * escala));

        var resultado = new Bitmap(w, h, PixelFormat.Format32bppArgb);
        using var g = Graphics.FromImage(resultado);
        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
        g.DrawImage(original, 0, 0, w, h);
        return resultado;
    }

    /// <summary>
    /// Copia de fondo con encima dibujada en posicion, a su tamaño.
    /// </summary>
    public static Bitmap Combinar(Image fondo, Bitmap encima, Point posicion)
    {
        var resultado = new Bitmap(fondo.Width, fondo.Height, PixelFormat.Format32bppArgb);
        using var g = Graphics.FromImage(resultado);
        g.DrawImage(fondo, 0, 0, fondo.Width, fondo.Height);
        g.DrawImage(encima, posicion.X, posicion.Y, encima.Width, encima.Height);
        return resultado;
    }

    /// <summary>
    /// Escribe la imagen como icono de Windows: one PNG-compressed entry for each size of
    /// TamanosIcono. The folder is created when missing; any failure throws to the caller.
    /// </summary>
    public static void ConvertirAIcono(Image imagen, string rutaIco)
    {
        var entradas = new List<byte[]>();
        foreach (int lado in TamanosIcono)
        {
            using var bmp = new Bitmap(lado, lado, PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(bmp))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(imagen, 0, 0, lado, lado);
            }

            using var png = new MemoryStream();
            bmp.Save(png, ImageFormat.Png);
            entradas.Add(png.ToArray());
        }

        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(rutaIco))!);
        using var fs = new FileStream(rutaIco, FileMode.Create, FileAccess.Write);
        using var w = new BinaryWriter(fs);
        // ICONDIR: reserved 0, type 1 (icon), image count.
        w.Write((ushort)0);
        w.Write((ushort)1);
        w.Write((ushort)entradas.Count);
        // Image data follows the 6-byte header and one 16-byte ICONDIRENTRY per image.
        int offset = 6 + 16 * entradas.Count;
        for (int i = 0; i < entradas.Count; i++)
        {
            byte lado = (byte)(TamanosIcono[i] == 256 ? 0 : TamanosIcono[i]);
            w.Write(lado);          // width
            w.Write(lado);          // height
            w.Write((byte)0);       // colour count
            w.Write((byte)0);       // reserved
            w.Write((ushort)1);     // planes
            w.Write((ushort)32);    // bits per pixel
            w.Write(entradas[i].Length);
            w.Write(offset);
            offset += entradas[i].Length;
        }

        foreach (byte[] datos in entradas)
        {
            w.Write(datos);
        }
    }

    private static Bitmap ColorSolido(Color color)
    {
        var bmp = new Bitmap(Lado, Lado, PixelFormat.Format32bppArgb);
        using var g = Graphics.FromImage(bmp);
        g.Clear(color);
        return bmp;
    }

    /// <summary>
    /// Pixels as packed ARGB ints, row by row.
    /// </summary>
    internal static int[] LeerPixeles(Bitmap bmp)
    {
        var datos = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        try
        {
            int[] pixeles = new int[bmp.Width * bmp.Height];
            // The stride of a 32 bpp bitmap is exactly four bytes a pixel, so the rows are contiguous.
            Marshal.Copy(datos.Scan0, pixeles, 0, pixeles.Length);
            return pixeles;
        }
        finally
        {
            bmp.UnlockBits(datos);
        }
    }

    private static void EscribirPixeles(Bitmap bmp, int[] pixeles)
    {
        var datos = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
        Marshal.Copy(pixeles, 0, datos.Scan0, pixeles.Length);
        bmp.UnlockBits(datos);
    }
}
