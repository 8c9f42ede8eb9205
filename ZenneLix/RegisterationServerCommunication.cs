/*
 * Builds a DeviceDescription from a JSON registration reply, or returns the given dummy
 * description when the reply shows no registration. Otherwise Newtonsoft.Json fills
 * JsonRegistrationResponseHolder. Its fields are then mapped onto a new description, and ownertype
 * decides which name becomes the owner.
 */
using System;
using Jalmebex.Domain;
using Newtonsoft.Json;

namespace ZenneLix
{
    public class HTTPRegistrationResponse
    {

        public static DeviceDescription Parse(string response, DeviceDescription dummyDescription)
        {

            // The empty check matches only "{}" followed by a newline, so a bare "{}" falls
            // through to deserialization.
            if (response.Equals("{}\n") || response.Contains("\"found\":\"no\""))
            {
                return dummyDescription;
            }

            var descr = JsonConvert.DeserializeObject<JsonRegistrationResponseHolder>(response);
            //person => OwnerName=contact ContactPERSON=null
            //else   => OwnerName=name    ContactPERSON=contact
            String ownerName;
            String contactPersonName;
            // The comparison is exact and case-sensitive, so null, "Person" or "company" all take
            // the corporation branch. For example, "company" gives OwnerName=name and
            // ContactPersonName=contact.
            if (descr.ownertype == "person")
            {
                ownerName = descr.contact;
                contactPersonName = "";
            }
            else
            {
                ownerName = descr.name;
                contactPersonName = descr.contact;
            }

            // Serial number, software version and device type are copied from dummyDescription,
            // not from the reply's serial_no or model, and reseller_id is stored as RetailerName.
            return new DeviceDescription
                {
                    SerialNumber = dummyDescription.SerialNumber,
                    IsCorporation = descr.ownertype != "person",
                    OwnerName = ownerName,
                    ContactPersonName = contactPersonName,
                    Email = descr.email,
                    Address = descr.address,
                    Country = descr.country,
                    PurchaseDate = descr.purchase_date,
                    SoftwareVersion = dummyDescription.SoftwareVersion,
                    DeviceType = dummyDescription.DeviceType,
                    Notes = descr.notes,
                    Telephone = descr.telephone,
                    RetailerName = descr.reseller_id,
                    IsDummyDescription = false
                };
        }

    }

    /// <summary>
    /// The property names match the JSON keys as they stand, so Newtonsoft.Json binds them without
    /// attributes.
    /// </summary>
    class JsonRegistrationResponseHolder
    {
        public string serial_no { get; set; }
        /// <summary>
        /// Newtonsoft.Json reads this enum from either a number or the enum member's name.
        /// </summary>
        public DeviceType model { get; set; }
        public DateTime purchase_date { get; set; }
        public string country { get; set; }
        public string address { get; set; }
        public string email { get; set; }
        public String ownertype { get; set; }

        //PRIVATE user => name=null and contact=private owner name
        //else         => name= COMPANY name and contact = contact PERSON name
        public string contact { get; set; }
        public string name { get; set; }
        public string reseller_id { get; set; }
        public String telephone { get; set; }
        public String notes { get; set; }

        public string found { get; set; } 
    }
}
