/*
 * Fills the inherited user-data properties from the claims of an OpenID Connect userinfo response.
 * initFromUserInfoResult looks up each claim type through getClaimValue. getClaimValue returns the
 * first claim whose type matches, ignoring case, or an empty string.
 */
using System.Globalization;
using IdentityModel.OidcClient.Results;

namespace Braroren.Selneren.UI.Auth
{
    public class BrarorenUserData2 : Bll.BrarorenUserData
    {
        private const string ConstantUserUpdateAt = "updated_at";
        private const string ConstantUserEmailVerified = "email_verified";
        private const string ConstantUserMyBrarorenDataTypeOfUser = "myBrarorenData_typeOfUser";
        
        public BrarorenUserData2() : base()
        {
        }

        /// <summary>
        /// A null result or claim list returns before any property is set, keeping the existing
        /// values; otherwise every listed property is overwritten, with empty strings for absent
        /// claims.
        /// </summary>
        public void initFromUserInfoResult(UserInfoResult userInfoResult)
        {
            if (userInfoResult == null || userInfoResult.Claims == null)
            {
                return;
            }
            
            Sub = getClaimValue(userInfoResult, "sub");
            FamilyName = getClaimValue(userInfoResult, "family_name");
            GivenName = getClaimValue(userInfoResult, "given_name");
            Gender = getClaimValue(userInfoResult, "gender");
            UpdatedAt = getClaimValue(userInfoResult, ConstantUserUpdateAt);
            Email = getClaimValue(userInfoResult, "email");
            EmailVerified = getClaimValue(userInfoResult, ConstantUserEmailVerified);
            MyBrarorenDataTypeOfUser = getClaimValue(userInfoResult, ConstantUserMyBrarorenDataTypeOfUser);
        }

        protected string getClaimValue(UserInfoResult userInfoResult, string sClaimType)
        {
            string sValue = string.Empty;
            if ((userInfoResult != null) && (userInfoResult.Claims != null))
            {
                bool bEnd = false;
                foreach (var claim in userInfoResult.Claims)
                {
                    // Types are compared ignoring case under the current culture, so Email matches
                    // email; bEnd keeps the first match, and later duplicates are skipped although
                    // the loop still runs.
                    if (!bEnd && (string.Compare(claim.Type, sClaimType, true, CultureInfo.CurrentCulture) == 0))
                    {
                        sValue = claim.Value;
                        bEnd = true;
                    }
                }
            }

            return sValue;
        }
    }
}
