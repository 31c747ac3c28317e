/*
 * The start of the parent's app. It tells the service which Windows account is current, protects
 * its process from being ended, and opens SignInWindow when no parent is signed in, else
 * PinWindow. Windows replace one another (each closes itself and opens the next), so the app ends
 * only explicitly. While the current account has a child profile, a tray icon stays; its menu
 * opens PinWindow for the parent and the chat with the client of that profile.
 */
using System.Linq;
using System.Windows;
using BackgroundService;
using ParentalControl.Localization;
using ParentalControl.Security;
using ParentalControl.Views;
using RemoteServer.Core;
using SystemInformation;

namespace ParentalControl
{
    public partial class App
    {
        private static System.Windows.Forms.NotifyIcon _notifyIcon;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            SignalSender.Instance.SetCurrentUserSid(CurrentSystemUserHelper.GetSid());
            PreventCloseTaskManager.Init();
            if (SignalSender.Instance.GetUser(RemoteState.IsAtSchool) == null)
            {
                // SignInWindow closes itself in its constructor when it opens ChooseLanguageWindow
                // in its place (first start); that window then opens the next SignInWindow.
                var signInWindow = new SignInWindow();
                if (!SignInWindow.IsClosed)
                {
                    signInWindow.Show();
                }
            }
            else
            {
                new PinWindow().Show();
            }
            ShowNotifyIcon();
        }

        /// <summary>
        /// Shows the tray icon when the current account has a child profile and none is shown yet.
        /// </summary>
        public static void ShowNotifyIcon()
        {
            var sid = CurrentSystemUserHelper.GetSid();
            var localUser = SignalSender.Instance.GetAllLocalUsers()?.FirstOrDefault(u =>
                u.Sid == sid && !string.IsNullOrEmpty(u.ChildUuid) && u.IsAtSchool == RemoteState.IsAtSchool);
            if (localUser == null || _notifyIcon != null)
            {
                return;
            }

            var menu = new System.Windows.Forms.ContextMenuStrip();
            menu.Items.Add(LocalizationManager.Instance.GetValue("NotifyIconParent"), null, (s, e) =>
            {
                if (!PinWindow.IsOpened)
                {
                    new PinWindow().Show();
                }
            });
            menu.Items.Add(LocalizationManager.Instance.GetValue("NotifyIconChat"), null, async (s, e) =>
            {
                var client = await SignalSender.Instance.GetClient((localUser.ChildUuid, false));
                new ConversationWindow(client).Show();
            });
            _notifyIcon = new System.Windows.Forms.NotifyIcon
            {
                Icon = System.Drawing.SystemIcons.Shield,
                Text = "mOchrona",
                ContextMenuStrip = menu,
                Visible = true
            };
        }

        public static void CloseNotifyIcon()
        {
            if (_notifyIcon == null)
            {
                return;
            }
            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
            _notifyIcon = null;
        }
    }
}
