using System.Xml.Serialization;

namespace Braroren.Selneren.Bll.Implementations.Updater
{
    /// <summary>
    /// Content of the update file: the latest version offered, with the title, message and link
    /// shown to the user. Other elements of the file (such as MessageMultiLanguages) are read by
    /// the caller directly.
    /// </summary>
    [XmlRoot("UpdateFileContent")]
    public class UpdateFileSerializable
    {
        public string Version { get; set; }

        public string Title { get; set; }

        public string Message { get; set; }

        public string Link { get; set; }
    }
}
