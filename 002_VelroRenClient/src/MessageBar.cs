using System;
using System.Threading;
using System.Threading.Tasks;
using VideoOS.Platform;
using VideoOS.Platform.Messaging;

namespace VelroRen.Client
{
    /// <summary>
    /// Provides an interface for showing messages and task progress in the floating message bar overlay.
    /// </summary>
    public partial class MessageBar : IDisposable, IProgress<double>
    {
        /// <summary>
        /// Shows a floating message overlay with the provided neutral information.
        /// </summary>
        /// <param name="message">Message to show.</param>
        /// <param name="isClosable">If <c>true</c>, the message will dismiss when the user clicks the dismiss button.</param>
        /// <returns></returns>
        public static MessageBar Info(string message, bool isClosable = true)
        {
            // The bar posts itself during construction, so the message is visible as soon as this
            // returns; setting IsClosable afterwards posts an update.
            return new MessageBar(message, SmartClientMessageDataType.Info)
            {
                IsClosable = isClosable,
            };
        }

        /// <summary>
        /// Shows a floating message overlay with the provided warning information.
        /// </summary>
        /// <param name="message">Message to show.</param>
        /// <param name="isClosable">If <c>true</c>, the message will dismiss when the user clicks the dismiss button.</param>
        /// <returns></returns>
        public static MessageBar Warning(string message, bool isClosable = true)
        {
            return new MessageBar(message, SmartClientMessageDataType.Warning)
            {
                IsClosable = isClosable
            };
        }

        /// <summary>
        /// Shows a floating message overlay with the provided error information.
        /// </summary>
        /// <param name="message">Message to show.</param>
        /// <param name="isClosable">If <c>true</c>, the message will dismiss when the user clicks the dismiss button.</param>
        /// <returns></returns>
        public static MessageBar Error(string message, bool isClosable = true)
        {
            return new MessageBar(message, SmartClientMessageDataType.Error)
            {
                IsClosable = isClosable
            };
        }

        /// <summary>
        /// Shows a floating message overlay with task progress information.
        /// </summary>
        /// <param name="message">Message to show.</param>
        /// <param name="isClosable">If <c>true</c>, the message will dismiss when the user clicks the dismiss button.</param>
        /// <returns></returns>
        public static MessageBar Task(string message, bool isClosable = true)
        {
            // Setting TaskState posts a second update straight after the first from the
            // constructor.
            return new MessageBar(message, SmartClientMessageDataType.Task)
            {
                IsClosable = isClosable,
                TaskState = SmartClientMessageDataTaskState.Normal
            };
        }

        /// <summary>
        /// Shows a floating message overlay with task progress information, and binds it to a <c>Task</c>.
        /// When the <c>Task</c> is finished, the state of the message will update accordingly.
        /// </summary>
        /// <param name="message">Message to show.</param>
        /// <param name="task">Task to bind to.</param>
        /// <param name="isClosable">If <c>true</c>, the message will dismiss when the user clicks the dismiss button.</param>
        /// <returns></returns>
        public static MessageBar FromTask(string message, Task task, bool isClosable = true)
        {
            var messageBar = new MessageBar(message, SmartClientMessageDataType.Task)
            {
                IsClosable = isClosable,
                TaskState = SmartClientMessageDataTaskState.Normal
            };
            // Binding starts the indeterminate timer and a background watcher, so the returned bar
            // changes state on its own until the task ends.
            messageBar.BindToTask(task);

            return messageBar;
        }

        public event EventHandler Click;
        public event EventHandler Close;
        public event EventHandler<Task> TaskComplete;
        public event EventHandler<Exception> TaskError;

        /// <summary>
        /// Gets or sets the actual message text to display in the message.
        /// </summary>
        public string MessageText
        {
            get { return _messageData.Message; }
            set
            {
                // Every setter skips equal values so redundant SmartClient commands are not
                // posted.
                if (value == _messageData.Message)
                    return;

                _messageData.Message = value;
                Update();
            }
        }

        /// <summary>
        /// Gets or sets the type of the message, which can be Info (neutral), Warning, Error or Task.
        /// </summary>
        public SmartClientMessageDataType MessageType
        {
            get { return _messageData.MessageType; }
            set
            {
                if (value == _messageData.MessageType)
                    return;

                _messageData.MessageType = value;
                Update();
            }
        }

