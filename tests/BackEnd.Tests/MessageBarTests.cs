/*
 * Drives MessageBar and observes the bar states it posts through a BarWatcher, whose WaitFor
 * blocks until a posted state matches and whose Last returns a bar's newest state. The watcher
 * lives for one test and is disposed with the class. The tests cover bars bound to tasks, awaited
 * bindings, click and close events filtered to the bar's own indications, and Hide followed by
 * Show. Because assertions read posted states, the order in which the bar posts them is what each
 * test relies on.
 */
using System;
using System.Threading.Tasks;
using VelroRen.Client;
using VideoOS.Platform;
using VideoOS.Platform.Messaging;
using Xunit;

namespace BackEnd.Tests
{
    [Collection(nameof(StandIn))]
    public class MessageBarTests : IDisposable
    {
        private readonly BarWatcher _bars = new BarWatcher();

        public void Dispose()
        {
            _bars.Dispose();
        }

        [Fact]
        public void TaskBarFollowsItsTaskToSuccessErrorOrCancelled()
        {
            var succeeding = new TaskCompletionSource<bool>();
            var failing = new TaskCompletionSource<bool>();
            var cancelled = new TaskCompletionSource<bool>();
            var success = MessageBar.FromTask("Sending", succeeding.Task);
            var error = MessageBar.FromTask("Sending", failing.Task);
            var cancel = MessageBar.FromTask("Sending", cancelled.Task);
            // Waits for the InProgress state before any task completes, so the later states are
            // seen as changes from it.
            _bars.WaitFor(b => b.MessageId == success && b.TaskState == SmartClientMessageDataTaskState.InProgress);

            succeeding.SetResult(true);
            // On success the bar keeps its text, on failure the text becomes the exception
            // message, and on cancellation a fixed text is shown, as the three waits below expect.
            failing.SetException(new InvalidOperationException("The service is down"));
            cancelled.SetCanceled();

            _bars.WaitFor(b => b.MessageId == success && b.TaskState == SmartClientMessageDataTaskState.Success && b.Message == "Sending");
            _bars.WaitFor(b => b.MessageId == error && b.TaskState == SmartClientMessageDataTaskState.Error && b.Message == "The service is down");
            _bars.WaitFor(b => b.MessageId == cancel && b.TaskState == SmartClientMessageDataTaskState.Cancelled && b.Message == "Operation cancelled");
        }

        [Fact]
        public async Task AwaitedBindingsRethrowTheTasksOwnException()
        {
            // Both the plain and the generic task overloads are checked, and each must surface the
            // task's own exception type rather than a wrapper.
            await Assert.ThrowsAsync<InvalidOperationException>(() => MessageBar.Info("Sending").BindToTaskAsync(Task.FromException(new InvalidOperationException())));
            await Assert.ThrowsAsync<InvalidOperationException>(() => MessageBar.Info("Sending").BindToTaskAsync(Task.FromException<int>(new InvalidOperationException())));
        }

        [Fact]
        public void ClickAndCloseAreRaisedOnlyForTheBarsOwnIndications()
        {
            var bar = MessageBar.Info("One");
            var other = MessageBar.Warning("Two");
            int clicks = 0, closes = 0;
            bar.Click += (sender, e) => clicks++;
            bar.Close += (sender, e) => closes++;

            // Indications that name another bar must reach neither handler.
            EnvironmentManager.Instance.PostMessage(new Message("SmartClient.SmartClientMessageButtonClickedIndication", other));
            EnvironmentManager.Instance.PostMessage(new Message("SmartClient.SmartClientMessageRemovedIndication", other));
            Assert.Equal(0, clicks + closes);

            EnvironmentManager.Instance.PostMessage(new Message("SmartClient.SmartClientMessageButtonClickedIndication", bar));
            EnvironmentManager.Instance.PostMessage(new Message("SmartClient.SmartClientMessageRemovedIndication", bar));
            Assert.Equal(1, clicks);
            Assert.Equal(1, closes);

            // After Dispose the bar stops raising Click even for an indication that names it.
            bar.Dispose();
            EnvironmentManager.Instance.PostMessage(new Message("SmartClient.SmartClientMessageButtonClickedIndication", bar));
            Assert.Equal(1, clicks);
            other.Dispose();
        }

        [Fact]
        public void HideThenShowBringsTheTextBack()
        {
            var bar = MessageBar.Error("Camera offline");

            bar.Hide();
            // Hide leaves the bar posted with empty text, and Show restores both the text and the
            // Error type.
            Assert.Equal("", _bars.Last(bar).Message);

            bar.Show();
            Assert.Equal("Camera offline", _bars.Last(bar).Message);
            Assert.Equal(SmartClientMessageDataType.Error, _bars.Last(bar).MessageType);
        }
    }
}
