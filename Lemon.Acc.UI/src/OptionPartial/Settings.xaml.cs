/*
 * Backs the settings page, which binds to itself and wires its commands to a SettingsViewModel
 * holding the download folder. Picking a folder in the dialog writes the chosen path into the view
 * model. Opening the folder hands that path to Process.Start. Submitting calls Save, which
 * persists the folder only after it has really changed.
 */
using GalaSoft.MvvmLight.Command;
using Lemon.Acc.UI.ViewModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;

namespace Lemon.Acc.UI.OptionPartial
{
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class Settings : Page
    {
        public ICommand CloseWindow { get; private set; }
        public ICommand OpenDirctory { get; private set; }
        public ICommand OpenSelectDlg { get; private set; }
        public ICommand Submit { get; set; }

        public SettingsViewModel SettingsVM { get; set; }

        public Settings()
        {
            this.DataContext = this;
            SettingsVM = new SettingsViewModel();

            CloseWindow = new RelayCommand(() => {
                Window win = Window.GetWindow(this);
                win.Close();
            });

            OpenDirctory = new RelayCommand(() => {
                Process.Start(SettingsVM.DownloadDir);
            });

            OpenSelectDlg = new RelayCommand(() => {
                var folderDlg = new FolderBrowserDialog();
                folderDlg.ShowNewFolderButton = false;
                folderDlg.Description = "请选择下载文件存储位置";
                if (folderDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    SettingsVM.DownloadDir = folderDlg.SelectedPath;
                }
            });

            Submit = new RelayCommand(() => {
                SettingsVM.Save();
            });

            // Runs last, so the commands and the view model already exist when the XAML bindings
            // resolve; none of these properties raises a change notice.
            InitializeComponent();
        }
    }
}
