namespace Braroren.Selneren.Bll
{
    /// <summary>
    /// Profile of the signed-in user; isValid and isTimeout tell whether it may be used.
    /// </summary>
    public interface IBrarorenUserData
    {
        string Sub { get; set; }
        string FamilyName { get; set; }
        string GivenName { get; set; }
        string Gender { get; set; }
        string UpdatedAt { get; set; }
        string Email { get; set; }
        string EmailVerified { get; set; }
        string MyBrarorenDataTypeOfUser { get; set; }
        string CompanyName { get; set; }
        string Address { get; set; }
        string City { get; set; }
        string Postcode { get; set; }
        string Country { get; set; }
        string MaintenanceRight { get; set; }

        bool isValid();

        bool isTimeout();
    }
}
