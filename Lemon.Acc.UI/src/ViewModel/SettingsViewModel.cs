/*
 * Holds the download-folder setting, stored in UserConfig under accountUserConfig.downloadDir.
 * Reading DownloadDir creates the folder when it is missing. Setting it to a new value marks it as
 * changed, and Save writes only after such a change.
 */
using GalaSoft.MvvmLight;
using Lemon.Core.Client.Configure;
using Lemon.Core.Client.Container;
using System;
using System.Collections.Generic;

namespace Lemon.Acc.UI.ViewModel
{
    public class SettingsViewModel : ViewModelBase
    {
        private string _downloadDir;
        /// <summary>
        /// Names of properties changed since loading; the constructor's first assignment is not
        /// counted, because the field is still null at that point.
        /// </summary>
        private HashSet<string> _changedProps = new HashSet<string>();
        private IConfigure _configure;

        /// <summary>
        /// If no folder is stored, defaults to Documents\Garvador\Download and saves that at once,
        /// so later runs read it.
        /// </summary>
        public SettingsViewModel()
        {
            _configure = LMContainer.Instance.Resolve<IConfigure>("UserConfig");

            string downloadDir;
            if (_configure.TryGet("accountUserConfig.downloadDir", out downloadDir))
            {
                DownloadDir = downloadDir;
            }
            else
            {
                DownloadDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Garvador", "Download");
                _configure.Save("accountUserConfig.downloadDir", DownloadDir);
            }
        }

        public string DownloadDir
        {
            get
            {
                // An empty or whitespace path is returned as it is, and nothing is created.
                if(!string.IsNullOrWhiteSpace(_downloadDir) && !System.IO.Directory.Exists(_downloadDir))
                {
                    System.IO.Directory.CreateDirectory(_downloadDir);
                }

                return _downloadDir;
            }
            set
            {
                // For example, the first set from null records nothing; a later set from C:\A to
                // C:\B records DownloadDir.
                if (_downloadDir != default(string) && _downloadDir != value)
                {
                    _changedProps.Add(nameof(DownloadDir));
                }
                Set(ref _downloadDir, value);
            }
        }

        private void Store()
        {
            _configure.Save("accountUserConfig.downloadDir", DownloadDir);
        }

        public void Save()
        {
            // A count of 1 means DownloadDir changed, since it is the only property tracked; the
            // set is not cleared after storing.
            if (_changedProps.Count == 1)
            {
                Store();
            }
        }
    }
}
