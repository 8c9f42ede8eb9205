/*
 * Exception that keeps the device's response text in Response for the caller to inspect.
 */
using System;

namespace Jalmebex.Tonometer
{
    public class TonometerDeviceBadResponseException : Exception
    {
        public string Response { get; set; }

        public TonometerDeviceBadResponseException(string response) 
        {
            Response = response;
        }
    }
}
