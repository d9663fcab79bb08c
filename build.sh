#!/usr/bin/env bash
# Builds every part, then lays out the install tree of shared/DESIGN.md in out/.
set -euo pipefail
cd "$(dirname "$0")"

# The solution lists every part, the programs, the examples, the stand-ins and the tests.
log=$(dotnet build LemonClient.slnx -nologo -v q 2>&1) || { echo "$log"; exit 1; }

# lay DEST PART FILE...: copies the named files of a built part into out/DEST.
lay() {
  local dest="out/$1" bin="$2/bin/Debug/net48"; shift 2
  mkdir -p "$dest"
  for f in "$@"; do cp -r "$bin/$f" "$dest/"; done
}
rm -rf out
# The shell with the start-up core, its settings and the assemblies both load from App.
mkdir -p out/App && cp Shell/bin/Debug/net48/*.{exe,dll,config} out/App/
SHARED=(CommandFlag.dll Lemon.Core.Client.dll Newtonsoft.Json.dll System.Reactive.dll
  System.Runtime.CompilerServices.Unsafe.dll System.Threading.Tasks.Extensions.dll)
lay App examples/Services "${SHARED[@]}" ServicesExample.exe ServicesExample.exe.config
lay App/Core_1 Lemon.Core.Client Lemon.Core.Client.dll
lay App/Config_1 ValteTia.Config ValteTia.Config.dll
cp -r ValteTia.Config/server out/App/Config_1/
lay App/Module/AccService_1 Lemon.Acc.Service.Impl Lemon.Acc.Service.Impl.dll Lemon.Acc.Metadata.dll
lay App/Module/AccUI_1 Lemon.Acc.UI Lemon.Acc.UI.dll GalaSoft.MvvmLight.dll GalaSoft.MvvmLight.Extras.dll \
  GalaSoft.MvvmLight.Platform.dll CommonServiceLocator.dll System.Windows.Interactivity.dll
lay App/Module/AccountService_1 Lemon.Account.Service.Impl Lemon.Account.Service.dll Lemon.Account.Service.Impl.dll
lay App/Themes_1 Themes Lemon.Core.Client.Themes.dll
lay App/Plugin/NewsStarter_1 Lemon.News.Starter Lemon.News.Starter.dll
lay App/Plugin/NewsStarter_1 Lemon.News Lemon.News.exe Lemon.News.exe.config Lemon.Core.Client.Browser.dll
lay App/Plugin/Statistic_1 Lemon.Statistic Lemon.Statistic.dll
lay App/Service_1 ValteTia.ShareService.Impl "${SHARED[@]:1}" ValteTia.ShareService.Impl.dll ValteTia.ShareService.Impl.dll.config ValteTia.Updater.dll websocket-sharp.dll
lay LMService LMService LMService.exe LMService.exe.config
# The browser engine stand-in, loaded by library name in place of node.dll and user32.
mkdir -p out/stubs
gcc -shared -fPIC -O2 -Wall -o out/stubs/libnode.so stubs/blink/engine.c -lpthread
cp out/stubs/libnode.so out/stubs/libuser32.so
echo "built: out/"
