/*
 * Lists the local accounts on this device and the child profile linked to each one, and lets a
 * profile be unlinked. A BackgroundWorker fetches children, avatars and local accounts. Its
 * completion handler then calls RefreshLocalAccountProfiles, which matches each account to a local
 * user record to fill ChildUuid. ChildrenList, AccountsList and AllLocalUsers are static, so every
 * load or refresh overwrites the values that all instances and other readers see.
 */
using Repository.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using ParentalControl.Command;
using ParentalControl.Localization;
using ParentalControl.Views.Base;
using RemoteServer.Core;
using RemoteServer.Core.Model;
using SystemInformation;
using Logger;
using ParentalControl.Helpers;

namespace ParentalControl.ViewModels
{
    public class LocalAccountsViewModel : ViewModelBase
    {
        /// <summary>
        /// Filled by the background load; holds an empty list when the server returns no children.
        /// </summary>
        public static List<Child> ChildrenList { get; set; }

        public static List<LocalAccount> AccountsList { get; private set; }

        /// <summary>
        /// Default Visible, so the spinner shows until the worker completes.
        /// </summary>
        private Visibility _loading;
        private Visibility _noAccounts = Visibility.Collapsed;
        private string _title;

        public static List<LocalUser> AllLocalUsers { get; private set; }

        private ObservableCollection<LocalAccount> _localAccounts = new ObservableCollection<LocalAccount>();

        public Visibility Loading
        {
            get => _loading;
            set
            {
                _loading = value;
                RaisePropertyChangedEvent("Loading");
            }
        }

        public Visibility NoAccounts
        {
            get => _noAccounts;
            set
            {
                _noAccounts = value;
                RaisePropertyChangedEvent("NoAccounts");
            }
        }

        public string Title
        {
            get => _title ?? string.Empty;
            set
            {
                _title = value;
                RaisePropertyChangedEvent("Title");
            }
        }

        public ObservableCollection<LocalAccount> LocalAccounts
        {
            get => _localAccounts;
            set
            {
                _localAccounts = value;
                RaisePropertyChangedEvent("LocalAccounts");
            }
        }

        public LocalAccountsViewModel()
        {
            Init();
        }

        private void Init()
        {
            try
            {
                var worker = new BackgroundWorker();
                worker.DoWork += BackgroundWorkerOnDoWork;
                worker.RunWorkerCompleted += OnWorkerCompleted;
                worker.RunWorkerAsync();
            }
            catch (Exception e)
            {
                Log.Instance.Debug(e.StackTrace);
            }
        }

        /// <summary>
        /// Any exception is logged and stops the remaining steps. For example, a failed avatar
        /// request leaves ChildrenList and _localAccounts unchanged.
        /// </summary>
        private void BackgroundWorkerOnDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                var response = BackgroundService.SignalSender.Instance.GetChildren().Result;
                var childrenList = response?.childs;
                var avatarResponse = BackgroundService.SignalSender.Instance.GetAvatars().Result;
                ChildrenList = childrenList != null ? new List<Child>(childrenList) : new List<Child>();

                foreach (var child in ChildrenList)
                {
                    // Builds additionalInfo by joining the child's name and two localized strings
                    // with single spaces.
                    child.additionalInfo = child.name + " " + LocalizationManager.Instance.GetValue("ProfileTitle", true) + " " + LocalizationManager.Instance.GetValue("ProfilePressToEnterProfile", true);
                    // Children are matched to avatars by equal avatar_url; a child with no match
                    // keeps its current additionalDescription.
                    var avatar = avatarResponse.avatars.FirstOrDefault(a => a.avatar_url == child.avatar_url);

                    if (avatar != null)
                    {
                        child.additionalDescription = avatar.avatar_content_description;
                    }
                }

                var localAccounts = BackgroundService.SignalSender.Instance.GetLocalAccounts().Result;
                _localAccounts = new ObservableCollection<LocalAccount>(localAccounts);

