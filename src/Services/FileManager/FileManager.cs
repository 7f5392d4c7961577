/*
 * Writes text files under a site-relative folder. MapPath turns the virtual folder into a physical
 * one, CreateFile creates the folder if needed and overwrites the file, and FileCurrentPath builds
 * the same path so the file can be found again.
 */
using System.IO;
using System.Web.Hosting;

namespace Web_App_Licensing.Services.FileManager
{
    public static class FileManager
    {
        public static void CreateFile(string folder, string name, string extension, string[] lines)
        {
            Directory.CreateDirectory(HostingEnvironment.MapPath(folder));
            File.WriteAllLines(FileCurrentPath(folder, name, extension), lines);
        }

        public static string FileCurrentPath(string folder, string name, string extension)
        {
            // The extension is appended as given, so it must include its dot, e.g. ".txt".
            return Path.Combine(HostingEnvironment.MapPath(folder), name + extension);
        }
    }
}
