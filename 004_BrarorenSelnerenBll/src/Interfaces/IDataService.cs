/*
 * Declares file and data operations. Most return nothing, the user-data methods report success as
 * a bool, and the update check returns an UpdateFileSerializable.
 */
using Braroren.Selneren.Bll.Implementations.Updater;

namespace Braroren.Selneren.Bll.Interfaces
{
    /// <summary>
    /// Reference data files, user files and the update check.
    /// </summary>
    public interface IDataService
    {
        void ReadCommissioningFile();

        void ReadUserInformationFile();

        void SaveUserInformationFile();

        void ReadDataFromDictionary();

        void ReadDataForEnergy();

        void ReadDataForMccb();

        void SaveCommissioningDataToFile();

        /// <summary>
        /// Fills the caller's BrarorenUserData instance instead of returning a new one. The bool is
        /// the only sign of success.
        /// </summary>
        bool ReadBrarorenUserDataFromFile(BrarorenUserData brarorenUserData);

        bool RemoveBrarorenUserDataFromFile();

        bool WriteBrarorenUserDataToFile(BrarorenUserData brarorenUserData);

        bool ResetBrarorenUserData();

        UpdateFileSerializable SoftwareUpdateProcess();
    }
}
