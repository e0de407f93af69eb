/*
 * Collects message bar states for tests. The constructor registers a receiver on the in-process
 * message bus for SmartClient.SmartClientMessageCommand, and it copies every posted state into a
 * shared list. The list is locked because posts arrive on the poster's thread. Last and WaitFor
 * read that list, and Dispose unregisters the receiver, which stops the recording.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using VideoOS.Platform;
using VideoOS.Platform.Messaging;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Records a copy of every message bar state that is posted to the client while it lives.
    /// </summary>
    public class BarWatcher : IDisposable
    {
        private readonly List<SmartClientMessageData> _posted = new List<SmartClientMessageData>();
        private readonly object _registration;

        public BarWatcher()
        {
            _registration = EnvironmentManager.Instance.RegisterReceiver((message, destination, sender) =>
            {
                var data = (SmartClientMessageData)message.Data;
                // Copying keeps the fields as they were when posted, even if the poster later
                // changes and reposts the same object.
                lock (_posted) _posted.Add(new SmartClientMessageData { MessageId = data.MessageId, MessageType = data.MessageType, TaskState = data.TaskState, Message = data.Message, ButtonText = data.ButtonText });
                return null;
            }, new MessageIdFilter("SmartClient.SmartClientMessageCommand"));
        }

        public SmartClientMessageData Last(object bar)
        {
            lock (_posted) return _posted.FindLast(p => p.MessageId == bar);
        }

        /// <summary>
        /// Waits up to ten seconds for a posted state that matches.
        /// </summary>
        public SmartClientMessageData WaitFor(Predicate<SmartClientMessageData> match)
        {
            SmartClientMessageData found = null;
            // Find returns the earliest match; on timeout found stays null and Assert.NotNull
            // fails the test.
            SpinWait.SpinUntil(() => { lock (_posted) return (found = _posted.Find(match)) != null; }, TimeSpan.FromSeconds(10));
            Assert.NotNull(found);
            return found;
        }

        public void Dispose()
        {
            EnvironmentManager.Instance.UnRegisterReceiver(_registration);
        }
    }
}
