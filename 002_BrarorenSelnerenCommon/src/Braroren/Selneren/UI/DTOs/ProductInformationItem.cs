/*
 * Describes one product for the UI and is serialized with Json.NET. The attributed properties
 * carry identity, pole count, location, two settings sets, test statuses and test results. The
 * properties further down have no attribute, so Json.NET still writes them under their own names;
 * they hold the serial number, ZSI, OAC and PTA data, the per-test flags and the commissioning
 * status. ProductDisplayDescription is excluded from JSON. It returns text that was set
 * explicitly, and otherwise composes the text from family, poles and rated current.
 */
using Braroren.Selneren.Common.DTOs.Data;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.DTOs.Testing;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Braroren.Selneren.UI.DTOs
{
    public class ProductInformationItem
    {
        [JsonProperty("ProductName")]
        public string ProductName { get; set; }

        [JsonProperty("ProductLabel")]
        public string ProductLabel { get; set; }

        [JsonProperty("Reference")]
        public string Reference { get; set; }

        [JsonProperty("ProductType")]
        public string ProductType { get; set; }

        [JsonProperty("ProductFamily")]
        public string ProductFamily { get; set; }

        [JsonProperty("NumberOfPoles")]
        public DevicePolesNoEnum NumberOfPoles { get; set; }

        [JsonProperty("IdentifierLocationOfProduct")]
        public int IdentifierLocationOfProduct { get; set; }

        [JsonProperty("DictionaryOfSettingsWithValues")]
        public DictionaryOfSettingsWithValuesItem DictionaryOfSettingsWithValues { get; set; }

        [JsonProperty("ProtectionSettingsStatus")]
        public string ProtectionSettingsStatus { get; set; }

        [JsonProperty("TripCurveTestStatus")]
        public string TripCurveTestStatus { get; set; }

        [JsonProperty("TripCommandStatus")]
        public string TripCommandStatus { get; set; }

        [JsonProperty("CommissionedDeviceSettings")]
        public DictionaryOfSettingsWithValuesItem CommissionedDeviceSettings { get; set; }

        [JsonProperty("TestResults")]
        public List<TestItem> TestResults { get; set; }

        [JsonProperty("BomId")]
        public string BomId { get; set; }

        [JsonIgnore]
        public string ProductDisplayDescription
        {
            get
            {
                // Once any non-null value has been set, even an empty string, it replaces the
                // computed text; only assigning null brings the computed form back.
                if (_description != null)
                {
                    return _description;
                }

                // DictionaryOfSettingsWithValues is dereferenced without a null check, so it must
                // be set before this getter runs. Example: family "F", a pole value whose integer
                // is 3 and In_A "250" give "F, 3P, In: 250 A".
                var desc = new List<string>
                {
                    ProductFamily,
                    NumberOfPoles != DevicePolesNoEnum.ZEROPOLE ? $"{(int)NumberOfPoles}P" : null,
                    !string.IsNullOrEmpty(DictionaryOfSettingsWithValues.In_A) ? $"In: {DictionaryOfSettingsWithValues.In_A} A" : null,
                };

                // Null or empty parts, such as a ZEROPOLE count or a missing In_A, are filtered
                // out, so no empty segments or doubled commas appear.
                return String.Join(", ", desc.Where(i => !string.IsNullOrEmpty(i)));
            }

            set
            {
                _description = value;
            }
        }

        /// <summary>
        /// Backing field for an explicitly assigned description; while it is null the getter
        /// computes the text.
        /// </summary>
        private string _description;

        public string SerialNumber { get; set; }

        public string ZsiStd { get; set; }

        public string ZsiG { get; set; }

        public bool I2tShort { get; set; }

        public bool I2tGround { get; set; }

        public string ZsiStatus { get; set; }
        public string OacStatus { get; set; }
        public string PtaStatus { get; set; }

        /// <summary>
        /// All six test flags start false and are set independently of the status strings above.
        /// </summary>
        public bool IsIntegrityTested { get; set; } = false;

        public bool IsTrippingCurveTested { get; set; } = false;

        public bool IsTrippingCommandTested { get; set; } = false;

        public bool IsZsiTested { get; set; } = false;

        public bool IsOacTested { get; set; } = false;

        public bool IsPtaTested { get; set; } = false;

        /// <summary>
        /// Each instance gets its own status object, starting at NOTSTARTED, so instances never
        /// share or alias a status.
        /// </summary>
        public CommissionedStatus CommissionedStatus { get; set; } = new CommissionedStatus(CommissioningStatusEnum.NOTSTARTED);
    }
}
