/*
 * Provides a hidden, fully transparent form whose window handle lets a WinUsbDeviceApi receive
 * Windows messages, each passed to the API before the form's own handling. NotifierCreate builds
 * the form, the API and the link to one WinUSBNotifyDevice, and NotifierDestroy deactivates and
 * closes it. The API calls back through the WinUSBDeviceAPINotification methods. These forward
 * attach and detach to that single device, and read and write completions to the handler stored
 * for the endpoint index.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using WinUSBDeviceAPI;

namespace WinUSBDevice
{
    public partial class WinUSBNotificationWindow : Form, WinUSBDeviceAPINotification
    {
        /// <summary>
        /// Override of Form.Dispose used to clean up unmanaged resources.
        /// </summary>
        /// <param name="disposing">Flag indicating whether managed resources are being destroyed.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(292, 273);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "Form1";
            this.Opacity = 0D;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "WinUSBNotificationWindow";
            this.TransparencyKey = System.Drawing.Color.White;
            this.ResumeLayout(false);

        }
        #endregion

        private System.ComponentModel.IContainer components = null;

        private WinUsbDeviceApi                     winUsbDeviceApi         = null;
        private WinUSBNotifyDevice                  winUSBNotifyDevice      = null;

        /// <summary>
        /// These tables give one completion handler slot per endpoint index, eight for each
        /// direction. An ep outside 0 to 7 throws IndexOutOfRangeException in the callbacks below.
        /// </summary>
        protected ReadCompletionDelegate[]          ReadCompletion          = new ReadCompletionDelegate[8];
        protected WriteCompletionDelegate[]         WriteCompletion         = new WriteCompletionDelegate[8];

        /// <summary>
        /// Constructor
        /// </summary>
        public WinUSBNotificationWindow()
        {
            InitializeComponent();
        }

	 	/// <summary>
		/// Handle WndProc messages to implement device notification
		/// </summary>
		protected override void WndProc(ref Message msg)
		{
			// Messages that arrive before NotifierCreate assigns the API, such as those during
			// construction, go only to the base form.
			if( winUsbDeviceApi != null )
				winUsbDeviceApi.WndProc( ref msg );
			base.WndProc(ref msg);
		}

        public WinUsbDeviceApi WinUsbDevice
        {
            get { return (winUsbDeviceApi); }
        }

        public static WinUSBNotificationWindow NotifierCreate( Guid deviceGuid, WinUSBNotifyDevice deviceEventTarget )
		{
			WinUSBNotificationWindow		notifier			= new WinUSBNotificationWindow();

            notifier.winUSBNotifyDevice = deviceEventTarget;
			notifier.winUsbDeviceApi	= new WinUsbDeviceApi( deviceGuid );

			// Show makes sure the window handle exists when Activate receives the form. With zero
			// opacity the form stays invisible, and Hide then takes it off screen again.
			notifier.Show();
			notifier.winUsbDeviceApi.Activate( notifier );

			notifier.Hide();

			return notifier;
		}

        public static void NotifierDestroy(ref WinUSBNotificationWindow notifierWindow)
        {
            // Throws rather than ignoring null, so callers check NotificationWindow first.
            if( null == notifierWindow )
                throw( new InvalidOperationException( "WinUSBNotificationWindow.NotifierDestroy called with a null WinUSBNotificationWindow" ) );

            // The form is shown again around Deactivate, following the same order as creation.
            notifierWindow.Show();
            notifierWindow.winUsbDeviceApi.Deactivate();
            notifierWindow.Hide();
            notifierWindow.Close();

            // Clearing through ref nulls the caller's field, such as the component's
            // NotificationWindow.
            notifierWindow = null;
        }

        #region WinUSBDeviceApi.NotificationWindow implementation

        /// <summary>
        /// Only the component passed to NotifierCreate gets attach and detach; components sharing
        /// this window through SharedDevice do not.
        /// </summary>
        public void OnDeviceAttach()
        {
            winUSBNotifyDevice.OnDeviceAttach();
        }

        public void OnDeviceDetach()
        {
            winUSBNotifyDevice.OnDeviceDetach();
        }

        public void OnReadCompletion( int ep, byte[] buffer, int lastErrorCode, object userContext )
        {
			// A completion for an endpoint with no registered handler is dropped.
			if( ReadCompletion[ep] != null )
				ReadCompletion[ep]( buffer, lastErrorCode, userContext );
        }

        public void OnWriteCompletion( int ep, int byteCount, int lastErrorCode, object userContext )
        {
			if( WriteCompletion[ep] != null )
				WriteCompletion[ep]( byteCount, lastErrorCode, userContext );
        }

        #endregion
    }
}
