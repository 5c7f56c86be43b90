/*
 * Covers the smaller pieces: palette lookup by id, flip-mode cycling per template style, accepted
 * drop extensions, the preview image's backup and restore, and localized strings. These tests do
 * not call Entorno.Nuevo; they set the static state they read themselves.
 */
using System.Drawing;
using System.Globalization;
using System.Reflection;
using Xunit;

namespace CustomFolder4.Tests;

public class VariosTests
{
    [Fact]
    public void DevolverPaleta_RecorreCadaIdYPoneSuNombre()
    {
        var nombres = new HashSet<string>();
        for (int id = 1; id <= Paletas.CantidadPaletas(); id++)
        {
            // DevolverPaleta also sets NombrePaletaActual, so the name is read right after each
            // call. Adding it to a set proves every name is distinct.
            Color[] colores = Paletas.DevolverPaleta(id);
            // Slot 0 is skipped; each palette has 20 or 30 usable colours after it, all opaque.
            Assert.Contains(colores.Length - 1, new[] { 20, 30 });
            Assert.All(colores.Skip(1), c => Assert.Equal(255, c.A));
            Assert.True(nombres.Add(Paletas.NombrePaletaActual));
        }

        Assert.DoesNotContain("", nombres);
    }

    [Fact]
    public void ObtenerModoRotadoSiguiente_CiclaDentroDelMaxModoDeCadaPlantilla()
    {
        (int estilo, RotateFlipType[] ciclo)[] casos =
        [
            (1, [RotateFlipType.RotateNoneFlipNone, RotateFlipType.RotateNoneFlipX, RotateFlipType.RotateNoneFlipY]),
            (2, [RotateFlipType.RotateNoneFlipNone, RotateFlipType.RotateNoneFlipX]),
            (4, [RotateFlipType.RotateNoneFlipNone])
        ];
        // Each style's array is its cycle in order, and the mode after the last one wraps to the
        // first. Style 4 has a single mode, which maps to itself.
        foreach (var (estilo, ciclo) in casos)
        {
            IconoPredefinido.Estilo = estilo;
            for (int i = 0; i < ciclo.Length; i++)
                Assert.Equal(ciclo[(i + 1) % ciclo.Length], IconoPredefinido.ObtenerModoRotadoSiguiente(ciclo[i]));
        }

        // This reflects style 4, the last one set, whose single mode leaves rotation disabled.
        Assert.False(IconoPredefinido.RotarEnabled);
    }

    [Fact]
    public void ArchivosSoltados_SeAdmitenSegunSuExtension()
    {
        // Icons panel: PNG or ICO; preview: JPG, JPEG or PNG; emblems: PNG only. Case is ignored.
        Assert.True(Archivos.EsImagenValida("a.ICO") && Archivos.EsImagenValida("a.png"));
        Assert.False(Archivos.EsImagenValida("a.jpg"));
        Assert.True(Archivos.EsImagenArrastrable("a.Jpeg") && Archivos.EsImagenArrastrable("a.jpg") && Archivos.EsImagenArrastrable("a.PNG"));
        Assert.False(Archivos.EsImagenArrastrable("a.ico"));
        Assert.True(Archivos.EsEmblemaPng("a.Png"));
        Assert.False(Archivos.EsEmblemaPng("a.ico"));
    }

    [Fact]
    public void IconoMuestra_RestablecerDevuelveLaCopiaYLaConserva()
    {
        var original = new Bitmap(4, 4);
        original.SetPixel(1, 1, Color.Red);
        IconoMuestra.ImagenIcono = original;
        // BackupImagen keeps a copy of the red image before it is replaced.
        IconoMuestra.BackupImagen();

        IconoMuestra.ImagenIcono = new Bitmap(4, 4);
        IconoMuestra.RestablecerImagen();
        Assert.Equal(Color.Red.ToArgb(), ((Bitmap)IconoMuestra.ImagenIcono!).GetPixel(1, 1).ToArgb());

        // Replacing the image disposes it, but the backup stays usable for a second restore.
        IconoMuestra.ImagenIcono = new Bitmap(4, 4);
        IconoMuestra.RestablecerImagen();
        Assert.Equal(Color.Red.ToArgb(), ((Bitmap)IconoMuestra.ImagenIcono!).GetPixel(1, 1).ToArgb());
    }

    [Fact]
    public void Cadenas_TienenTextoEnCadaIdiomaDeLaLista()
    {
        // Every non-public static string property counts as a translatable text. The count is
        // pinned, so adding or removing one means updating 166.
        var propiedades = typeof(Cadenas).GetProperties(BindingFlags.Static | BindingFlags.NonPublic)
            .Where(p => p.PropertyType == typeof(string)).ToList();
        Assert.Equal(166, propiedades.Count);
        try
        {
            var titulos = new HashSet<string>();
            foreach (Clave idioma in Idiomas.ListaIdiomas)
            {
                // Each language's culture is set on Cadenas before its texts are read. Culture is
                // reset to null in finally, even if an assertion fails.
                Cadenas.Culture = CultureInfo.GetCultureInfo(idioma.Key);
                Assert.All(propiedades, p => Assert.False(string.IsNullOrWhiteSpace((string?)p.GetValue(null)), idioma.Key + " " + p.Name));
                // Each language shows its own text, not the English fallback.
                Assert.True(titulos.Add(Cadenas.Config_Titulo), idioma.Key);
            }
        }
        finally
        {
            Cadenas.Culture = null;
        }
    }
}
