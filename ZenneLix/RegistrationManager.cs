/*
 * Sends a DeviceDescription to register-server URLs through HTTPRegistrationRequest.
 * RegisterDevice submits it, and QueryDeviceRegistration returns the server's reply parsed
 * together with the original description. Both use HTTPS validation through the callback that the
 * constructor adds to the process-wide ServicePointManager.
 */
using System;
using System.Net;
using Jalmebex.Config;
using Jalmebex.Domain;
using log4net;

namespace ZenneLix
{
    public class RegistrationManager : IRegistrationManager
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(RegistrationManager));

        public RegistrationManager()
        {
            // ServerCertificateValidationCallback is static and shared by the whole process. Each
            // RegistrationManager, and each UpdateManager, adds another subscription of this
            // handler.
            ServicePointManager.ServerCertificateValidationCallback += TrustAllCertificatePolicy.CheckValidationResult;
        }

        public void RegisterDevice(DeviceDescription deviceDescription)
        {
            _log.Info("Registering device");

            HTTPRegistrationRequest httpRegistrationRequest = new HTTPRegistrationRequest
            {
                Url = Urls.RegisterDeviceOnRegisterServer,
                RegistrationData = deviceDescription
            };
            httpRegistrationRequest.DoRegister();
        }

        public DeviceDescription QueryDeviceRegistration(DeviceDescription deviceDescription)
        {
            _log.Debug("QueryDeviceRegistration");
            HTTPRegistrationRequest httpRegistrationRequest = new HTTPRegistrationRequest
            {
                Url = Urls.QueryDeviceRegistrationOnRegisterServer,
                RegistrationData = deviceDescription
            };

            String result = httpRegistrationRequest.DoRegisterQuery();
            // The parser gets both the raw reply text and the description that was sent.
            return HTTPRegistrationResponse.Parse(result, deviceDescription);
        }
    }

    internal class TrustAllCertificatePolicy
    {
        public static bool CheckValidationResult(object sender,
                                                 System.Security.Cryptography.X509Certificates.X509Certificate
                                                     certificate,
                                                 System.Security.Cryptography.X509Certificates.X509Chain chain,
                                                 System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // Accepts a certificate only when the platform reported no SSL policy errors, so the
            // handler keeps the platform's own validation verdict.
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }
    }
}
