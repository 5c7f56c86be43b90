using System.Runtime.InteropServices;

namespace CustomFolder4.Interop;

/// <summary>
/// Llamadas al shell de Windows (shell32.dll) que escriben el desktop.ini de una carpeta y avisan
/// al Explorador. Solo existen en Windows: en otro sistema la llamada lanza y Archivos la registra.
/// </summary>
internal static class OsShell
{
    /// <summary>
    /// Same layout as the shell's SHFOLDERCUSTOMSETTINGS (Unicode). dwSize is filled here, so
    /// callers set only the fields they use.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct LpshFolderCustomSettings
    {
        public uint dwSize;
        public uint dwMask;
        public nint pvid;
        public string? pszWebViewTemplate;
        public uint cchWebViewTemplate;
        public string? pszWebViewTemplateVersion;
        public string? pszInfoTip;
        public uint cchInfoTip;
        public nint pclsid;
        public uint dwFlags;
        public string? pszIconFile;
        public uint cchIconFile;
        public int iIconIndex;
        public string? pszLogo;
        public uint cchLogo;

        public LpshFolderCustomSettings()
        {
            dwSize = (uint)Marshal.SizeOf<LpshFolderCustomSettings>();
        }
    }

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    internal static extern uint SHGetSetFolderCustomSettings(ref LpshFolderCustomSettings pfcs, string pszPath, uint dwReadWrite);

    [DllImport("shell32.dll")]
    internal static extern void SHChangeNotify(uint wEventId, uint uFlags, nint dwItem1, nint dwItem2);
}
