/*
 * Wraps a WinUSB device as a component that can be placed in the designer. The component either
 * owns a hidden notification window holding the device API, or borrows that window from another
 * instance. Setting DeviceGuid creates an owned window, while setting SharedDevice points
 * NotificationWindow at another component's window instead. Each switch first unregisters this
 * component's read and write completion handlers for its current pipe indices, then registers them
 * on the new window. Attach and detach calls arrive from the window, update Attached, push the
 * stored pipe timeouts and raise DeviceAttach and DeviceDetach. Reads and writes go through the
 * window's WinUsbDevice, or fail locally when no window exists.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

using WinUSBDeviceAPI;

namespace WinUSBDevice
{
    [ToolboxBitmap(typeof(WinUSBDevice), "WinUSBDeviceIcon.ico")]
    public class WinUSBDevice : System.ComponentModel.Component, WinUSBNotifyDevice
	{
        /// <summary>
        /// Override of Component.Dispose used to clean up unmanaged resources.
        /// </summary>
        /// <param name="disposing">Flag indicating whether managed resources are being destroyed.</param>
        protected override void Dispose( bool disposing )
        {
            if( disposing && ( components != null ) )
            {
                components.Dispose();
            }
            // The owned window is torn down only on an explicit dispose. NotifierDestroy clears
            // NotificationWindow through ref, so the finalizer later finds it null and does not
            // destroy it a second time.
            if( disposing && NotificationWindow != null && deviceGuid != Guid.Empty )
                WinUSBNotificationWindow.NotifierDestroy( ref NotificationWindow );
            base.Dispose( disposing );
        }

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }

        #region Constructors

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public WinUSBDevice()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public WinUSBDevice(System.ComponentModel.IContainer container)
        {
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);

			InitializeComponent();
        }

		/// <summary>
		/// Destructor
		/// </summary>
        ~WinUSBDevice()
        {
            // The finalizer tears down the notification window when this component created it; a
            // window borrowed through SharedDevice belongs to the other component.
            if( NotificationWindow != null && deviceGuid != Guid.Empty )
                WinUSBNotificationWindow.NotifierDestroy(ref NotificationWindow );
        }
        #endregion

		#region Properties

		/// <summary>
		/// Holds either a window this component created (deviceGuid set) or one borrowed from
		/// sharedDevice (deviceGuid empty). It stays null until one of those properties is set
		/// outside design mode.
		/// </summary>
		private WinUSBNotificationWindow		NotificationWindow	= null;

		/// <summary>
		/// These pipe indices select slots in the window's per-pipe completion tables and are cast
		/// to byte on every use. The window's tables hold eight entries, so usable values run from
		/// 0 to 7.
		/// </summary>
		private int								pipeReadIndex		= 0;
		private int								pipeWriteIndex		= 0;

		private Guid							deviceGuid			= Guid.Empty;
		private WinUSBDevice					sharedDevice		= null;

		public int PipeReadIndex
		{
			get
			{
				return( pipeReadIndex );
			}
			set
			{
				// The handler is unregistered under the old index before the field changes,
				// because after the assignment the old index is no longer known. With no window,
				// only the field changes, and the next window switch registers the new index.
				if( value != pipeReadIndex )
				{
					if( NotificationWindow != null )
						NotificationWindow.UnregisterReadCompletion( (byte) pipeReadIndex, new WinUSBDeviceAPI.ReadCompletionDelegate(OnReadCompletion) );

					pipeReadIndex = value;

					if( NotificationWindow != null )
						NotificationWindow.RegisterReadCompletion( (byte) pipeReadIndex, new WinUSBDeviceAPI.ReadCompletionDelegate(OnReadCompletion) );
				}
			}
		}

		public int PipeWriteIndex
		{
			get
			{
				return( pipeWriteIndex );
			}
			set
			{
				// Same ordering as PipeReadIndex, for the write handler.
				if( value != pipeWriteIndex )
				{
					if( NotificationWindow != null )
						NotificationWindow.UnregisterWriteCompletion( (byte) pipeWriteIndex, new WinUSBDeviceAPI.WriteCompletionDelegate(OnWriteCompletion) );

					pipeWriteIndex = value;

					if( NotificationWindow != null )
						NotificationWindow.RegisterWriteCompletion( (byte) pipeWriteIndex, new WinUSBDeviceAPI.WriteCompletionDelegate(OnWriteCompletion) );
				}
			}
		}

        public Guid DeviceGuid
        {
            get { return deviceGuid; }
            set
            {
			    // In design mode only the fields change, so no window or device is touched in the
			    // designer. Clearing sharedDevice keeps the two properties mutually exclusive.
			    if( DesignMode )
			    {
				    deviceGuid		= value;
				    sharedDevice	= null;
			    }
			    else if( value != Guid.Empty && deviceGuid != value )
			    {
				    // Outside design mode an empty value or the current GUID is ignored; setting
				    // the same GUID twice, for example, keeps the existing window. Otherwise the
				    // handlers leave the old window, that window is destroyed only if this
				    // component created it, and a new one is built for the new GUID.
				    sharedDevice = null;

				    if( NotificationWindow != null )
				    {
					    NotificationWindow.UnregisterReadCompletion( (byte) pipeReadIndex, new WinUSBDeviceAPI.ReadCompletionDelegate(OnReadCompletion) );
					    NotificationWindow.UnregisterWriteCompletion( (byte) pipeWriteIndex, new WinUSBDeviceAPI.WriteCompletionDelegate(OnWriteCompletion) );
				    }

				    // A borrowed window, marked by an empty deviceGuid, is left to its owner.
				    if( deviceGuid != Guid.Empty )
					    WinUSBNotificationWindow.NotifierDestroy( ref NotificationWindow );

				    deviceGuid			= value;
				    // The new window gets this component as its attach and detach target, then
				    // both handlers are registered under the current pipe indices.
				    NotificationWindow	= WinUSBNotificationWindow.NotifierCreate( deviceGuid, this );

				    NotificationWindow.RegisterReadCompletion( (byte) pipeReadIndex, new WinUSBDeviceAPI.ReadCompletionDelegate(OnReadCompletion) );
				    NotificationWindow.RegisterWriteCompletion( (byte) pipeWriteIndex, new WinUSBDeviceAPI.WriteCompletionDelegate(OnWriteCompletion) );
			    }
            }
        }

	    /// <summary>
	    /// Setting this to itself or to the current value does nothing. Outside design mode the
	    /// switch happens only when the new one is set and already has a window.
	    /// </summary>
	    public WinUSBDevice SharedDevice
	    {
		    get
		    {
			    return( sharedDevice );
		    }
		    set
		    {
			    if( sharedDevice != value && this != value )
			    {
				    if( DesignMode )
				    {
					    sharedDevice		= value;
					    deviceGuid		= Guid.Empty;
				    }
				    else if( value != null && null != value.NotificationWindow )
				    {
					    // The handlers leave the current window first. An owned window is
					    // destroyed, while a borrowed one is simply replaced.
					    if( NotificationWindow != null )
					    {
						    NotificationWindow.UnregisterReadCompletion( (byte) pipeReadIndex, new WinUSBDeviceAPI.ReadCompletionDelegate(OnReadCompletion) );
						    NotificationWindow.UnregisterWriteCompletion( (byte) pipeWriteIndex, new WinUSBDeviceAPI.WriteCompletionDelegate(OnWriteCompletion) );
					    }

					    if( deviceGuid != Guid.Empty )
					    {
						    WinUSBNotificationWindow.NotifierDestroy( ref NotificationWindow );
					    }

					    // The field is cleared directly, since DeviceGuid ignores an empty value
					    // outside design mode.
					    deviceGuid			= Guid.Empty;
					    sharedDevice		= value;
					    // Both components now reference the same window, and only the owner ever
					    // destroys it. Attach and detach calls from the window still reach only
					    // the owner.
					    NotificationWindow	= sharedDevice.NotificationWindow;
					    NotificationWindow.RegisterReadCompletion( (byte) pipeReadIndex, new WinUSBDeviceAPI.ReadCompletionDelegate(OnReadCompletion) );
					    NotificationWindow.RegisterWriteCompletion( (byte) pipeWriteIndex, new WinUSBDeviceAPI.WriteCompletionDelegate(OnWriteCompletion) );
				    }
			    }
		    }
	    }

		public delegate void OnDeviceNotificationDelegate( );

		private OnDeviceNotificationDelegate DeviceAttachDelegate = null;
		private OnDeviceNotificationDelegate DeviceDetachDelegate = null;

		/// <summary>
		/// The Synchronized accessors lock on this instance while adding or removing handlers, for
		/// this event and for the others below.
		/// </summary>
		public event OnDeviceNotificationDelegate DeviceAttach
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add    { DeviceAttachDelegate += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { DeviceAttachDelegate -= value; }
		}

		public event OnDeviceNotificationDelegate DeviceDetach
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add    { DeviceDetachDelegate += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { DeviceDetachDelegate -= value; }
		}

		private bool deviceAttached = false;

		public bool Attached
		{
			get { return( deviceAttached ); }
		}

		/// <summary>
		/// Called by the notification window. Attached is updated even in design mode, but timeouts
		/// and handlers only run at runtime.
		/// </summary>
		public void OnDeviceAttach()
		{
			deviceAttached = true;

			if( DesignMode )
				return;

			// The stored timeouts are re-applied on every attach, for the current read and write
			// pipe indices.
			if( NotificationWindow != null && NotificationWindow.WinUsbDevice != null )
			{
				NotificationWindow.WinUsbDevice.SetPipeTimeout( (byte) pipeReadIndex,  readTimeout  ); 
				NotificationWindow.WinUsbDevice.SetPipeTimeout( (byte) pipeWriteIndex, writeTimeout );
			}

			if ( DeviceAttachDelegate != null)
			  DeviceAttachDelegate( );
		}

		public void OnDeviceDetach()
		{
			deviceAttached = false;

			if( DesignMode )
				return;

			if ( DeviceDetachDelegate != null)
			  DeviceDetachDelegate( );
		}

		/// <summary>
		/// Carries the same three values that ReadCompletion handlers receive as parameters.
		/// </summary>
		public class ReadCompletionEventArgs : System.EventArgs
		{
			public byte[]	buffer;
			public int		lastErrorCode;
			public object	userContext;
		}

		/// <summary>
		/// These hold the subscribers of ReadCompletion and WriteCompletion. OnReadCompletion and
		/// OnWriteCompletion, registered on the window per pipe, forward into them.
		/// </summary>
		private WinUSBDeviceAPI.ReadCompletionDelegate ReadCompletionDelegate = null;
		private WinUSBDeviceAPI.WriteCompletionDelegate WriteCompletionDelegate = null;

		public event WinUSBDeviceAPI.ReadCompletionDelegate ReadCompletion
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add    { ReadCompletionDelegate += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { ReadCompletionDelegate -= value; }
		}

		public class WriteCompletionEventArgs : System.EventArgs
		{
			public int		byteCount;
			public int		lastErrorCode;
			public object	userContext;
		}

		public event WinUSBDeviceAPI.WriteCompletionDelegate WriteCompletion
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add    { WriteCompletionDelegate += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { WriteCompletionDelegate -= value; }
		}

		/// <summary>
		/// Invoked through the window's handler for the read pipe, and directly by Read when there
		/// is no window.
		/// </summary>
		private void OnReadCompletion( byte[] buffer, int lastErrorCode, object userContext )
		{
			if ( ReadCompletionDelegate != null)
				ReadCompletionDelegate( buffer, lastErrorCode, userContext );
		}

		private void OnWriteCompletion( int byteCount, int lastErrorCode, object userContext )
		{
			if ( WriteCompletionDelegate != null)
				WriteCompletionDelegate( byteCount, lastErrorCode, userContext );
		}

		/// <summary>
		/// Pushed to the device on attach and whenever the properties change.
		/// </summary>
		private uint readTimeout = 1000;
		private uint writeTimeout = 0;

		/// <summary>
		/// With no window, returns an empty array instead of reading; otherwise calls the device's
		/// ReadBlocking on the read pipe.
		/// </summary>
		public byte[] ReadBlocking( int byteCount )
		{
			if( null == NotificationWindow )
				return( new byte[0] );

			return( NotificationWindow.WinUsbDevice.ReadBlocking( (byte)pipeReadIndex, byteCount ) );
		}

		/// <summary>
		/// The no-window failure is reported through the same ReadCompletion event as a real read,
		/// with an empty buffer, error code 6 and no context. Callers therefore handle both paths
		/// in one place.
		/// </summary>
		public void Read( int byteCount )
		{
			if( null == NotificationWindow )
			{
				OnReadCompletion( new byte[0] , 6 /*ERROR_INVALID_HANDLE*/, null );
				return;
			}

			NotificationWindow.WinUsbDevice.Read( (byte)pipeReadIndex, byteCount );
		}

		/// <summary>
		/// Returns 0 bytes written when there is no window.
		/// </summary>
		public int WriteBlocking( byte[] buffer )
		{
			if( null == NotificationWindow )
				return( 0 );

			return( NotificationWindow.WinUsbDevice.WriteBlocking( (byte)pipeWriteIndex, buffer ) );
		}
		
		/// <summary>
		/// Mirrors Read: with no window, WriteCompletion reports a byte count of 0 and error code
		/// 6.
		/// </summary>
		public void Write( byte[] buffer )
		{
			if( null == NotificationWindow )
			{
				OnWriteCompletion( 0, 6 /*ERROR_INVALID_HANDLE*/, null );
				return;
			}

			NotificationWindow.WinUsbDevice.Write( (byte)pipeWriteIndex, buffer );
		}

		public uint ReadTimeout
		{
			get 
			{ 
				return( readTimeout ); 
			}

			set
			{ 
				// The new timeout goes to the device at once when a window and device exist;
				// otherwise it is applied by the next OnDeviceAttach.
				if( value != readTimeout )
				{
					readTimeout = value;

					if( NotificationWindow != null && NotificationWindow.WinUsbDevice != null )
					{
						NotificationWindow.WinUsbDevice.SetPipeTimeout( (byte) pipeReadIndex, readTimeout ); 
					}
				}
			}
		}

		public uint WriteTimeout
		{
			get 
			{ 
				return( writeTimeout ); 
			}

			set
			{ 
				// Same rule as ReadTimeout, for the write pipe.
				if( value != writeTimeout )
				{
					writeTimeout = value;

					if( NotificationWindow != null && NotificationWindow.WinUsbDevice != null )
					{
						NotificationWindow.WinUsbDevice.SetPipeTimeout( (byte) pipeWriteIndex, writeTimeout );
					}
				}
			}
		}

        #endregion
    }
}
