/*
 * Root view model of the main window. It creates the user bar, account-set bar, content and left
 * menu view models, and it routes menu clicks to new content tabs. It also offers the window
 * commands and the About and Settings dialogs. Two streams drive it: string commands pushed onto
 * _messager, which is handed to AccNotifyIcon, and page-script requests from JsFuntionsModel; each
 * is handled by a switch on its text. Every method that maximizes or restores the window sets
 * MaximizeVisibility and RestoreVisibility to opposite values.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Lemon.Acc.Metadata;
using Lemon.Acc.Service;
using Lemon.Acc.UI.OptionPartial;
using Lemon.Core;
using Lemon.Core.Client;
using Lemon.Core.Client.Configure;
using Lemon.Core.Client.Container;
using Lemon.Core.Client.User;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Lemon.Acc.UI.ViewModel
{
    public class MainWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Shared with AccNotifyIcon; strings pushed onto it reach OnMessage.
        /// </summary>
        private Subject<string> _messager = new Subject<string>();
        /// <summary>
        /// By default the restore button is shown and the maximize button is hidden.
        /// </summary>
        private Visibility _maximizeVisibility = Visibility.Collapsed;
        private Visibility _restoreVisibility = Visibility.Visible;

        public Visibility MaximizeVisibility
        {
            get
            {
                return _maximizeVisibility;
            }

            set
            {
                Set(ref _maximizeVisibility, value);
            }
        }

        public Visibility RestoreVisibility
        {
            get
            {
                return _restoreVisibility;
            }

            set
            {
                Set(ref _restoreVisibility, value);
            }
        }

        public TopUserBarViewModel TopUserViewModel { get; set; }

        public TopAccountSetBarViewModel AccountSetBarViewModel { get; set; }

        public LeftMenuViewModel MenuViewModel { get; private set; }

        public ContentViewModel ContentViewModel { get; private set; }

        public ICommand MinimizedCommand { get; private set; }

        public ICommand MaximizeCommand { get; private set; }

        public ICommand CloseCommand { get; private set; }

        public ICommand ExitWinCommand { get; private set; }

        public ICommand ShowAboutCommand { get; private set; }

        public ICommand ShowSettingsCommand { get; set; }

        public AccNotifyIcon AccNotifyIcon { get; private set; }

        public MainWindowViewModel()
        {
            TopUserViewModel = new TopUserBarViewModel();
            AccountSetBarViewModel = new TopAccountSetBarViewModel();
            ContentViewModel = new ContentViewModel();
            MenuViewModel = new LeftMenuViewModel();

            // This call is not awaited; LoadAccountSetInfo is async void, so the bar fills in
            // later.
            AccountSetBarViewModel.LoadAccountSetInfo();
            // This must happen before LoadMenu builds the buttons, because each button copies
            // ClickCmd when it is created.
            MenuViewModel.ClickCmd = ContentViewModel.NewTabCommand;

            MinimizedCommand = new RelayCommand(() =>
            {
                // Each window command acts on the first open MainWindow and does nothing when
                // there is none.
                var win = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
                if (win != null)
                {
                    win.WindowState = WindowState.Minimized;
                }
            });

            MaximizeCommand = new RelayCommand(() =>
            {
                var win = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
                if (win != null)
                {
                    WindowSizeChange(win);
                }
            });

            // CloseCommand only hides the window; ExitWinCommand is the one that closes it.
            CloseCommand = new RelayCommand(() =>
            {
                var win = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
                if (win != null)
                {
                    win.Hide();
                }
            });

            ExitWinCommand = new RelayCommand(() =>
            {
                var win = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
                if (win != null)
                {
                    win.Close();
                }
            });

            ShowAboutCommand = new RelayCommand(() =>
            {
                // About and Settings open modally inside an OptionLayout, sized 520 by 320 and 620
                // by 380.
                OptionLayout optionLayout = new OptionLayout(new About(), 520, 320);
                optionLayout.ShowDialog();
            });

            ShowSettingsCommand = new RelayCommand(() =>
            {
                OptionLayout optionLayout = new OptionLayout(new Settings(), 620, 380);
                optionLayout.ShowDialog();
            });
            AccNotifyIcon = new AccNotifyIcon(_messager);
            // A Subject keeps no history, so only messages pushed after this subscription reach
            // OnMessage.
            _messager.Subscribe(OnMessage);
            // Script messages are handled on the dispatcher of the thread that builds this view
            // model.
            JsFuntionsModel.Instance.Subscribe(OnJsMessage);
        }

        /// <summary>
        /// What the pages' script asks through JsFuntionsModel; Params is an anonymous object of
        /// this assembly, read by name.
        /// </summary>
        async void OnJsMessage(JsParamsModel message)
        {
            // Types with no case below, such as showMenuMask or init, are ignored here.
            dynamic p = message.Params;
            switch (message.Type)
            {
                case "createNewTab":
                    ContentViewModel.CreateNewTab(new LMMenuItem { FunctionName = p.title, Url = p.url });
                    break;
                case "closeTab":
                    ContentViewModel.CloseTab(p.url);
                    break;
                case "loadTopAccounstInfo":
                    AccountSetBarViewModel.LoadAccountSetInfo();
                    break;
                case "loadTopUserInfo":
                    TopUserViewModel.LoadUser();
                    break;
                case "openWindow":
                    LMContainer.Instance.Resolve<Lemon.Core.Client.Http.IBrowser>().OpenWindow(p.url);
                    break;
                case "setSelectedAccount":
                    // The bar is reloaded only after a successful switch; for a new account set
                    // the switch sends init and returns false.
                    if (await AccountSetBarViewModel.AccountSetSwitching(p.GasID))
                    {
                        AccountSetBarViewModel.LoadAccountSetInfo();
                    }
                    break;
                case "loadMenu":
                    // The menu is fetched again and rebuilt into the panel given by the first
                    // LoadMenu call.
                    await MenuViewModel.LoadMenu(reload: true);
                    break;
            }
        }

        /// <summary>
        /// Sets the maximized state before Show so the window reappears maximized, with the title
        /// bar's restore button, then brings it to the front.
        /// </summary>
        void ActiveWindow()
        {
            var win = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();
            if (win != null)
            {
                win.WindowState = WindowState.Maximized;
                MaximizeVisibility = Visibility.Collapsed;
                RestoreVisibility = Visibility.Visible;
                win.Show();
                win.Activate();
            }
        }

        /// <summary>
        /// Opens a tab for the menu leaf named 新增凭证, if the menu has one.
        /// </summary>
        void ActiveVoucherUI()
        {
            var node = FindNode("新增凭证");
            if (node != null)
            {
                ContentViewModel.CreateNewTab(node.Node);
            }
        }

        /// <summary>
        /// Returns the first leaf whose FunctionName matches, or null; items that have children
        /// never match, even if their names are the same. RootMenuItem must already be loaded.
        /// </summary>
        LMMenu FindNode(string nodeName)
        {
            //深度优先
            var stack = new Stack<LMMenu>();

            MenuViewModel.RootMenuItem.Children.ForEach(t => { stack.Push(t); });

            while (stack.Count != 0)
            {
                var node = stack.Pop();
                if (node.Children.Count == 0 && node.Node.FunctionName == nodeName)
                {
                    return node;
                }

                node.Children.ForEach(t => { stack.Push(t); });
            }

            return null;
        }

        /// <summary>
        /// Switches between maximized and normal and flips the two visibilities; for example, from
        /// Maximized it goes to Normal, shows maximize and hides restore.
        /// </summary>
        public void WindowSizeChange(MainWindow window)
        {
            if (window.WindowState == WindowState.Maximized)
            {
                window.WindowState = WindowState.Normal;
                MaximizeVisibility = Visibility.Visible;
                RestoreVisibility = Visibility.Collapsed;
            }
            else
            {
                window.WindowState = WindowState.Maximized;
                MaximizeVisibility = Visibility.Collapsed;
                RestoreVisibility = Visibility.Visible;
            }
        }

        void OnMessage(string cmd)
        {
            // The match ignores case, so Show and SHOW both reach ActiveWindow; unknown commands
            // are ignored.
            switch (cmd.ToLower())
            {
                case "show":
                    ActiveWindow();
                    break;

                case "close":
                    // Unlike CloseCommand, this closes the window instead of hiding it.
                    var win = Application.Current.Windows.OfType<MainWindow>().FirstOrDefault();

                    if (win != null)
                    {
                        win.Close();
                    }
                    break;

                // The window is shown first, then the voucher tab is opened in it.
                case "newvoucher":
                    ActiveWindow();
                    ActiveVoucherUI();
                    break;
            }
        }
    }
}
