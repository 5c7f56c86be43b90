/*
 * Round-trips the synced-folder and multi-folder lists kept in Config. AgregarCarpetaSinc and
 * PersistirCarpetaMulti save the in-memory lists, and LeerCarpetaSinc and LeerCarpetaMulti refill
 * them. LeerCarpetaSinc also migrates an old cfsinc.xml from the install folder into cfsinc.json
 * in the application folder.
 */
using System.IO;
using Xunit;

namespace CustomFolder4.Tests;

public class ListasTests
{
    public ListasTests() => Entorno.Nuevo();

    [Fact]
    public void CarpetasSincronizadas_SeGuardanYSeLeen()
    {
        Config.ListaCarpetasSinc.Add(new ElementoCarpetaSinc(@"C:\Nube\Fotos", "A.ico"));
        Config.ListaCarpetasSinc.Add(new ElementoCarpetaSinc(@"C:\Nube\Musica", "B.ico"));
        Config.AgregarCarpetaSinc();

        // Clearing first proves the entries come back from storage, not from memory.
        Config.ListaCarpetasSinc.Clear();
        Config.LeerCarpetaSinc();

        Assert.Equal([@"C:\Nube\Fotos", @"C:\Nube\Musica"], Config.ListaCarpetasSinc.Select(c => c.Camino));
        Assert.Equal(["A.ico", "B.ico"], Config.ListaCarpetasSinc.Select(c => c.Icono));
    }

    [Fact]
    public void ActualizaListaCarpetasSinc_SoloCambiaLaEntradaQueCoincide()
    {
        Config.ListaCarpetasSinc.Add(new ElementoCarpetaSinc(@"C:\Nube\Fotos", "A.ico"));
        Config.ListaCarpetasSinc.Add(new ElementoCarpetaSinc(@"C:\Nube\Musica", "B.ico"));
        Config.AgregarCarpetaSinc();

        // Paths match ignoring case.
        Config.ActualizaListaCarpetasSinc(new ElementoCarpetaSinc(@"c:\nube\FOTOS", "x"), "C.ico");
        // A path that matches no entry changes nothing. LeerCarpetaSinc reloads the list
        // afterwards, so the update must already have been saved.
        Config.ActualizaListaCarpetasSinc(new ElementoCarpetaSinc(@"C:\Otra", "x"), "D.ico");
        Config.LeerCarpetaSinc();

        Assert.Equal(["C.ico", "B.ico"], Config.ListaCarpetasSinc.Select(c => c.Icono));
    }

    [Fact]
    public void CfsincXml_SeMigraAJsonYSeBorra()
    {
        string xml = Path.Combine(Config.CarpetaInstalacion, "cfsinc.xml");
        File.WriteAllText(xml,
            "<carpetas><carpeta camino=\"C:\\Nube\\Fotos\" icono=\"A.ico\"/><carpeta camino=\"C:\\Sin\"/></carpetas>");
        try
        {
            // A valid XML is converted and deleted. The entry without an icono attribute is
            // dropped, which leaves one folder.
            Config.LeerCarpetaSinc();

            Assert.False(File.Exists(xml));
            var carpeta = Assert.Single(Config.ListaCarpetasSinc);
            Assert.Equal(@"C:\Nube\Fotos", carpeta.Camino);
            Config.ListaCarpetasSinc.Clear();
            // Reading again after clearing takes the icon from the new JSON, since the XML is
            // already gone.
            Config.LeerCarpetaSinc();
            Assert.Equal("A.ico", Assert.Single(Config.ListaCarpetasSinc).Icono);

            // An XML that can't be read stays for the next start, and no JSON takes its place.
            File.Delete(Path.Combine(Config.CarpetaAplicacion, "cfsinc.json"));
            File.WriteAllText(xml, "<carpetas><carpeta camino=\"C:\\Nube\" icono=\"B.ico\"/>");
            Config.LeerCarpetaSinc();
            Assert.True(File.Exists(xml));
            Assert.False(File.Exists(Path.Combine(Config.CarpetaAplicacion, "cfsinc.json")));
        }
        finally
        {
            // The XML sits in the install folder, so it is removed whatever the outcome of the
            // test.
            File.Delete(xml);
        }
    }

    [Fact]
    public void CarpetasMulti_SeGuardanYSeLeenSinRutasVacias()
    {
        Config.ListaCarpetas.AddRange([@"C:\Uno", "", @"C:\Dos"]);
        // The empty path is dropped along the way, so only the two real paths come back.
        Config.PersistirCarpetaMulti();

        Config.ListaCarpetas.Clear();
        Config.LeerCarpetaMulti();

        Assert.Equal([@"C:\Uno", @"C:\Dos"], Config.ListaCarpetas);
    }
}
