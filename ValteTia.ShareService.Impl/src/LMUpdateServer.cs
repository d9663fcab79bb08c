/*
 * Gives the update template its settings. Sources come from an "App" folder. Local and remote
 * config folders sit under the user's internet cache, each named after the hour the instance was
 * built.
 */
using System;

namespace ValteTia.ShareService.Impl
{
    public class LMUpdateServer : UpdateServiceTempl
    {
        private readonly string _srcPath = "App" + System.IO.Path.DirectorySeparatorChar;
        /// <summary>
        /// The hour stamp is computed once, when the field is initialised, so an instance keeps the
        /// same folders for its whole life.
        /// </summary>
        private readonly string _localConfigPath = System.IO.Path.Combine("LMService", "local",DateTime.Now.ToString("yyyyMMddHH"));
        private readonly string _remoteConfigPath = System.IO.Path.Combine("LMService", "remote", DateTime.Now.ToString("yyyyMMddHH"));

        protected override string SrcPath
        {
            get { return _srcPath; }
        }

        protected override string LocalConfigPath {
            get
            {
                return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache), _localConfigPath);
            }
        }

        protected override string RemoteConfigPath
        {
            get
            {
                return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache) ,_remoteConfigPath);
            }
        }

        protected override string ConfigKey
        {
            // Names the appSettings entry from which UpdateServiceTempl reads the config URL in
            // its constructor.
            get { return "configHost"; }
        }
    }
}
