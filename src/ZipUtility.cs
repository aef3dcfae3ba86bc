/*
 * Unpacks a book or model archive with SharpZipLib and reports where its parts landed: the
 * Vuforia dataset (.xml and .dat), the book JSON and the version file, as absolute paths.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

/// <summary>
/// 压缩包解压工具
/// </summary>
public static class ZipUtility
{
    /// <summary>
    /// 解压到 outputDir，并把各文件的绝对路径写入 info
    /// </summary>
    public static void UnzipFile(string zipPath, string outputDir, UnZipPathInfo info, string password = null, Action callback = null)
    {
        string root = Path.GetFullPath(outputDir);
        info.name = Path.GetFileNameWithoutExtension(zipPath.Replace('\\', '/'));
        using (ZipFile zip = new ZipFile(File.OpenRead(zipPath)))
        {
            if (!string.IsNullOrEmpty(password))
                zip.Password = password;
            foreach (ZipEntry entry in zip)
            {
                if (!entry.IsFile)
                    continue;
                string path = Path.GetFullPath(Path.Combine(root, entry.Name));
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (Stream input = zip.GetInputStream(entry))
                using (FileStream output = File.Create(path))
                {
                    input.CopyTo(output);
                }
                string ext = Path.GetExtension(path).ToLower();
                if (ext == ".xml") info.vuforia_book_path = path;
                else if (ext == ".dat") info.vuforia_dat_path = path;
                else if (ext == ".json") info.res_path = path;
                if (Path.GetFileName(entry.Name).ToLower().Contains("version")) info.version_path = path;
            }
        }
        if (callback != null)
            callback();
    }
}
