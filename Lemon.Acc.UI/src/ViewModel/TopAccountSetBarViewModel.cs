/*
 * Supplies the top bar with the user's account sets, the current set and its period, using
 * IAccountSetService. Loading fills AccountSets and sets CurrentPeriod; when there is no valid
 * current set, it clears the period and pushes init through JsFuntionsModel. Switching asks the
 * service to change sets and then refreshes ClientEnvironment, except for a new set, which pushes
 * init instead.
 */
using Lemon.Acc.Metadata;
using Lemon.Acc.Service;
using Lemon.Core.Client.Configure;
using Lemon.Core.Client.Container;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Lemon.Core.Client;
using System;
using System.Linq;
using System.Threading.Tasks;
using Lemon.Acc.UI.OptionPartial;
using System.Windows.Forms;
using System.Collections.ObjectModel;

namespace Lemon.Acc.UI.ViewModel
{
    public class TopAccountSetBarViewModel : ViewModelBase
    {
        private IAccountSetService _accountSetService;
        public ObservableCollection<LMAccountSet> AccountSets { get; set; } = new ObservableCollection<LMAccountSet>();
        public string LemonDiskUrl { get; set; }
        private string _currentPeriod;

        public string CurrentPeriod
        {
            get
            {
                return _currentPeriod;
            }
            set
            {
                Set(ref _currentPeriod, value);
            }
        }


        private LMAccountSet _currentAccountSet;

        public LMAccountSet CurrentAccountSet
        {
            get
            {
                return _currentAccountSet;
            }

            set
            {
                Set(ref _currentAccountSet, value);
            }
        }

        public TopAccountSetBarViewModel()
        {
            LemonDiskUrl = LMContainer.Instance.Resolve<IConfigure>("ServerConfig").Get("acc.lemonDiskUrl") + "/Pages/Doc/Center.aspx";
            _accountSetService = LMContainer.Instance.Resolve<IAccountSetService>();
        }

        public async Task<bool> AccountSetSwitching(int asid)
        {
            var accountCtx = await _accountSetService.AccountSetSwitchingAsync(asid);

            // A new account set skips Refresh and returns false, so the caller does not reload the
            // bar.
            if (accountCtx.IsNewAccountSet)
            {
                JsFuntionsModel.Instance.init();
                return false;
            }

            return ClientEnvironment.Refresh(accountCtx);
        }

        /// <summary>
        /// Loads the user's ledgers into the bar.
        /// </summary>
        public async void LoadAccountSetInfo()
        {
            OnAccountSetListLoaded(await _accountSetService.GetUserAllAccountSetsAsync());
        }

        void OnAccountSetListLoaded(LMAccountSetList ast)
        {
            AccountSets.Clear();

            // Picks the set whose AsId equals CurrentASID, or null when none matches.
            CurrentAccountSet = ast.AccountList.FirstOrDefault(t => t.AsId == ast.CurrentASID);

            // With no match, or an AsId of 0, AccountSets stays empty because it was cleared
            // above.
            if (CurrentAccountSet == null || CurrentAccountSet.AsId == 0)
            {
                CurrentPeriod = "";
                JsFuntionsModel.Instance.init();
            }
            else
            {
                // The period text joins CurrentYear and CurrentMonth around the markers 年第 and 期.
                CurrentPeriod = ast.CurrentYear + "年第" + ast.CurrentMonth + "期";
                //加载所有账套
                ast.AccountList.ToList().ForEach(AccountSets.Add);
            }
        }

    }
}
