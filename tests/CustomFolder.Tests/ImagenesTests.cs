/*
 * Checks the image pipeline in Imagenes: PintarIcono colouring template layers into a 256×256
 * folder, ConvertirAIcono writing a readable .ico, ValidarImagen and ValidarEmblema resizing
 * inputs, and Combinar overlaying one bitmap on another. Pintar builds its layers with Capa: the
 * body covers rows 64 to 191 across the full width, the tab covers the top-left 128×64 block, and
 * the other three layers are empty. Pixel probes then tell body, tab and transparent areas apart.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace CustomFolder4.Tests;

public class ImagenesTests
{
    /// <summary>
    /// Three clearly different colours let each probed pixel be traced to the body, a gradient end
    /// or the tab.
    /// </summary>
    private static readonly Color Principal = Color.FromArgb(200, 40, 40);
    private static readonly Color Secundario = Color.FromArgb(40, 40, 200);
    private static readonly Color Solapa = Color.FromArgb(40, 200, 40);

    /// <summary>
    /// A 256×256 layer that is opaque inside the rectangle and transparent elsewhere.
    /// </summary>
    private static Bitmap Capa(Rectangle opaco)
    {
        var bmp = new Bitmap(256, 256, PixelFormat.Format32bppArgb);
        using var g = Graphics.FromImage(bmp);
        g.FillRectangle(Brushes.White, opaco);
        return bmp;
    }

    /// <summary>
    /// The arguments are, in order: main colour, secondary colour, gradient angle, tab colour, flip
    /// mode, then the body layer, the tab layer and three empty layers.
    /// </summary>
    private static Bitmap Pintar(int angulo, RotateFlipType modo) =>
        Imagenes.PintarIcono(Principal, Secundario, angulo, Solapa, modo,
            Capa(new Rectangle(0, 64, 256, 128)), Capa(new Rectangle(0, 0, 128, 64)),
            Capa(Rectangle.Empty), Capa(Rectangle.Empty), Capa(Rectangle.Empty));

    /// <summary>
    /// Requires a fully opaque pixel whose summed channel difference is at most 24, which leaves
    /// room for gradient interpolation at the edges.
    /// </summary>
    private static void Cerca(Color esperado, Color real)
    {
        Assert.Equal(255, real.A);
        Assert.InRange(Math.Abs(esperado.R - real.R) + Math.Abs(esperado.G - real.G) + Math.Abs(esperado.B - real.B), 0, 24);
    }

    [Fact]
    public void PintarIcono_PintaCuerpoYSolapaYDejaTransparenteElResto()
    {
        using Bitmap plano = Pintar(-1, RotateFlipType.RotateNoneFlipNone);
        Assert.Equal(new Size(256, 256), plano.Size);
        // An angle of -1 gives a flat fill, so both the centre and the left edge of the body match
        // the main colour exactly.
        Assert.Equal(Principal.ToArgb(), plano.GetPixel(128, 128).ToArgb());
        Assert.Equal(Principal.ToArgb(), plano.GetPixel(5, 128).ToArgb());
        Assert.Equal(Solapa.ToArgb(), plano.GetPixel(10, 10).ToArgb());
        // (200,10) is right of the tab and (128,250) is below the body, so both stay transparent.
        Assert.Equal(0, plano.GetPixel(200, 10).A);
        Assert.Equal(0, plano.GetPixel(128, 250).A);

        // With a gradient at 0 degrees the body runs from the main colour on the left to the
        // secondary on the right.
        using Bitmap degradado = Pintar(0, RotateFlipType.RotateNoneFlipNone);
        Cerca(Principal, degradado.GetPixel(0, 128));
        Cerca(Secundario, degradado.GetPixel(255, 128));
        Assert.Equal(Solapa.ToArgb(), degradado.GetPixel(10, 10).ToArgb());

        // The template's flip mirrors the whole folder: the tab moves to the bottom right.
        using Bitmap volteado = Pintar(-1, RotateFlipType.RotateNoneFlipXY);
        // After FlipXY the tab block sits at the bottom right, so (245,245) is tab colour.
        // (10,245) is below the mirrored body and stays transparent.
        Assert.Equal(Solapa.ToArgb(), volteado.GetPixel(245, 245).ToArgb());
        Assert.Equal(0, volteado.GetPixel(10, 245).A);
    }

    [Fact]
    public void ConvertirAIcono_EscribeUnIcoDe256QueSeLeeConLosMismosPixeles()
    {
        using var imagen = new Bitmap(256, 256, PixelFormat.Format32bppArgb);
        // Only the diagonal is painted, each pixel with a distinct colour; the rest stays
        // transparent.
        for (int x = 0; x < 256; x++)
            imagen.SetPixel(x, x, Color.FromArgb(255, x, 255 - x, 128));
        string ruta = Path.Combine(Entorno.CarpetaTemporal(), "Art", "prueba.ico");

        Imagenes.ConvertirAIcono(imagen, ruta);

        byte[] datos = File.ReadAllBytes(ruta);
        // The ICO header holds reserved 0, then type 1 for an icon, then the image count.
        // Directory entries of 16 bytes follow from offset 6.
        Assert.Equal(0, BitConverter.ToUInt16(datos, 0));
        Assert.Equal(1, BitConverter.ToUInt16(datos, 2));
        int cantidad = BitConverter.ToUInt16(datos, 4);
        // A width byte and height byte of 0 mean 256, so this finds the single 256-pixel entry.
        // The second entry, for example, would start at 6 + 16 = 22.
        int entrada = Enumerable.Range(0, cantidad).Select(i => 6 + 16 * i).Single(e => datos[e] == 0 && datos[e + 1] == 0);
        // Bytes 8 and 12 of the entry hold the image's byte length and its offset in the file,
        // which the MemoryStream then slices out.
        int largo = BitConverter.ToInt32(datos, entrada + 8);
        int desde = BitConverter.ToInt32(datos, entrada + 12);
        using var leida = new Bitmap(new MemoryStream(datos, desde, largo));
        Assert.Equal(new Size(256, 256), leida.Size);
        foreach (int i in new[] { 0, 77, 255 })
        {
            Assert.Equal(imagen.GetPixel(i, i), leida.GetPixel(i, i));
            // (i, (i+128) mod 256) is off the diagonal. For i = 77 that is (77,205), which must
            // stay transparent.
            Assert.Equal(0, leida.GetPixel(i, (i + 128) % 256).A);
        }
    }

    [Fact]
    public void ConvertirAIcono_SinImagen_Lanza()
    {
        string ruta = Path.Combine(Entorno.CarpetaTemporal(), "nada.ico");
        Assert.ThrowsAny<Exception>(() => Imagenes.ConvertirAIcono(null!, ruta));
    }

    [Fact]
    public void ValidarImagen_EncajaConservandoLasProporciones()
    {
        using var ancha = new Bitmap(512, 256);
        using (var g = Graphics.FromImage(ancha))
            g.Clear(Color.Red);

        // A 512×256 image fitted into 256×256 keeps its 2:1 ratio, so it becomes 256 wide and 128
        // high. Rows 10 and 245 are transparent, while row 66 is inside the red band.
        using var resultado = (Bitmap)Imagenes.ValidarImagen(ancha, 256, 256)!;

        Assert.Equal(new Size(256, 256), resultado.Size);
        Assert.Equal(Color.Red.ToArgb(), resultado.GetPixel(128, 128).ToArgb());
        Assert.Equal(Color.Red.ToArgb(), resultado.GetPixel(128, 66).ToArgb());
        Assert.Equal(0, resultado.GetPixel(128, 10).A);
        Assert.Equal(0, resultado.GetPixel(128, 245).A);
        // A null image gives null instead of an exception.
        Assert.Null(Imagenes.ValidarImagen(null, 256, 256));
    }

    [Fact]
    public void ValidarEmblema_ReduceHasta160()
    {
        using var grande = new Bitmap(320, 200);
        // 320×200 is halved to 160×100, so the longer side becomes 160. An image already within
        // 160 keeps its size.
        using var reducido = Imagenes.ValidarEmblema(grande);
        Assert.Equal(new Size(160, 100), reducido.Size);

        using var pequeno = new Bitmap(100, 50);
        using var igual = Imagenes.ValidarEmblema(pequeno);
        Assert.Equal(new Size(100, 50), igual.Size);
    }

    [Fact]
    public void Combinar_DibujaEncimaEnLaPosicion()
    {
        using var fondo = new Bitmap(100, 100);
        using (var g = Graphics.FromImage(fondo))
            g.Clear(Color.White);
        using var encima = new Bitmap(10, 10);
        using (var g = Graphics.FromImage(encima))
            g.Clear(Color.Red);

        using Bitmap combinado = Imagenes.Combinar(fondo, encima, new Point(20, 30));

        Assert.Equal(new Size(100, 100), combinado.Size);
        // The 10×10 red block at (20,30) covers x 20 to 29 and y 30 to 39, so (25,35) is inside it
        // and (15,35) is not.
        Assert.Equal(Color.Red.ToArgb(), combinado.GetPixel(25, 35).ToArgb());
        Assert.Equal(Color.White.ToArgb(), combinado.GetPixel(15, 35).ToArgb());
        // The background keeps its original pixels, so Combinar draws onto a new bitmap.
        Assert.Equal(Color.White.ToArgb(), fondo.GetPixel(25, 35).ToArgb());
    }
}
