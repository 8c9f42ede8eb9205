using WinUSBDeviceAPI;

namespace WinUSBDevice
{
    public partial class WinUSBNotificationWindow
    {
        /// <summary>
        /// One handler per pipe index, 0 to 7; unregistering clears the slot only if it still
        /// holds the given handler.
        /// </summary>
        public void RegisterReadCompletion(byte ep, ReadCompletionDelegate handler)
        {
            ReadCompletion[ep] = handler;
        }

        public void UnregisterReadCompletion(byte ep, ReadCompletionDelegate handler)
        {
            if (ReadCompletion[ep] == handler)
                ReadCompletion[ep] = null;
        }

        public void RegisterWriteCompletion(byte ep, WriteCompletionDelegate handler)
        {
            WriteCompletion[ep] = handler;
        }

        public void UnregisterWriteCompletion(byte ep, WriteCompletionDelegate handler)
        {
            if (WriteCompletion[ep] == handler)
                WriteCompletion[ep] = null;
        }
    }
}
