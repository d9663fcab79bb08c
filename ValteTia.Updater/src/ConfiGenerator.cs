/*
 * Builds an update manifest for one module folder. Every file under the folder becomes a file
 * element that records its path relative to the application root, its file version, size and MD5
 * hash. The only files left out are .pdb files and ignored names. ConfigOptions derives the
 * manifest's file name from where the module folder sits under the root. ConfiGenerator walks the
 * folder recursively, appends the elements to a single root stamped with the current time, and
 * saves the result in the target folder. Folder names are cut at their first underscore, both in
 * the file name and in the recorded paths, so a suffixed folder maps to a stable module name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace ValteTia.Updater
{
    public class ConfigOptions
    {
        public string DirPath { get; private set; }

        public string TargetPath { get; private set; }

        public string TargetXmlName { get; private set; }

        public string AppRootDir { get; private set; }

        public string[] IgnoreFile { get; private set; }

        public ConfigOptions(string dirpath, string appRootPath, string targetPath, string[] ignoreFile)
        {
            this.DirPath = dirpath; //生产目录
            this.TargetPath = targetPath;
            this.AppRootDir = appRootPath;
            // Example: appRootPath "C:\app\" and dirpath "C:\app\sales\crm_v2" leave
            // "sales\crm_v2", which becomes "sales|crm_v2", then "sales|crm", and finally
            // "sales_crm.xml". If appRootPath has no trailing separator, the leftover leading
            // separator yields an empty first segment and a leading underscore.
            var moduleName = string.Join("|", dirpath.Replace(appRootPath, "").Split(new char[] { Path.DirectorySeparatorChar }));
            moduleName = string.Join("|", moduleName.Split('|').Select(m => m.Split('_')[0]));
            this.TargetXmlName = moduleName.Replace('|','_') +".xml"; //输出文件名
            this.IgnoreFile = ignoreFile; //忽略文件 (根据开发环境需要-忽略配置文件等)
        }
    }



    public class ConfiGenerator
    {
        private ConfigOptions _options;

        public ConfiGenerator(ConfigOptions options) {     
            _options = options;
        }

        public bool GenerateConfig() {
            var doc = new XmlDocument();

            var root = doc.CreateElement("updateFiles");
            // A 14-digit time stamp, which UpdateManifest reads back as a long.
            root.SetAttribute("version", DateTime.Now.ToString("yyyyMMddHHmmss"));

            var dec = doc.CreateXmlDeclaration("1.0", "utf-8", null);
            // The declaration is appended before the root so it comes first in the saved document.
            doc.AppendChild(dec);

            var dicInfo = new DirectoryInfo(_options.DirPath);
            PopuAllDirectory(doc, root, dicInfo);

            doc.AppendChild(root);
            doc.Save(Path.Combine(_options.TargetPath, _options.TargetXmlName));
            return true;
        }


        private void PopuAllDirectory(XmlDocument doc ,XmlElement root, DirectoryInfo dicInfo)
        {
            foreach (var file in dicInfo.GetFiles())
            {
                if (file.Name.EndsWith(".pdb")) continue;
                if (_options.IgnoreFile.Contains(file.Name, StringComparer.OrdinalIgnoreCase)) continue;

                // Paths are relative to AppRootDir, not DirPath, so they begin with the module's
                // own folder; a file in "C:\app\crm_v2\bin" is recorded as "crm/bin/a.dll" once
                // each folder name is cut at its underscore.
                var relativeDir = dicInfo.FullName.Replace(_options.AppRootDir, "").Replace("\\", "/");
                var prefix = string.Empty;
                if (relativeDir != string.Empty)
                {
                    var folderNames = relativeDir.Split(new char[] { '/' }).Where(pp => !string.IsNullOrWhiteSpace(pp)).
                        Select(pp=>pp.Split('_')[0]).ToArray();
                    prefix = string.Join("/", folderNames) + "/";
                }


                var fileEle = doc.CreateElement("file");
                fileEle.SetAttribute("path", prefix + file.Name);
                fileEle.SetAttribute("url",  prefix + file.Name);

                var fver = FileVersionInfo.GetVersionInfo(file.FullName).FileVersion;
                fileEle.SetAttribute("lastver", string.IsNullOrWhiteSpace(fver) ? "1.0.0.0" : fver);
                fileEle.SetAttribute("size", file.Length.ToString());
                fileEle.SetAttribute("needRestart", "false");//暂时不存在重启的需求
                fileEle.SetAttribute("hash", GetMD5HashFromFile(file));
                root.AppendChild(fileEle);
            }


            foreach (var dir in dicInfo.GetDirectories())
            {
                // The ignore list is also matched against folder names, so listing a folder's name
                // skips its whole subtree.
                if (_options.IgnoreFile.Contains(dir.Name, StringComparer.OrdinalIgnoreCase)) continue;
                PopuAllDirectory(doc, root, dir);
            }
        }

        protected string GetMD5HashFromFile(FileInfo fileInfo)
        {

            byte[] hash;
            // FileShare.ReadWrite lets a file be hashed even while another process has it open for
            // writing.
            using (FileStream fs = fileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                hash = md5.ComputeHash(fs);
            }


            StringBuilder sb = new StringBuilder();

            // Each byte becomes two lowercase hex digits, giving a 32-character string.
            for (int i = 0; i < hash.Length; i++)
            {

                sb.Append(hash[i].ToString("x2"));

            }


            return sb.ToString();

        }

    }
}
