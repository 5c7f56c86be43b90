using Microsoft.Win32;
using System;
using System.Reflection;
using CustomFolder4.Properties;

namespace CustomFolder4
{
/// <summary>
/// Wrapper sobre las claves del registro de Windows que usa CustomFolder.
/// Centraliza el acceso para facilitar cambios de ruta o formato.
/// </summary>
public static class Registro
{
private const string Vacio = "";

// Lee un valor de la rama indicada de HKCU; devuelve null si no existe.
public static string? Leer(string rama, string clave)
{
    string? texto = null;
    try
    {
        // A missing key gives a null llave and leaves texto null.
        using var llave = Registry.CurrentUser.OpenSubKey(rama);
            var valor = llave?.GetValue(clave);
            if (valor != null) texto = valor.ToString();
    }
    catch (Exception ex)
    {
        // Errors are logged and the method returns null, the same as a missing value.
        Archivos.EscribirErroresLog(MethodBase.GetCurrentMethod()?.Name, ex.ToString());
    }
    return texto;
}


public static void UsarShiftMenuContextual(bool valor)
{
    try
        {using RegistryKey? llave = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Classes\Directory\shell\CustomFolder", true);
        // An empty "extended" value makes Explorer show the verb only with Shift held. DeleteValue
        // throws when the value is absent; the exception is caught and logged below.
        if (valor) llave?.SetValue("extended", Vacio);
        else llave?.DeleteValue("extended");
        llave?.Close();
    }
    catch (Exception ex)
    {
        Archivos.EscribirErroresLog(MethodBase.GetCurrentMethod()?.Name, ex.ToString());
    }
}


    // Registra en HKCU la entrada de menú contextual de carpetas apuntando al ejecutable de la carpeta de instalación.
    public static void CrearMenuContextualCustomFolder(string carpeta)
    {
        try
        {
            RegistryKey? llave = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Classes\Directory\shell\CustomFolder");
            // carpeta is concatenated directly, so it must end with a path separator. ", 0"
            // selects the first icon in the executable.
            llave?.SetValue("icon", carpeta + "CustomFolder.exe, 0");
            llave?.Close();

            llave = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Classes\Directory\shell\CustomFolder\command");
            // If the command key cannot be created, the icon entry stays without a command.
            if (llave == null) return;
            // The unnamed default value holds the command. The quoted %1 keeps paths with spaces
            // as a single argument.
            llave.SetValue(Vacio, carpeta + "CustomFolder.exe \"%1\"");
            llave.Close();
        }
        catch (Exception ex)
        {
            Archivos.EscribirErroresLog(MethodBase.GetCurrentMethod()?.Name, ex.ToString());
        }
    }


    public static void EliminarConfiguracionV3()
    {
        // false means a missing tree is not an error.
        try { Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\CustomFolder", false); }
        catch (Exception ex)
        {
            Archivos.EscribirErroresLog(MethodBase.GetCurrentMethod()?.Name, ex.ToString());
        }
    }


    public static void DesinstalarPortable()
    {
        try
        {
            // Removes the context-menu entry and the settings tree. The second deletion is skipped
            // if the first one throws.
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Classes\Directory\shell\CustomFolder", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\" + Cadenas.CustomFolder_NombreAplicacion, false);
        }
        catch (Exception ex) { Archivos.EscribirErroresLog(MethodBase.GetCurrentMethod()?.Name, ex.ToString()); }
    }
}
}
