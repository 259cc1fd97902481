/*
 * Builds the data behind two printable reports: a commissioning report for a list of devices and a
 * testing report for one device. Both start from shared static state in ConstantsProperties: user
 * details, the current product and the curve-test choices. Both split the joined company address
 * into 35-character lines and run a notes text through ProcessNotes. For each device, a chain of
 * ProductService family checks decides which protection sections are listed: long time, short
 * time, instantaneous, ground fault and neutral. Amp figures are computed from the text settings,
 * and delays are normalised by FormatParameterMillisecondsOrSeconds. Test items are then grouped
 * by phase and by a shortened target name.
 */
using Braroren.Selneren.Bll.Implementations;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs.Enums;
using Braroren.Selneren.Common.DTOs.Testing;
using Braroren.Selneren.UI.DTOs;
using Braroren.Selneren.UI.Interfaces.Providers;
using Braroren.Selneren.UI.Interfaces.Reports.Factories;
using Braroren.Selneren.UI.Reports.Commissioning;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Braroren.Selneren.UI.Reports.Factories
{
    /// <summary>
    /// Holds no report state of its own beyond the text provider. Everything else comes from the
    /// arguments or from static ConstantsProperties members. Both public methods write back into
    /// shared data: they overwrite CommissionedDeviceSettings.In on the device items they are
    /// given, and the testing method also resets the product's IsReportFromTestingPage flag.
    /// </summary>
    public class ReportDataFactory : IReportDataFactory
    {
        #region Constants
        /// <summary>
        /// Turns keys into display text. It is used for the section names (LongTime, ShortTime,
        /// Instantaneous, GroundFault, Neutral) and for each device's raw status strings. It is set
        /// once in the constructor and is never null afterwards.
        /// </summary>
        private readonly ITextProvider _textProvider;

        /// <summary>
        /// Maximum number of note characters that ProcessNotes spreads over the six note lines;
        /// text past the chosen cut point goes to NotesLineAdditional instead.
        /// </summary>
        private const int LimitedNotesLength = 500;

        /// <summary>
        /// The two section names are translation keys passed to GetText, while the section types
        /// and icon aliases below are stored on ReportDeviceSetting unchanged. Only the long-time
        /// and instantaneous sections use these constants; the short-time, ground-fault and neutral
        /// sections write their own literals inline.
        /// </summary>
        private const string LongTimeSectionName = "LongTime";
        private const string InstantaneousSectionName = "Instantaneous";
        private const string LtSectionType = "Lt";
        private const string InSectionType = "In";
        private const string LIconAlias = "L";
        private const string IIconAlias = "I";

        /// <summary>
        /// FormatParameterMillisecondsOrSeconds appends these texts to short-time and ground-fault
        /// delays, and it also searches incoming setting strings for these exact texts to decide
        /// where a unit goes. Editing them changes both what is written and what is recognised.
        /// </summary>
        private const string i2tOn = "i²t ON";
        private const string i2tOff = "i²t OFF";
        #endregion Constants

        /// <summary>
        /// Rejects a null text provider with ArgumentNullException, so every later GetText call can
        /// use the field without checking it.
        /// </summary>
        public ReportDataFactory(ITextProvider textProvider)
        {
            _textProvider = textProvider ?? throw new ArgumentNullException(nameof(textProvider));
        }

        /// <summary>
        /// Spreads a free-text note over the report's fixed note fields. At most LimitedNotesLength
        /// characters are kept for the lines, the first five lines go to NotesLine1 to NotesLine5,
        /// and all further lines are joined into NotesLine6. Text cut off past the limit lands in
        /// NotesLineAdditional, with NotesAreToLong set. Both report builders call it once, right
        /// after creating their data object.
        /// </summary>
        protected void ProcessNotes(string notes, ReportNotesData reportData)
        {
            string processablevalue = notes;

            // A null or empty note, or a null target, leaves reportData untouched; in that case
            // even NotesLine6 is not reset to empty.
            if (!string.IsNullOrEmpty(processablevalue) && reportData != null)
            {
                // Example: a 620-character note takes this path. A note of exactly 500 characters
                // does not, and it is split on line breaks as it stands.
                if (processablevalue.Length > LimitedNotesLength)
                {
                    reportData.NotesAreToLong = true;
                    processablevalue = notes.Substring(0, LimitedNotesLength);
                    // The cut point is the later of the last space and the last line break inside
                    // the first 500 characters. Example: a last space at 480 and a last line break
                    // at 300 give maxIndex 480. The kept text is then characters 0 to 479, and the
                    // remainder starts at 481, so the space itself is dropped.
                    int indexSpace = processablevalue.LastIndexOf(' ');
                    int indexNewline = processablevalue.LastIndexOf(Environment.NewLine);
                    int maxIndex = Math.Max(indexSpace, indexNewline);

                    // If no separator is found (-1), or the only one sits at index 0, there is no
                    // sensible word boundary, so the text is cut hard at the 500-character limit
                    // instead.
                    if (maxIndex <= 0)
                    {
                        maxIndex = LimitedNotesLength;
                    }

                    // The kept part is taken from the original notes, so it ends just before the
                    // chosen separator; NotesLineAdditional receives everything after that
                    // separator position.
                    processablevalue = notes.Substring(0, maxIndex);
                    reportData.NotesLineAdditional = notes.Substring(maxIndex + 1);
                }

                // Only Environment.NewLine separates lines, so on Windows a bare \n stays inside
                // one line. Two consecutive separators produce an empty entry, and that entry
                // still takes up one note field.
                string[] lines = processablevalue.Split(Environment.NewLine);

                if (lines != null)
                {
                    // Fields beyond the number of lines are not assigned. With three lines,
                    // NotesLine4 and NotesLine5 keep whatever the data object already held.
                    if (lines.Length > 0) { reportData.NotesLine1 = lines[0]; }
                    if (lines.Length > 1) { reportData.NotesLine2 = lines[1]; }
                    if (lines.Length > 2) { reportData.NotesLine3 = lines[2]; }
                    if (lines.Length > 3) { reportData.NotesLine4 = lines[3]; }
                    if (lines.Length > 4) { reportData.NotesLine5 = lines[4]; }

                    // NotesLine6 is emptied first because the loop below appends to it rather than
                    // assigning.
                    reportData.NotesLine6 = string.Empty;

                    if (lines.Length > 5)
                    {
                        // Lines from the sixth onward are concatenated with no separator between
                        // them. Example: seven lines whose last two are "f" and "g" give
                        // NotesLine6 = "fg".
                        for (int i = 5; i < lines.Length; i++)
                        {
                            reportData.NotesLine6 += lines[i];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one commissioning report covering every item in infoList. Shared header data
        /// comes first: path, project name, notes, person, address lines and the project's device
        /// count. Then each item becomes one ReportDevice with its status texts, family-specific
        /// protection settings and per-phase test results. infoList is enumerated directly, so it
        /// must not be null. Unlike GetDataForTestingReport, nothing here catches exceptions.
        /// </summary>
        public CommissioningReportData GetDataForCommissioningReport(IList<ProductInformationItem> infoList, string projectName, string notes)
        {
            // AplicationPath is the process's current working directory at the moment of the call,
            // so it follows any change of working directory made elsewhere.
            string aplicationPath = System.IO.Directory.GetCurrentDirectory();
            CommissioningReportData commissioning = new CommissioningReportData
            {
                Translations = new CommissioningReportTranslationEntries(),
                AplicationPath = aplicationPath,
                ProjectName = projectName
            };

            ProcessNotes(notes, commissioning);

            // The uncommissioned count is the number of ProductInformations on the project
            // selected in ConstantsProperties, not the length of infoList, so the two numbers can
            // differ.
            commissioning.UncommissonedDevice = Common.Constants.ConstantsProperties.SelectedBrarorenCadProject.ProductInformations.Count;
            IList<ReportDevice> reportDeviceList = new List<ReportDevice>();

            // Only first name and company name are copied directly from UserInformationForReport;
            // the address lines are filled by the split that follows.
            commissioning.Person = new ReportPerson
            {
                FirstName = ConstantsProperties.UserInformationForReport.FirstName,
                CompanyName = ConstantsProperties.UserInformationForReport.CompanyName
            };
            // Read once here but used only later, in the MCCB Smart branch, for the four-pole and
            // neutral-protection test that decides whether a neutral section is listed.
            var getProduct = Common.Constants.ConstantsProperties.GetProduct();
            // The joined address is written back to the shared UserInformationForReport object for
            // the split below, and the stored Address is restored once the lines are filled.
            string storedAddress = Common.Constants.ConstantsProperties.UserInformationForReport.Address;
            Common.Constants.ConstantsProperties.UserInformationForReport.Address = Common.Constants.ConstantsProperties.UserInformationForReport.Address + " , " + Common.Constants.ConstantsProperties.UserInformationForReport.Postcode + " , " + Common.Constants.ConstantsProperties.UserInformationForReport.City + " , " + Common.Constants.ConstantsProperties.UserInformationForReport.Country;
            // Each address line holds at most 35 characters. Example: Address "1 Long Road",
            // Postcode "12345", City "Town" and Country "Land" join to "1 Long Road , 12345 , Town
            // , Land", which is 33 characters long. All of it goes to CompanyAddressL1, and L2 and
            // L3 stay unset.
            if (Common.Constants.ConstantsProperties.UserInformationForReport.Address.Length > 35)
            {
                // Example: a joined length of 80 gives L1 = characters 0 to 34, L2 = 35 to 69, and
                // L3 = the last 10. A length of exactly 70 stays in the two-line branch with a
                // full 35-character L2. Cuts fall at fixed positions, so a word can be split
                // across two lines.
                if (Common.Constants.ConstantsProperties.UserInformationForReport.Address.Length > 70)
                {
                    commissioning.Person.CompanyAddressL1 = ConstantsProperties.UserInformationForReport.Address.Substring(0, 35);
                    commissioning.Person.CompanyAddressL2 = ConstantsProperties.UserInformationForReport.Address.Substring(35, 35);
                    commissioning.Person.CompanyAddressL3 = ConstantsProperties.UserInformationForReport.Address.Substring(70, ConstantsProperties.UserInformationForReport.Address.Length - 70);
                }
                else
                {
                    commissioning.Person.CompanyAddressL1 = ConstantsProperties.UserInformationForReport.Address.Substring(0, 35);
                    commissioning.Person.CompanyAddressL2 = ConstantsProperties.UserInformationForReport.Address.Substring(35, ConstantsProperties.UserInformationForReport.Address.Length - 35);
                }
            }
            else
            {
                commissioning.Person.CompanyAddressL1 = ConstantsProperties.UserInformationForReport.Address;
            }
            Common.Constants.ConstantsProperties.UserInformationForReport.Address = storedAddress;

            // Each item becomes one ReportDevice, in infoList order, and the final Devices array
            // keeps that order.
            foreach (var deviceInfo in infoList)
            {
                // The three Done flags compare the raw, untranslated status strings with the
                // literal "NotDone", so any other value, null included, counts as done. The
                // translated texts are stored separately. The commissioned status picks one of two
                // translated texts from the enum value, and the last commissioning date is copied
                // unchanged.
                ReportDevice reportDevice = new ReportDevice
                {
                    ProductName = deviceInfo.ProductName,
                    ProductLabel = deviceInfo.ProductLabel,
                    Reference = deviceInfo.Reference,
                    ProductType = deviceInfo.ProductType,
                    ProductFamily = deviceInfo.ProductFamily,
                    SerialNo = deviceInfo.SerialNumber,
                    ConfigId = deviceInfo.BomId,
                    ProductDisplayDescription = deviceInfo.ProductDisplayDescription,

                    CommissionedStatus = new ReportCommissionedStatus()
                    {
                        Status = deviceInfo.CommissionedStatus.Status == CommissioningStatusEnum.Partially
                            || deviceInfo.CommissionedStatus.Status == CommissioningStatusEnum.NotCommissioned
                                ? _textProvider.GetText("Success")
                                : _textProvider.GetText("Unsuccessful"),
                        LastCommissioningDate = deviceInfo.CommissionedStatus.LastCommissioningDate
                    },
                    ProtectionSettingsStatus = _textProvider.GetText(deviceInfo.ProtectionSettingsStatus),
                    ProtectionSettingsDone = deviceInfo.ProtectionSettingsStatus != "NotDone",
                    TripCurveTestStatus = _textProvider.GetText(deviceInfo.TripCurveTestStatus),
                    TripCurveTestDone = deviceInfo.TripCurveTestStatus != "NotDone",
                    IsIntegrityTested = deviceInfo.IsIntegrityTested,
                    TripCommandStatus = _textProvider.GetText(deviceInfo.TripCommandStatus),
                    TripCommandDone = deviceInfo.TripCommandStatus != "NotDone"
                };
                // Before any section is built, the rated current In on the item's own settings is
                // overwritten from the single product returned by GetProduct(). The two ACB
                // families get the plug rating and MCCB Smart and Electronics get the rating. This
                // writes into the caller's object, and every matching item in the list receives
                // the same product's value. The Ii, Ig and neutral-cap computations below all read
                // this In.
                if (ProductService.IsProductACBEnergy(deviceInfo.ProductType) || ProductService.IsProductACBBasic(deviceInfo.ProductType))
                {
                    deviceInfo.CommissionedDeviceSettings.In = Common.Constants.ConstantsProperties.GetProduct().RatingPlugIN;
                }
                else if (ProductService.IsProductMCCBSmart(deviceInfo.ProductType) || ProductService.IsProductMCCBElectronics(deviceInfo.ProductType))
                {
                    deviceInfo.CommissionedDeviceSettings.In = Common.Constants.ConstantsProperties.GetProduct().Rating;
                }
                // One scratch amp value per device, reused by each section in turn. Every
                // bracketed amp figure is recomputed under the same OFF test that decides whether
                // the figure is printed, so a value left over from an earlier section never shows.
                // When a setting is OFF, the text is just "OFF".
                double eltelinstoi = 0;

                // ACB Energy sections are added in this order: long time; short time unless the
                // type is the LI literal; instantaneous; ground fault for the two LSIG literals;
                // and neutral.
                if (ProductService.IsProductACBEnergy(deviceInfo.ProductType))
                {
                    reportDevice.DeviceSettings = new List<ReportDeviceSetting>()
                    {
                        new ReportDeviceSetting
                        {
                            Icon = LIconAlias,
                            SectionType = LtSectionType,
                            SectionName = _textProvider.GetText(LongTimeSectionName),
                            Parameters = new List<ReportDeviceParameter>()
                            {
                                new ReportDeviceParameter
                                {
                                    // Ir is printed with an "A" suffix and Tr with "s", while the
                                    // factor row prints Ir1 as stored. SeparationLine is 1 on each
                                    // row except the last row of a section, which gets 0. Every
                                    // family follows this pattern except the MCCB TM branch.
                                    Name = "Ir",
                                    Value = $"{deviceInfo.CommissionedDeviceSettings.Ir_A}A",
                                    SeparationLine = 1
                                },
                                new ReportDeviceParameter
                                {
                                    Name = "Ir factor",
                                    Value = deviceInfo.CommissionedDeviceSettings.Ir1,
                                    SeparationLine = 1
                                },
                                new ReportDeviceParameter
                                {
                                    Name = "Tr",
                                    Value = $"{deviceInfo.CommissionedDeviceSettings.Tr}s",
                                    SeparationLine = 0
                                }
                            }
                        }
                    };

                    // The short-time section is skipped only when ProductType equals the LI type
                    // literal exactly. This is a plain comparison, whereas the LSIG test further
                    // down trims both sides first.
                    if (deviceInfo.ProductType != "ACB Sentinel LI")
                    {
                        // Chosen from the item's I2tShort flag and passed to the tsd formatter,
                        // which appends it after a comma unless the stored Tsd text already
                        // contains it.
                        string isdValue = deviceInfo.I2tShort ? i2tOn : i2tOff;

                        // Short-time pickup in amps = Ir_A × Isd, both parsed with
                        // Common.Utils.TryConvertToDouble. Example: Ir_A "400" and Isd "6" give
                        // 2400.
                        if (deviceInfo.CommissionedDeviceSettings.Isd != "OFF") { var ttres = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Ir_A, out var get_tmptestendrowA); var ttres_calc = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Isd, out var get_tmptest_isd); eltelinstoi = ttres * ttres_calc; }

                        // Both rows print "OFF" when Isd is OFF, so the delay is hidden together
                        // with the pickup.
                        reportDevice.DeviceSettings.Add(new ReportDeviceSetting
                        {
                            Icon = "S",
                            SectionType = "St",
                            SectionName = _textProvider.GetText("ShortTime"),
                            Parameters = new List<ReportDeviceParameter>()
                            {
                                new ReportDeviceParameter
                                {
                                    // The text is the factor, then "x Ir", then the amps rounded
                                    // to a whole number with {0:F0} in the current culture.
                                    // Example: Isd "6" with 2400 computed gives "6x Ir (2400A)"; a
                                    // computed 2399.6 would also show as 2400.
                                    Name = "Isd",
                                    Value = deviceInfo.CommissionedDeviceSettings.Isd != "OFF" ? deviceInfo.CommissionedDeviceSettings.Isd + "x Ir (" + string.Format("{0:F0}",eltelinstoi)+"A)" : "OFF",
                                    SeparationLine = 1
                                },
                                new ReportDeviceParameter
                                {
                                    Name = "tsd",
                                    Value = deviceInfo.CommissionedDeviceSettings.Isd != "OFF" ? FormatParameterMillisecondsOrSeconds(deviceInfo.CommissionedDeviceSettings.Tsd, "ms", isdValue) : "OFF",
                                    SeparationLine = 0
                                }
                            }
                        });
                    }
                    // Instantaneous pickup uses the overwritten rated current, not Ir: amps = In ×
                    // Ii. Example: In 1000 and Ii "8" give "8x In (8000A)".
                    if (deviceInfo.CommissionedDeviceSettings.Ii != "OFF")
                    {
                        var res2222 = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.In, out var res122);
                        var res2_calc2 = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Ii, out var res212);
                        eltelinstoi = res2222 * res2_calc2;
                    }
                    reportDevice.DeviceSettings.Add(new ReportDeviceSetting
                    {
                        Icon = IIconAlias,
                        SectionType = InSectionType,
                        SectionName = _textProvider.GetText(InstantaneousSectionName),
                        Parameters = new List<ReportDeviceParameter>()
                        {
                            new ReportDeviceParameter
                            {
                                Name = "Ii",
                                Value = deviceInfo.CommissionedDeviceSettings.Ii != "OFF" ? deviceInfo.CommissionedDeviceSettings.Ii+"x In (" + string.Format("{0:F0}",eltelinstoi)+"A)" : "OFF",
                                SeparationLine = 0
                            }
                        }
                    });
                    // Ground fault is added only for the two LSIG type literals. ProductType is
                    // trimmed first, so trailing spaces on the stored type do not matter, but
                    // String.Equals stays ordinal and case-sensitive.
                    if (deviceInfo.ProductType.Trim().Equals("ACB Sentinel LSIG".Trim()) || deviceInfo.ProductType.Trim().Equals("ACB Sentinel Energy LSIG".Trim()))
                    {
                        // Same i²t choice as for short time, here taken from I2tGround and
                        // appended to the tg text.
                        string igValue = deviceInfo.I2tGround ? i2tOn : i2tOff;

                        // Ground-fault pickup in amps = In × Ig. Example: In 400 and Ig "2" give
                        // "2x In (800A)".
                        if (deviceInfo.CommissionedDeviceSettings.Ig != "OFF") { var retd = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.In, out var res12); var retdval = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Ig, out var res21); eltelinstoi = retd * retdval; }

                        ReportDeviceSetting device_settings;

                        device_settings = new ReportDeviceSetting
                        {
                            SectionType = "Gf",
                            Icon = "G",
                            SectionName = _textProvider.GetText("GroundFault"),
                            Parameters = new List<ReportDeviceParameter>()
                            {
                                new ReportDeviceParameter
                                {
                                    Name = "Ig",
                                    Value = deviceInfo.CommissionedDeviceSettings.Ig != "OFF" ? deviceInfo.CommissionedDeviceSettings.Ig+"x In (" + string.Format("{0:F0}",eltelinstoi)+"A)" : "OFF",
                                    SeparationLine = 1
                                },
                                new ReportDeviceParameter
                                {
                                    Name = "tg",
                                    Value = deviceInfo.CommissionedDeviceSettings.Ig != "OFF" ? FormatParameterMillisecondsOrSeconds(deviceInfo.CommissionedDeviceSettings.Tg, "ms", igValue) : "OFF",
                                    SeparationLine = 0
                                }
                            }
                        };
                        reportDevice.DeviceSettings.Add(device_settings);
                    }

                    // Neutral amps = Ir_A × In_proc / 100, capped at the rated current In.
                    // Example: Ir_A "400", In_proc "50" and In 1000 give 200. Ir_A "800" with
                    // In_proc "200" gives 1600, which is capped to 1000.
                    if (deviceInfo.CommissionedDeviceSettings.In_proc != "OFF")
                    {
                        // In_proc goes through Convert.ToInt32 rather than the tolerant parser
                        // used elsewhere, so it must hold a whole number. Text such as "50.5"
                        // throws FormatException, and this method does not catch it.
                        var ret_otresnewfull = Convert.ToInt32(deviceInfo.CommissionedDeviceSettings.In_proc);
                        var resfotres = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Ir_A, out var totresmax);
                        eltelinstoi = resfotres * ret_otresnewfull / 100;
                        var rettres = Convert.ToInt32(deviceInfo.CommissionedDeviceSettings.In);
                        if (eltelinstoi > rettres)
                            eltelinstoi = rettres;
                    }
                    reportDevice.DeviceSettings.Add(new ReportDeviceSetting
                    {
                        SectionType = "N",
                        Icon = "N",
                        SectionName = _textProvider.GetText("Neutral"),
                        Parameters = new List<ReportDeviceParameter>()
                        {
                            new ReportDeviceParameter
                            {
                                // Printed as the percentage, then " % Ir", then the capped amps,
                                // e.g. "50 % Ir (200A)".
                                Name = "IN",
                                Value = deviceInfo.CommissionedDeviceSettings.In_proc != "OFF" ? deviceInfo.CommissionedDeviceSettings.In_proc+ " % Ir (" + string.Format("{0:F0}",eltelinstoi)+"A)" : "OFF",
                                SeparationLine = 0
                            }
                        }
                    });
                }
                else if (ProductService.IsProductACBBasic(deviceInfo.ProductType))
                {
                    // ACB Basic lists two long-time factor rows, Ir1 and Ir2, where ACB Energy has
                    // a single factor row. Apart from the delays noted below, it follows the same
                    // section order and conditions.
                    reportDevice.DeviceSettings = new List<ReportDeviceSetting>()
                    {
                        new ReportDeviceSetting
                        {
                            Icon = LIconAlias,
                            SectionType = LtSectionType,
                            SectionName = _textProvider.GetText(LongTimeSectionName),
                            Parameters = new List<ReportDeviceParameter>()
                            {
                                new ReportDeviceParameter
                                {
                                    Name = "Ir",
                                    Value = $"{deviceInfo.CommissionedDeviceSettings.Ir_A}A",
                                    SeparationLine = 1
                                },
                                new ReportDeviceParameter
                                {
                                    Name = "Ir1",
                                    Value = deviceInfo.CommissionedDeviceSettings.Ir1,
                                    SeparationLine = 1
                                },
                                new ReportDeviceParameter
                                {
                                    Name = "Ir2",
                                    Value = deviceInfo.CommissionedDeviceSettings.Ir2,
                                    SeparationLine = 1
                                },
                                new ReportDeviceParameter
                                {
                                    Name = "Tr",
                                    Value = $"{deviceInfo.CommissionedDeviceSettings.Tr}s",
                                    SeparationLine = 0
                                }
                            }
                        }
                    };
                    // In this family the short-time delay differs: tsd is formatted in seconds,
                    // with no i²t suffix and no OFF check, so its row is filled even when Isd is
                    // OFF.
                    if (deviceInfo.ProductType != "ACB Sentinel LI")
                    {
                        if (deviceInfo.CommissionedDeviceSettings.Isd != "OFF") { var ttres = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Ir_A, out var get_tmptest); var ttres_calc = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Isd, out var get_tmptest_isd); eltelinstoi = ttres * ttres_calc; }

                        ReportDeviceSetting device_settings;

                        device_settings = new ReportDeviceSetting
                        {
                            Icon = "S",
                            SectionType = "St",
                            SectionName = _textProvider.GetText("ShortTime"),
                            Parameters = new List<ReportDeviceParameter>()
                            {
                                new ReportDeviceParameter
                                {
                                    Name = "Isd",
                                    Value = deviceInfo.CommissionedDeviceSettings.Isd != "OFF" ? deviceInfo.CommissionedDeviceSettings.Isd+"x Ir (" + string.Format("{0:F0}",eltelinstoi)+"A)" : "OFF",
                                    SeparationLine = 1
                                },
                                new ReportDeviceParameter
                                {
                                    Name = "tsd",
                                    Value = FormatParameterMillisecondsOrSeconds(deviceInfo.CommissionedDeviceSettings.Tsd, "s"),
                                    SeparationLine = 0
                                }
                            }
                        };
                        reportDevice.DeviceSettings.Add(device_settings);
                    }
                    if (deviceInfo.CommissionedDeviceSettings.Ii != "OFF")
                    {
                        var res1758 = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.In, out var res175);
                        var res151 = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Ii, out var res152);
                        eltelinstoi = res1758 * res151;
                    }
                    reportDevice.DeviceSettings.Add(new ReportDeviceSetting
                    {
                        Icon = IIconAlias,
                        SectionType = InSectionType,
                        SectionName = _textProvider.GetText(InstantaneousSectionName),
                        Parameters = new List<ReportDeviceParameter>()
                        {
                            new ReportDeviceParameter
                            {
                                Name = "Ii",
                                Value = deviceInfo.CommissionedDeviceSettings.Ii != "OFF" ? deviceInfo.CommissionedDeviceSettings.Ii+"x In (" + string.Format("{0:F0}",eltelinstoi)+"A)" : "OFF",
                                SeparationLine = 0
                            }
                        }
                    });
                    // Here the ground-fault tg row is formatted in seconds without an i²t suffix,
                    // and it is guarded by Tg itself being OFF rather than by Ig.
                    if (deviceInfo.ProductType.Trim().Equals("ACB Sentinel LSIG".Trim()) || deviceInfo.ProductType.Trim().Equals("ACB Sentinel Energy LSIG".Trim()))
                    {
                        ReportDeviceSetting device_settings;
                        if (deviceInfo.CommissionedDeviceSettings.Ig != "OFF") { var resd = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.In, out var ttres); var resftrd = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Ig, out var rreset); eltelinstoi = resd * resftrd; }

                        device_settings = new ReportDeviceSetting
                        {
                            SectionType = "Gf",
                            Icon = "G",
                            SectionName = _textProvider.GetText("GroundFault"),
                            Parameters = new List<ReportDeviceParameter>()
                            {
                                new ReportDeviceParameter
                                {
                                    Name = "Ig",
                                    Value = deviceInfo.CommissionedDeviceSettings.Ig != "OFF" ? deviceInfo.CommissionedDeviceSettings.Ig+"x In  (" + string.Format("{0:F0}",eltelinstoi)+"A)" : "OFF",
                                    SeparationLine = 1
                                },
                                new ReportDeviceParameter
                                {
                                    Name = "tg",
                                    Value = deviceInfo.CommissionedDeviceSettings.Tg != "OFF" ? FormatParameterMillisecondsOrSeconds(deviceInfo.CommissionedDeviceSettings.Tg, "s") : "OFF",
                                    SeparationLine = 0
                                }
                            }
                        };
                        reportDevice.DeviceSettings.Add(device_settings);
                    }

                    // Neutral figure as in the ACB Energy branch: a percentage of Ir_A, capped at
                    // In, with the same whole-number requirement on In_proc.
                    if (deviceInfo.CommissionedDeviceSettings.In_proc != "OFF")
                    {
                        var resf_pr_n = Convert.ToInt32(deviceInfo.CommissionedDeviceSettings.In_proc);
                        var reschekn = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Ir_A, out var restrfty1);
                        eltelinstoi = reschekn * resf_pr_n / 100;
                        var Rest_cty = Convert.ToInt32(deviceInfo.CommissionedDeviceSettings.In);
                        if (eltelinstoi > Rest_cty)
                            eltelinstoi = Rest_cty;
                    }
                    reportDevice.DeviceSettings.Add(new ReportDeviceSetting
                    {
                        SectionType = "N",
                        Icon = "N",
                        SectionName = _textProvider.GetText("Neutral"),
                        Parameters = new List<ReportDeviceParameter>()
                        {
                            new ReportDeviceParameter
                            {
                                Name = "IN",
                                Value = deviceInfo.CommissionedDeviceSettings.In_proc != "OFF" ? deviceInfo.CommissionedDeviceSettings.In_proc+ " % Ir (" + string.Format("{0:F0}",eltelinstoi)+"A)" : "OFF",
                                SeparationLine = 0
                            }
                        }
                    });
                }
                else if (ProductService.IsProductMCCBSmart(deviceInfo.ProductType))
                {
                    // The MCCB families also copy the three curve-test selections from
                    // ConstantsProperties.TestingCurveChoices onto each device; the ACB branches
                    // of this report do not set them.
                    reportDevice.IsIntegrityTested = deviceInfo.IsIntegrityTested;
                    reportDevice.ReadyToProtectSelected = Common.ConstantsProperties.TestingCurveChoices.ReadyToProtectSelected;
                    reportDevice.ProtectionFunctionSelected = Common.ConstantsProperties.TestingCurveChoices.ProtectionFunctionSelected;
                    reportDevice.ElectronicHardwareSelected = Common.ConstantsProperties.TestingCurveChoices.ElectronicHardwareSelected;

                    // The long-time section shows Ir Max and Ir in amps plus Tr in seconds, with
                    // no factor row.
                    reportDevice.DeviceSettings = new List<ReportDeviceSetting>()
                    {
                        new ReportDeviceSetting
                        {
                            Icon = LIconAlias,
                            SectionType = LtSectionType,
                            SectionName = _textProvider.GetText(LongTimeSectionName),
                            Parameters = new List<ReportDeviceParameter>()
                            {
                                new ReportDeviceParameter
                                {
                                    Name = "Ir Max",
                                    Value = $"{deviceInfo.CommissionedDeviceSettings.IrMax}A",
                                    SeparationLine = 1
                                },
                                new ReportDeviceParameter
                                {
                                    Name = "Ir",
                                    Value = $"{deviceInfo.CommissionedDeviceSettings.Ir_A}A",
                                    SeparationLine = 1
                                },
                                new ReportDeviceParameter
                                {
                                    Name = "Tr",
                                    Value = $"{deviceInfo.CommissionedDeviceSettings.Tr}s",
                                    SeparationLine = 0
                                }
                            }
                        }
                    };

                    // For this family, short time and ground fault are listed unconditionally,
                    // with ms delays carrying the i²t state as in ACB Energy.
                    string isdValue = deviceInfo.I2tShort ? i2tOn : i2tOff;

                    if (deviceInfo.CommissionedDeviceSettings.Isd != "OFF") { var ttres = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Ir_A, out var get_tmptest); var ttres_calc = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Isd, out var get_tmptest_isd); eltelinstoi = ttres * ttres_calc; }

                    reportDevice.DeviceSettings.Add(new ReportDeviceSetting
                    {
                        Icon = "S",
                        SectionType = "St",
                        SectionName = _textProvider.GetText("ShortTime"),
                        Parameters = new List<ReportDeviceParameter>()
                        {
                            new ReportDeviceParameter
                            {
                                Name = "Isd",
                                Value = deviceInfo.CommissionedDeviceSettings.Isd != "OFF" ? deviceInfo.CommissionedDeviceSettings.Isd+"x Ir (" + string.Format("{0:F0}",eltelinstoi)+"A)" : "OFF",
                                SeparationLine = 1
                            },
                            new ReportDeviceParameter
                            {
                                Name = "tsd",
                                Value = deviceInfo.CommissionedDeviceSettings.Isd != "OFF" ? FormatParameterMillisecondsOrSeconds(deviceInfo.CommissionedDeviceSettings.Tsd, "ms", isdValue) : "OFF",
                                SeparationLine = 0
                            }
                        }
                    });

                    if (deviceInfo.CommissionedDeviceSettings.Ii != "OFF")
                    {
                        var res7788 = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.In, out var res177);
                        var reserg78 = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Ii, out var res178);
                        eltelinstoi = res7788 * reserg78;
                    }
                    reportDevice.DeviceSettings.Add(new ReportDeviceSetting
                    {
                        Icon = IIconAlias,
                        SectionType = InSectionType,
                        SectionName = _textProvider.GetText(InstantaneousSectionName),
                        Parameters = new List<ReportDeviceParameter>()
                        {
                            new ReportDeviceParameter
                            {
                                Name = "Ii",
                                Value = deviceInfo.CommissionedDeviceSettings.Ii != "OFF" ? deviceInfo.CommissionedDeviceSettings.Ii+"x In (" + string.Format("{0:F0}",eltelinstoi)+"A)" : "OFF",
                                SeparationLine = 0
                            }
                        }
                    });
                    string igValue = deviceInfo.I2tGround ? i2tOn : i2tOff;

                    if (deviceInfo.CommissionedDeviceSettings.Ig != "OFF") { var retd = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.In, out var res12); var retdval = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Ig, out var res21); eltelinstoi = retd * retdval; }

                    reportDevice.DeviceSettings.Add(new ReportDeviceSetting
                    {
                        SectionType = "Gf",
                        Icon = "G",
                        SectionName = _textProvider.GetText("GroundFault"),
                        Parameters = new List<ReportDeviceParameter>()
                        {
                            new ReportDeviceParameter
                            {
                                Name = "Ig",
                                Value = deviceInfo.CommissionedDeviceSettings.Ig != "OFF" ? deviceInfo.CommissionedDeviceSettings.Ig+"x In (" + string.Format("{0:F0}",eltelinstoi)+"A)" : "OFF",
                                SeparationLine = 1
                            },
                            new ReportDeviceParameter
                            {
                                Name = "tg",
                                Value = deviceInfo.CommissionedDeviceSettings.Ig != "OFF" ? FormatParameterMillisecondsOrSeconds(deviceInfo.CommissionedDeviceSettings.Tg, "ms", igValue) : "OFF",
                                SeparationLine = 0
                            }
                        }
                    });
                    // The neutral section appears only when the product from GetProduct() has four
                    // poles and NeutralProtectionActive equals "ON" exactly. This reads the global
                    // product, not the item, so every MCCB Smart item in the list gets the same
                    // answer.
                    if (getProduct.Poles == DevicePolesNoEnum.Four && getProduct.NeutralProtectionActive == "ON")
                    {
                        if (deviceInfo.CommissionedDeviceSettings.In_proc != "OFF")
                        {
                            // Example: Ir_A "160", In_proc "100" and In 160 give 160. That equals
                            // the cap, so the value is kept.
                            var ret_tst = Convert.ToInt32(deviceInfo.CommissionedDeviceSettings.In_proc);
                            var restgdespourn = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Ir_A, out var rest_newthh1);
                            eltelinstoi = restgdespourn * ret_tst / 100;
                            var resm3 = Convert.ToInt32(deviceInfo.CommissionedDeviceSettings.In);
                            if (eltelinstoi > resm3)
                                eltelinstoi = resm3;
                        }
                        reportDevice.DeviceSettings.Add(new ReportDeviceSetting
                        {
                            SectionType = "N",
                            Icon = "N",
                            SectionName = _textProvider.GetText("Neutral"),
                            Parameters = new List<ReportDeviceParameter>()
                        {
                            new ReportDeviceParameter
                            {
                                Name = "IN",
                                Value = deviceInfo.CommissionedDeviceSettings.In_proc != "OFF" ? deviceInfo.CommissionedDeviceSettings.In_proc+ " % Ir (" + string.Format("{0:F0}",eltelinstoi)+"A)" : "OFF",
                                SeparationLine = 0
                            }
                        }
                        });
                    }
                }
                else if (ProductService.IsProductMCCBElectronics(deviceInfo.ProductType))
                {
                    // MCCB Electronics lists long time with Ir, Ir1, Ir2 and Tr, then short time
                    // and instantaneous unconditionally, and ground fault only for the MCCB LSIG
                    // literal. This report gives the family no neutral section.
                    reportDevice.IsIntegrityTested = deviceInfo.IsIntegrityTested;
                    reportDevice.ReadyToProtectSelected = Common.ConstantsProperties.TestingCurveChoices.ReadyToProtectSelected;
                    reportDevice.ProtectionFunctionSelected = Common.ConstantsProperties.TestingCurveChoices.ProtectionFunctionSelected;
                    reportDevice.ElectronicHardwareSelected = Common.ConstantsProperties.TestingCurveChoices.ElectronicHardwareSelected;

                    reportDevice.DeviceSettings = new List<ReportDeviceSetting>()
                    {
                        new ReportDeviceSetting
                        {
                            Icon = LIconAlias,
                            SectionType = LtSectionType,
                            SectionName = _textProvider.GetText(LongTimeSectionName),
                            Parameters = new List<ReportDeviceParameter>()
                            {
                                new ReportDeviceParameter
                                {
                                    Name = "Ir",
                                    Value = $"{deviceInfo.CommissionedDeviceSettings.Ir_A}A",
                                    SeparationLine = 1
                                },
                                new ReportDeviceParameter
                                {
                                    Name = "Ir1",
                                    Value = deviceInfo.CommissionedDeviceSettings.Ir1,
                                    SeparationLine = 1
                                },
                                new ReportDeviceParameter
                                {
                                    Name = "Ir2",
                                    Value = deviceInfo.CommissionedDeviceSettings.Ir2,
                                    SeparationLine = 1
                                },
                                new ReportDeviceParameter
                                {
                                    Name = "Tr",
                                    Value = $"{deviceInfo.CommissionedDeviceSettings.Tr}s",
                                    SeparationLine = 0
                                }
                            }
                        }
                    };

                    if (deviceInfo.CommissionedDeviceSettings.Isd != "OFF") { var ttres = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Ir_A, out var get_tmptest); var ttres_calc = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Isd, out var get_tmptest_isd); eltelinstoi = ttres * ttres_calc; }

                    // Unlike the Smart family, tsd is formatted here in ms with no i²t suffix and
                    // no OFF check.
                    reportDevice.DeviceSettings.Add(new ReportDeviceSetting
                    {
                        Icon = "S",
                        SectionType = "St",
                        SectionName = _textProvider.GetText("ShortTime"),
                        Parameters = new List<ReportDeviceParameter>()
                        {
                            new ReportDeviceParameter
                            {
                                Name = "Isd",
                                Value = deviceInfo.CommissionedDeviceSettings.Isd != "OFF" ? deviceInfo.CommissionedDeviceSettings.Isd+"x Ir (" + string.Format("{0:F0}",eltelinstoi)+"A)" : "OFF",
                                SeparationLine = 1
                            },
                            new ReportDeviceParameter
                            {
                                Name = "tsd",
                                Value = FormatParameterMillisecondsOrSeconds(deviceInfo.CommissionedDeviceSettings.Tsd, "ms"),
                                SeparationLine = 0
                            }
                        }
                    });
                    if (deviceInfo.CommissionedDeviceSettings.Ii != "OFF")
                    {
                        var rest_734 = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.In, out var res741);
                        var res723 = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Ii, out var res724);
                        eltelinstoi = rest_734 * res723;
                    }
                    reportDevice.DeviceSettings.Add(new ReportDeviceSetting
                    {
                        Icon = IIconAlias,
                        SectionType = InSectionType,
                        SectionName = _textProvider.GetText(InstantaneousSectionName),
                        Parameters = new List<ReportDeviceParameter>()
                        {
                            new ReportDeviceParameter
                            {
                                Name = "Ii",
                                Value = deviceInfo.CommissionedDeviceSettings.Ii != "OFF" ? deviceInfo.CommissionedDeviceSettings.Ii+"x In (" + string.Format("{0:F0}",eltelinstoi)+"A)" : "OFF",
                                SeparationLine = 0
                            }
                        }
                    });

                    // Trimmed exact match on the MCCB LSIG literal. The tg row is filled in ms
                    // whenever Tg itself is not OFF.
                    if (deviceInfo.ProductType.Trim().Equals("MCCB LSIG".Trim()))
                    {
                        if (deviceInfo.CommissionedDeviceSettings.Ig != "OFF") { var retd78 = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.In, out var res174); var retdval78 = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Ig, out var res217); eltelinstoi = retd78 * retdval78; }

                        reportDevice.DeviceSettings.Add(new ReportDeviceSetting
                        {
                            SectionType = "Gf",
                            Icon = "G",
                            SectionName = _textProvider.GetText("GroundFault"),
                            Parameters = new List<ReportDeviceParameter>()
                            {
                                new ReportDeviceParameter
                                {
                                    Name = "Ig",
                                    Value = deviceInfo.CommissionedDeviceSettings.Ig != "OFF" ? deviceInfo.CommissionedDeviceSettings.Ig+"x In (" + string.Format("{0:F0}",eltelinstoi)+"A)" : "OFF",
                                    SeparationLine = 1
                                },
                                new ReportDeviceParameter
                                {
                                    Name = "tg",
                                    Value = deviceInfo.CommissionedDeviceSettings.Tg != "OFF" ? FormatParameterMillisecondsOrSeconds(deviceInfo.CommissionedDeviceSettings.Tg, "ms") : "OFF",
                                    SeparationLine = 0
                                }
                            }
                        });
                    }
                }
                else if (ProductService.IsProductMCCBTm(deviceInfo.ProductType))
                {
                    // This branch tests the type of deviceInfo, as the other branches do.
                    reportDevice.IsIntegrityTested = deviceInfo.IsIntegrityTested;
                    reportDevice.ReadyToProtectSelected = Common.ConstantsProperties.TestingCurveChoices.ReadyToProtectSelected;
                    reportDevice.ProtectionFunctionSelected = Common.ConstantsProperties.TestingCurveChoices.ProtectionFunctionSelected;
                    reportDevice.ElectronicHardwareSelected = Common.ConstantsProperties.TestingCurveChoices.ElectronicHardwareSelected;

                    // MCCB TM devices get just two one-row sections, long time and instantaneous,
                    // with no computed amp figures. Both rows keep SeparationLine 1.
                    reportDevice.DeviceSettings = new List<ReportDeviceSetting>()
                    {
                        new ReportDeviceSetting
                        {
                            Icon = LIconAlias,
                            SectionType = LtSectionType,
                            SectionName = _textProvider.GetText(LongTimeSectionName),
                            Parameters = new List<ReportDeviceParameter>()
                            {
                                new ReportDeviceParameter
                                {
                                    // Row names come from WPF application resources, looked up by
                                    // the enum member's name, rather than from the text provider.
                                    // FindResource throws when the key is missing, and
                                    // Application.Current must exist, so this path needs the
                                    // running WPF application.
                                    Name = System.Windows.Application.Current.FindResource(DeviceSettingEnum.LongTimeIr.ToString()).ToString(),
                                    Value = $"{deviceInfo.CommissionedDeviceSettings.Ir1}A",
                                    SeparationLine = 1
                                }
                            }
                        },
                        new ReportDeviceSetting
                        {
                            Icon = IIconAlias,
                            SectionType = InSectionType,
                            SectionName = _textProvider.GetText(InstantaneousSectionName),
                            Parameters = new List<ReportDeviceParameter>()
                            {
                                new ReportDeviceParameter
                                {
                                    // Ii is printed with an "A" suffix here, not as a factor of
                                    // In, and Ir1 likewise in the row above.
                                    Name = System.Windows.Application.Current.FindResource(DeviceSettingEnum.TMi.ToString()).ToString(),
                                    Value = $"{deviceInfo.CommissionedDeviceSettings.Ii}A",
                                    SeparationLine = 1
                                }
                            }
                        }
                    };
                }

                // Test results are optional; when the list is null, TestResult stays unset.
                // Otherwise the items are grouped first by phase, then within each phase by a
                // shortened target name.
                if (deviceInfo.TestResults != null)
                {
                    // Distinct keeps the order in which phases first appear in TestResults, so
                    // phases are listed in recording order.
                    IEnumerable<PhaseEnum> phaseList = deviceInfo.TestResults.Select(t => t.Phase).Distinct();

                    reportDevice.TestResult = new List<ReportPhaseTestResult>();

                    foreach (PhaseEnum phase in phaseList)
                    {
                        // Enum.GetName gives the member's name as text; a numeric value with no
                        // named member yields null.
                        var resyi = new ReportPhaseTestResult
                        {
                            Phase = Enum.GetName(typeof(PhaseEnum), phase),
                            Parameters = new List<ReportParameterTestResult>()
                        };

                        // The Where query is deferred, so it is evaluated again for the loop and
                        // again for each Count() call inside it.
                        IEnumerable<TestItem> testResult = deviceInfo.TestResults.Where(t => t.Phase == phase);

                        IList<ReportParameterTestResult> reportParameterTestResult = new List<ReportParameterTestResult>();
                        // count numbers this phase's tests from 0 across all targets, and MaxCount
                        // is the phase total minus one. Example: a phase with tests Ir, Ir and Isd
                        // gives Count 0, 1 and 2, all with MaxCount 2. After grouping, Ir holds
                        // the tests with Count 0 and 1, and Isd the test with Count 2.
                        int count = 0;

                        foreach (var result in testResult)
                        {
                            var reportParameter1 = new ReportParameterTestResult();
                            reportParameter1.Tests = new List<ReportTestResult>();

                            // Replacer les targets
                            if (result.TargetName.ToString().Contains("Ii")) { reportParameter1.TargetName = "Ii"; }
                            // The checks run in order and later matches overwrite earlier ones, so
                            // a name containing both "Ir" and "Isd" ends up as "Isd". A name
                            // matching none of the four leaves TargetName unset, and all such
                            // tests are grouped together under that key.
                            if (result.TargetName.ToString().Contains("Ir")) { reportParameter1.TargetName = "Ir"; }
                            if (result.TargetName.ToString().Contains("Isd")) { reportParameter1.TargetName = "Isd"; }
                            if (result.TargetName.ToString().Contains("Ig")) { reportParameter1.TargetName = "Ig"; }

                            // MaxValue keeps infinity in its ToString() form and otherwise rounds
                            // to a whole number in the invariant culture, e.g. 123.6 gives "124".
                            // MinValue is always rounded that way. TargetDelayInSeconds is
                            // multiplied by 1000 and rounded to zero decimals, e.g. 0.25 gives
                            // 250. TargetValue is cast to int.
                            reportParameter1.Tests.Add(new ReportTestResult
                            {
                                MaxCount = testResult.Count() - 1,
                                Count = count,
                                MaxValue = double.IsInfinity(result.MaxValue) ?
                                    result.MaxValue.ToString() : string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0}", result.MaxValue),
                                MaxValueUnit = result.MaxValueUnit,
                                MinValue = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0}", result.MinValue),
                                Status = result.Status.Value,
                                TargetValue = (int)result.TargetValue,
                                TargetDelayInSeconds = Math.Round(result.TargetDelayInSeconds * 1000, 0),
                                NoTrip = result.NoTrip
                            });

                            // Each test is first wrapped in its own single-test parameter; the
                            // grouping below merges these into one parameter per target.
                            reportParameterTestResult.Add(reportParameter1);
                            count++;
                        }

                        //Init le reportParameter
                        foreach (var grouptargetName in reportParameterTestResult.GroupBy(x => x.TargetName))
                        {
                            // GroupBy keeps the order in which each target name first appears, and
                            // the tests inside a group keep their original order. Each group
                            // becomes one parameter whose Tests list concatenates its members'
                            // single tests.
                            ReportParameterTestResult reportParameter = new ReportParameterTestResult();
                            reportParameter.TargetName = grouptargetName.Key;
                            reportParameter.Tests = new List<ReportTestResult>();

                            foreach (var result in grouptargetName.Select(x => x))
                            {
                                reportParameter.Tests.AddRange(result.Tests);
                            }

                            resyi.Parameters.Add(reportParameter);
                        }

                        reportDevice.TestResult.Add(resyi);
                    }
                }

                reportDeviceList.Add(reportDevice);
            }

            // Devices receives an array copy of the list built above, in infoList order.
            commissioning.Devices = reportDeviceList.ToArray();
            return commissioning;
        }

        /// <summary>
        /// Display data in milliseconds or seconds unit
        /// </summary>
        private string FormatParameterMillisecondsOrSeconds(string parameter, string unit, string i2tShortValue = null)
        {
            // Normalises a delay setting to "<value><unit>", with no space before the unit and one
            // space after a comma, then optionally appends an i²t state. Null or empty input is
            // returned unchanged and gets no suffix. The unit is found as a plain substring, so
            // unit "s" counts as present in "200ms", and that text is kept as it is.
            string result = parameter;
            if (!string.IsNullOrEmpty(parameter))
            {
                result = parameter.Trim();
                int indexofUnit = result.IndexOf(unit);

                // When the unit is absent and neither i²t text is present, the unit is simply
                // appended: "100" with "ms" gives "100ms". When an i²t text is present, the unit
                // goes before the first comma: "100, i²t ON" gives "100ms, i²t ON". If no comma is
                // found after position 0, the text is left unchanged.
                if (indexofUnit < 0) { //Not found, missing unit declaration
                    indexofUnit = result.IndexOf(i2tOn);
                    if (indexofUnit < 0) { indexofUnit = result.IndexOf(i2tOff); }

                    if (indexofUnit < 0) { result = result + unit; }
                    else {
                        indexofUnit = result.IndexOf(",");

                        if (indexofUnit > 0) {
                            result = result.Substring(0, indexofUnit).Trim() + unit + result.Substring(indexofUnit);
                        }
                    }
                }
                else if (result[indexofUnit -1] == ' ')
                {
                    //Oups, needs to remove this space : Data comes from webService
                    result = result.Substring(0, indexofUnit - 1).Trim() + result.Substring(indexofUnit);

                    // After the space before the unit is removed, a comma directly followed by
                    // text gets a space. Example: "100 ms,i²t ON" becomes "100ms,i²t ON" and then
                    // "100ms, i²t ON".
                    indexofUnit = result.IndexOf(",");
                    if (indexofUnit > 0 && result[indexofUnit + 1] != ' ')
                    {
                        //Oups, needs to add this space
                        result = result.Insert(indexofUnit + 1, " ");
                    }
                }

                // The i²t search runs on the original parameter, not on the normalised result.
                // Example: "100" with "ms" and "i²t OFF" gives "100ms,i²t OFF", with no space
                // after the comma because this step adds none. A parameter that already contains
                // "i²t OFF" is not extended.
                if (!string.IsNullOrEmpty(i2tShortValue))
                {
                    int indexI2t = parameter.IndexOf(i2tShortValue);
                    if (indexI2t < 0)
                    {
                        result = result + "," + i2tShortValue;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the testing report for one device: header data, then one ReportDevice with its
        /// test flags and statuses, settings chosen by the parameterless ProductService checks,
        /// per-phase test results and the curve-test selections. The notes text comes from the
        /// product's TestingNotes. Any exception is logged and null is returned, so callers must
        /// check for null.
        /// </summary>
        public TestingReportData GetDataForTestingReport(ProductInformationItem deviceInfo,
                                                    string notes, ReportRequesterEnum reportRequesterEnum)
        {
            TestingReportData testing;
            try
            {
                string aplicationPath = System.IO.Directory.GetCurrentDirectory();
                // deviceRef holds the product from GetProduct() at the start. Its notes, type,
                // rating, serial, code id, poles, neutral flag and frame size feed the report,
                // while other steps call GetProduct() again directly.
                var deviceRef = Common.Constants.ConstantsProperties.GetProduct();
                testing = new TestingReportData
                {
                    Translations = new CommissioningReportTranslationEntries(),
                    AplicationPath = aplicationPath
                };

                ProcessNotes(deviceRef.TestingNotes, testing);

                IList<ReportDevice> reportDeviceList = new List<ReportDevice>();

                // Person fields as in the commissioning report; the address lines are filled
                // below.
                testing.Person = new ReportPerson
                {
                    FirstName = ConstantsProperties.UserInformationForReport.FirstName,
                    CompanyName = ConstantsProperties.UserInformationForReport.CompanyName
                };

                // Same joining and 35-character split as in the commissioning report. The shared
                // Address is restored once the lines are filled.
                string storedAddress = Common.Constants.ConstantsProperties.UserInformationForReport.Address;
                Common.Constants.ConstantsProperties.UserInformationForReport.Address = Common.Constants.ConstantsProperties.UserInformationForReport.Address + " , " + Common.Constants.ConstantsProperties.UserInformationForReport.Postcode + " , " + Common.Constants.ConstantsProperties.UserInformationForReport.City + " , " + Common.Constants.ConstantsProperties.UserInformationForReport.Country;

                // Same split rule as in the commissioning report. Example: a joined address of 50
                // characters gives a 35-character L1 and a 15-character L2.
                if (Common.Constants.ConstantsProperties.UserInformationForReport.Address.Length > 35)
                {
                    if (Common.Constants.ConstantsProperties.UserInformationForReport.Address.Length > 70)
                    {
                        testing.Person.CompanyAddressL1 = ConstantsProperties.UserInformationForReport.Address.Substring(0, 35);
                        testing.Person.CompanyAddressL2 = ConstantsProperties.UserInformationForReport.Address.Substring(35, 35);
                        testing.Person.CompanyAddressL3 = ConstantsProperties.UserInformationForReport.Address.Substring(70, ConstantsProperties.UserInformationForReport.Address.Length - 70);
                    }
                    else
                    {
                        testing.Person.CompanyAddressL1 = ConstantsProperties.UserInformationForReport.Address.Substring(0, 35);
                        testing.Person.CompanyAddressL2 = ConstantsProperties.UserInformationForReport.Address.Substring(35, ConstantsProperties.UserInformationForReport.Address.Length - 35);
                    }
                }
                else
                {
                    testing.Person.CompanyAddressL1 = ConstantsProperties.UserInformationForReport.Address;
                }
                Common.Constants.ConstantsProperties.UserInformationForReport.Address = storedAddress;

                // Here the family checks take no argument, unlike the per-item checks of the
                // commissioning report. The same In overwrite then applies to the given deviceInfo
                // before any section reads it.
                if (ProductService.IsProductACBEnergy() || ProductService.IsProductACBBasic())
                {
                    deviceInfo.CommissionedDeviceSettings.In = Common.Constants.ConstantsProperties.GetProduct().RatingPlugIN;
                }
                else if (ProductService.IsProductMCCBSmart() || ProductService.IsProductMCCBElectronics())
                {
                    deviceInfo.CommissionedDeviceSettings.In = Common.Constants.ConstantsProperties.GetProduct().Rating;
                }
                // Type and description are both built from deviceRef, e.g. Rating 630 gives
                // "<DeviceType>, In : 630A". Serial number and ConfigId (ProductCodeId) also come
                // from deviceRef, while name, label, reference and family come from deviceInfo.
                var reportDevice = new ReportDevice
                {
                    ProductName = deviceInfo.ProductName,
                    ProductLabel = deviceInfo.ProductLabel,
                    Reference = deviceInfo.Reference,
                    ProductType = deviceRef.DeviceType + ", In : " + deviceRef.Rating + "A",
                    ProductFamily = deviceInfo.ProductFamily,
                    SerialNo = deviceRef.SerialNumber,
                    ConfigId = deviceRef.ProductCodeId,
                    ProductDisplayDescription = deviceRef.DeviceType + ", In : " + deviceRef.Rating + "A"
                };
                // The test flags have three sources. When the report was started from the testing
                // page, the *Selected flags are used. When the commissioning requester asked for
                // it, only IsIntegrityTested is set and the other flags stay unassigned. Otherwise
                // the plain product flags are used.
                if (Common.Constants.ConstantsProperties.GetProduct().IsReportFromTestingPage)
                {
                    reportDevice.IsTrippingCommandTested = Common.Constants.ConstantsProperties.GetProduct().IsTrippingCommandTestedSelected;
                    reportDevice.IsZsiTested = Common.Constants.ConstantsProperties.GetProduct().IsZsiTestedSelected;
                    reportDevice.IsOacTested = Common.Constants.ConstantsProperties.GetProduct().IsOacTestedSelected;
                    reportDevice.IsPtaTested = Common.Constants.ConstantsProperties.GetProduct().IsPtaTestedSelected;
                    reportDevice.IsTrippingCurveTested = Common.Constants.ConstantsProperties.GetProduct().IsTrippingCurveTestedSelected;
                    reportDevice.IsIntegrityTested = Common.Constants.ConstantsProperties.GetProduct().IsIntegrityTestedSelected;
                }
                else if (reportRequesterEnum == ReportRequesterEnum.Commissioning)
                {
                    reportDevice.IsIntegrityTested = Common.Constants.ConstantsProperties.GetProduct().IsIntegrityTested;
                }
                else
                {
                    reportDevice.IsTrippingCommandTested = Common.Constants.ConstantsProperties.GetProduct().IsTrippingCommandTested;
                    reportDevice.IsZsiTested = Common.Constants.ConstantsProperties.GetProduct().IsZsiTested;
                    reportDevice.IsOacTested = Common.Constants.ConstantsProperties.GetProduct().IsOacTested;
                    reportDevice.IsPtaTested = Common.Constants.ConstantsProperties.GetProduct().IsPtaTested;
                    reportDevice.IsTrippingCurveTested = Common.Constants.ConstantsProperties.GetProduct().IsTrippingCurveTested;
                    reportDevice.IsIntegrityTested = Common.Constants.ConstantsProperties.GetProduct().IsIntegrityTested;
                }

                // The status texts are chosen from deviceInfo's own flags, not from the flags just
                // copied onto reportDevice. The trip-curve status is shown when either the curve
                // test or the integrity test was run.
                if (deviceInfo.IsTrippingCurveTested || deviceInfo.IsIntegrityTested)
                {
                    reportDevice.TripCurveTestStatus = _textProvider.GetText(deviceInfo.TripCurveTestStatus);
                }

                if (deviceInfo.IsTrippingCommandTested)
                {
                    reportDevice.TripCommandStatus = _textProvider.GetText(deviceInfo.TripCommandStatus);
                }

                if (deviceInfo.IsZsiTested)
                {
                    reportDevice.ZsiStatus = _textProvider.GetText(deviceInfo.ZsiStatus);
                }

                if (deviceInfo.IsOacTested)
                {
                    reportDevice.OacStatus = _textProvider.GetText(deviceInfo.OacStatus);
                }

                if (deviceInfo.IsPtaTested)
                {
                    reportDevice.PtaStatus = _textProvider.GetText(deviceInfo.PtaStatus);
                }
                // Scratch amp value for this device, following the same rule as in the
                // commissioning report: each printed figure is recomputed under the OFF test that
                // prints it.
                double dertestDoyou = 0;
                // ACB Energy in the testing report differs from the commissioning version only in
                // the delays: tsd and tg are formatted in ms with no i²t suffix.
                if (ProductService.IsProductACBEnergy())
                {
                    reportDevice.DeviceSettings = new List<ReportDeviceSetting>()
                    {
                        new ReportDeviceSetting
                        {
                            Icon = LIconAlias,
                            SectionType = LtSectionType,
                            SectionName = _textProvider.GetText(LongTimeSectionName),
                            Parameters = new List<ReportDeviceParameter>()
                            {
                                new ReportDeviceParameter
                                {
                                    Name = "Ir",
                                    Value = $"{deviceInfo.CommissionedDeviceSettings.Ir_A}A",
                                    SeparationLine = 1
                                },
                                new ReportDeviceParameter
                                {
                                    Name = "Ir factor",
                                    Value = deviceInfo.CommissionedDeviceSettings.Ir1,
                                    SeparationLine = 1
                                },
                                new ReportDeviceParameter
                                {
                                    Name = "Tr",
                                    Value = $"{deviceInfo.CommissionedDeviceSettings.Tr}s",
                                    SeparationLine = 0
                                }
                            }
                        }
                    };
                    // Same short-time rule as before: the section is skipped only when ProductType
                    // exactly equals the LI literal, and amps = Ir_A × Isd.
                    if (deviceInfo.ProductType != "ACB Sentinel LI")
                    {
                        if (deviceInfo.CommissionedDeviceSettings.Isd != "OFF") { var ttres = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Ir_A, out var get_tmptest); var ttres_calc = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Isd, out var get_tmptest_isd); dertestDoyou = ttres * ttres_calc; }

                        reportDevice.DeviceSettings.Add(new ReportDeviceSetting
                        {
                            Icon = "S",
                            SectionType = "St",
                            SectionName = _textProvider.GetText("ShortTime"),
                            Parameters = new List<ReportDeviceParameter>()
                            {
                                new ReportDeviceParameter
                                {
                                    Name = "Isd",
                                    Value = deviceInfo.CommissionedDeviceSettings.Isd != "OFF" ? deviceInfo.CommissionedDeviceSettings.Isd+"x Ir (" + string.Format("{0:F0}",dertestDoyou)+"A)" : "OFF",
                                    SeparationLine = 1
                                },
                                new ReportDeviceParameter
                                {
                                    Name = "tsd",
                                    Value = deviceInfo.CommissionedDeviceSettings.Isd != "OFF" ? FormatParameterMillisecondsOrSeconds(deviceInfo.CommissionedDeviceSettings.Tsd, "ms") : "OFF",
                                    SeparationLine = 0
                                }
                            }
                        });
                    }
                    if (deviceInfo.CommissionedDeviceSettings.Ii != "OFF")
                    {
                        var restggtest = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.In, out var const1test);
                        var restggtest1 = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Ii, out var const11test);
                        dertestDoyou = restggtest * restggtest1;
                    }
                    reportDevice.DeviceSettings.Add(new ReportDeviceSetting
                    {
                        Icon = IIconAlias,
                        SectionType = InSectionType,
                        SectionName = _textProvider.GetText(InstantaneousSectionName),
                        Parameters = new List<ReportDeviceParameter>()
                        {
                            new ReportDeviceParameter
                            {
                                Name = "Ii",
                                Value = deviceInfo.CommissionedDeviceSettings.Ii != "OFF" ? deviceInfo.CommissionedDeviceSettings.Ii+"x In (" + string.Format("{0:F0}",dertestDoyou)+"A)" : "OFF",
                                SeparationLine = 0
                            }
                        }
                    });
                    if (deviceInfo.ProductType.Trim().Equals("ACB Sentinel LSIG".Trim()) || deviceInfo.ProductType.Trim().Equals("ACB Sentinel Energy LSIG".Trim()))
                    {
                        // Uses In, just overwritten from the product's plug rating, times Ig.
                        if (deviceInfo.CommissionedDeviceSettings.Ig != "OFF") { var restggtest = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.In, out var const1test); var restggtest1 = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Ig, out var const11test); dertestDoyou = restggtest * restggtest1; }

                        var deviceQQ1 = new ReportDeviceSetting
                        {

                            SectionType = "Gf",
                            Icon = "G",
                            SectionName = _textProvider.GetText("GroundFault"),
                            Parameters = new List<ReportDeviceParameter>()
                            {

                                new ReportDeviceParameter
                                {
                                    Name = "Ig",
                                    Value = deviceInfo.CommissionedDeviceSettings.Ig != "OFF" ? deviceInfo.CommissionedDeviceSettings.Ig+"x In (" + string.Format("{0:F0}",dertestDoyou)+"A)" : "OFF",
                                    SeparationLine = 1
                                },
                                new ReportDeviceParameter
                                {
                                    Name = "tg",
                                    Value = deviceInfo.CommissionedDeviceSettings.Ig != "OFF" ? FormatParameterMillisecondsOrSeconds(deviceInfo.CommissionedDeviceSettings.Tg, "ms") : "OFF",
                                    SeparationLine = 0
                                }
                            }
                        };
                        reportDevice.DeviceSettings.Add(deviceQQ1);
                    }

                    // Neutral cap as before. In_proc must be a whole number for Convert.ToInt32;
                    // here a FormatException is caught by the method's handler, and the whole
                    // report becomes null.
                    if (deviceInfo.CommissionedDeviceSettings.In_proc != "OFF")
                    {
                        var res8 = Convert.ToInt32(deviceInfo.CommissionedDeviceSettings.In_proc);
                        var restggtest = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Ir_A, out var const1test);
                        dertestDoyou = restggtest * res8 / 100;
                        var res9 = Convert.ToInt32(deviceInfo.CommissionedDeviceSettings.In);
                        if (dertestDoyou > res9)
                            dertestDoyou = res9;
                    }
                    reportDevice.DeviceSettings.Add(new ReportDeviceSetting
                    {
                        SectionType = "N",
                        Icon = "N",
                        SectionName = _textProvider.GetText("Neutral"),
                        Parameters = new List<ReportDeviceParameter>()
                        {
                            new ReportDeviceParameter
                            {
                                Name = "IN",
                                Value = deviceInfo.CommissionedDeviceSettings.In_proc != "OFF" ? deviceInfo.CommissionedDeviceSettings.In_proc+ " % Ir (" + string.Format("{0:F0}",dertestDoyou)+"A)" : "OFF",
                                SeparationLine = 0
                            }
                        }
                    });
                }
                else if (ProductService.IsProductACBBasic())
                {
                    // ACB Basic in the testing report matches its commissioning version: Ir1 and
                    // Ir2 rows, tsd in seconds without an OFF check, and tg in seconds guarded by
                    // Tg.
                    reportDevice.DeviceSettings = new List<ReportDeviceSetting>()
                    {
                        new ReportDeviceSetting
                        {
                            Icon = LIconAlias,
                            SectionType = LtSectionType,
                            SectionName = _textProvider.GetText(LongTimeSectionName),
                            Parameters = new List<ReportDeviceParameter>()
                            {
                                new ReportDeviceParameter
                                {
                                    Name = "Ir",
                                    Value = $"{deviceInfo.CommissionedDeviceSettings.Ir_A}A",
                                    SeparationLine = 1
                                },
                                new ReportDeviceParameter
                                {
                                    Name = "Ir1",
                                    Value = deviceInfo.CommissionedDeviceSettings.Ir1,
                                    SeparationLine = 1
                                },
                                new ReportDeviceParameter
                                {
                                    Name = "Ir2",
                                    Value = deviceInfo.CommissionedDeviceSettings.Ir2,
                                    SeparationLine = 1
                                },
                                new ReportDeviceParameter
                                {
                                    Name = "Tr",
                                    Value = $"{deviceInfo.CommissionedDeviceSettings.Tr}s",
                                    SeparationLine = 0
                                }
                            }
                        }
                    };
                    if (deviceInfo.ProductType != "ACB Sentinel LI")
                    {
                        if (deviceInfo.CommissionedDeviceSettings.Isd != "OFF") { var ttres = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Ir_A, out var get_tmptest); var ttres_calc = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Isd, out var get_tmptest_isd); dertestDoyou = ttres * ttres_calc; }

                        var deviceQQ2 = new ReportDeviceSetting
                        {
                            Icon = "S",
                            SectionType = "St",
                            SectionName = _textProvider.GetText("ShortTime"),
                            Parameters = new List<ReportDeviceParameter>()
                            {
                                new ReportDeviceParameter
                                {
                                    Name = "Isd",
                                    Value = deviceInfo.CommissionedDeviceSettings.Isd != "OFF" ? deviceInfo.CommissionedDeviceSettings.Isd+"x Ir (" + string.Format("{0:F0}",dertestDoyou)+"A)" : "OFF",
                                    SeparationLine = 1
                                },
                                new ReportDeviceParameter
                                {
                                    Name = "tsd",
                                    Value = FormatParameterMillisecondsOrSeconds(deviceInfo.CommissionedDeviceSettings.Tsd, "s"),
                                    SeparationLine = 0
                                }
                            }
                        };
                        reportDevice.DeviceSettings.Add(deviceQQ2);
                    }
                    if (deviceInfo.CommissionedDeviceSettings.Ii != "OFF")
                    {
                        var res68 = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.In, out var resdff);
                        var test1 = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Ii, out var test11);
                        dertestDoyou = res68 * test1;
                    }
                    reportDevice.DeviceSettings.Add(new ReportDeviceSetting
                    {
                        Icon = IIconAlias,
                        SectionType = InSectionType,
                        SectionName = _textProvider.GetText(InstantaneousSectionName),
                        Parameters = new List<ReportDeviceParameter>()
                        {
                            new ReportDeviceParameter
                            {
                                Name = "Ii",
                                Value = deviceInfo.CommissionedDeviceSettings.Ii != "OFF" ? deviceInfo.CommissionedDeviceSettings.Ii+"x In (" + string.Format("{0:F0}",dertestDoyou)+"A)" : "OFF",
                                SeparationLine = 0
                            }
                        }
                    });
                    if (deviceInfo.ProductType.Trim().Equals("ACB Sentinel LSIG".Trim()) || deviceInfo.ProductType.Trim().Equals("ACB Sentinel Energy LSIG".Trim()))
                    {
                        ReportDeviceSetting device_settings;
                        if (deviceInfo.CommissionedDeviceSettings.Ig != "OFF") { var res68 = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.In, out var resdff); var test1 = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Ig, out var test11); dertestDoyou = res68 * test1; }

                        device_settings = new ReportDeviceSetting
                        {
                            SectionType = "Gf",
                            Icon = "G",
                            SectionName = _textProvider.GetText("GroundFault"),
                            Parameters = new List<ReportDeviceParameter>()
                            {
                                new ReportDeviceParameter
                                {
                                    Name = "Ig",
                                    Value = deviceInfo.CommissionedDeviceSettings.Ig != "OFF" ? deviceInfo.CommissionedDeviceSettings.Ig+"x In (" + string.Format("{0:F0}",dertestDoyou)+"A)" : "OFF",
                                    SeparationLine = 1
                                },
                                new ReportDeviceParameter
                                {
                                    Name = "tg",
                                    Value = deviceInfo.CommissionedDeviceSettings.Tg != "OFF" ? FormatParameterMillisecondsOrSeconds(deviceInfo.CommissionedDeviceSettings.Tg, "s") : "OFF",
                                    SeparationLine = 0
                                }
                            }
                        };
                        reportDevice.DeviceSettings.Add(device_settings);
                    }

                    if (deviceInfo.CommissionedDeviceSettings.In_proc != "OFF")
                    {
                        var res_check = Convert.ToInt32(deviceInfo.CommissionedDeviceSettings.In_proc);
                        var res68 = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Ir_A, out var resdff);
                        dertestDoyou = res68 * res_check / 100;
                        var res_n = Convert.ToInt32(deviceInfo.CommissionedDeviceSettings.In);
                        if (dertestDoyou > res_n)
                            dertestDoyou = res_n;
                    }
                    reportDevice.DeviceSettings.Add(new ReportDeviceSetting
                    {
                        SectionType = "N",
                        Icon = "N",
                        SectionName = _textProvider.GetText("Neutral"),
                        Parameters = new List<ReportDeviceParameter>()
                        {
                            new ReportDeviceParameter
                            {
                                Name = "IN",
                                Value = deviceInfo.CommissionedDeviceSettings.In_proc != "OFF" ? deviceInfo.CommissionedDeviceSettings.In_proc+ " % Ir (" + string.Format("{0:F0}",dertestDoyou)+"A)" : "OFF",
                                SeparationLine = 0
                            }
                        }
                    });
                }
                else if (ProductService.IsProductMCCBSmart())
                {
                    // MCCB Smart here formats tsd and tg in ms without the i²t suffix that the
                    // commissioning report adds. Short time and ground fault are always listed.
                    reportDevice.DeviceSettings = new List<ReportDeviceSetting>()
                    {
                        new ReportDeviceSetting
                        {
                            Icon = LIconAlias,
                            SectionType = LtSectionType,
                            SectionName = _textProvider.GetText(LongTimeSectionName),
                            Parameters = new List<ReportDeviceParameter>()
                            {

                                new ReportDeviceParameter
                                {
                                    Name = "Ir Max",
                                    Value = $"{deviceInfo.CommissionedDeviceSettings.IrMax}A",
                                    SeparationLine = 1
                                },
                                new ReportDeviceParameter
                                {
                                    Name = "Ir",
                                    Value = $"{deviceInfo.CommissionedDeviceSettings.Ir_A}A",
                                    SeparationLine = 1
                                },
                                new ReportDeviceParameter
                                {
                                    Name = "Tr",
                                    Value = $"{deviceInfo.CommissionedDeviceSettings.Tr}s",
                                    SeparationLine = 0
                                }
                            }
                        }
                    };
                    if (deviceInfo.CommissionedDeviceSettings.Isd != "OFF") { var ttres = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Ir_A, out var get_tmptest); var ttres_calc = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Isd, out var get_tmptest_isd); dertestDoyou = ttres * ttres_calc; }

                    reportDevice.DeviceSettings.Add(new ReportDeviceSetting
                    {
                        Icon = "S",
                        SectionType = "St",
                        SectionName = _textProvider.GetText("ShortTime"),
                        Parameters = new List<ReportDeviceParameter>()
                        {
                            new ReportDeviceParameter
                            {
                                Name = "Isd",
                                Value = deviceInfo.CommissionedDeviceSettings.Isd != "OFF" ? deviceInfo.CommissionedDeviceSettings.Isd+"x Ir (" + string.Format("{0:F0}",dertestDoyou)+"A)" : "OFF",
                                SeparationLine = 1
                            },
                            new ReportDeviceParameter
                            {
                                Name = "tsd",
                                Value = deviceInfo.CommissionedDeviceSettings.Isd != "OFF" ? FormatParameterMillisecondsOrSeconds(deviceInfo.CommissionedDeviceSettings.Tsd, "ms") : "OFF",
                                SeparationLine = 0
                            }
                        }
                    });
                    if (deviceInfo.CommissionedDeviceSettings.Ii != "OFF")
                    {
                        var restggtest = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.In, out var const1test);
                        var restggtest1 = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Ii, out var const11test);
                        dertestDoyou = restggtest * restggtest1;
                    }
                    reportDevice.DeviceSettings.Add(new ReportDeviceSetting
                    {
                        Icon = IIconAlias,
                        SectionType = InSectionType,
                        SectionName = _textProvider.GetText(InstantaneousSectionName),
                        Parameters = new List<ReportDeviceParameter>()
                        {
                            new ReportDeviceParameter
                            {
                                Name = "Ii",
                                Value = deviceInfo.CommissionedDeviceSettings.Ii != "OFF" ? deviceInfo.CommissionedDeviceSettings.Ii+"x In (" + string.Format("{0:F0}",dertestDoyou)+"A)" : "OFF",
                                SeparationLine = 0
                            }
                        }
                    });
                    // MCCB Smart has no type test for ground fault either; amps = In × Ig, with In
                    // taken from the product's Rating.
                    if (deviceInfo.CommissionedDeviceSettings.Ig != "OFF") { var res68 = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.In, out var resdff); var test1 = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Ig, out var test11); dertestDoyou = res68 * test1; }

                    reportDevice.DeviceSettings.Add(new ReportDeviceSetting
                    {
                        SectionType = "Gf",
                        Icon = "G",
                        SectionName = _textProvider.GetText("GroundFault"),
                        Parameters = new List<ReportDeviceParameter>()
                        {
                            new ReportDeviceParameter
                            {
                                Name = "Ig",
                                Value = deviceInfo.CommissionedDeviceSettings.Ig != "OFF" ? deviceInfo.CommissionedDeviceSettings.Ig+"x In (" + string.Format("{0:F0}",dertestDoyou)+"A)" : "OFF",
                                SeparationLine = 1
                            },
                            new ReportDeviceParameter
                            {
                                Name = "tg",
                                Value = deviceInfo.CommissionedDeviceSettings.Ig != "OFF" ? FormatParameterMillisecondsOrSeconds(deviceInfo.CommissionedDeviceSettings.Tg, "ms") : "OFF",
                                SeparationLine = 0
                            }
                        }
                    });
                    // The neutral condition is read from deviceRef: four poles and
                    // NeutralProtectionActive exactly "ON".
                    if (deviceRef.Poles == DevicePolesNoEnum.Four && deviceRef.NeutralProtectionActive == "ON")
                    {
                        if (deviceInfo.CommissionedDeviceSettings.In_proc != "OFF")
                        {
                            var res_check = Convert.ToInt32(deviceInfo.CommissionedDeviceSettings.In_proc);
                            var res68 = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Ir_A, out var resdff);
                            dertestDoyou = res68 * res_check / 100;
                            var res_n = Convert.ToInt32(deviceInfo.CommissionedDeviceSettings.In);
                            if (dertestDoyou > res_n)
                                dertestDoyou = res_n;
                        }
                        reportDevice.DeviceSettings.Add(new ReportDeviceSetting
                        {
                            SectionType = "N",
                            Icon = "N",
                            SectionName = _textProvider.GetText("Neutral"),
                            Parameters = new List<ReportDeviceParameter>()
                        {
                            new ReportDeviceParameter
                            {
                                Name = "IN",
                                Value = deviceInfo.CommissionedDeviceSettings.In_proc != "OFF" ? deviceInfo.CommissionedDeviceSettings.In_proc+ " % Ir (" + string.Format("{0:F0}",dertestDoyou)+"A)" : "OFF",
                                SeparationLine = 0
                            }
                        }
                        });
                    }
                }
                else if (ProductService.IsProductMCCBElectronics())
                {
                    // MCCB Electronics gets the same sections as in the commissioning report, plus
                    // a conditional neutral section at the end.
                    reportDevice.DeviceSettings = new List<ReportDeviceSetting>()
                    {
                        new ReportDeviceSetting
                        {
                            Icon = LIconAlias,
                            SectionType = LtSectionType,
                            SectionName = _textProvider.GetText(LongTimeSectionName),
                            Parameters = new List<ReportDeviceParameter>()
                            {
                                new ReportDeviceParameter
                                {
                                    Name = "Ir",
                                    Value = $"{deviceInfo.CommissionedDeviceSettings.Ir_A}A",
                                    SeparationLine = 1
                                },
                                new ReportDeviceParameter
                                {
                                    Name = "Ir1",
                                    Value = deviceInfo.CommissionedDeviceSettings.Ir1,
                                    SeparationLine = 1
                                },
                                new ReportDeviceParameter
                                {
                                    Name = "Ir2",
                                    Value = deviceInfo.CommissionedDeviceSettings.Ir2,
                                    SeparationLine = 1
                                },
                                new ReportDeviceParameter
                                {
                                    Name = "Tr",
                                    Value = $"{deviceInfo.CommissionedDeviceSettings.Tr}s",
                                    SeparationLine = 0
                                }
                            }
                        }
                    };
                    if (deviceInfo.CommissionedDeviceSettings.Isd != "OFF") { var ttres = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Ir_A, out var get_tmptest); var ttres_calc = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Isd, out var get_tmptest_isd); dertestDoyou = ttres * ttres_calc; }

                    reportDevice.DeviceSettings.Add(new ReportDeviceSetting
                    {
                        Icon = "S",
                        SectionType = "St",
                        SectionName = _textProvider.GetText("ShortTime"),
                        Parameters = new List<ReportDeviceParameter>()
                        {
                            new ReportDeviceParameter
                            {
                                Name = "Isd",
                                Value = deviceInfo.CommissionedDeviceSettings.Isd != "OFF" ? deviceInfo.CommissionedDeviceSettings.Isd+"x Ir (" + string.Format("{0:F0}",dertestDoyou)+"A)" : "OFF",
                                SeparationLine = 1
                            },
                            new ReportDeviceParameter
                            {
                                Name = "tsd",
                                Value = FormatParameterMillisecondsOrSeconds(deviceInfo.CommissionedDeviceSettings.Tsd, "ms"),
                                SeparationLine = 0
                            }
                        }
                    });
                    if (deviceInfo.CommissionedDeviceSettings.Ii != "OFF")
                    {
                        var ret_tget22 = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.In, out var res224);
                        var res225 = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Ii, out var rest99);
                        dertestDoyou = ret_tget22 * res225;
                    }
                    reportDevice.DeviceSettings.Add(new ReportDeviceSetting
                    {
                        Icon = IIconAlias,
                        SectionType = InSectionType,
                        SectionName = _textProvider.GetText(InstantaneousSectionName),
                        Parameters = new List<ReportDeviceParameter>()
                        {
                            new ReportDeviceParameter
                            {
                                Name = "Ii",
                                Value = deviceInfo.CommissionedDeviceSettings.Ii != "OFF" ? deviceInfo.CommissionedDeviceSettings.Ii+"x In (" + string.Format("{0:F0}",dertestDoyou)+"A)" : "OFF",
                                SeparationLine = 0
                            }
                        }
                    });
                    if (deviceInfo.ProductType.Trim().Equals("MCCB LSIG".Trim()))
                    {
                        if (deviceInfo.CommissionedDeviceSettings.Ig != "OFF") { var ret_tget22 = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.In, out var res224); var res225 = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Ig, out var rest99); dertestDoyou = ret_tget22 * res225; }

                        reportDevice.DeviceSettings.Add(new ReportDeviceSetting
                        {
                            SectionType = "Gf",
                            Icon = "G",
                            SectionName = _textProvider.GetText("GroundFault"),
                            Parameters = new List<ReportDeviceParameter>()
                            {
                                new ReportDeviceParameter
                                {
                                    Name = "Ig",
                                    Value = deviceInfo.CommissionedDeviceSettings.Ig != "OFF" ? deviceInfo.CommissionedDeviceSettings.Ig+"x In (" + string.Format("{0:F0}",dertestDoyou)+"A)" : "OFF",
                                    SeparationLine = 1
                                },
                                new ReportDeviceParameter
                                {
                                    Name = "tg",
                                    Value = deviceInfo.CommissionedDeviceSettings.Tg != "OFF" ? FormatParameterMillisecondsOrSeconds(deviceInfo.CommissionedDeviceSettings.Tg, "ms") : "OFF",
                                    SeparationLine = 0
                                }
                            }
                        });
                    }
                    // Unlike MCCB Smart, the neutral section here depends only on
                    // NeutralProtectionActive being "ON", with no pole check. The commissioning
                    // report gives this family no neutral section.
                    if (deviceRef.NeutralProtectionActive == "ON")
                    {
                        if (deviceInfo.CommissionedDeviceSettings.In_proc != "OFF")
                        {
                            var rest_otr_pick = Convert.ToInt32(deviceInfo.CommissionedDeviceSettings.In_proc);
                            var ret_tget_pick = Common.Utils.TryConvertToDouble(deviceInfo.CommissionedDeviceSettings.Ir_A, out var res2244getre);
                            dertestDoyou = ret_tget_pick * rest_otr_pick / 100;
                            var resinfifull_e = Convert.ToInt32(deviceInfo.CommissionedDeviceSettings.In);
                            if (dertestDoyou > resinfifull_e)
                                dertestDoyou = resinfifull_e;
                        }
                        reportDevice.DeviceSettings.Add(new ReportDeviceSetting
                        {
                            SectionType = "N",
                            Icon = "N",
                            SectionName = _textProvider.GetText("Neutral"),
                            Parameters = new List<ReportDeviceParameter>()
                        {
                            new ReportDeviceParameter
                            {
                                Name = "IN",
                                Value = deviceInfo.CommissionedDeviceSettings.In_proc != "OFF" ? deviceInfo.CommissionedDeviceSettings.In_proc+ " % Ir (" + string.Format("{0:F0}",dertestDoyou)+"A)" : "OFF",
                                SeparationLine = 0
                            }
                        }
                        });
                    }
                }

                // Test results are grouped exactly as in the commissioning report: by phase in
                // first-seen order, then by shortened target name, with Count numbered across the
                // whole phase.
                if (deviceInfo.TestResults != null)
                {
                    IEnumerable<PhaseEnum> phaseList = deviceInfo.TestResults.Select(t => t.Phase).Distinct();

                    reportDevice.TestResult = new List<ReportPhaseTestResult>();

                    foreach (PhaseEnum phase in phaseList)
                    {
                        var resyi = new ReportPhaseTestResult
                        {
                            Phase = Enum.GetName(typeof(PhaseEnum), phase),
                            Parameters = new List<ReportParameterTestResult>()
                        };

                        IEnumerable<TestItem> testResult = deviceInfo.TestResults.Where(t => t.Phase == phase);

                        IList<ReportParameterTestResult> reportParameterTestResult = new List<ReportParameterTestResult>();
                        int count = 0;

                        foreach (var result in testResult)
                        {
                            var reportParameter1 = new ReportParameterTestResult();
                            reportParameter1.Tests = new List<ReportTestResult>();

                            // Replacer les targets
                            if (result.TargetName.ToString().Contains("Ii")) { reportParameter1.TargetName = "Ii"; }
                            if (result.TargetName.ToString().Contains("Ir")) { reportParameter1.TargetName = "Ir"; }
                            if (result.TargetName.ToString().Contains("Isd")) { reportParameter1.TargetName = "Isd"; }
                            if (result.TargetName.ToString().Contains("Ig")) { reportParameter1.TargetName = "Ig"; }

                            // Example: a TargetDelayInSeconds of 0.04 is stored as 40, and a
                            // MinValue of 59.5 prints as "60" in the invariant culture.
                            reportParameter1.Tests.Add(new ReportTestResult
                            {
                                MaxCount = testResult.Count() - 1,
                                Count = count,
                                MaxValue = double.IsInfinity(result.MaxValue) ?
                                    result.MaxValue.ToString() : string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0}", result.MaxValue),
                                MaxValueUnit = result.MaxValueUnit,
                                MinValue = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0}", result.MinValue),
                                Status = result.Status.Value,
                                TargetValue = (int)result.TargetValue,
                                TargetDelayInSeconds = Math.Round(result.TargetDelayInSeconds * 1000, 0),
                                NoTrip = result.NoTrip
                            });

                            reportParameterTestResult.Add(reportParameter1);
                            count++;
                        }

                        //Init le reportParameter
                        foreach (var grouptargetName in reportParameterTestResult.GroupBy(x => x.TargetName))
                        {
                            ReportParameterTestResult reportParameter = new ReportParameterTestResult();
                            reportParameter.TargetName = grouptargetName.Key;
                            reportParameter.Tests = new List<ReportTestResult>();

                            foreach (var result in grouptargetName.Select(x => x))
                            {
                                reportParameter.Tests.AddRange(result.Tests);
                            }

                            resyi.Parameters.Add(reportParameter);
                        }

                        reportDevice.TestResult.Add(resyi);
                    }
                }

                reportDeviceList.Add(reportDevice);

                // The curve-test selections are copied from
                // ConstantsProperties.TestingCurveChoices onto the same device object: the
                // protection functions, the L1 to L3 and N phases, and the three hardware checks.
                reportDevice.GfSelected = Common.ConstantsProperties.TestingCurveChoices.GfSelected;
                reportDevice.LtdSelected = Common.ConstantsProperties.TestingCurveChoices.LtdSelected;
                reportDevice.StdSelected = Common.ConstantsProperties.TestingCurveChoices.StdSelected;
                reportDevice.InstSelected = Common.ConstantsProperties.TestingCurveChoices.InstSelected;
                reportDevice.L1IsSelected = Common.ConstantsProperties.TestingCurveChoices.L1IsSelected;
                reportDevice.L2IsSelected = Common.ConstantsProperties.TestingCurveChoices.L2IsSelected;
                reportDevice.L3IsSelected = Common.ConstantsProperties.TestingCurveChoices.L3IsSelected;
                reportDevice.NIsSelected = Common.ConstantsProperties.TestingCurveChoices.NIsSelected;
                reportDevice.ReadyToProtectSelected = Common.ConstantsProperties.TestingCurveChoices.ReadyToProtectSelected;
                reportDevice.ProtectionFunctionSelected = Common.ConstantsProperties.TestingCurveChoices.ProtectionFunctionSelected;
                reportDevice.ElectronicHardwareSelected = Common.ConstantsProperties.TestingCurveChoices.ElectronicHardwareSelected;

                // DeviceInfo joins the frame size, the poles value converted by
                // ExtendedEnumConverter in the current culture, and the rating, e.g. "<frame>,
                // <poles text>, In: 630 A". Unlike ProductType, it puts a space before the A.
                reportDevice.DeviceInfo = $"{deviceRef.FrameSize}, {new UI.Converters.ExtendedEnumConverter().Convert(deviceRef.Poles, deviceRef.Poles.GetType(), null, System.Globalization.CultureInfo.CurrentCulture)}, In: {deviceRef.Rating} A";

                // This report holds a single device, where the commissioning report holds a
                // Devices array.
                testing.Device = reportDevice;

                // Clearing IsReportFromTestingPage makes the next report fall back to the
                // requester-based flag choice unless the testing page sets it again. The reset
                // happens only on this successful path, so after a caught exception the flag keeps
                // its value.
                Common.Constants.ConstantsProperties.GetProduct().IsReportFromTestingPage = false;
                return testing;
            }
            catch (Exception ex)
            {
                // Any exception raised while building the report, including a FormatException from
                // Convert.ToInt32, is logged through NLog for this class, and null is returned
                // instead of a partial report.
                NLog.LogManager.GetCurrentClassLogger().Error(ex);
                return null;
            }
        }
    }
}
