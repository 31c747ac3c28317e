/*
 * Shows a chat window for one client. The constructor applies the stored language, disables the
 * chat list and shows a spinner, then a BackgroundWorker builds the ConversationViewModel off the
 * UI thread. When the worker completes, the view model becomes the DataContext and the first
 * conversation is opened, which enables input and hides the spinner. While IsMore is true,
 * scrolling ChatBox's vertical bar to the top asks the view model for older messages, guarded by
 * _downloadingNewMessages. Closing the window cancels the view model's worker and disposes its
 * timer.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ParentalControl.Helpers;
using ParentalControl.Localization;
using ParentalControl.ViewModels;
using RemoteServer.Core.Model;
using Xceed.Wpf.Toolkit.Core.Utilities;

namespace ParentalControl.Views
{
    /// <summary>
    /// Interaction logic for ConversationWindow.xaml
    /// </summary>
    public partial class ConversationWindow
    {
        /// <summary>
        /// Set while an older-messages request is under way, so further top-of-list scroll events
        /// start no second request.
        /// </summary>
        private bool _downloadingNewMessages;
        /// <summary>
        /// Assigned on the worker thread in BackgroundWorkerOnDoWork and null until then; the close
        /// handlers allow for that with null-conditional access.
        /// </summary>
        private ConversationViewModel _viewModel;
        private readonly Client _client;
        private readonly Repository.Model.Lang _selectedLang;

        public ConversationWindow(Client client)
        {
            // A stored language, when there is one, sets both the localization manager's culture
            // and this thread's UI culture before InitializeComponent, so that culture is already
            // in effect when the XAML is loaded.
            _selectedLang = BackgroundService.SignalSender.Instance.GetLang();
            if (_selectedLang != null)
            {
                LocalizationManager.Instance.CurrentCulture = CultureInfo.GetCultureInfo(_selectedLang.SelectedLanguage);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(_selectedLang.SelectedLanguage);
            }

            _client = client;
            InitializeComponent();

            // The chat list stays disabled and the spinner visible until
            // SelectFirstUserFromChatBoxUsers finds a conversation.
            ChatBox.IsEnabled = false;
            Spinner.Visibility = Visibility.Visible;
            Init();
        }

        private void Init()
        {
            MessageContent.IsEnabled = false;
            SendButton.IsEnabled = false;
            // The view model is built on a worker thread. RunWorkerCompleted is raised through the
            // synchronization context captured by RunWorkerAsync, so it runs back on the UI
            // thread, where DataContext can be set.
            var worker = new BackgroundWorker();
            worker.DoWork += BackgroundWorkerOnDoWork;
            worker.RunWorkerCompleted += OnWorkerCompleted;
            worker.RunWorkerAsync();
        }

        private void BackgroundWorkerOnDoWork(object sender, DoWorkEventArgs e)
        {
            // OnNewMessage lets the view model scroll the chat to its newest message, and the view
            // model also gets direct access to the message text box.
            _viewModel = new ConversationViewModel(_client)
            {
                OnNewMessage = objScroll => { ScrollToLast(); },
                MessageContentTextBox = MessageContent
            };
        }

        private void OnWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            DataContext = _viewModel;


            SelectFirstUserFromChatBoxUsers();
        }

        private void SelectFirstUserFromChatBoxUsers()
        {

            // Polls up to 30 times, 250 ms apart (about 7.5 seconds in all), for ChatUsersList to
            // hold a conversation. When it finds one, it opens the first entry, scrolls to the end
            // and enables the chat and input controls.
            for (int i = 0; i < 30; i++)
            {
                if (_viewModel.ChatUsersList != null && _viewModel.ChatUsersList.Count > 0)
                {
                    Conversation selected = _viewModel.ChatUsersList[0];
                    _viewModel.ShowClientMessages(null, selected);

                    ScrollToLast();

                    ChatBox.IsEnabled = true;
                    Spinner.Visibility = Visibility.Hidden;


                    MessageContent.IsEnabled = true;
                    SendButton.IsEnabled = true;
                    break;
                }

                Thread.Sleep(250);
            }

            // The spinner is hidden whether or not a conversation was found; if none was found,
            // the chat list and input stay disabled.
            Spinner.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Depth-first search of the visual tree. It checks each child before that child's own
        /// subtree and returns the first descendant of type TChildItem, or null when there is none.
        /// </summary>
        private TChildItem FindVisualChild<TChildItem>(DependencyObject obj)
            where TChildItem : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);

                if (child is TChildItem item)
                {
                    return item;
                }

                var childOfChild = FindVisualChild<TChildItem>(child);

                if (childOfChild != null)
                {
                    return childOfChild;
                }
            }

            return null;
        }

        private void ScrollToLast()
        {
            // Finds the ScrollViewer inside ChatBox's template; nothing happens if none is found.
            var scrollViewer = VisualTreeHelperEx.FindDescendantByType<ScrollViewer>(ChatBox);
            scrollViewer?.ScrollToBottom();
        }

        private void ChatBox_OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Subscribes to ValueChanged on ChatBox's vertical scroll bars so that reaching the
            // top can load older messages.
            foreach (var scrollBar in ChatBox.GetVisualChildCollection<ScrollBar>().Where(scrollBar => scrollBar.Orientation == Orientation.Vertical))
            {
                scrollBar.ValueChanged += chatBox_VerticalScrollBar_ValueChanged;
            }
        }

        private void chatBox_VerticalScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Nothing is done once the view model reports no older messages (IsMore is false).
            if (!_viewModel.IsMore)
            {
                return;
            }

            // At value 0 (the top), older messages are requested. The chat is disabled and moved
            // to offset 200 so the bar leaves the top, and the spinner is shown.
            if (e.NewValue <= 0 && _downloadingNewMessages == false)
            {
                _viewModel.AddNewMessages();
                _downloadingNewMessages = true;
                ChatBox.IsEnabled = false;
                VisualTreeHelperEx.FindDescendantByType<ScrollViewer>(ChatBox)?.ScrollToVerticalOffset(200);
                Spinner.Visibility = Visibility.Visible;

                // A thread-pool task then clears the flag and marshals the spinner and ChatBox
                // changes back to the UI thread through their dispatchers.
                Task.Run(() =>
                {
                    _downloadingNewMessages = false;
                    Spinner.Dispatcher.Invoke(() =>
                    {
                        Spinner.Visibility = Visibility.Hidden;
                    });


                    ChatBox.Dispatcher.Invoke(() =>
                    {
                        ChatBox.IsEnabled = true;
                    });
                });
            }
        }

        private void MessageContent_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only Return is handled here; other keys pass on to the text box.
            if (e.Key != Key.Return)
            {
                return;
            }

            // Return sends the text, clears the box and marks the key handled so it goes no
            // further.
            _viewModel.SendMessageInvoke(MessageContent.Text);
            MessageContent.Text = string.Empty;
            e.Handled = true;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancels the view model's worker and disposes its timer; OnClosed repeats the same
            // steps.
            _viewModel?.BackgroundWorker?.CancelAsync();
            _viewModel?.Timer?.Dispose();
        }

        protected override void OnClosed(EventArgs e)
        {
            _viewModel?.BackgroundWorker?.CancelAsync();
            _viewModel?.Timer?.Dispose();
        }
    }
}
