/*
 * Exception that carries a response string; TonometerManager catches it and abandons the current
 * connect step without raising further events.
 */
using System;

namespace Jalmebex.Tonometer
{
    internal class TonometerDeviceNotConnectedException : Exception
    {
        public String Response { get; set; }

        public TonometerDeviceNotConnectedException(String response)
        {
            Response = response;
        }
    }
}
