#!/usr/bin/env bash
# Builds every part that compiles, then lays out the install tree of shared/DESIGN.md in out/.
set -euo pipefail
cd "$(dirname "$0")"

# Parts that build today; README's status line says which wait for missing types.
PARTS=(
  001_CommandFlag/CommandFlag.csproj
  003_LemonAccMetadata/Lemon.Acc.Metadata.csproj
  006_LemonAccountService/Lemon.Account.Service.csproj
  008_ValteTiaConfig/ValteTia.Config.csproj
  010_LemonCoreClient/Lemon.Core.Client.csproj
  012_LemonNewsStarter/Lemon.News.Starter.csproj
  013_LemonStatistic/Lemon.Statistic.csproj
  014_ValteTiaShareServiceImpl/ValteTia.ShareService.Impl.csproj
  016_ValteTiaUpdater/ValteTia.Updater.csproj
)
for p in "${PARTS[@]}"; do
  dotnet build "$p" -nologo -v q -clp:ErrorsOnly
done

# lay DEST PART FILE...: copies the named files of a built part into out/DEST.
lay() {
  local dest="out/$1" bin="$2/bin/Debug/net48"; shift 2
  mkdir -p "$dest"
  for f in "$@"; do cp -r "$bin/$f" "$dest/"; done
}
rm -rf out
lay App 001_CommandFlag CommandFlag.dll
lay App/Core_1 010_LemonCoreClient Lemon.Core.Client.dll
lay App/Config_1 008_ValteTiaConfig ValteTia.Config.dll
lay App/Service_1 016_ValteTiaUpdater ValteTia.Updater.dll
echo "built: out/"