        /// <summary>
        /// Gets or sets the text in the button on the right end of the message. If empty, the button will not be shown.
        /// </summary>
        public string ButtonText
        {
            get { return _messageData.ButtonText; }
            set
            {
                if (value == _messageData.ButtonText)
                    return;

                _messageData.ButtonText = value;
                Update();
            }
        }

        /// <summary>
        /// Gets or sets whether the message can be dismissed by the user by clicking the X button on the left side of the message.
        /// </summary>
        public bool IsClosable
        {
            get { return _messageData.IsClosable; }
            set
            {
                if (value == _messageData.IsClosable)
                    return;

                _messageData.IsClosable = value;
                Update();
            }
        }

        /// <summary>
        /// Gets or sets the display priority of the message. The message with the lowest display priority will be shown.
        /// Setting a message to high priority will show it above any other message.
        /// </summary>
        public SmartClientMessageDataPriority Priority
        {
            get { return _messageData.Priority; }
            set
            {
                if (value == _messageData.Priority)
                    return;

                _messageData.Priority = value;
                Update();
            }
        }

        /// <summary>
        /// Gets or sets the progress value (in percent, from 0 to 1) for a task.
        /// </summary>
        public double TaskProgress
        {
            get { return _messageData.TaskProgress; }
            set
            {
                // If it is currently in indeterminate state, we change it to a set progress so stop the indeterminate progressbar
                StopIndeterminateProgressBar();

                // Setting the progress to the (almost) same value does nothing
                if (Math.Abs(value - _messageData.TaskProgress) < 0.0001)
                    return;

                _messageData.TaskProgress = value;
                // Progress only renders on Task messages, so setting it converts an Info, Warning
                // or Error bar into a Task bar.
                MessageType = SmartClientMessageDataType.Task;
                Update();
            }
        }

        /// <summary>
        /// Gets or sets the merged state of a task (i.e., Normal, Success, Cancelled or Error).
        /// </summary>
        public SmartClientMessageDataTaskState TaskState
        {
            get { return _messageData.TaskState; }
            set
            {
                if (value == _messageData.TaskState)
                    return;

                _messageData.TaskState = value;
                Update();
            }
        }

        /// <summary>
        /// Gets or sets the text to display whenever a task is in progress. This text is combined with the 
        /// progress percentage and other status information to produce the message to the end user.
        /// </summary>
        /// <example>
        /// If the TaskText is set to <c>"Copying file "myfile.txt"..."</c>, the progress is <c>0.75 (75%)</c>
        /// and the status is an estimate, then the text will show as: "<c>Copying "myfile.txt"... 55s remaining (75% complete)</c>"
        /// </example>
        public string TaskText
        {
            get { return _messageData.TaskText; }
            set
            {
                if (value == _messageData.TaskText)
                    return;

                _messageData.TaskText = value;
                Update();
            }
        }

        // Receiver/filter registrations, so they can be removed later on
        private readonly System.Collections.Generic.List<object> _filters = new System.Collections.Generic.List<object>();

        /// <summary>
        /// Shows a floating message overlay with the provided information.
        /// </summary>
        /// <param name="message">Message to show (e.g., "Downloading file")</param>
        public MessageBar(string message)
        {
            // The bar itself is the message id; button-click and removal indications are matched
            // against this reference.
            var data = new SmartClientMessageData
            {
                MessageId = this,
                Message = message,
                MessageType = SmartClientMessageDataType.Info
            };
            Initialize(data);
        }

        /// <summary>
        /// Shows a floating message overlay with the provided information.
        /// </summary>
        /// <param name="message">Message to show (e.g., "Downloading file")</param>
        /// <param name="messageType">Message type, i.e. Info (neutral), Warning, Error or Task</param>
        public MessageBar(string message, SmartClientMessageDataType messageType)
        {
            var data = new SmartClientMessageData
            {
                MessageId = this,
                Message = message,
                MessageType = messageType,
            };
            Initialize(data);
        }
        
        #region Task functions
        
