/*
 * Plain property bags describing a user profile. MyBrarorenProfile holds a Meta record and a Data
 * record, and Data nests address, opt-in, application and extra profile objects. Property names
 * keep their lowercase and underscore forms, so a serializer that matches by name maps them
 * directly. Members typed object accept any value shape without conversion.
 */
using System;
using System.Collections.Generic;
namespace Braroren.Selneren.UI.Interfaces.Providers.ProfileInfo
{
    /// <summary>
    /// status and updated are typed object, so any value assigned is stored as given.
    /// </summary>
    public class OptIn
    {
        public object status { get; set; }
        public object updated { get; set; }
    }

    public class Meta
    {
        public string id { get; set; }
        public DateTime created { get; set; }
        public DateTime updated { get; set; }
    }

    /// <summary>
    /// A key and value pair. Inside this namespace, the name Attribute refers to this class rather
    /// than System.Attribute, even though System is imported.
    /// </summary>
    public class Attribute
    {
        public string value { get; set; }
        public string key { get; set; }
    }

    public class MyBrarorenData
    {
        /// <summary>
        /// The company fields mix types: CompanyCategory_L0 is a string but CompanyCategory_L1 is
        /// object.
        /// </summary>
        public string Company_date_of_creation { get; set; }
        public string status { get; set; }
        public string origin { get; set; }
        public string CompanyCategory_L0 { get; set; }
        public string jobTitle { get; set; }
        public List<Attribute> attributes { get; set; }
        public string Company_size { get; set; }
        public object CompanyCategory_L1 { get; set; }
        public string typeOfUser { get; set; }
        public object profession { get; set; }
    }

    public class MyBraroren
    {
        public object uid { get; set; }
        public object email { get; set; }
    }

    public class Data
    {
        public string sub { get; set; }
        public string family_name { get; set; }
        public string given_name { get; set; }
        public object middle_name { get; set; }
        public string gender { get; set; }
        public object birthdate { get; set; }
        public object birthday { get; set; }
        public string locale { get; set; }
        /// <summary>
        /// updated_at is an int, unlike the DateTime created and updated fields in Meta.
        /// </summary>
        public int updated_at { get; set; }
        public string email { get; set; }
        public bool email_verified { get; set; }
        public Address address { get; set; }
        public ProfessionalAddress professional_address { get; set; }
        public string phone_number { get; set; }
        public bool phone_number_verified { get; set; }
        public string mobile_number { get; set; }
        public OptIn optIn { get; set; }
        public string title { get; set; }
        public object deactivateAccount { get; set; }
        public List<object> profiles { get; set; }
        public object company_category { get; set; }
        public string profileOrigin { get; set; }
        public MyBrarorenData myBrarorenData { get; set; }
        /// <summary>
        /// Each entry pairs a status with a resourceName.
        /// </summary>
        public List<ApplicationStatus> applications { get; set; }
        public MyBraroren myBraroren { get; set; }
    }

    /// <summary>
    /// Root object: meta holds id and timestamps, and data holds the profile itself.
    /// </summary>
    public class MyBrarorenProfile
    {
        public Meta meta { get; set; }
        public Data data { get; set; }
    }

    public class ProfessionalAddress
    {
        public string area { get; set; }
        public string county { get; set; }
        public string company { get; set; }
        public string street_address { get; set; }
        public string address2 { get; set; }
        public string postal_code { get; set; }
        public string locality { get; set; }
        public string country { get; set; }
        public string phone_number { get; set; }
        /// <summary>
        /// mobile_number is object here, while the same-named member on Data is a string.
        /// </summary>
        public object mobile_number { get; set; }
    }

    public class ApplicationStatus
    {
        public string status { get; set; }
        public string resourceName { get; set; }
    }
}
