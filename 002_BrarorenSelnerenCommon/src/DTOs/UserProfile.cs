/*
 * Holds a user's identity, contact and company details plus a maintenance right, all set through
 * the constructor exactly as given, with no checks.
 */
namespace Braroren.Selneren.Common.DTOs
{
    public class UserProfile
    {
        public UserProfile(string id, string firstName, string lastName, string email, string companyName, string address, string postcode, string city, string country, string maintenanceRight)
        {
            Id = id;
            FirstName = firstName;
            LastName = lastName;
            Email = email;
            CompanyName = companyName;
            Address = address;
            Postcode = postcode;
            City = city;
            Country = country;
            MaintenanceRight = maintenanceRight;
        }

        /// <summary>
        /// Id, the names and Email have private setters, so only this class can change them.
        /// </summary>
        public string Id { get; private set; }

        public string FirstName { get; private set; }

        public string LastName { get; private set; }

        public string Email { get; private set; }

        public string CompanyName { get; }

        /// <summary>
        /// Address is the only property with a public setter. CompanyName, Postcode, City, Country
        /// and MaintenanceRight are get-only and fixed after construction.
        /// </summary>
        public string Address { get; set; }


        public string Postcode { get; }

        public string City { get; }

        public string Country { get; }
        public string MaintenanceRight { get; }
    }
}
