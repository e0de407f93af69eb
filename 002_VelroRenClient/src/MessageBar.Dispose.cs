using VideoOS.Platform;

namespace VelroRen.Client
{
    public partial class MessageBar
    {
        /// <summary>
        /// Stops the indeterminate progress bar, hides the message and stops listening for its
        /// button and removal indications.
        /// </summary>
        public void Dispose()
        {
            StopIndeterminateProgressBar();
            Hide();
            _filters.ForEach(f => EnvironmentManager.Instance.UnRegisterReceiver(f));
            _filters.Clear();
        }
    }
}
