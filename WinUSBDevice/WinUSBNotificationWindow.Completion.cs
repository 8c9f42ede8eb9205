using WinUSBDeviceAPI;

namespace WinUSBDevice
{
    public partial class WinUSBNotificationWindow
    {
        /// <summary>
        /// One handler per pipe index, 0 to 7; unregistering clears the slot only if it still
        /// holds the given handler.
        /// </summary>
        public void RegisterReadCompletion(byte ep, ReadCompletionDelegate d)
        {
            ReadCompletion[ep] = d;
        }

        public void UnregisterReadCompletion(byte ep, ReadCompletionDelegate d)
        {
            if (ReadCompletion[ep] == d)
                ReadCompletion[ep] = null;
        }

        public void RegisterWriteCompletion(byte ep, WriteCompletionDelegate d)
        {
            WriteCompletion[ep] = d;
        }

        public void UnregisterWriteCompletion(byte ep, WriteCompletionDelegate d)
        {
            if (WriteCompletion[ep] == d)
                WriteCompletion[ep] = null;
        }
    }
}
