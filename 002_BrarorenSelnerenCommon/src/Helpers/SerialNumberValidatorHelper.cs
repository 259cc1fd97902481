/*
 * Validates an MCCB serial number by running checks in order and stopping at the first failure:
 * first the length must be 1 to 255, then the text must be ASCII letters and digits only. The
 * result returned is the failing check's result, or the last check's when all pass, so Reason
 * names the rule that failed. The entry method is virtual, so a subclass can replace the whole
 * sequence.
 */
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.Interfaces.Helpers;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Braroren.Selneren.Common.Helpers
{
    public class SerialNumberValidatorHelper : ISerialNumberValidatorHelper
    {
        private const int MccbSerialNumberMinLength = 1;
        private const int MccbSerialNumberMaxLength = 255;
        private const string MccbSerialNumberRegexPattern = "^[A-Za-z0-9]*$";
        public virtual SerialNumberValidationResult ValidateSerialNumberForMCCB(string serialNumber)
        {
            SerialNumberValidationResult result = null;

            // Each check is wrapped in a lambda so that it runs only when the loop reaches it; a
            // check placed after a failure is never evaluated.
            List<Func<SerialNumberValidationResult>> validators = new List<Func<SerialNumberValidationResult>>();
            validators.Add(() =>
            {
                return ValidateSerialNumberLength(serialNumber, MccbSerialNumberMinLength, MccbSerialNumberMaxLength);
            });

            validators.Add(() =>
            {
                return ValidateSerialNumberComplexity(serialNumber, MccbSerialNumberRegexPattern);
            });

            // After a failure the loop keeps iterating but calls no more validators, so result
            // keeps the first failure.
            bool goNextValidation = true;
            foreach (Func<SerialNumberValidationResult> validator in validators)
            {
                if (goNextValidation == true)
                {
                    result = validator();
                    if (!result.Result)
                    {
                        goNextValidation = false;
                    }
                }
            }

            return result;
        }

        private SerialNumberValidationResult ValidateSerialNumberLength(string serialNumber, int minLength, int maxLength)
        {
            // The serial number must not be null, because its Length is read directly. Example: ""
            // gives 0 < 1, so the reason is InvalidMinLength; a 256-character string gives
            // InvalidMaxLength.
            bool isLesserThanMinLength = serialNumber.Length < minLength;
            bool isGreaterThanMaxLength = serialNumber.Length > maxLength;
            bool isValidSerialNumberLength = !(isLesserThanMinLength || isGreaterThanMaxLength);
            SerialNumberValidationReasonEmum reason = SerialNumberValidationReasonEmum.None;
            if (!isValidSerialNumberLength)
            {
                reason = (isLesserThanMinLength ? SerialNumberValidationReasonEmum.InvalidMinLength : SerialNumberValidationReasonEmum.InvalidMaxLength);
            }

            return new SerialNumberValidationResult()
            {
                Result = isValidSerialNumberLength,
                Reason = reason,
                Description = string.Empty
            };
        }

        private SerialNumberValidationResult ValidateSerialNumberComplexity(string serialNumber, string regexPattern)
        {
            // The pattern is anchored and its * would accept an empty string, but the length check
            // runs first and already rejects that case. A value such as "AB-12" fails here with
            // InvalidRegex.
            bool isValidSerialNumberComplexity = Regex.IsMatch(serialNumber, regexPattern);
            return new SerialNumberValidationResult()
            {
                Result = isValidSerialNumberComplexity,
                Reason = !isValidSerialNumberComplexity ? SerialNumberValidationReasonEmum.InvalidRegex : SerialNumberValidationReasonEmum.None,
                Description = string.Empty
            };
        }
    }
}
