/*
 * View model for the add-child-profile form. At construction a background worker loads the avatar
 * list through SignalSender and picks one at random. The add command checks the name and birth
 * year, maps the year to an age bucket and sends the profile with all-day usage schedules. The
 * previous and next commands cycle AvatarUrl through the loaded avatars with wrap-around. Loading
 * and Error drive the spinner and error text, and a successful add raises BackButton's Click to
 * leave the form.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using BackgroundService;
using Logger;
using ParentalControl.Command;
using ParentalControl.Views.Base;
using RemoteServer.Core.Model;
using FontAwesome.WPF;

namespace ParentalControl.ViewModels
{
    public class AddNewProfileViewModel : ViewModelBase
    {
        public AddNewProfileViewModel()
        {
            try
            {
                var loadWorker = new BackgroundWorker();
                loadWorker.DoWork += BackgroundWorkerOnDoWork;
                loadWorker.RunWorkerCompleted += OnWorkerCompleted;
                loadWorker.RunWorkerAsync();
            }
            catch (Exception e)
            {
                Log.Instance.Debug(e.StackTrace);
            }
        }

        /// <summary>
        /// Runs on the worker thread, and .Result blocks it until the avatar request completes.
        /// Results go into the backing fields without change events; OnWorkerCompleted publishes
        /// them. Ordering by fresh Guids shuffles the list, so FirstOrDefault gives a random
        /// avatar, or null when the list is empty.
        /// </summary>
        private void BackgroundWorkerOnDoWork(object sender, DoWorkEventArgs e)
        {
            List<Avatar> avatars = SignalSender.Instance.GetAvatars().Result.avatars;
            _avatars = new ObservableCollection<Avatar>(avatars);
            _avatarUrl = avatars.OrderBy(a => Guid.NewGuid()).ToList().FirstOrDefault()?.avatar_url;
        }

        /// <summary>
        /// Publishes through the properties so that bindings are notified of the loaded avatars and
        /// the chosen image.
        /// </summary>
        private void OnWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Avatars = new ObservableCollection<Avatar>(_avatars);
            AvatarUrl = _avatarUrl;
        }

        private Visibility _loading;
        private string _childFirstName = string.Empty;
        private int? _childBirthYear = null;
        private bool _allowReports = false;
        private ObservableCollection<Avatar> _avatars;
        private Visibility _error = Visibility.Hidden;
        /// <summary>
        /// Packaged default image, shown until the worker replaces it with a real avatar address.
        /// </summary>
        private string _avatarUrl = "pack://application:,,,/Assets/Profile/add-profile.png";

        public Visibility Loading
        {
            get => _loading;
            set
            {
                _loading = value;
                RaisePropertyChangedEvent("Loading");
            }
        }
        public string ChildFirstName
        {
            get => _childFirstName;
            set
            {
                _childFirstName = value;
                RaisePropertyChangedEvent("ChildFirstName");
            }
        }

        public int? ChildBirthYear
        {
            get => _childBirthYear;
            set
            {
                _childBirthYear = value;
                RaisePropertyChangedEvent("ChildBirthYear");
            }
        }

        public bool AllowReports
        {
            get => _allowReports;
            set
            {
                _allowReports = value;
                RaisePropertyChangedEvent("AllowReports");
            }
        }
        public Button BackButton { get; set; }

        public ObservableCollection<Avatar> Avatars
        {
            get => _avatars;
            set
            {
                _avatars = value;
                RaisePropertyChangedEvent("Avatars");
            }
        }

        public Visibility Error
        {
            get => _error;
            set
            {
                _error = value;
                RaisePropertyChangedEvent("Error");
            }
        }

        public string AvatarUrl
        {
            get => _avatarUrl;
            set
            {
                _avatarUrl = value;
                RaisePropertyChangedEvent("AvatarUrl");
            }
        }
        /// <summary>
        /// Every read returns a new RelayCommand bound to Execute.
        /// </summary>
        public ICommand AddNewProfileCommand
        {
            get
            {
                return new RelayCommand(Execute);
            }
        }

        /// <summary>
        /// Validation runs before any server call: an empty name, or a birth year outside 1920 to
        /// the current year, shows Error and stops. A null ChildBirthYear reads as 0 and fails the
        /// range check. On success, Error is cleared after the back click; on failure, Error stays
        /// visible. Loading ends hidden on every path.
        /// </summary>
        private async void Execute(object o)
        {
            Loading = Visibility.Visible;
            if (string.IsNullOrEmpty(ChildFirstName))
            {
                Error = Visibility.Visible;
                Loading = Visibility.Hidden;
                return;
            }

            if (ChildBirthYear.GetValueOrDefault() < 1920 || ChildBirthYear.GetValueOrDefault() > DateTime.Now.Year)
            {
                Error = Visibility.Visible;
                Loading = Visibility.Hidden;
                return;
            }

            var result = await AddNewProfile();
            if (result)
            {
                Loading = Visibility.Hidden;
                BackButton?.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                Error = Visibility.Hidden;
            }
            else
            {
                Error = Visibility.Visible;
            }
            Loading = Visibility.Hidden;
        }
        public ICommand AvatarPreviousCommand
        {
            get
            {
                return new RelayCommand(ExecutePrevious);
            }
        }

        /// <summary>
        /// If AvatarUrl matches no avatar, as with the default image, FindIndex gives -1, the
        /// decrement gives -2, and wrap-around selects the last avatar. Example with five avatars:
        /// index 0 moves to 4.
        /// </summary>
        private void ExecutePrevious(object obj)
        {
            int index = Avatars.ToList().FindIndex(a => a.avatar_url == AvatarUrl);
            index--;
            if (index < 0)
            {
                index = Avatars.Count - 1;
            }
            AvatarUrl = Avatars.ToList()[index].avatar_url;
        }

        public ICommand AvatarNextCommand
        {
            get
            {
                return new RelayCommand(ExecuteNext);
            }
        }

        /// <summary>
        /// An unmatched AvatarUrl gives -1, which becomes 0, the first avatar. With five avatars,
        /// index 4 wraps to 0.
        /// </summary>
        private void ExecuteNext(object obj)
        {
            int index = Avatars.ToList().FindIndex(a => a.avatar_url == AvatarUrl);
            index++;
            if (index > Avatars.Count - 1)
            {
                index = 0;
            }
            AvatarUrl = Avatars.ToList()[index].avatar_url;
        }

        /// <summary>
        /// avatar_id is null when AvatarUrl matches none of the loaded avatars; the age bucket is
        /// sent as its decimal string.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> AddNewProfile()
        {        
            return await SignalSender.Instance.AddNewProfile(new AddNewProfile
            {
                profile_name = ChildFirstName,
                profile_age_bucket = this.GetAgeBucket(ChildBirthYear.GetValueOrDefault()).ToString(),
                report_data_accept = AllowReports,
                avatar_id = Avatars.ToList().FirstOrDefault(a => a.avatar_url == AvatarUrl)
            ?.avatar_id, device_usage_time = CreateCustomDeviceUsageTime(), internet_usage_time = CreateCustomInternetUsageTime()});
        }

        /// <summary>
        /// Age is the current year minus the birth year: under 7 gives 0, 7–8 gives 1, 9–10 gives
        /// 2, 11–12 gives 3, 13–14 gives 4, 15 and over gives 5. A non-positive year also gives 5.
        /// Example: a child born nine years ago lands in bucket 2.
        /// </summary>
        private int GetAgeBucket(int childBirthYear)
        {
            try
            {
                if (childBirthYear <=0)
                {
                    return 5;
                }

                var year = DateTime.Now.Year - childBirthYear;
                if (year < 7) return 0;
                if (year <= 8) return 1;
                if (year <= 10) return 2;
                if (year <= 12) return 3;
                if (year <= 14) return 4;
                return 5;
            }
            catch (Exception e)
            {
                Log.Instance.Debug(e.StackTrace);
                return 5;
            }
        }

        /// <summary>
        /// Builds seven identical entries, each spanning 00:00 to 24:00 with the string "86400",
        /// which equals 24 × 3600.
        /// </summary>
        private List<DeviceUsageTime >CreateCustomDeviceUsageTime()
        {
            var list = new List<DeviceUsageTime>();
            for (int i = 0; i < 7; i++)
            {
                list.Add(new DeviceUsageTime("00:00", "24:00", "86400"));
            }
            
            return list;
        }

        /// <summary>
        /// Seven entries with the same all-day span and value as the device schedule.
        /// </summary>
        private List<InternetUsageTime >CreateCustomInternetUsageTime()
        {
            var list = new List<InternetUsageTime>();
            for (int i = 0; i < 7; i++)
            {
                list.Add(new InternetUsageTime("00:00", "24:00", "86400"));
            }
            
            return list;
        }
    }
}
