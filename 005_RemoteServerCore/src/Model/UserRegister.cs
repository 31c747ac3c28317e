/*
 * Carries the sign-up fields for a new parent account, and its snake_case property names become
 * the JSON keys of the request body. The constructor requires only login, password, first name and
 * PIN; every other field falls back to a default.
 */
using System;

namespace RemoteServer.Core.Model
{
    [Serializable]
    public class UserRegister
    {
        public string login { get; set; }
        public string password { get; set; }
        public string first_name { get; set; }
        public string pin { get; set; }
        public string lang { get; set; }
        public string email { get; set; }
        public string last_name { get; set; }
        public string promotion_code { get; set; }
        public string mobile_number { get; set; }
        /// <summary>
        /// Nullable, so the key can be sent as null, but the constructor sets it to 0 unless the
        /// caller passes null.
        /// </summary>
        public int? allow_parenting_material { get; set; }
        public string partner { get; set; }
        public int is_social_available { get; set; }

        public UserRegister(string login, string password, string firstName, string pin, string email = null,
            int isSocialAvailable = 0, string lang = null, string lastName = null, string promotionCode = null,
            string mobileNumber = null, int? allowParentingMaterial = 0, string partner = EndPointsConfig.PartnerName)
        {
            this.login = login;
            this.password = password;
            first_name = firstName;
            this.pin = pin;
            this.lang = lang;
            this.email = email;
            last_name = lastName;
            promotion_code = promotionCode;
            mobile_number = mobileNumber;
            allow_parenting_material = allowParentingMaterial;
            this.partner = partner;
            is_social_available = isSocialAvailable;
        }
    }
}
