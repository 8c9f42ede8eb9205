using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Text;
using Jalmebex.Domain;

namespace ZenneLix
{
    /// <summary>
    /// Posts a device description to the registration server as a form, under the field names
    /// the server's registration replies use. A failed call throws WebException.
    /// </summary>
    public class HTTPRegistrationRequest
    {
        public string Url { get; set; }

        public DeviceDescription RegistrationData { get; set; }

        public void DoRegister()
        {
            Post();
        }

        /// <summary>
        /// Returns the server's text for HTTPRegistrationResponse.Parse.
        /// </summary>
        public string DoRegisterQuery()
        {
            return Post();
        }

        private string Post()
        {
            DeviceDescription d = RegistrationData;
            var form = new NameValueCollection
            {
                { "serial_no", d.SerialNumber },
                { "model", d.DeviceType.ToString() },
                { "purchase_date", d.PurchaseDate.Year <= 1 ? "" : d.PurchaseDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) },
                { "country", d.Country },
                { "address", d.Address },
                { "email", d.Email },
                { "ownertype", d.IsCorporation ? "company" : "person" },
                { "contact", d.IsCorporation ? d.ContactPersonName : d.OwnerName },
                { "name", d.IsCorporation ? d.OwnerName : "" },
                { "reseller_id", d.RetailerName },
                { "telephone", d.Telephone },
                { "notes", d.Notes }
            };
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
                return Encoding.UTF8.GetString(client.UploadValues(Url, "POST", form));
        }
    }
}
