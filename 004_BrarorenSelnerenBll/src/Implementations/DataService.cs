/*
 * Loads the application's reference data and persisted user state into the static
 * ConstantsProperties store, and writes that state back. Event catalogues and alarm lookup tables
 * are read from bundled Excel workbooks under the Resources folder. Commissioning history and
 * report user information are stored as JSON text files under local application data. User account
 * fields are escaped, joined with commas, encrypted with ProtectData and kept in one property of
 * the app-settings JSON file. A software update check downloads an XML descriptor, picks a message
 * in the selected language and compares its dotted version with the running version segment by
 * segment.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using NLog;
using System.Text;
using ExcelDataReader;
using Excel = ExcelDataReader;
using Newtonsoft.Json;
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Bll.Implementations.Updater;
using System.Xml;
using System.Xml.Serialization;
using System.Globalization;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.DTOs;
using Braroren.Selneren.Common.DTOs.Data;

namespace Braroren.Selneren.Bll.Implementations
{
    /// <summary>
    /// Keeps no instance state: every method reads from or writes to ConstantsProperties and files,
    /// so callers must run the Read methods before code that uses the collections they fill.
    /// </summary>
    public class DataService : IDataService
    {
        /// <summary>
        /// Address of the update descriptor; each check downloads it over the local UpdateFile
        /// copy.
        /// </summary>
        private const string ConstantUrlUpdateFile = "https://updates.example/PowerSetup/UpdateFileHPS.xml";

        /// <summary>
        /// These path properties are recomputed on every access; nothing is cached.
        /// </summary>
        public static string RessourcesFolder => Path.Join(AppContext.BaseDirectory, "Resources");
        /// <summary>
        /// Per-user writable folder for the history, report-user and downloaded update files,
        /// unlike RessourcesFolder, which sits next to the executable.
        /// </summary>
        public static string RessourcesLocalApplicationDataFolder => Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Braroren", "Braroren Power setup");
        public static string DataFiles => Path.Join(RessourcesFolder, "DataFile.xlsm");
        public static string OcrEnergyFile => Path.Join(RessourcesFolder, "OCREnergy.xlsx");
        public static string OcrEnergyTableAFile => Path.Join(RessourcesFolder, "TABLE A.xlsx");
        public static string OcrEnergyTableAFileMccb => Path.Join(RessourcesFolder, "TABLE A_MCCB.xlsx");
        public static string UpdateFile => Path.Join(RessourcesLocalApplicationDataFolder, "UpdateFileHPS.xml");
        public static string CommissioningHistoryFile => Path.Join(RessourcesLocalApplicationDataFolder, "CommissioningHistory.txt");
        public static string UserInformationForReportFile => Path.Join(RessourcesLocalApplicationDataFolder, "UserInformationForReport.txt");
        public void ReadCommissioningFile()
        {
            // On first run the folder and an empty file are created, so the read below gets empty
            // text instead of throwing for a missing file.
            if (!File.Exists(CommissioningHistoryFile))
            {
                Directory.CreateDirectory(RessourcesLocalApplicationDataFolder);
                File.Create(CommissioningHistoryFile).Dispose();
            }

            // The whole commissioning dictionary is replaced by the file's contents; the keys are
            // the project hashes that SaveCommissioningDataToFile looks up.
            ConstantsProperties.SetCommissioningProjectList(Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, BrarorenCadProject>>(File.ReadAllText(CommissioningHistoryFile)));
        }
        public void ReadUserInformationFile()
        {
            // Same first-run handling as ReadCommissioningFile: an empty file is created before it
            // is read.
            if (!File.Exists(UserInformationForReportFile))
            {
                Directory.CreateDirectory(RessourcesLocalApplicationDataFolder);
                File.Create(UserInformationForReportFile).Dispose();
            }

            ConstantsProperties.SetUserInfoForReport(Newtonsoft.Json.JsonConvert.DeserializeObject<UserProfile>(File.ReadAllText(UserInformationForReportFile)));
        }

        /// <summary>
        /// Overwrites the whole file with the current in-memory profile; any failure is logged and
        /// swallowed, so callers get no signal that the save failed.
        /// </summary>
        public void SaveUserInformationFile()
        {
            try
            {
                var json = JsonConvert.SerializeObject(ConstantsProperties.UserInformationForReport);

                File.WriteAllText(UserInformationForReportFile, json);
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger().Error(e);
            }
        }

        public void ReadDataFromDictionary()
        {
            // Makes the legacy code-page encodings available, which ExcelDataReader needs on .NET
            // Core to decode older workbook formats.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // Only sheets whose names match one of these entries exactly are read; List.Contains
            // is case-sensitive, so a sheet named "Alarm" is skipped.
            var eventCategoriesToANalyse = new List<string>()
                {"ALARM","ERROR","INTERNAL FAULT","OPERATION","PRODUCT TEST","SETTINGS PROTECTION","TRIP","DEV","DIAGNOSTIC","SETTINGS MEASURE", "CUSTOM ALARM"};

            // Replaced rather than cleared, so a repeat call rebuilds the catalogue from scratch
            // and does not duplicate categories.
            ConstantsProperties.EventCategoryList = new List<EventCategory>();

            using (var stream = File.Open(DataFiles, FileMode.Open, FileAccess.Read))
            {
                using (var reader = Excel.ExcelReaderFactory.CreateReader(stream))
                {
                    var result = reader.AsDataSet();
                    // AsDataSet turns each worksheet into one DataTable named after its sheet, in
                    // workbook order, which keeps the categories in that order.
                    for (int i = 0; i < result.Tables.Count; i++)
                    {
                        var resultTable = result.Tables[i];
                        if (resultTable == null || !eventCategoriesToANalyse.Contains(resultTable.TableName))
                        {
                            continue;
                        }

                        var eventCategorie = new EventCategory();
                        eventCategorie.TabName = resultTable.TableName;
                        eventCategorie.EventList = new List<EventData>();
                        foreach (DataRow row in resultTable.Rows)
                        {
                            var @event = new EventData();
                            // Fixed column positions are used: 1 is Tag, 3 is EventName, 8 is
                            // LogId, 9 is LogData and 11 is ToDisplayInData. Each listed sheet
                            // must span at least twelve columns or ItemArray[11] throws. Empty
                            // cells become the empty string.
                            @event.EventName = row.ItemArray[3] != null && row.ItemArray[3] != DBNull.Value
                                ? (string)Convert.ChangeType(row.ItemArray[3], typeof(string))
                                : "";
                            @event.LogData = row.ItemArray[9] != null && row.ItemArray[9] != DBNull.Value
                                ? (string)Convert.ChangeType(row.ItemArray[9], typeof(string))
                                : "";
                            @event.LogId = row.ItemArray[8] != null && row.ItemArray[8] != DBNull.Value
                                ? (string)Convert.ChangeType(row.ItemArray[8], typeof(string))
                                : "";
                            @event.Tag = row.ItemArray[1] != null && row.ItemArray[1] != DBNull.Value
                                ? (string)Convert.ChangeType(row.ItemArray[1], typeof(string))
                                : "";
                            @event.ToDisplayInData = row.ItemArray[11] != null && row.ItemArray[11] != DBNull.Value
                                ? (string)Convert.ChangeType(row.ItemArray[11], typeof(string))
                                : "";

                            // Only rows whose LogId parses as an integer are kept, which drops
                            // header and blank rows. For example, "12" is kept while "Log ID" and
                            // "" are skipped. NumberStyles.Any also accepts forms such as " 12 "
                            // or "1,000".
                            if (!string.IsNullOrEmpty(@event.LogId) && int.TryParse(@event.LogId, NumberStyles.Any, CultureInfo.InvariantCulture, out int val))
                            {
                                eventCategorie.EventList.Add(@event);
                            }
                        }

                        // A matching sheet is still added as a category when none of its rows pass
                        // the LogId filter; its EventList is then empty.
                        ConstantsProperties.EventCategoryList.Add(eventCategorie);
                    }
                }
            }
        }

        public void ReadDataForEnergy()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            

            // Only the first sheet of each workbook is read. The energy file maps column 1 (alarm
            // bit) to column 4 (details).
            ConstantsProperties.ActiveAlarmDetails = new Dictionary<string, string>();

            using (var stream = File.Open(OcrEnergyFile, FileMode.Open, FileAccess.Read))
            {
                using (var reader = Excel.ExcelReaderFactory.CreateReader(stream))
                {
                    var result = reader.AsDataSet();
                    foreach (DataRow row in result.Tables[0].Rows)
                    {
                        var bit = row.ItemArray[1] != null && row.ItemArray[1] != DBNull.Value
                            ? (string)Convert.ChangeType(row.ItemArray[1], typeof(string))
                            : "";

                        // Skips blank keys and the "Alarm bit" header row; the check ignores case.
                        if (string.IsNullOrEmpty(bit) || string.Compare(bit, "Alarm bit", true, CultureInfo.CurrentCulture) == 0)
                        {
                            continue;
                        }

                        var details = row.ItemArray[4] != null && row.ItemArray[4] != DBNull.Value
                            ? (string)Convert.ChangeType(row.ItemArray[4], typeof(string))
                            : "";

                        // Dictionary.Add throws ArgumentException on a duplicate key, so a
                        // repeated alarm bit aborts the load and leaves a partly filled table.
                        ConstantsProperties.ActiveAlarmDetails.Add(bit, details);
                    }
                }
            }


            // Table A maps column 0 (ID) to column 1 (text). The row whose first cell is "ID", in
            // any letter case, is treated as the header and skipped.
            ConstantsProperties.ActiveAlarmTableA = new Dictionary<string, string>();

            using (var stream = File.Open(OcrEnergyTableAFile, FileMode.Open, FileAccess.Read))
            {
                using (var reader = Excel.ExcelReaderFactory.CreateReader(stream))
                {
                    var result = reader.AsDataSet();
                    foreach (DataRow row in result.Tables[0].Rows)
                    {
                        var bit = row.ItemArray[0] != null && row.ItemArray[0] != DBNull.Value
                            ? (string)Convert.ChangeType(row.ItemArray[0], typeof(string))
                            : "";

                        if (string.IsNullOrEmpty(bit) || string.Compare(bit, "ID", true, CultureInfo.CurrentCulture) == 0)
                        {
                            continue;
                        }

                        var details = row.ItemArray[1] != null && row.ItemArray[1] != DBNull.Value
                            ? (string)Convert.ChangeType(row.ItemArray[1], typeof(string))
                            : "";

                        // As above, a duplicate ID throws and stops the read.
                        ConstantsProperties.ActiveAlarmTableA.Add(bit, details);
                    }
                }
            }
        }

        /// <summary>
        /// Same layout and header rule as Table A in ReadDataForEnergy, read from the MCCB workbook
        /// into its own dictionary.
        /// </summary>
        public void ReadDataForMccb()
        {
            ConstantsProperties.ActiveAlarmTableAMccb = new Dictionary<string, string>();

            using (var stream = File.Open(OcrEnergyTableAFileMccb, FileMode.Open, FileAccess.Read))
            {
                using (var reader = Excel.ExcelReaderFactory.CreateReader(stream))
                {
                    var result = reader.AsDataSet();
                    foreach (DataRow row in result.Tables[0].Rows)
                    {
                        var bit = row.ItemArray[0] != null && row.ItemArray[0] != DBNull.Value
                            ? (string)Convert.ChangeType(row.ItemArray[0], typeof(string))
                            : "";

                        if (string.IsNullOrEmpty(bit) || string.Compare(bit, "ID", true, CultureInfo.CurrentCulture) == 0)
                        {
                            continue;
                        }

                        var details = row.ItemArray[1] != null && row.ItemArray[1] != DBNull.Value
                            ? (string)Convert.ChangeType(row.ItemArray[1], typeof(string))
                            : "";

                        // A duplicate ID in the first column throws here as well.
                        ConstantsProperties.ActiveAlarmTableAMccb.Add(bit, details);
                    }
                }
            }
        }

        public void SaveCommissioningDataToFile()
        {
            // If the history was never loaded, nothing is written at all.
            if (ConstantsProperties.CommissioningProjectList() != null)
            {
                // The selected project's stored entry is replaced only when its hash is already a
                // key. A project whose hash is not yet present is not added here, but the list is
                // still rewritten.
                if (ConstantsProperties.SelectedBrarorenCadProject != null && ConstantsProperties.CommissioningProjectList().ContainsKey(ConstantsProperties.SelectedBrarorenCadProject.GetHash()))
                {
                    // Remove followed by Add under the same GetHash() key swaps the stored object
                    // for the current in-memory one.
                    ConstantsProperties.CommissioningProjectList().Remove(ConstantsProperties.SelectedBrarorenCadProject.GetHash());
                    ConstantsProperties.CommissioningProjectList().Add(ConstantsProperties.SelectedBrarorenCadProject.GetHash(), ConstantsProperties.SelectedBrarorenCadProject);
                }

                try
                {
                    // The full dictionary is serialized each time, so the file always mirrors the
                    // in-memory list; write errors are only logged.
                    var json = JsonConvert.SerializeObject(ConstantsProperties.CommissioningProjectList());

                    File.WriteAllText(CommissioningHistoryFile, json);
                }
                catch (Exception e)
                {
                    LogManager.GetCurrentClassLogger().Error(e);
                }
            }
                
        }

        /// <summary>
        /// Fills the caller's object in place and returns true only when the decrypted record is
        /// valid and not timed out. A null argument, a missing settings file, a missing JSON path
        /// or a decryption error all give false.
        /// </summary>
        public bool ReadBrarorenUserDataFromFile(BrarorenUserData brarorenUserData)
        {
            bool validUserdata = false;

            if (brarorenUserData == null)
            {
                return validUserdata;
            }

            if (File.Exists(ConstantsProperties.AppSettingsLocalApplicationDataFolderFile))
            {
                var json = File.ReadAllText(ConstantsProperties.AppSettingsLocalApplicationDataFolderFile);
                // Read as dynamic JSON so that only the nested BrarorenUserData.userdata value is
                // touched. A missing node throws inside the try and is ignored.
                dynamic jsonObj = JsonConvert.DeserializeObject(json);
                try
                {
                    // Read Encrypted File and Decrypt
                    string BrarorenUserDataString = jsonObj["BrarorenUserData"]["userdata"];
                    string decryptedResult = null;
                    string[] tokens = null;
                    if (!string.IsNullOrEmpty(BrarorenUserDataString))
                    {
                        decryptedResult = ProtectData.Decrypt(BrarorenUserDataString);
                    }
                    if (!string.IsNullOrEmpty(decryptedResult))
                    {
                        // The record holds eleven comma-separated fields in the order
                        // WriteBrarorenUserDataToFile writes them. Commas inside values were
                        // escaped, so splitting on ',' gives back the original fields.
                        tokens = decryptedResult.Split(',');
                    }
                    if (tokens != null)
                    {
                        // Fields are assigned by position; a short record leaves the missing
                        // trailing properties null.
                        brarorenUserData.FamilyName = TryGetUserData(tokens, 0);
                        brarorenUserData.GivenName = TryGetUserData(tokens, 1);
                        brarorenUserData.Email = TryGetUserData(tokens, 2);
                        brarorenUserData.MyBrarorenDataTypeOfUser = TryGetUserData(tokens, 3);
                        brarorenUserData.UpdatedAt = TryGetUserData(tokens, 4);
                        brarorenUserData.CompanyName = TryGetUserData(tokens, 5);
                        brarorenUserData.Address = TryGetUserData(tokens, 6);
                        brarorenUserData.Postcode = TryGetUserData(tokens, 7);
                        brarorenUserData.City = TryGetUserData(tokens, 8);
                        brarorenUserData.Country = TryGetUserData(tokens, 9);
                        brarorenUserData.MaintenanceRight = TryGetUserData(tokens, 10);

                        // if valid, check if session timed out
                        if (brarorenUserData.isValid())
                        {
                            // A record that was valid but timed out is overwritten with an empty
                            // record and reported as invalid, so the next read also fails.
                            if (brarorenUserData.isTimeout())
                            {
                                //brarorenUserData is NOT valid in case of Timeout  
                                ResetBrarorenUserData();
                            }
                            else
                            {
                                validUserdata = true;
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Ignore it
                }
            }

            return validUserdata;
        }

        /// <summary>
        /// Returns null for an index past the end or an empty token, and unescapes every other
        /// token. An empty field saved as "" therefore reads back as null.
        /// </summary>
        private string TryGetUserData(string[] tokens, int index)
        {
            if (tokens.Length > index && !string.IsNullOrEmpty(tokens[index]))
            {
                return Uri.UnescapeDataString(tokens[index]);
            }

            return null;
        }

        /// <summary>
        /// Commas separate the stored fields, so each field is written escaped.
        /// </summary>
        private static string EscapeUserData(string value)
        {
            // For example, "Smith, J" becomes "Smith%2C%20J". A null value is stored as an empty
            // field.
            return Uri.EscapeDataString(value ?? string.Empty);
        }

        /// <summary>
        /// Blanks the encrypted property but keeps the rest of the settings JSON. It returns false
        /// when the settings file does not exist, because the file is never created here.
        /// </summary>
        public bool RemoveBrarorenUserDataFromFile()
        {
            bool success = false;
            if (File.Exists(ConstantsProperties.AppSettingsLocalApplicationDataFolderFile))
            {
                var json = File.ReadAllText(ConstantsProperties.AppSettingsLocalApplicationDataFolderFile);
                dynamic jsonObj = JsonConvert.DeserializeObject(json);
                try
                {
                    // ReadBrarorenUserDataFromFile skips decryption for an empty string and
                    // returns false.
                    jsonObj["BrarorenUserData"]["userdata"] = string.Empty;
                    string output = JsonConvert.SerializeObject(jsonObj, Newtonsoft.Json.Formatting.Indented);

                    File.WriteAllText(ConstantsProperties.AppSettingsLocalApplicationDataFolderFile, output);
                    success = true;
                }
                catch (Exception e)
                {
                    LogManager.GetCurrentClassLogger().Error(e);
                }
            }
            return success;
        }

        /// <summary>
        /// Rewrites only the userdata property of an existing settings file and reports success.
        /// Without that file it does nothing and returns false.
        /// </summary>
        public bool WriteBrarorenUserDataToFile(BrarorenUserData brarorenUserData)
        {
            /* Initialisation d'une instance BrarorenUserData dans le but de réinitialiser le fichier userdata */
            bool success = false;

            if (brarorenUserData == null)
            {
                // A null argument stores an encrypted record of eleven empty fields, which is how
                // ResetBrarorenUserData clears the session.
                brarorenUserData = new BrarorenUserData();
            }

            if (File.Exists(ConstantsProperties.AppSettingsLocalApplicationDataFolderFile))
            {
                var json = File.ReadAllText(ConstantsProperties.AppSettingsLocalApplicationDataFolderFile);
                dynamic jsonObj = JsonConvert.DeserializeObject(json);
                try
                {
                    // Field order here must match the token indexes read back in
                    // ReadBrarorenUserDataFromFile.
                    string userdataToEncrypt = EscapeUserData(brarorenUserData.FamilyName) + ","
                                + EscapeUserData(brarorenUserData.GivenName) + ","
                                + EscapeUserData(brarorenUserData.Email) + ","
                                + EscapeUserData(brarorenUserData.MyBrarorenDataTypeOfUser) + ","
                                + EscapeUserData(brarorenUserData.UpdatedAt) + ","
                                + EscapeUserData(brarorenUserData.CompanyName) + ","
                                + EscapeUserData(brarorenUserData.Address) + ","
                                + EscapeUserData(brarorenUserData.Postcode) + ","
                                + EscapeUserData(brarorenUserData.City) + ","
                                + EscapeUserData(brarorenUserData.Country) + ","
                                + EscapeUserData(brarorenUserData.MaintenanceRight);
                    string encryptedUserdata = ProtectData.Encrypt(userdataToEncrypt);

                    jsonObj["BrarorenUserData"]["userdata"] = encryptedUserdata;
                    string output = JsonConvert.SerializeObject(jsonObj, Newtonsoft.Json.Formatting.Indented);

                    File.WriteAllText(ConstantsProperties.AppSettingsLocalApplicationDataFolderFile, output);
                    success = true;
                }
                catch (Exception e)
                {
                    LogManager.GetCurrentClassLogger().Error(e);
                }
            }
            return success;
        }

        /// <summary>
        /// Writes an all-empty encrypted record instead of blanking the property as
        /// RemoveBrarorenUserDataFromFile does.
        /// </summary>
        public bool ResetBrarorenUserData()
        {
            return WriteBrarorenUserDataToFile(null);
        }

        /// <summary>
        /// Returns the downloaded descriptor only when its version is newer than
        /// ConstantsProperties.SoftwareVersion, and null otherwise, including when the download or
        /// parsing failed.
        /// </summary>
        public UpdateFileSerializable SoftwareUpdateProcess()
        {
            UpdateFileSerializable newUpdateAvailable = null;
            if (ReadXmlServerFileForPossibleUpdate(out UpdateFileSerializable latestUpdateFile))
            {
                string[] softwareVersionStringArray = ConstantsProperties.SoftwareVersion.Version.Split('.');
                string[] serveurUpdateFile = latestUpdateFile.Version.Split('.');
                int count = 0;
                bool ServeurUpDateHasLowerVersion = false;

                foreach (string versionValue in serveurUpdateFile)
                {
                    if (softwareVersionStringArray.Count() > count)
                    {
                        bool serverBoolConversion = double.TryParse(versionValue, NumberStyles.Any, CultureInfo.InvariantCulture, out double serverVersionValueReadInFile);
                        bool appSettingsBoolConversion = double.TryParse(softwareVersionStringArray[count], NumberStyles.Any, CultureInfo.InvariantCulture, out double appVersionValueReadInFile);

                        // A segment that fails to parse on either side is ignored and does not
                        // stop the comparison.
                        if (serverBoolConversion && appSettingsBoolConversion)
                        {
                            if (serverVersionValueReadInFile > appVersionValueReadInFile && ServeurUpDateHasLowerVersion == false)
                            {
                                // Once set, this is not cleared by a later lower segment. Server
                                // 2.0.0 against app 1.9.9 stays an update.
                                newUpdateAvailable = latestUpdateFile;
                            }
                            else if (serverVersionValueReadInFile < appVersionValueReadInFile)
                            {
                                ServeurUpDateHasLowerVersion = true;
                            }
                        }
                    }
                    count++;
                }
            }
            return newUpdateAvailable;
        }

        /// <summary>
        /// Returns true with a descriptor only after a successful download and deserialization.
        /// Download and XmlSerializer failures, surfaced as WebException and
        /// InvalidOperationException, are logged and give false. Any other exception type
        /// propagates to the caller.
        /// </summary>
        private bool ReadXmlServerFileForPossibleUpdate(out UpdateFileSerializable updateFile)
        {
            bool isSuccessfull = false;

            updateFile = null;

            try
            {
                using (var webClient = new WebClient())
                {
                    if (Uri.TryCreate(ConstantUrlUpdateFile, UriKind.RelativeOrAbsolute, out Uri downloadFilePath))
                    {
                        // The download overwrites any previous copy in local application data, and
                        // the parsing below reads that file.
                        webClient.DownloadFile(downloadFilePath, UpdateFile);

                        if (File.Exists(UpdateFile))
                        {
                            using (var fileStream = new FileStream(UpdateFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                var xs = new XmlSerializer(typeof(UpdateFileSerializable));
                                // Deserializing alone does not choose among the language variants,
                                // so the file is loaded a second time as a DOM.
                                updateFile = xs.Deserialize(fileStream) as UpdateFileSerializable;

                                //load xml again to manually read multi language texts                        
                                XmlDocument xDoc = new XmlDocument();
                                xDoc.Load(UpdateFile);

                                //get message multi language list node
                                var multiLangList = xDoc.DocumentElement.SelectNodes("//UpdateFileContent/MessageMultiLanguages");

                                //select message string based on the current configured languages
                                string selectedLanguage = ConstantsProperties.SelectedLanguage;

                                // Only the first MessageMultiLanguages node is used. Its child
                                // elements are named after languages and compared exactly with
                                // ConstantsProperties.SelectedLanguage.
                                XmlNode multiLanguageNode = multiLangList.Item(0);
                                if (multiLanguageNode != null)
                                {
                                    XmlNodeList nodeList = multiLanguageNode.ChildNodes;
                                    XmlNode xmlNode;
                                    string message = null;
                                    // The loop does not stop at a match, so with duplicate
                                    // language elements the last one wins.
                                    for (int i = 0; i < nodeList.Count; i++)
                                    {
                                        xmlNode = nodeList.Item(i);
                                        if (xmlNode.Name == selectedLanguage)
                                        {
                                            message = xmlNode.InnerText;
                                        }
                                    }
                                    // An empty or missing translation keeps the Message value that
                                    // came from deserialization.
                                    if (!string.IsNullOrEmpty(message))
                                    {
                                        updateFile.Message = message;
                                    }
                                }
                            }

                            if (updateFile != null)
                            {
                                isSuccessfull = true;
                            }
                        }
                    }
                }
            }
            catch (Exception e) when (e is InvalidOperationException || e is WebException)
            {
                LogManager.GetCurrentClassLogger().Error(e);
                isSuccessfull = false;
            }

            return isSuccessfull;
        }
    }

    
}
