/*
 * Drives the chat view. A BackgroundWorker loads the client's conversations, opening one decrypts
 * its key and loads the newest page of messages, and a ten-second timer reloads both the
 * conversation list and the open conversation. Conversation keys are decrypted with the configured
 * key and IV from GetConfigKeys, and message bodies with the conversation key and that same IV.
 * The three _current fields record the open conversation and gate refreshing and sending. _page
 * and IsMore track paging: loading older pages lifts _page above 1, which stops the timer from
 * replacing the list until a conversation is reopened or a message is sent.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BackgroundService;
using ParentalControl.Command;
using ParentalControl.Helpers;
using ParentalControl.Resources;
using ParentalControl.Views.Base;
using RemoteServer.Core.Model;
using Logger;
using Timer = System.Threading.Timer;

namespace ParentalControl.ViewModels
{
    public class ConversationViewModel : ViewModelBase
    {
        /// <summary>
        /// Highest message page loaded for the open conversation; 1 means only the newest page is
        /// shown.
        /// </summary>
        private uint _page = 1;
        private readonly Client _client;
        /// <summary>
        /// Holds the other participant's client id once a conversation is opened; the code here
        /// only tests it for null.
        /// </summary>
        private string _currentClientId = null;
        private string _currentConversationId = null;
        /// <summary>
        /// Decrypted conversation key; its UTF-8 bytes are the AES key for message bodies in the
        /// open conversation.
        /// </summary>
        private string _currentConversationKey = null;

        private ObservableCollection<Message> _messagesList = new ObservableCollection<Message>();
        private ObservableCollection<Conversation> _chatUsersList = new ObservableCollection<Conversation>();

        private Visibility _loading = Visibility.Collapsed;
        /// <summary>
        /// Fetched once in the constructor; its key decrypts conversation keys, and its IV is used
        /// for both conversation keys and message bodies.
        /// </summary>
        private ConfigKeys _configKeys;
        /// <summary>
        /// Public so the timer callback can restart it; DoWork reads it to check for cancellation.
        /// </summary>
        public BackgroundWorker BackgroundWorker { get; set; }
        /// <summary>
        /// Server flag telling whether older pages remain; AddNewMessages makes no request when it
        /// is false.
        /// </summary>
        public bool IsMore { get; set; }
        /// <summary>
        /// Set by the view; SendMessage clears its text after a send.
        /// </summary>
        public TextBox MessageContentTextBox { get; set; }
        /// <summary>
        /// Invoked with true after the conversation list or the open messages change.
        /// </summary>
        public Action<bool> OnNewMessage { get; set; }

        public ObservableCollection<Message> MessagesList
        {
            get => _messagesList;
            set
            {
                _messagesList = value;
                RaisePropertyChangedEvent("MessagesList");
            }
        }

        public ObservableCollection<Conversation> ChatUsersList
        {
            get => _chatUsersList;
            set
            {
                _chatUsersList = value;
                RaisePropertyChangedEvent("ChatUsersList");
            }
        }

        public Timer Timer { get; set; }

        public Visibility Loading
        {
            get => _loading;
            set
            {
                _loading = value;
                RaisePropertyChangedEvent("Loading");
            }
        }

        /// <summary>
        /// Starts no worker, key fetch or timer.
        /// </summary>
        public ConversationViewModel()
        {

        }

        public ConversationViewModel(Client client)
        {
            _client = client;
            
            // Init returns as soon as the worker starts, so the indicator is shown and hidden
            // almost at once.
            Loading = Visibility.Visible;
            Init();
            Loading = Visibility.Collapsed;

            // Blocks the constructor until the keys arrive. The first DoWork run does not need
            // them, because no conversation key is set yet.
            Task.Run(async () =>
            {
                if (_configKeys == null)
                {
                    _configKeys = await SignalSender.Instance.GetConfigKeys();
                }
            }).Wait();

            var dueTime = TimeSpan.FromSeconds(10);
            var interval = TimeSpan.FromSeconds(10);

            // First tick after ten seconds, then every ten seconds, on a thread-pool thread.
            Timer = new Timer(Callback, null, dueTime, interval);
        }

        private async void Callback(object e)
        {
            // RunWorkerAsync throws on a busy worker, so a tick during a slow load skips the list
            // reload but still refreshes the messages.
            if (BackgroundWorker != null && !BackgroundWorker.IsBusy)
            {
                BackgroundWorker.RunWorkerAsync();
            }
            await RefreshCurrentConversation();
        }

        // init background worker and get conversation list
        private void Init()
        {
            try
            {
                BackgroundWorker = new BackgroundWorker
                {
                    WorkerReportsProgress = false,
                    WorkerSupportsCancellation = false
                };

                // These assignments overwrite the initializer values, so the worker ends up
                // reporting progress and supporting cancellation.
                BackgroundWorker.WorkerReportsProgress = true;
                BackgroundWorker.WorkerSupportsCancellation = true;

                BackgroundWorker.DoWork += BackgroundWorkerOnDoWork;
                BackgroundWorker.RunWorkerCompleted += OnWorkerCompleted;

                BackgroundWorker.RunWorkerAsync();
            }
            catch (Exception e)
            {
                Log.Instance.Fatal(e.StackTrace);
            }
        }

        // get new messages from current conversation
        private async Task RefreshCurrentConversation()
        {
            try
            {
                // Once older pages are loaded, reloading page 1 would drop them, so polling leaves
                // the list alone.
                if (_page > 1)
                {
                    return;
                }

                // Nothing is fetched until a conversation has been opened; the property is still
                // reassigned below.
                if (_currentClientId != null && _currentConversationId != null && _currentConversationKey != null)
                {
                    var result = await SignalSender.Instance.GetCurrentConversation((_client.client_id, _currentConversationId, 1));
                    if (result?.messages != null && result.messages.Count > 0)
                    {
                        var listOfMessages = result.messages.ToList();
                        foreach (var message in listOfMessages)
                        {
                            // A message counts as the user's own when its sender id equals this
                            // client's id.
                            message.message_owner = _client.client_id == message.sender_client_id;
                            if (!message.message_owner)
                            {
                                // Each message from the other side is reported through
                                // ChangeMessageState, one call per message on every poll.
                                await SignalSender.Instance
                                    .ChangeMessageState((_client.client_id, _currentConversationId,
                                        message.message_id));
                            }
                            // The literal text \m is removed from the stored string before base64
                            // decoding, and the trimmed plaintext replaces the body in place.
                            message.message_body =
                                MessageEncryptionHelper.DecryptStringFromBytesAes(
                                    Convert.FromBase64String(message.message_body.Replace(@"\m", string.Empty)),
                                    Encoding.UTF8.GetBytes(_currentConversationKey),
                                    Encoding.UTF8.GetBytes(_configKeys.encrypt_iv)).Trim();
                        }
                        // Reversed as in ShowClientMessages, so a poll result has the same order
                        // as the first load.
                        listOfMessages.Reverse();
                        _messagesList = new ObservableCollection<Message>(listOfMessages);
                    }
                }

                // Reassigning raises the change notification on every tick, even when nothing was
                // fetched.
                MessagesList = _messagesList ?? new ObservableCollection<Message>();
            }
            catch (Exception e)
            {
                Log.Instance.Fatal(e.StackTrace);
            }
        }

        // get conversation list
        private void BackgroundWorkerOnDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                if (BackgroundWorker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                // Blocks on Result; a null response or an empty list returns early and keeps the
                // previous list.
                var result = SignalSender.Instance.GetConversation(_client.client_id);
                if (result.Result == null || result.Result.conversations == null ||
                result.Result.conversations.Count == 0)
                {
                    return;
                }

                var list = result.Result.conversations.ToList();
                // Built into the field on the worker thread; OnWorkerCompleted assigns it to the
                // property.
                _chatUsersList = new ObservableCollection<Conversation>(list);
                
                // Last-message previews are decrypted only after some conversation has been
                // opened. Each conversation's own key is decrypted here with the configured key
                // and IV.
                if (!string.IsNullOrEmpty(_currentConversationKey))
                {
                    foreach (var conversation in _chatUsersList)
                    {
                        var conversationKey = MessageEncryptionHelper.DecryptStringFromBytesAes(
                            Convert.FromBase64String(conversation.conversation_key),
                            Encoding.UTF8.GetBytes(_configKeys.encrypt_key),
                            Encoding.UTF8.GetBytes(_configKeys.encrypt_iv));

                        if (conversation.conversation_last_message != null)
                        {
                            // The \x0010 character is stripped from the decrypted conversation key
                            // before use, the same as in ShowClientMessages.
                            conversation.conversation_last_message.message_body =
                                MessageEncryptionHelper.DecryptStringFromBytesAes(
                                    Convert.FromBase64String(
                                        conversation.conversation_last_message.message_body.Replace(@"\m",
                                            string.Empty)),
                                    Encoding.UTF8.GetBytes(conversationKey.Replace("\x0010", string.Empty)),
                                    Encoding.UTF8.GetBytes(_configKeys.encrypt_iv)).Trim();
                        }
                    }
                }
                else
                {
                    foreach (var conversation in _chatUsersList)
                    {
                        if (conversation.conversation_last_message != null)
                        {
                            // Before any conversation is opened, previews are emptied rather than
                            // shown encrypted.
                            conversation.conversation_last_message.message_body = string.Empty;
                        }
                    }
                }
                // Raised from the worker thread.
                OnNewMessage?.Invoke(true);
            }
            catch (Exception exception)
            {
                Log.Instance.Fatal(exception.StackTrace);
            }
        }

        // insert conversation to chat user list and last message
        private void OnWorkerCompleted(
            object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs even when DoWork returned early, re-publishing the unchanged list.
            ChatUsersList = _chatUsersList;
        }

        public ICommand ShowClientMessagesCommand
        {
            get
            {
                return new RelayCommand(Execute, null);
            }
        }

        // called on click chat button to get messages
        private async void Execute(object o)
        {
            await ShowClientMessages(o);
        }

        // get messages from chosen conversation
        public async Task<bool> ShowClientMessages(object o, Conversation dataConversation = null)
        {
            // The conversation comes from the argument when given, otherwise from the clicked
            // Button's DataContext. The method returns true after loading and false after any
            // exception, which is logged.
            try
            {
                Loading = Visibility.Visible;
                Conversation conversation;
                if (dataConversation != null)
                {
                    conversation = dataConversation;
                }
                else
                {
                    conversation = (Conversation)((Button)o).DataContext;
                }

                // Setting these three fields switches polling and sending to this conversation.
                _currentClientId = conversation.conversation_client.client_id;
                _currentConversationId = conversation.conversation_id;
                _currentConversationKey = MessageEncryptionHelper.DecryptStringFromBytesAes(
                    Convert.FromBase64String(conversation.conversation_key),
                    Encoding.UTF8.GetBytes(_configKeys.encrypt_key),
                    Encoding.UTF8.GetBytes(_configKeys.encrypt_iv)).Replace("\x0010", string.Empty);

                Loading = Visibility.Visible;
                var messages =
                    await SignalSender.Instance.GetCurrentConversation((_client.client_id,
                        conversation.conversation_id, 1));

                // Paging starts fresh for the newly opened conversation.
                IsMore = messages.is_more;

                var listOfMessages = messages.messages.ToList();
                // Reversed before the loop, so state changes are reported in display order.
                listOfMessages.Reverse();
                foreach (var message in listOfMessages)
                {
                    message.message_owner = _client.client_id == message.sender_client_id;
                    if (!message.message_owner)
                    {
                        await SignalSender.Instance.ChangeMessageState((_client.client_id, _currentConversationId,
                            message.message_id));
                    }

                    // Same \m removal, base64 decoding and AES decryption as the polling refresh.
                    message.message_body =
                        MessageEncryptionHelper.DecryptStringFromBytesAes(
                            Convert.FromBase64String(message.message_body.Replace(@"\m", string.Empty)),
                            Encoding.UTF8.GetBytes(_currentConversationKey),
                            Encoding.UTF8.GetBytes(_configKeys.encrypt_iv)).Trim();
                }

                _messagesList = new ObservableCollection<Message>(listOfMessages);

                MessagesList = _messagesList;

                Loading = Visibility.Collapsed;

                OnNewMessage?.Invoke(true);
                // Reset to 1 so the timer resumes refreshing this conversation.
                _page = 1;
                Loading = Visibility.Collapsed;
                return true;
            }
            catch (Exception e)
            {
                Log.Instance.Fatal(e.StackTrace);
                Loading = Visibility.Collapsed;
                return false;
            }
        }

        public ICommand SendMessageCommand
        {
            get
            {
                return new RelayCommand(ExecuteSendMessage, null);
            }
        }


        private async void ExecuteSendMessage(object o)
        {
            await SendMessage(o);
        }

        // send new message
        private async Task SendMessage(object o)
        {
            try
            {
                // o must be the message text. With no conversation opened the key is null,
                // GetBytes throws, and the exception is only logged.
                var encryptedMessage = MessageEncryptionHelper.EncryptStringToBytesAes((string)o,
                    Encoding.UTF8.GetBytes(_currentConversationKey), Encoding.UTF8.GetBytes(_configKeys.encrypt_iv));

                await SignalSender.Instance.NewMessage((_client.client_id, _currentConversationId,
                    Convert.ToBase64String(encryptedMessage)));

                // After sending, page 1 is reloaded and decrypted as in ShowClientMessages, so the
                // list shows the sent message as the server returns it.
                var messages = await SignalSender.Instance.GetCurrentConversation((_client.client_id,
                    _currentConversationId, 1));

                var listOfMessages = messages.messages.ToList();
                listOfMessages.Reverse();
                foreach (var message in listOfMessages)
                {
                    message.message_owner = _client.client_id == message.sender_client_id;
                    if (!message.message_owner)
                    {
                        await SignalSender.Instance.ChangeMessageState((_client.client_id, _currentConversationId,
                            message.message_id));
                    }

                    message.message_body =
                        MessageEncryptionHelper.DecryptStringFromBytesAes(
                            Convert.FromBase64String(message.message_body.Replace(@"\m", string.Empty)),
                            Encoding.UTF8.GetBytes(_currentConversationKey),
                            Encoding.UTF8.GetBytes(_configKeys.encrypt_iv)).Trim();
                }

                _messagesList = new ObservableCollection<Message>(listOfMessages);
                MessagesList = _messagesList;

                // A null MessageContentTextBox throws here after the message was already sent; the
                // catch only logs it.
                MessageContentTextBox.Text = string.Empty;

                OnNewMessage?.Invoke(true);
                // Back to page 1, so older pages loaded earlier are dropped from view and polling
                // resumes.
                _page = 1;
            }
            catch (Exception e)
            {
                Log.Instance.Fatal(e.StackTrace);
            }
        }

        /// <summary>
        /// Does the same as the send command, for callers that hold the view model directly.
        /// </summary>
        public async void SendMessageInvoke(object o)
        {
            await SendMessage(o);
        }

        // get list pf previous messages
        public async Task AddNewMessages()
        {
            try
            {
                Loading = Visibility.Visible;
                if (_currentClientId != null && _currentConversationId != null)
                {
                    // With no more pages on record, the method returns without a request.
                    if (!IsMore)
                    {
                        Loading = Visibility.Collapsed;
                        return;
                    }
                    // Requests the page after the highest one loaded. Example: after the first
                    // load _page is 1, so page 2 is fetched and _page becomes 2, which also stops
                    // RefreshCurrentConversation from replacing the list.
                    var result = await SignalSender.Instance.GetCurrentConversation((_client.client_id, _currentConversationId, _page + 1));
                    var listOfMessages = result.messages.ToList();
                    _page++;
                    IsMore = result.is_more;
                    foreach (var message in listOfMessages)
                    {
                        message.message_body =
                            MessageEncryptionHelper.DecryptStringFromBytesAes(
                                Convert.FromBase64String(message.message_body.Replace(@"\m", string.Empty)),
                                Encoding.UTF8.GetBytes(_currentConversationKey),
                                Encoding.UTF8.GetBytes(_configKeys.encrypt_iv)).Trim();
                        // Each message goes to the front in turn: a page [A, B] is inserted as A
                        // and then B, giving [B, A, …earlier list].
                        _messagesList.Insert(0, message);
                    }
                }
                // Reassigned even when no conversation is open, which just re-raises the
                // notification.
                MessagesList = _messagesList;
                Loading = Visibility.Collapsed;
            }
            catch (Exception e)
            {
                Log.Instance.Fatal(e.StackTrace);
                // The indicator is hidden on failure too, so the view does not stay in the loading
                // state.
                Loading = Visibility.Collapsed;
            }
        }
    }
}
