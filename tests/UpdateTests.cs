/*
 * Tests the updater against the HTTP service at localhost:8780/update, covering its settings
 * string, the manifests it builds and a module update. Each test gets a fresh temporary folder,
 * which also becomes the current directory. Dispose restores the directory, posts the default
 * settings back to the server and deletes the folder, so changed settings do not carry over to
 * other tests. The update test writes both the installed tree and the release tree the server
 * reads. It then checks that Updator puts the result into a new module folder and that
 * ClearOldModule trims the older ones.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using ValteTia.ShareService.Impl;
using ValteTia.Updater;
using Xunit;

namespace Tests
{
    /// <summary>
    /// LMUpdateServer's settings reading, exposed for the test.
    /// </summary>
    public class SettingsProbe : LMUpdateServer
    {
        /// <summary>
        /// Wraps the two settings readers so the test can call them. Span gives (read succeeded,
        /// check interval in minutes).
        /// </summary>
        public (bool, int) Span() => GetUpdateSpanConfig();
        public (bool, bool, string, string) Update() => GetUpdateConfig();
    }

    /// <summary>
    /// The updater against the web stand-in, which serves manifests and files from the release
    /// tree named by WEBSTUB_RELEASE (test.sh starts it).
    /// </summary>
    public class UpdateTests : IDisposable
    {
        private const string Stub = "http://localhost:8780/update/";
        /// <summary>
        /// Pipe-separated key=value pairs. SourceHost ends in files/ and SignCfgHost in manifests,
        /// matching the addresses the Updator is given below.
        /// </summary>
        private const string DefaultSettings = "CheckSpanInMin=1|UpdateSwitch=true|SourceHost=" + Stub + "files/|SignCfgHost=" + Stub + "manifests";
        /// <summary>
        /// A unique folder for each test instance, so repeated or concurrent runs do not share
        /// files.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "update-test-" + Guid.NewGuid().ToString("n"));
        private readonly string _oldDirectory = Environment.CurrentDirectory;

        public UpdateTests()
        {
            Directory.CreateDirectory(_root);
            // The updater stages its downloads in folders relative to the current one.
            Environment.CurrentDirectory = _root;
        }

        public void Dispose()
        {
            // Restored before the delete, since a folder that is still the current directory may
            // not be deletable.
            Environment.CurrentDirectory = _oldDirectory;
            // Puts the default settings back, because the settings test posts other values to the
            // shared server.
            PostSettings(DefaultSettings);
            Directory.Delete(_root, true);
        }

        private static void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        private static void PostSettings(string settings)
        {
            using (var client = new HttpClient())
            {
                // .Result blocks until the post completes, and EnsureSuccessStatusCode throws on
                // any non-success reply.
                client.PostAsync(Stub + "settings", new StringContent(settings)).Result.EnsureSuccessStatusCode();
            }
        }

        /// <summary>
        /// Builds an app tree containing the four fixed core folders (each holding one file named
        /// after it), an empty Plugin folder, and the given files under Module/&lt;module&gt;. A
        /// file name may include a subfolder, such as sub/deep.txt.
        /// </summary>
        private static void MakeTree(string app, string module, params (string Name, string Text)[] files)
        {
            foreach (var core in new[] { "Core_1", "Config_1", "Themes_1", "Service_1" })
            {
                Write(Path.Combine(app, core, core + ".txt"), core);
            }
            Directory.CreateDirectory(Path.Combine(app, "Plugin"));
            foreach (var file in files)
            {
                Write(Path.Combine(app, "Module", module, file.Name), file.Text);
            }
        }

        [Fact]
        public void UpdateAddsChangesAndDropsFilesInANewModuleFolder()
        {
            var app = Path.Combine(_root, "App") + Path.DirectorySeparatorChar;
            MakeTree(app, "Demo_1", ("keep.txt", "same"), ("change.txt", "old"), ("remove.txt", "gone"), ("sub/deep.txt", "deep"));
            // An older, empty Demo_0 gives the module three folders after the update, so
            // ClearOldModule has one to remove.
            Directory.CreateDirectory(Path.Combine(app, "Module", "Demo_0"));
            var release = Environment.GetEnvironmentVariable("WEBSTUB_RELEASE");
            // The release tree is rebuilt from scratch so files left by an earlier run cannot show
            // up in it.
            if (Directory.Exists(release)) Directory.Delete(release, true);
            MakeTree(release, "Demo_2", ("keep.txt", "same"), ("change.txt", "new"), ("add.txt", "added"), ("sub/deep.txt", "deep"));

            // local and remote are work folders under the temporary root, and app keeps its
            // trailing separator.
            var updator = new Updator(Path.Combine(_root, "local"), Path.Combine(_root, "remote"), app, Stub + "files/", Stub + "manifests");
            Assert.Equal((true, "ok"), updator.ExecuteUpdate());

            var modules = Directory.GetDirectories(Path.Combine(app, "Module")).Select(Path.GetFileName).OrderBy(n => n).ToList();
            Assert.Equal(3, modules.Count);
            var updated = Path.Combine(app, "Module", modules.Last());
            // The twelve-digit suffix sorts after Demo_0 and Demo_1 as text, which is why the new
            // folder is last in the ordered list.
            Assert.Matches(@"^Demo_\d{12}$", modules.Last());
            Assert.Equal("same", File.ReadAllText(Path.Combine(updated, "keep.txt")));
            Assert.Equal("new", File.ReadAllText(Path.Combine(updated, "change.txt")));
            Assert.Equal("added", File.ReadAllText(Path.Combine(updated, "add.txt")));
            Assert.Equal("deep", File.ReadAllText(Path.Combine(updated, "sub", "deep.txt")));
            Assert.False(File.Exists(Path.Combine(updated, "remove.txt")));
            // The old folder is left untouched, and its change.txt still holds the old text.
            Assert.Equal("old", File.ReadAllText(Path.Combine(app, "Module", "Demo_1", "change.txt")));
            Assert.False(Directory.Exists(Path.Combine(_root, "lemon")));

            // The two newest folders of each module stay.
            updator.ClearOldModule();
            // Sorted as Demo_0, Demo_1, Demo_<digits>, only Demo_0 goes, so what remains is the
            // list without its first entry.
            Assert.Equal(modules.Skip(1), Directory.GetDirectories(Path.Combine(app, "Module")).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void ManifestListsFilesWithHashesAndSkipsIgnored()
        {
            var app = Path.Combine(_root, "App") + Path.DirectorySeparatorChar;
            var module = Path.Combine(app, "Module", "Demo_3");
            Write(Path.Combine(module, "a.txt"), "abc");
            Write(Path.Combine(module, "b_2", "b.txt"), "b");
            Write(Path.Combine(module, "a.pdb"), "symbols");
            Write(Path.Combine(module, "cache", "c.txt"), "cached");
            // The last argument lists names to skip, here the cache folder; the .pdb is left out
            // as well, as the file list below shows.
            var options = new ConfigOptions(module, app, _root, new[] { "cache" });
            // The manifest name joins the top folder with the module name minus its version
            // suffix: Module and Demo_3 give Module_Demo.xml.
            Assert.Equal("Module_Demo.xml", options.TargetXmlName);
            Assert.True(new ConfiGenerator(options).GenerateConfig());

            var files = XDocument.Load(Path.Combine(_root, "Module_Demo.xml")).Root.Elements("file").ToList();
            // Manifest paths drop version suffixes from folder names too, so b_2 appears as b, and
            // they use forward slashes.
            Assert.Equal(new[] { "Module/Demo/a.txt", "Module/Demo/b/b.txt" }, files.Select(f => (string)f.Attribute("path")));
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", (string)files[0].Attribute("hash"));
            // size is the byte count ("abc" is 3 bytes), and url repeats the path here.
            Assert.Equal("3", (string)files[0].Attribute("size"));
            Assert.Equal("Module/Demo/a.txt", (string)files[0].Attribute("url"));
        }

        [Fact]
        public void SettingsStringIsParsedAndAMissingKeyFails()
        {
            var probe = new SettingsProbe();
            PostSettings("CheckSpanInMin=5|UpdateSwitch=false|SourceHost=http://src/|SignCfgHost=http://sign");
            // Span reads CheckSpanInMin as a number of minutes.
            Assert.Equal((true, 5), probe.Span());
            Assert.Equal((true, false, "http://src/", "http://sign"), probe.Update());

            PostSettings("UpdateSwitch=true|SourceHost=http://src/");
            // Without CheckSpanInMin and SignCfgHost both readers fail and return defaults, even
            // though UpdateSwitch and SourceHost are present.
            Assert.Equal((false, 0), probe.Span());
            Assert.Equal((false, false, null, null), probe.Update());

            // A settings host that cannot be reached fails the same way, and the service starts.
            typeof(UpdateServiceTempl).GetField("_configHost", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(probe, "http://localhost:1/update/settings");
            Assert.Equal((false, 0), probe.Span());
            // Start and Stop must not throw when the settings cannot be read.
            probe.Start();
            probe.Stop();
        }
    }
}