        /// <summary>
        /// Binds the message bar to a <c>Task</c>, updates the state according to whether the Task is in progress, was
        /// successful, cancelled or errored. When the task is complete, the message bar can be dismissed by the user.
        /// <para>These messages are local to the calling SmartClient instance, and will not be shown on other operators'
        /// screens.</para>
        /// </summary>
        /// <param name="task">Task to bind on.</param>
        /// <param name="onCancelled">Callback for the cancel button. If this is null, the cancel button will be hidden.</param>
        public async Task BindToTaskAsync(Task task, EventHandler onCancelled = null)
        {
            // BindToTask returns immediately, so this await only covers scheduling; the task itself
            // is awaited below, which rethrows its original exception without blocking a thread.
            await System.Threading.Tasks.Task.Run(() => BindToTask(task, onCancelled))
                .ConfigureAwait(false);
            
            await task.ConfigureAwait(false);
        }

        /// <summary>
        /// Binds the message bar to a <c>Task</c>, updates the state according to whether the Task is in progress, was
        /// successful, cancelled or errored. When the task is complete, the message bar can be dismissed by the user.
        /// <para>These messages are local to the calling SmartClient instance, and will not be shown on other operators'
        /// screens.</para>
        /// </summary>
        /// <typeparam name="T">Return value type of the task to bind on.</typeparam>
        /// <param name="task">Task to bind on.</param>
        /// <param name="onCancelled">Callback for the cancel button. If this is null, the cancel button will be hidden.</param>
        /// <returns>The result of the task.</returns>
        public async Task<T> BindToTaskAsync<T>(Task<T> task, EventHandler onCancelled = null)
        {
            await System.Threading.Tasks.Task.Run(() => BindToTask(task, onCancelled)).ConfigureAwait(false);
            // Awaited like the non-generic variant: a faulted task rethrows its original exception.
            return await task.ConfigureAwait(false);
        }