                // An empty account list makes NoAccounts visible; nothing in this class sets it
                // back to collapsed.
                if (_localAccounts == null || _localAccounts.Count == 0)
                {
                    NoAccounts = Visibility.Visible;
                }
            }
            catch (Exception exception)
            {
                Log.Instance.Debug(exception.StackTrace);
            }
        }

        /// <summary>
        /// Runs after DoWork whether or not it succeeded, because DoWork catches its own
        /// exceptions.
        /// </summary>
        private void OnWorkerCompleted(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            RefreshLocalAccountProfiles();
            Loading = Visibility.Hidden;
        }

        /// <summary>
        /// Public so it can run again after a change, as RemoveProfileFromLocalAccount does. Each
        /// account takes the ChildUuid of the local user with the same Sid whose IsAtSchool equals
        /// the current RemoteState.IsAtSchool, or null if none matches. For example, if Sid S has a
        /// school user for child A and a non-school user for child B, the account shows A while
        /// RemoteState.IsAtSchool is true.
        /// </summary>
        public void RefreshLocalAccountProfiles()
        {
            try
            {
                AccountsList = _localAccounts.ToList();
                AllLocalUsers = BackgroundService.SignalSender.Instance.GetAllLocalUsers();

                foreach (var localAccount in _localAccounts)
                {
                    localAccount.ChildUuid = AllLocalUsers.FirstOrDefault(u =>
                        u.Sid == localAccount.Sid && u.IsAtSchool == RemoteState.IsAtSchool)?.ChildUuid;
                }

                // Assigns a new collection so the property setter raises a change and the view
                // rebinds.
                LocalAccounts = new ObservableCollection<LocalAccount>(_localAccounts);
            }
            catch (Exception ex)
            {
                Log.Instance.Debug(ex.StackTrace);
            }
        }

        public ICommand RemoveProfileFromLocalAccountCommand => new RelayCommand(Execute);

        /// <summary>
        /// async void bridges the RelayCommand delegate to the Task-returning method.
        /// </summary>
        private async void Execute(object o)
        {
            await RemoveProfileFromLocalAccount(o);
        }

        private async Task RemoveProfileFromLocalAccount(object o)
        {
            var sender = (Button)o;
            sender.IsEnabled = false;
            var selectedLocalAccount = (LocalAccount)sender.DataContext;

            Loading = Visibility.Visible;

            // The lookup uses the same Sid and IsAtSchool rule as RefreshLocalAccountProfiles,
            // plus the account's current ChildUuid, so only the link shown on screen is removed.
            var localUser = AllLocalUsers.FirstOrDefault(u =>
                u.Sid == selectedLocalAccount.Sid && u.ChildUuid == selectedLocalAccount.ChildUuid && u.IsAtSchool == RemoteState.IsAtSchool);
            try
            {
                // Runs in order: delete the local user record, remove the child from the device
                // uuid derived from the Sid, then refresh the category settings. A failure at any
                // step is logged and skips the steps after it.
                await BackgroundService.SignalSender.Instance.DeleteLocalUser(localUser?.Id);
                await BackgroundService.SignalSender.Instance.RemoveChildFromThisDevice(SystemInformation.Device.GetDeviceUuid(localUser?.Sid).ToString());
                await BackgroundService.SignalSender.Instance.InitOrRefreshCatSettings();

                OnChangedAddAccessibilityPropertiesToAddButton(sender);
            }
            catch (Exception ex)
            {
                Log.Instance.Debug(ex.StackTrace);
            }

            // The notify icon is closed and shown again whether or not the removal succeeded.
            App.CloseNotifyIcon();
            App.ShowNotifyIcon();

            RefreshLocalAccountProfiles();
            Loading = Visibility.Hidden;
        }

        /// <summary>
        /// FindName searches the button's namescope for the status label. The label text comes from
        /// the converter applied to the account's ChildUuid, and LiveRegionChanged prompts screen
        /// readers to announce the new text.
        /// </summary>
        private void OnChangedAddAccessibilityPropertiesToAddButton(Button button)
        {
            var status = button.FindName("AccessibilityLocalAccountStatus") as UIElement;
            if (status != null)
            {
                var statusElement = (Label)status;
                var localAccount = button.DataContext as LocalAccount;

                statusElement.Content = new AccessibilityLocalAccountStatusConverter().Convert(localAccount?.ChildUuid,null,null,null);

                var peer = UIElementAutomationPeer.FromElement(status) ?? UIElementAutomationPeer.CreatePeerForElement(status);
                peer.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
            }
        }
    }
}
