/*
 * Holds one user's profile values, each in its own SecureString. The properties write through the
 * Set extension and read back through SecureStringToString, which copies the secret into unmanaged
 * memory, builds a managed string from it, and then zeroes and frees that buffer. isValid checks
 * that five required fields are filled. isTimeout reads UpdatedAt as Unix seconds and reports
 * whether that moment is more than 30 days old. Dispose releases all fourteen SecureStrings, so
 * any later property access throws ObjectDisposedException.
 */
namespace Braroren.Selneren.Bll
{
    using System;
    using System.Globalization;
    using System.Runtime.InteropServices;
    using System.Security;

    public class BrarorenUserData : IBrarorenUserData, IDisposable
    {
        private readonly SecureString _sub;
        private readonly SecureString _familyname;
        private readonly SecureString _givenname;
        private readonly SecureString _gender;
        private readonly SecureString _updatedat;
        private readonly SecureString _email;
        private readonly SecureString _emailverified;
        private readonly SecureString _myhagerdatatypeofuser;
        private readonly SecureString _companyname;
        private readonly SecureString _address;
        private readonly SecureString _city;
        private readonly SecureString _postcode;
        private readonly SecureString _country;
        private readonly SecureString _maintenanceRight;
        /// <summary>
        /// Thirty days. Because isTimeout compares with a strict greater-than, an age of exactly 30
        /// days does not count as timed out.
        /// </summary>
        private TimeSpan _userDataTimeout = new TimeSpan(30, 0, 0, 0);
        /// <summary>
        /// Set ignores null, so assigning null to any of these properties keeps the previous value
        /// instead of clearing it.
        /// </summary>
        public string Sub { get => SecureStringToString(_sub); set => _sub.Set(value); }
        public string FamilyName { get => SecureStringToString(_familyname); set => _familyname.Set(value); }
        public string GivenName { get => SecureStringToString(_givenname); set => _givenname.Set(value); }
        public string Gender { get => SecureStringToString(_gender); set => _gender.Set(value); }
        public string UpdatedAt { get => SecureStringToString(_updatedat); set => _updatedat.Set(value); }
        public string Email { get => SecureStringToString(_email); set => _email.Set(value); }
        public string EmailVerified { get => SecureStringToString(_emailverified); set => _emailverified.Set(value); }
        public string MyBrarorenDataTypeOfUser { get => SecureStringToString(_myhagerdatatypeofuser); set => _myhagerdatatypeofuser.Set(value); }
        public string CompanyName { get => SecureStringToString(_companyname); set => _companyname.Set(value); }
        public string Address { get => SecureStringToString(_address); set => _address.Set(value); }
        public string City { get => SecureStringToString(_city); set => _city.Set(value); }
        public string Postcode { get => SecureStringToString(_postcode); set => _postcode.Set(value); }
        public string Country { get => SecureStringToString(_country); set => _country.Set(value); }

        public string MaintenanceRight
        {
            get => SecureStringToString(_maintenanceRight);
            set => _maintenanceRight.Set(value);
        }

        /// <summary>
        /// Every field gets an empty SecureString here, so each getter returns an empty string
        /// until its property is assigned.
        /// </summary>
        public BrarorenUserData()
        {
            _sub = new SecureString();
            _familyname = new SecureString();
            _givenname = new SecureString();
            _gender = new SecureString();
            _updatedat = new SecureString();
            _email = new SecureString();
            _emailverified = new SecureString();
            _myhagerdatatypeofuser = new SecureString();
            _companyname = new SecureString();
            _address = new SecureString();
            _postcode = new SecureString();
            _city = new SecureString();
            _country = new SecureString();
            _maintenanceRight = new SecureString();
        }

        /// <summary>
        /// A user is valid when family name, given name, email, user type and update stamp are all
        /// non-empty. The other nine fields may be left empty.
        /// </summary>
        public bool isValid()
        {
            return _familyname != null &&
                _familyname.Length > 0 &&
                _givenname != null &&
                _givenname.Length > 0 &&
                _email != null &&
                _email.Length > 0 &&
                _myhagerdatatypeofuser != null &&
                _myhagerdatatypeofuser.Length > 0 &&
                _updatedat != null &&
                _updatedat.Length > 0;
        }

        public bool isTimeout()
        {
            // If parsing fails, epochTimeSeconds stays 0 and the moment becomes 1970-01-01, so any
            // unparsable or empty UpdatedAt is reported as timed out. For example, "86400" gives
            // 1970-01-02.
            int.TryParse(UpdatedAt, NumberStyles.Any, CultureInfo.InvariantCulture, out int epochTimeSeconds);
            DateTime epoch = new DateTime(1970, 1, 1);
            epoch = epoch.AddSeconds(epochTimeSeconds);

            return DateTime.Now.Subtract(epoch).CompareTo(_userDataTimeout) > 0;
        }

        /// <summary>
        /// Each call returns a new managed string. The unmanaged copy is wiped and freed in the
        /// finally block even if the conversion throws.
        /// </summary>
        private string SecureStringToString(SecureString value)
        {
            var valuePtr = IntPtr.Zero;
            try
            {
                valuePtr = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(valuePtr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
            }
        }

        /// <summary>
        /// Every SecureString is disposed here. The object must not be used after this call.
        /// </summary>
        public void Dispose()
        {
            _address.Dispose();
            _city.Dispose();
            _companyname.Dispose();
            _country.Dispose();
            _email.Dispose();
            _emailverified.Dispose();
            _familyname.Dispose();
            _gender.Dispose();
            _givenname.Dispose();
            _maintenanceRight.Dispose();
            _myhagerdatatypeofuser.Dispose();
            _postcode.Dispose();
            _sub.Dispose();
            _updatedat.Dispose();
        }
    }
}
