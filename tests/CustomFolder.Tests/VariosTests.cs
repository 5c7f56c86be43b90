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
            Color[] colores = Paletas.DevolverPaleta(id);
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
        foreach (var (estilo, ciclo) in casos)
        {
            IconoPredefinido.Estilo = estilo;
            for (int i = 0; i < ciclo.Length; i++)
                Assert.Equal(ciclo[(i + 1) % ciclo.Length], IconoPredefinido.ObtenerModoRotadoSiguiente(ciclo[i]));
        }

        Assert.False(IconoPredefinido.RotarEnabled);
    }

    [Fact]
    public void Cadenas_TienenTextoEnInglesYEnEspanol()
    {
        var propiedades = typeof(Cadenas).GetProperties(BindingFlags.Static | BindingFlags.NonPublic)
            .Where(p => p.PropertyType == typeof(string)).ToList();
        Assert.Equal(166, propiedades.Count);
        try
        {
            foreach (string idioma in new[] { "en", "es" })
            {
                Cadenas.Culture = CultureInfo.GetCultureInfo(idioma);
                Assert.All(propiedades, p => Assert.False(string.IsNullOrWhiteSpace((string?)p.GetValue(null)), p.Name));
            }

            string espanol = Cadenas.Config_Titulo;
            Cadenas.Culture = CultureInfo.GetCultureInfo("en");
            Assert.NotEqual(espanol, Cadenas.Config_Titulo);
            // A language without its own texts falls back to English.
            Cadenas.Culture = CultureInfo.GetCultureInfo("fr");
            Assert.Equal(Cadenas.Config_Titulo, "Settings");
        }
        finally
        {
            Cadenas.Culture = null;
        }
    }
}
