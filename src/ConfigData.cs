/*
 * JSON form of the settings and the code that reads and writes it as config.json in the
 * application-data folder. ConfigData mirrors the state in Config, and its initializers supply
 * defaults for keys missing from the file. ColorData stores only red, green and blue.
 * ConfigJson.Cargar falls back to migrating the old registry values when no file exists, and
 * writes the result so later starts read JSON.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Drawing;

namespace CustomFolder4;

/// <summary>
/// Colours are stored without alpha, so a loaded colour is always opaque.
/// </summary>
internal class ColorData
{
    public int R { get; set; }
    public int G { get; set; }
    public int B { get; set; }

    /// <summary>
    /// Color.FromArgb throws when any component lies outside 0–255.
    /// </summary>
    internal Color ToColor() => Color.FromArgb(R, G, B);

    internal static ColorData FromColor(Color c) => new ColorData { R = c.R, G = c.G, B = c.B };
}

/// <summary>
/// Default values match the defaults in Config, so a sparse or missing file reproduces the built-in
/// look.
/// </summary>
internal class ConfigData
{
    public ColorData ColorPrincipal { get; set; }
    public ColorData ColorSecundario { get; set; }
    public ColorData ColorFondo { get; set; }
    public ColorData ColorFondoMuestra { get; set; }
    public ColorData ColorIconoInicio { get; set; }
    public ColorData ColorIconoSolapaInicio { get; set; }
    public int IdPaleta { get; set; } = 1;
    public int ModoRotado { get; set; }
    public int IdIconoPredefinido { get; set; } = 1;
    public bool EsSolapa { get; set; }
    public bool UsarShiftMenuContextual { get; set; }
    public bool ModoPortable { get; set; } = true;
    public long IdNotificacion { get; set; }
    public int IdTema { get; set; }
    public bool BordesRedondeados { get; set; } = true;
    public int AnguloDegradado { get; set; } = 353;
    public bool MostrarCategoriasEmblemas { get; set; } = true;
    public bool MostrarAvisoPosicionEmblema { get; set; } = true;
    public bool[] CategoriasEmblemasAbiertas { get; set; } = [true, true, true, true, true, true];
    public bool ModoMenuOscuro { get; set; }
    public string Idioma { get; set; } = "en";
    /// <summary>
    /// Thirty entries, index 0 to 29. Config keeps them shifted by one.
    /// </summary>
    public ColorData[] ColoresFavoritos { get; set; } = new ColorData[30];
}

internal static class ConfigJson
{
    private static readonly JsonSerializerOptions Opciones = new() { WriteIndented = true };

    /// <summary>
    /// Rebuilt on each access from Config.CarpetaAplicacion, which already ends with a backslash.
    /// </summary>
    private static string RutaArchivo => Config.CarpetaAplicacion + "config.json";

    /// <summary>
    /// Never returns null: a JSON null, a read error or a parse error each give a fresh default
    /// ConfigData. Parse errors are logged.
    /// </summary>
    internal static ConfigData Cargar()
    {
        try
        {
            if (!File.Exists(RutaArchivo))
            {
                return MigrarDesdeRegistro();
            }

            string json = File.ReadAllText(RutaArchivo);
            return JsonSerializer.Deserialize<ConfigData>(json, Opciones) ?? new ConfigData();
        }
        catch (Exception ex)
        {
            Archivos.EscribirErroresLog(
                System.Reflection.MethodBase.GetCurrentMethod()?.Name, ex.ToString());
            return new ConfigData();
        }
    }

    internal static void Guardar(ConfigData datos)
    {
        try
        {
            string json = JsonSerializer.Serialize(datos, Opciones);
            File.WriteAllText(RutaArchivo, json);
        }
        catch (Exception ex)
        {
            Archivos.EscribirErroresLog(
                System.Reflection.MethodBase.GetCurrentMethod()?.Name, ex.ToString());
        }
    }

    /// <summary>
    /// Reads only the language back, without logging. A missing file or any error gives null, which
    /// ReiniciarConIdioma treats as a failed save.
    /// </summary>
    internal static string? LeerIdioma()
    {
        try
        {
            if (!File.Exists(RutaArchivo))
                return null;

            string json = File.ReadAllText(RutaArchivo);
            ConfigData? datos = JsonSerializer.Deserialize<ConfigData>(json, Opciones);
            return datos?.Idioma;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Registry colour values look like "255 128 0" and become R 255, G 128, B 0. A value of "0"
    /// marks an empty slot, which becomes white. The file is written only if at least one value was
    /// found, and the registry values are removed only once the file exists.
    /// </summary>
    private static ConfigData MigrarDesdeRegistro()
    {
        ConfigData datos = new ConfigData();
        bool seEncontroDato = false;

        try
        {
            string? valor = Registro.Leer(Config.Rama, Config.RegIdioma);
            if (valor is not null)
            {
                datos.Idioma = valor;
                seEncontroDato = true;
            }

            valor = Registro.Leer(Config.Rama, "idNotificacion");
            if (valor is not null)
            {
                datos.IdNotificacion = long.Parse(valor);
                seEncontroDato = true;
            }

            // A parse error ends the loop early. The returned data then keeps null entries for the
            // remaining slots, which CargarConfiguracion turns into white, and nothing is saved or
            // removed.
            datos.ColoresFavoritos = new ColorData[30];
            for (int i = 0; i < 30; i++)
            {
                valor = Registro.Leer(Config.Rama, "Slot" + (i + 1));
                if (valor is not null)
                {
                    seEncontroDato = true;
                }

                datos.ColoresFavoritos[i] = valor is not null && valor != Config.Zero.ToString()
                    ? ParseColor(valor)
                    : ColorData.FromColor(Color.White);
            }

            if (seEncontroDato)
            {
                Guardar(datos);
                if (File.Exists(RutaArchivo))
                {
                    Registro.EliminarConfiguracionV3();
                }
            }
        }
        catch (Exception ex)
        {
            Archivos.EscribirErroresLog(
                System.Reflection.MethodBase.GetCurrentMethod()?.Name, ex.ToString());
        }

        return datos;
    }

    /// <summary>
    /// Expects at least three space-separated integers. Fewer parts or non-numeric text throws to
    /// MigrarDesdeRegistro.
    /// </summary>
    private static ColorData ParseColor(string valor)
    {
        string[] partes = valor.Split(Config.Espacio);
        return new ColorData
        {
            R = int.Parse(partes[0]),
            G = int.Parse(partes[1]),
            B = int.Parse(partes[2])
        };
    }
}