        /// <summary>
        /// Binds the message bar to a <c>Task</c>, updates the state according to whether the Task is in progress, was
        /// successful, cancelled or errored. When the task is complete, the message bar can be dismissed by the user.
        /// <para>These messages are local to the calling SmartClient instance, and will not be shown on other operators'
        /// screens.</para>
        /// </summary>
        /// <param name="task">Task to bind on.</param>
        /// <param name="onCancelled">Callback for the cancel button. If this is null, the cancel button will be hidden.</param>
        public void BindToTask(Task task, EventHandler onCancelled = null)
        {
            MessageType = SmartClientMessageDataType.Task;
            if (onCancelled != null)
            {
                // The cancel handler is attached to Click, which fires for this bar's button; it
                // is detached again in the finally block so a later click does not call it.
                Click += onCancelled;
                ButtonText = "Cancel";
            }

            // If the task progress percentage is not directly exposed to any progress callbacks, we don't know 
            // progress values - so we show indeterminate progress bar
            StartIndeterminateProgressBar();

            // Run in a new Task to avoid deadlocks when the provided Task fails at construction time
            System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    // Set inside the background task so the InProgress update is posted after the
                    // binding call has returned.
                    TaskState = SmartClientMessageDataTaskState.InProgress;
                    await task.ConfigureAwait(false);

                    // Setting progress to 1.0 also stops the indeterminate timer before the
                    // success state is posted.
                    TaskProgress = 1.0;
                    TaskState = SmartClientMessageDataTaskState.Success;
                    OnTaskComplete(task);
                }
                catch (OperationCanceledException e)
                {
                    // Cancellation is checked before the general catch so it gets its own state
                    // and text; it is still reported through TaskError.
                    TaskState = SmartClientMessageDataTaskState.Cancelled;
                    MessageText = "Operation cancelled";
                    OnTaskError(e);
                }
                catch (Exception e)
                {
                    TaskState = SmartClientMessageDataTaskState.Error;
                    // Replaces the bar text with the exception message so the user sees why the
                    // task failed.
                    MessageText = e.Message ?? "";
                    OnTaskError(e);
                }
                finally
                {
                    StopIndeterminateProgressBar();
                    if (onCancelled != null)
                    {
                        ButtonText = string.Empty;
                        Click -= onCancelled;
                    }
                    // A finished task can always be dismissed, whatever IsClosable was when the
                    // bar was created.
                    IsClosable = true;
                    // Clears the closed flag so the final state is posted even if the bar had been
                    // hidden; if the text is empty the text saved by Hide is restored.
                    Show();
                }
            });
        }
        
        #endregion

        private void Initialize(SmartClientMessageData messageData)
        {
            // Must be assigned before the receivers are registered and Update runs, since both
            // read it.
            _messageData = messageData;

            // Filter for if the button is clicked
            _filters.Add(
                EnvironmentManager.Instance.RegisterReceiver(MessageButtonClickedHandler, new MessageIdFilter("SmartClient.SmartClientMessageButtonClickedIndication"))
                );

            // Filter for if the message is removed/closed manually by the user
            _filters.Add(
                EnvironmentManager.Instance.RegisterReceiver(MessageRemovedHandler, new MessageIdFilter("SmartClient.SmartClientMessageRemovedIndication"))
                );

            // The constructor posts the message, so creating a MessageBar is enough to show it.
            Update();
        }

        /// <summary>
        /// Shows the message again, restoring the last message text if it was hidden.
        /// </summary>
        public void Show()
        {
            _isClosed = false;
            if (string.IsNullOrEmpty(MessageText))
            {
                // Restoring the text goes through the MessageText setter, which posts the update
                // itself; the return avoids a second post.
                MessageText = _lastMessage;
                return;
            }
            Update();
        }

        /// <summary>
        /// Hides the message if this message has not already been dismissed by the user.
        /// The message can be configured to be IsClosable=false to make it impossible for the user to dismiss it
        /// </summary>
        public void Hide()
        {
            // The text is saved before clearing so Show can bring it back; the empty text is
            // posted before the closed flag stops further updates.
            _lastMessage = MessageText;
            MessageText = string.Empty;
            _isClosed = true;
            Update();
        }

        private object MessageButtonClickedHandler(Message message, FQID destination, FQID sender)
        {
            // Ignores the event if it is not for this message bar
            if (!ReferenceEquals(message.Data, this))
                return null;

            OnClick();

            return null;
        }

        private object MessageRemovedHandler(Message message, FQID destination, FQID sender)
        {
            // Ignores the event if it is not for this message bar
            if (!ReferenceEquals(message.Data, this))
                return null;

            // After the user removes the message, no further updates are posted until Show is
            // called.
            _isClosed = true;
            OnClose();

            return null;
        }

        private void Update()
        {
            // While closed, changes are still stored in the message data and appear on the next
            // post after Show.
            if (_isClosed)
                return;

            EnvironmentManager.Instance.PostMessage(
                new Message("SmartClient.SmartClientMessageCommand", _messageData)
                );
        }

        // Called automatically when binding with IProgress
        public void Report(double value) => TaskProgress = value;

        private Timer _timer;
        private readonly object _timerLock = new object();

        /// <summary>
        /// Start an indeterminate progress bar. This is equivalent to setting TaskProgress directly, except that
        /// if for a long period the TaskProgress is not set, the progress bar becomes indeterminate (the green
        /// section is animated, moving back and forth).
        /// </summary>
        public void StartIndeterminateProgressBar()
        {
            _timer?.Dispose();
            // Ticks every 100 ms on a thread-pool thread; any previous timer is disposed first so
            // only one animation runs.
            _timer = new Timer(IncrementProgressBar, null, TimeSpan.FromMilliseconds(100), TimeSpan.FromMilliseconds(100));
        }

        private void IncrementProgressBar(object state)
        {
            // Steps by 0.1 and wraps to 0 past 1.0, so a full sweep takes about 1.1 seconds.
            double value = TaskProgress + 0.1;
            if (value > 1.0)
                value = 0.0;

            // Writes the field directly instead of using TaskProgress, whose setter would stop
            // this timer. A tick still running when the timer is stopped posts nothing.
            lock (_timerLock)
            {
                if (_timer == null)
                    return;
                _messageData.TaskProgress = value;
                Update();
            }
        }

        /// <summary>
        /// Stop an indeterminate progress bar. This is equivalent to setting TaskProgress directly.
        /// </summary>
        public void StopIndeterminateProgressBar()
        {
            lock (_timerLock)
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        protected virtual void OnClick() => Click?.Invoke(this, EventArgs.Empty);
        protected virtual void OnClose() => Close?.Invoke(this, EventArgs.Empty);
        protected virtual void OnTaskComplete(Task task) => TaskComplete?.Invoke(this, task);
        protected virtual void OnTaskError(Exception e) => TaskError?.Invoke(this, e);

        private SmartClientMessageData _messageData;
        private bool _isClosed;
        private string _lastMessage;
    }
}
