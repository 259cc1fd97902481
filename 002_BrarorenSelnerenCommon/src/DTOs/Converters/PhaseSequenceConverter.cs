/*
 * Maps a phase sequence between the texts "1,2,3" and "1,3,2" and PhaseSequenceEnum in both
 * directions. The two readonly fields are the single source of the texts for both.
 */
using Braroren.Selneren.Common.DTOs.Enums;
using System;

namespace Braroren.Selneren.Common.DTOs.Converters
{
    public static class PhaseSequenceConverter
    {
        private static readonly string PhaseSequenceL1L2L3 = "1,2,3";


        private static readonly string PhaseSequenceL1L3L2 = "1,3,2";

        /// <summary>
        /// Text must match exactly, with commas and no spaces, so "1, 2, 3" or "L1,L2,L3" throws
        /// ArgumentOutOfRangeException. A null object throws NullReferenceException.
        /// </summary>
        public static PhaseSequenceEnum ConvertToEnum(object phaseSequence)
        {
            if (phaseSequence.ToString() == PhaseSequenceL1L2L3)
            {
                return PhaseSequenceEnum.L1L2L3;
            }
            else if (phaseSequence.ToString() == PhaseSequenceL1L3L2)
            {
                return PhaseSequenceEnum.L1L3L2;
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(phaseSequence));
            }
        }

        public static string ConvertToString(PhaseSequenceEnum phaseSequence)
        {
            switch (phaseSequence)
            {
                case PhaseSequenceEnum.L1L2L3:
                    return PhaseSequenceL1L2L3;
                case PhaseSequenceEnum.L1L3L2:
                    return PhaseSequenceL1L3L2;
                // Any other enum value throws, with the value attached.
                default:
                    throw new ArgumentOutOfRangeException(nameof(phaseSequence),
                        phaseSequence, null);
            }
        }
    }
}
