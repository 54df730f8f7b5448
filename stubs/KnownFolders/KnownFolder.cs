// Sustituto de Syroot.Windows.IO.KnownFolders: solo la carpeta de descargas, que es la que usa Prirarix.
// Devuelve $XDG_DOWNLOAD_DIR o, si no esta definida, ~/Downloads, y la crea si falta como existe en Windows.
using System;

namespace Syroot.Windows.IO
{
    public enum KnownFolderType
    {
        Downloads
    }

    public class KnownFolder
    {
        public KnownFolder(KnownFolderType type)
        {
            string xdg = Environment.GetEnvironmentVariable("XDG_DOWNLOAD_DIR");
            Path = string.IsNullOrEmpty(xdg) ? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads") : xdg;
            System.IO.Directory.CreateDirectory(Path);
        }

        public string Path { get; private set; }
    }
}
