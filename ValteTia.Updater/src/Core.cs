/*
 * Compares installed and remote update manifests, then rebuilds each changed module in a new
 * side-by-side folder. HasNewFiles must run first, because it downloads the named remote manifests
 * and fills _manifestFileName and _updateItems, which UpdateAsync then reads. UpdateAsync
 * downloads new and changed files into a download folder and copies each affected module's newest
 * workspace folder into a temp folder. It then deletes removed files and overlays the downloads
 * there, and copies the result into a new time-stamped module folder, leaving the old one in
 * place. Both working folders live under the current directory and are cleared at the start and on
 * each normal return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using System.Net;

namespace ValteTia.Updater
{
    /// <summary>
    /// updateManifet
    /// </summary>
    [Serializable]
    [XmlRoot("updateFiles")]
    public class UpdateManifest
    {
        /// <summary>
        /// UpdateManager compares items only; this value is not used in the comparison.
        /// </summary>
        [XmlAttribute("version")]
        public long Version { get; set; }
        //文件名
        [XmlElement("file")]
        public List<UpdateItem> Items { get; set; }
    }

    /// <summary>
    /// Two items count as the same file when their Path strings match exactly (case-sensitive);
    /// hash and version are ignored, so Except finds only added and removed paths, and changed
    /// hashes are found by a separate join.
    /// </summary>
    public class UpdateItemComparer : IEqualityComparer<UpdateItem>
    {

        public bool Equals(UpdateItem x, UpdateItem y)
        {
            return x.Path == y.Path;
        }

        public int GetHashCode(UpdateItem obj)
        {
            if (obj == null) return 0;
            return obj.Path.GetHashCode();
        }
    }



    /// <summary>
    /// XmlSerializer skips attributes not mapped here, such as needRestart; Operation has no
    /// counterpart in generated manifests and is set in memory by SignUpdateItemsFlag.
    /// </summary>
    public class UpdateItem
    {
        [XmlAttribute("path")]
        public string Path { get; set; }
        [XmlAttribute("lastver")]
        public string LastVer { get; set; }
        [XmlAttribute("hash")]
        public string Hash { get; set; }
        [XmlAttribute("size")]
        public int Size { get; set; } //字节
        [XmlAttribute("url")]
        public string Url { get; set; }

        public Op Operation { get; set; }

    }
    public class ModuleItem
    {
        public string ModuleName { get; private set; } //模块下的工作目录
        public string ModulePathName {
            get {
                return ModuleName.Replace("\\", "/");
            }
        }

        public ModuleItem(string moduleName)
        {
            // Example: "sales_crm.xml" gives ModuleName "sales\crm" on Windows and ModulePathName
            // "sales/crm", reversing the name built by ConfigOptions; every underscore becomes a
            // separator, and a name without one is kept as is.
            moduleName = moduleName.Replace(".xml", "");
            if (moduleName.LastIndexOf("_") > -1)
            {
                ModuleName = moduleName.Replace("_", Path.DirectorySeparatorChar.ToString());
            }
            else
            {
                ModuleName = moduleName;
            }
        }
    }

    class UpdateManager
    {
        private HttpClient _httpClient;
        private string _remoteManifestPath;
        private string _localManifestPath;
        private string _remoteSourceHost;
        private string _remoteCfgHost;
        private string _workspace;
        /// <summary>
        /// The trailing separator lets DownloadRemoteFiles append a relative path by plain string
        /// concatenation.
        /// </summary>
        private readonly string _tempDirName = "lemon" + Path.DirectorySeparatorChar;
        private readonly string _downloadDirName = "download" + Path.DirectorySeparatorChar;
        /// <summary>
        /// Lazy sequence built by SignUpdateItemsFlag; its changed-item part re-parses both
        /// manifest folders on every enumeration, so the downloaded manifests must stay in place
        /// until UpdateAsync finishes.
        /// </summary>
        private IEnumerable<UpdateItem> _updateItems;
        private List<string> _manifestFileName=new List<string >();
        public UpdateManager(string remotePath, string localPath,string workspace, string remoteHost,string remoteCfgHost)
        {
            this._httpClient = new HttpClient();
            this._remoteManifestPath = remotePath;
            this._localManifestPath = localPath;
            this._workspace = workspace;
            this._remoteSourceHost = remoteHost;
            this._remoteCfgHost = remoteCfgHost;
        }
        /// <summary>
        /// Returns true when any file was added, removed or changed; a failed manifest download
        /// throws out of this method rather than returning false.
        /// </summary>
        internal bool HasNewFiles(List<string> manifestFileName)
        {
            LogManager.Instance.Debug("judge update");
            this._manifestFileName = manifestFileName;
            _manifestFileName.ForEach(DownloadRemoteConfig);
            //然后在读取这个文件做比对 xml 读取

            if (SignUpdateItemsFlag())
            {
                LogManager.Instance.Debug("judge update finish");
                return this._updateItems.Count() > 0;
            }
            LogManager.Instance.Debug("judge update error");
            return false;
        }

        private bool SignUpdateItemsFlag() //标记相应的动作
        {
            // Items from every *.xml in each folder are merged, not only the names passed to
            // HasNewFiles; these queries are lazy, and only the delete and add lists below are
            // materialized.
            var oldManifest = Directory.GetFiles(_localManifestPath, "*.xml").Select(sf => new FileInfo(sf)).Select(PareseXml)
                .SelectMany(m => m.Items);
            var newManifest = Directory.GetFiles(_remoteManifestPath, "*.xml").Select(sf => new FileInfo(sf)).Select(PareseXml)
                .SelectMany(m => m.Items);

            // Example: old holds a.dll (hash H1) and b.dll, new holds a.dll (hash H2) and c.dll;
            // b.dll is marked for deletion, c.dll for adding, and the new a.dll entry for update.
            var deleteManifest = oldManifest.Except(newManifest, new UpdateItemComparer()).ToList();
            deleteManifest.ForEach(r => r.Operation = Op.Delete);

            var addManifest = newManifest.Except(oldManifest, new UpdateItemComparer()).ToList();
            addManifest.ForEach(r => r.Operation = Op.Add);

            // Updated entries come from the new manifest, so their url and hash refer to the
            // remote file; Operation is set inside Select because each enumeration produces
            // freshly parsed items.
            var updateManifest = oldManifest.Join(newManifest, s => s.Path, r => r.Path, (s, r) => new { s, r })
                .Where(cr => cr.r.Hash != cr.s.Hash)
                .Select(cr => { cr.r.Operation = Op.Update; return cr.r; });
            this._updateItems = deleteManifest.Concat(addManifest).Concat((updateManifest));
            return true;
        }

        private UpdateManifest PareseXml(FileInfo fi)
        {
            using (FileStream fr = File.OpenRead(fi.FullName))
            {
                XmlSerializer xmlSerialize = new XmlSerializer(typeof(UpdateManifest));
                return xmlSerialize.Deserialize(fr) as UpdateManifest;
            }
        }

        private void DownloadRemoteConfig(string fileName)
        {
            // Blocks on the request, then saves the manifest under the same name in the remote
            // manifest folder, replacing any earlier copy.
            var resMsg = _httpClient.GetAsync(_remoteCfgHost + "/"+fileName).Result;
            if (resMsg.StatusCode == HttpStatusCode.OK)
            {
                var doc = new XmlDocument();
                doc.Load(resMsg.Content.ReadAsStreamAsync().Result);
                doc.Save(Path.Combine(_remoteManifestPath, fileName));
            }
            else
            {
                throw new Exception(string.Format("配置文件:{0}出现意外,{1}", fileName, resMsg.StatusCode));
            }

        }

        /// <summary>
        /// Runs synchronously despite its name. MergeFiles needs both the downloads and the temp
        /// copy, and MoveToWorkingSpace copies the merged temp folder. An exception from any step
        /// leaves the working folders behind until the next CreateTempDir clears them.
        /// </summary>
        internal bool UpdateAsync()
        {
            LogManager.Instance.Debug("update start");
            CreateTempDir();

            LogManager.Instance.Debug("update download start");
            var downloaded = DownloadFilesAsync();
            LogManager.Instance.Debug("update copy current start");
            var copied = CopyCurrentToTempAsync();
            LogManager.Instance.Debug("update prepare ok");
            if (downloaded && copied)
            {
                LogManager.Instance.Debug("update merge start");
                if (MergeFiles())
                {
                    LogManager.Instance.Debug("update move start");
                    if (MoveToWorkingSpace())
                    {
                        LogManager.Instance.Debug("update ok");
                        ClearTempDir();
                        return true;
                    }
                }
            }
            else {
                ClearTempDir();
                return false;
            }
            ClearTempDir();
            return false;
        }

        private DirectoryInfo CreateTempDir() {
            // Clears leftovers first so stale downloads or merged files from an earlier run are
            // not copied in; the download folder itself is created per file later.
            ClearTempDir();
            return Directory.CreateDirectory(_tempDirName);
        }
        private void ClearTempDir() {
            if (Directory.Exists(_tempDirName)) {
                Directory.Delete(_tempDirName.TrimEnd(Path.DirectorySeparatorChar), true);
            }
            if (Directory.Exists(_downloadDirName))
            {
                Directory.Delete(_downloadDirName.TrimEnd(Path.DirectorySeparatorChar), true);
            }
        }
        /// <summary>
        /// 将合并的temp的文件件交换到工作目录
        /// </summary>
        /// <returns></returns>
        private bool MoveToWorkingSpace()
        {
            ForEachUpdatedModule(mi => {              
                //新的目录不一样了----
                var newModuleRootPath = Path.Combine(_workspace, mi.ModuleName + "_" + DateTime.Now.ToString("yyyyMMddHHmm"));
                if (!Directory.Exists(newModuleRootPath))
                {
                    Directory.CreateDirectory(newModuleRootPath);
                }
                try
                {
                    CopyAllDirTo(Path.Combine(_tempDirName, mi.ModuleName), newModuleRootPath);
                }
                catch (Exception)
                {
                    // Removes the partial copy so it is not left behind as the newest module
                    // folder, then rethrows.
                    Directory.Delete(newModuleRootPath, true);
                    throw;
                }

            });
            return true;
        }

        private bool MergeFiles() {

            // Item paths use '/', which Path.Combine keeps and Windows accepts; Do forces the lazy
            // query to run now.
            _updateItems.Where(op => op.Operation == Op.Delete)
                 .Do(ui =>
                 {
                     var delFilePath = Path.Combine(_tempDirName, ui.Path);
                     if (File.Exists(delFilePath))
                     {
                         File.Delete(delFilePath);
                     }
                 });
            //拷贝文件
            if (Directory.Exists(_downloadDirName)) {
                // Download paths mirror manifest paths, so download\crm/bin/a.dll overwrites
                // lemon\crm/bin/a.dll in the module copy, which carries no stamp suffix.
                CopyAllDirTo(_downloadDirName, _tempDirName);
            }        

            return true;
        }

        /// <summary>
        /// 从当前目录向缓冲目录拷贝文件
        /// </summary>
        /// <returns></returns>
        private bool CopyCurrentToTempAsync()
        {
            LogManager.Instance.Debug("start copy");


            ForEachUpdatedModule(mi=> {

                // The newest installed folder of the module is copied to a temp folder named by
                // ModuleName alone, so it lines up with manifest paths.
                var sourceFullPath = GetFullPath(_workspace, mi.ModuleName);
                var destFullPath = Path.Combine(_tempDirName, mi.ModuleName);
                LogManager.Instance.Debug(sourceFullPath);
                LogManager.Instance.Debug(destFullPath);
                if (!Directory.Exists(destFullPath))
                {
                    Directory.CreateDirectory(destFullPath);
                }

                // A module with no folder in the workspace yet has nothing to copy.
                if (sourceFullPath != null)
                {
                    CopyAllDirTo(sourceFullPath, destFullPath);
                }

            });




            return true; //拷贝到缓冲目录

        }

        /// <summary>
        /// 获取路径 带模块的  带模块全称的对象
        /// </summary>
        /// <param name="workspace"></param>
        /// <param name="moduleName"></param>
        /// <returns></returns>
        private string GetFullPath(string workspace, string moduleName) {
            try
            {
                // Example: "sales\crm" searches workspace\sales for folders whose name before the
                // first underscore is "crm" (case-insensitive), such as crm_a and crm_b, and
                // returns crm_b; null when none match. A missing parent folder throws, and the
                // error is logged and rethrown.
                var segments = moduleName.Split(new char[] { Path.DirectorySeparatorChar });
                var parentPath = "";
                var mName = "";
                if (segments.Length == 1)
                {
                    parentPath = workspace;
                    mName = segments[0];
                }
                else {
                    parentPath = Path.Combine(workspace, string.Join(Path.DirectorySeparatorChar.ToString(), segments.Take(segments.Length - 1).ToArray()));
                    mName = segments[segments.Length - 1];
                }
                return Directory.GetDirectories(parentPath).Select(p => new DirectoryInfo(p))
                    .Where(di => di.Name.Split('_')[0].Equals(mName, StringComparison.OrdinalIgnoreCase)).OrderByDescending(di => di.Name)
                    .FirstOrDefault()?.FullName;
            }
            catch (Exception ex)
            {
                LogManager.Instance.Debug(ex.Message);
                throw;

            }

        }

        private void ForEachUpdatedModule(Action<ModuleItem> execute) {

            var modules = _manifestFileName.Select(m => new ModuleItem(m)).ToList();
            foreach (var mi in modules)
            {
                // The trailing "/" keeps module "crm" from matching paths under "crmx"; each check
                // enumerates _updateItems again.
                if (_updateItems.Any(op => op.Path.StartsWith(mi.ModulePathName + "/")))//判断更新对象里是否有该模块对象
                {
                    execute(mi);
                }
            }

        }
       


        private bool DownloadFilesAsync()
        {
            // Do runs the downloads immediately, and the first failed download throws and stops
            // the update.
            _updateItems.Where(op => op.Operation != Op.Delete).Do(DownloadRemoteFiles);
            return true;
        }

        private void DownloadRemoteFiles(UpdateItem item)
        {
            LogManager.Instance.Debug("download:" +item.Url);

            if (item.Url.EndsWith(".pdb")) return;
               
            // The host is joined to the url with no separator, unlike the config host; generated
            // urls have no leading slash, so _remoteSourceHost must supply one.
            using (var resMsg = _httpClient.GetAsync(_remoteSourceHost + item.Url).Result)
            {
                if (resMsg.StatusCode == HttpStatusCode.OK)
                {
                    var filePath = GetDownloadFilePath(item.Path);
                    //有可能文件夹不存在--------新增文件的时候要将临时文件建立起来 
                    var fileDir = _downloadDirName + GetFileRelativePath(item.Path);

                    if (!Directory.Exists(fileDir))
                    {
                        Directory.CreateDirectory(fileDir);
                    }

                    // File.OpenWrite does not truncate an existing file; this relies on
                    // CreateTempDir having emptied the download folder.
                    using (var writeStream = File.OpenWrite(filePath))
                    {
                        resMsg.Content.ReadAsStreamAsync().Result.CopyTo(writeStream);
                    }
                }
                else
                {
                    LogManager.Instance.Debug(string.Format("下载{0}失败：状态：{1}", _remoteSourceHost + item.Url, resMsg.StatusCode));
                    throw new Exception("下载错误");
                }
            }
        }

        private string GetFileRelativePath(string path)
        {
            // Example: "crm/bin/a.dll" gives "crm/bin"; a path without '/' makes LastIndexOf
            // return -1, and Substring throws.
            return path.Substring(0,path.LastIndexOf('/'));
        }

        private string GetDownloadFilePath(string path)
        {
            // Any item path that resolves outside the download folder, such as one containing
            // "..", is rejected.
            var baseFull = Path.GetFullPath(_downloadDirName);
            var fullPath = Path.GetFullPath(Path.Combine(_downloadDirName, path));
            if (!fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception(string.Format("文件路径无效:{0}", path));
            }
            return fullPath;
        }

        private void CopyAllDirTo(string root, string targetRoot)
        {

            // Depth-first walk with an explicit stack. Target paths are targetRoot joined by plain
            // concatenation to the part after root, so root and targetRoot must both end with a
            // separator or both not. targetRoot must already exist; subfolders are created as they
            // are found.
            Stack<string> dirs = new Stack<string>(20);

            //the root dir must be exist
            if (!Directory.Exists(root))
            {
                throw new ArgumentException();
            }

            dirs.Push(root);

            //travel to the end
            while (dirs.Count > 0)
            {
                string currentDir = dirs.Pop();
                string[] subDirs;
                try {
                     subDirs = Directory.GetDirectories(currentDir);
                }
                catch (UnauthorizedAccessException e)
                {
                    Console.WriteLine(e.Message);
                    throw;
                }
                catch (DirectoryNotFoundException e)
                {
                    Console.WriteLine(e.Message);
                    throw;
                }



                string[] files = null;
                try
                {
                    files = Directory.GetFiles(currentDir);
                }
                catch (UnauthorizedAccessException e)
                {
                    Console.WriteLine(e.Message);
                    throw;
                }

                catch (DirectoryNotFoundException e)
                {
                    Console.WriteLine(e.Message);
                    throw;
                }
                //copy all files
                foreach (string file in files)
                {
                   
                        try
                        {
                            FileInfo fileInfo = new FileInfo(file);
                            fileInfo.CopyTo(targetRoot + GetRelativePath(fileInfo.FullName, root), true);
                        }
                        catch (FileNotFoundException e)
                        {
                            Console.WriteLine(e.Message);
                        }
                   
                    
                }
                foreach (string subDir in subDirs)
                {
                    string newDir = targetRoot + GetRelativePath(subDir, root);
                    if (!Directory.Exists(newDir))
                    {
                        Directory.CreateDirectory(newDir);
                    }
                    dirs.Push(subDir);
                }
            }

        }

        private string GetRelativePath(string fullName, string root)
        {
            string fullPath = Path.GetFullPath(fullName);
            string rootFull = Path.GetFullPath(root);
            // Example: root "C:\w\crm_a" and fullName "C:\w\crm_a\bin\a.dll" give "\bin\a.dll";
            // fullName must lie under root.
            return fullPath.Remove(0, rootFull.Length);
        }
    }
}
