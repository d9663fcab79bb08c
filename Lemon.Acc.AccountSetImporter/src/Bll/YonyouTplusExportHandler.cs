/*
 * Exposes BaseExportHandler's packing unchanged as the MEF "TPlus" export handler.
 */
using Lemon.Acc.AccountSetImporter.Models;

using System.ComponentModel.Composition;

namespace Lemon.Acc.AccountSetImporter.Bll
{
    [Export("TPlus", typeof(IExportHandler))]
    public class YonyouTplusExportHandler : BaseExportHandler
    {
    }
}
