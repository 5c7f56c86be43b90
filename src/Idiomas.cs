/*
 * Lists the selectable interface languages as pairs of language code and native name, plus the
 * English entry used as the default.
 */
using System.Collections.Generic;

namespace CustomFolder4;

internal static class Idiomas
{
    public static readonly List<Clave> ListaIdiomas =
    [
        new() { Key = "es", Valor = "Español" },
        new() { Key = "en", Valor = "English" },
        new() { Key = "fr", Valor = "Français" },
        new() { Key = "de", Valor = "Deutsch" },
        new() { Key = "it", Valor = "Italiano" },
        new() { Key = "pt", Valor = "Português" },
        new() { Key = "ru", Valor = "Pусский" },
        new() { Key = "ko", Valor = "한국어" },
        new() { Key = "zh", Valor = "中文" },
        new() { Key = "nl", Valor = "Nederlands" },
        new() { Key = "cs", Valor = "Čeština" }
    ];

    /// <summary>
    /// Has the same code and name as the en entry in ListaIdiomas.
    /// </summary>
    public static readonly Clave IdiomaPorDefecto = new() { Key = "en", Valor = "English" };
}
