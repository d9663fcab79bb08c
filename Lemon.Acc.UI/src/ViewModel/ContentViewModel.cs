using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Lemon.Acc.Metadata;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Lemon.Acc.UI.ViewModel
{
    /// <summary>
    /// The tabs of the main window, one page (menu item) each.
    /// </summary>
    public class ContentViewModel : ViewModelBase
    {
        private LMMenuItem _selectedTab;

        public ObservableCollection<LMMenuItem> Tabs { get; } = new ObservableCollection<LMMenuItem>();

        public LMMenuItem SelectedTab
        {
            get { return _selectedTab; }
            set { Set(ref _selectedTab, value); }
        }

        /// <summary>
        /// Takes the LMMenuItem a menu button passes.
        /// </summary>
        public ICommand NewTabCommand { get; private set; }

        public ContentViewModel()
        {
            NewTabCommand = new RelayCommand<LMMenuItem>(CreateNewTab);
        }

        /// <summary>
        /// Opens the item's page in a tab, or selects the tab already showing it.
        /// </summary>
        public void CreateNewTab(LMMenuItem item)
        {
            var tab = Tabs.FirstOrDefault(t => t.Url == item.Url);
            if (tab == null)
            {
                tab = item;
                Tabs.Add(tab);
            }
            SelectedTab = tab;
        }

        public void CloseTab(string url)
        {
            var tab = Tabs.FirstOrDefault(t => t.Url == url);
            if (tab != null)
            {
                Tabs.Remove(tab);
            }
        }
    }
}
