/*
 * Fetches the parent's children from the remote service and shows them as profiles to pick from,
 * and links the chosen child to a local Windows account. The constructor starts a
 * BackgroundWorker: its DoWork fills `_childrenList` through GetChildrenAndAvatars, and its
 * completion handler rebuilds `Children` and hides the spinner. Init can rebuild the list again,
 * either from the list already held or after a new fetch. Each rebuild appends an "add new
 * profile" placeholder with no uuid. AddProfileToLocalAccount uses that missing uuid to tell the
 * placeholder apart from a real child.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using BackgroundService;
using Logger;
using ParentalControl.Command;
using ParentalControl.Helpers;
using ParentalControl.Localization;
using SystemInformation;
using ParentalControl.Views;
using ParentalControl.Views.Base;
using Repository.Model;
using RemoteServer.Core;
using RemoteServer.Core.Model;

namespace ParentalControl.ViewModels
{
    public class SelectProfileViewModel : ViewModelBase
    {
        /// <summary>
        /// Page whose profile panel, new-profile frame and visibility are switched while a profile
        /// is being assigned.
        /// </summary>
        private readonly SelectProfilePage _parentPage;
        private readonly LocalAccount _localAccount;
        /// <summary>
        /// Shared between the worker and Init: seeded from the static cache, replaced by each
        /// fetch, and read whenever `Children` is rebuilt.
        /// </summary>
        private List<Child> _childrenList;
        private Visibility _loading;
        /// <summary>
        /// Stays collapsed until CreateNewProfileAndAddToList checks whether any real children came
        /// back.
        /// </summary>
        private Visibility _noProfiles = Visibility.Collapsed;
        private System.Collections.ObjectModel.ObservableCollection<Child> _children = new System.Collections.ObjectModel.ObservableCollection<Child>();

        /// <summary>
        /// Set by the view; after a successful assignment a synthetic click on it leaves the page.
        /// </summary>
        public Button BackButton { get; set; }

        public Visibility Loading
        {
            get { return _loading; }
            set
            {
                _loading = value;
                RaisePropertyChangedEvent("Loading");
            }
        }

        public Visibility NoProfiles
        {
            get { return _noProfiles; }
            set
            {
                _noProfiles = value;
                RaisePropertyChangedEvent("NoProfiles");
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<Child> Children
        {
            get { return _children; }
            set
            {
                _children = value;
                RaisePropertyChangedEvent("Children");
            }
        }

        /// <summary>
        /// Starts no load and leaves the page and account unset; the command handlers need both, so
        /// they need the two-argument constructor.
        /// </summary>
        public SelectProfileViewModel()
        {
        }

        public SelectProfileViewModel(SelectProfilePage parentPage, LocalAccount localAccount)
        {
            _parentPage = parentPage;
            _localAccount = localAccount;
            // Uses the cached list so Init without a refresh has data even if the worker has not
            // finished.
            _childrenList = LocalAccountsViewModel.ChildrenList;
            InitFirst();
        }

        private void InitFirst()
        {
            try
            {
                // Shown before the worker starts; OnWorkerCompleted collapses it once the list is
                // built.
                Loading = Visibility.Visible;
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

        private void BackgroundWorkerOnDoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread, so blocking on Result waits there and not on the UI thread;
            // if the fetch throws, the field keeps its earlier value and the completion handler
            // still builds from it.
            _childrenList = GetChildrenAndAvatars().Result;
        }

        private void OnWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // RunWorkerCompleted fires back on the thread that called RunWorkerAsync, so the bound
            // collection is replaced on the UI thread.
            CreateNewProfileAndAddToList(_childrenList);
            Loading = Visibility.Collapsed;
        }

        /// <summary>
        /// Without a refresh the held list is shown again; with one, both remote calls are awaited
        /// first.
        /// </summary>
        public async Task Init(bool refreshFromApi = false)
        {
            Loading = Visibility.Visible;
            if (refreshFromApi)
            {
                _childrenList = await GetChildrenAndAvatars();
            }
            CreateNewProfileAndAddToList(_childrenList);
        }

        private async Task<List<Child>> GetChildrenAndAvatars()
        {
            var childrenForThisParent = await SignalSender.Instance.GetChildren();
            // The static cache holds the same list object that is decorated below, so the added
            // texts are visible through it too.
            LocalAccountsViewModel.ChildrenList = childrenForThisParent.childs;
            var avatars = await SignalSender.Instance.GetAvatars();
            foreach (var child in childrenForThisParent.childs)
            {
                // Builds the spoken text as name, localized title and localized prompt joined by
                // spaces, e.g. "Anna " + title + " " + prompt.
                child.additionalInfo = child.name + " " + LocalizationManager.Instance.GetValue("ProfileTitle") + " " + LocalizationManager.Instance.GetValue("ProfilePressToEnterProfile");
                // Matches the avatar by exact URL; with no match the child's description is left
                // as it was.
                var avatar = avatars.avatars.FirstOrDefault(a => a.avatar_url == child.avatar_url);
                if (avatar != null)
                {
                    child.additionalDescription = avatar.avatar_content_description;
                }
            }
            return childrenForThisParent.childs;
        }

        private void CreateNewProfileAndAddToList(List<Child> children)
        {
            // Placeholder child: it has only a display name and no uuid, which is how
            // AddProfileToLocalAccount knows it was clicked.
            var childNewProfile = new Child(LocalizationManager.Instance.GetValue("CommonAddNewProfile"), null, null, null, null)
            {
                additionalDescription = LocalizationManager.Instance.GetValue("CommonAddNewProfile"),
                additionalInfo = string.Empty,
            };
            // A fresh collection replaces the old one, so the change is raised once; the
            // initializer adds the placeholder after the copied children, so it is always last.
            Children = new System.Collections.ObjectModel.ObservableCollection<Child>(children ?? new List<Child>())
            {
                childNewProfile
            };
            // The placeholder does not count: a null or empty fetch still shows the no-profiles
            // message even though one entry is listed.
            if (children == null || children.Count == 0)
            {
                NoProfiles = Visibility.Visible;
            }
            else
            {
                NoProfiles = Visibility.Collapsed;
            }
        }

        public ICommand AddProfileToLocalAccountCommand
        {
            get { return new RelayCommand(Execute, null); }
        }

        private async void Execute(object o)
        {
            await AddProfileToLocalAccount(o);
        }

        private async Task AddProfileToLocalAccount(object o)
        {
            // The command parameter must be the clicked Button whose DataContext is a Child; any
            // other object makes the casts throw.
            var sender = (Button) o;
            sender.IsEnabled = false;
            _parentPage.SelectProfilePanel.IsEnabled = false;
            var selectedChild = (Child) sender.DataContext;
            // Placeholder branch: opens AddNewProfilePage in the frame and hides the list instead
            // of assigning anything.
            if (string.IsNullOrEmpty(selectedChild.uuid))
            {
                Loading = Visibility.Hidden;
                _parentPage.AddNewProfileFrame.Content = new AddNewProfilePage(_parentPage);
                _parentPage.SelectProfilePanel.Visibility = Visibility.Collapsed;
                _parentPage.SelectProfilePanel.IsEnabled = true;
                return;
            }

            Loading = Visibility.Visible;
            var localUsers = LocalAccountsViewModel.AllLocalUsers;
            // Looks for an existing record that links this account to the selected child in the
            // current school mode.
            var entityLocalUser = localUsers.FirstOrDefault(
                l =>
                    l.Sid == _localAccount.Sid
                    && l.ChildUuid == selectedChild.uuid && l.IsAtSchool == RemoteState.IsAtSchool);
            // When such a record exists, it is deleted and the device is unregistered before the
            // child is registered again below.
            if (entityLocalUser != null)
            {
                await SignalSender.Instance.DeleteLocalUser(entityLocalUser.Id);
                await SignalSender.Instance.RemoveChildFromThisDevice(Device.GetDeviceUuid(entityLocalUser.Sid).ToString());
            }
            await SignalSender.Instance.SetChildToThisDevice(new KidRequest(Device.GetDeviceUuid(_localAccount.Sid).ToString(), Device.Name, selectedChild.uuid, Device.Serial));

            // Looks for a different record of this account that already carries a child; the
            // reference check skips the record deleted above. If one is found it is switched to
            // the new child, otherwise a new record is added.
            var existLocalUser = localUsers.FirstOrDefault(u => u.Sid == _localAccount.Sid && !string.IsNullOrEmpty(u.ChildUuid) && u != entityLocalUser);
            if (existLocalUser != null)
            {
                existLocalUser.ChildUuid = selectedChild.uuid;
                SignalSender.Instance.UpdateLocalUser(existLocalUser);
            }
            else
            {
                SignalSender.Instance.AddLocalUser(new LocalUser()
                {
                    ChildUuid = selectedChild.uuid,
                    Sid = _localAccount.Sid,
                    IsAtSchool = RemoteState.IsAtSchool
                });
            }
            // Settings are refreshed after the mapping changes, then the tray icon is closed and
            // shown again.
            await SignalSender.Instance.InitOrRefreshCatSettings();
            OnChangedAddAccessibilityPropertiesToAddButton(sender);
            App.CloseNotifyIcon();
            App.ShowNotifyIcon();

            _parentPage.SelectProfilePanel.IsEnabled = true;
            Loading = Visibility.Hidden;
            // Raising Click on the back button navigates away; if no button was set, the page
            // stays.
            BackButton?.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }

        /// <summary>
        /// Finds the status label in the button's name scope, sets its text from the child's uuid
        /// through the converter, and raises LiveRegionChanged so screen readers announce it; the
        /// element must be a Label for the cast to succeed.
        /// </summary>
        private void OnChangedAddAccessibilityPropertiesToAddButton(Button button)
        {
            var accessibilityLocalAccountStatus = button.FindName("AccessibilityLocalAccountStatus") as UIElement;
            if (accessibilityLocalAccountStatus != null)
            {
                var accessibilityLocalAccountStatusLabel = (Label) accessibilityLocalAccountStatus;
                var child = button.DataContext as Child;
                accessibilityLocalAccountStatusLabel.Content = new AccessibilityLocalAccountStatusConverter().Convert(child?.uuid, null, null, null);
                var peer = UIElementAutomationPeer.FromElement(accessibilityLocalAccountStatus) ?? UIElementAutomationPeer.CreatePeerForElement(accessibilityLocalAccountStatus);
                peer.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
            }
        }
    }
}
