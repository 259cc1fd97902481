/*
 * Reads the chosen categories of events from the connected device and writes them to a timestamped
 * XML file. Save stores eight category flags in fields, then CollectEvents asks the device handler
 * to read each chosen category. After those reads, the product's EventsFromDevice list, which was
 * reset beforehand, is converted into UI events. SaveEvents then serializes that list under an
 * "Events" root into DirectoryPath, or into a default logs folder when no path is set. The file
 * name joins the serial number, a timestamp and the extension, and the event list is emptied after
 * each save attempt.
 */
using Braroren.Selneren.Bll.Interfaces;
using Braroren.Selneren.Common.Constants;
using Braroren.Selneren.Common.Dependency;
using Braroren.Selneren.Common.Interfaces.Helpers;
using Braroren.Selneren.UI.Converters;
using Braroren.Selneren.UI.DTOs;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Braroren.Selneren.UI.Helpers
{
    public class EventSaverHelper : IEventSaverHelper
    {
        /// <summary>
        /// Used when no format is set. The month (M) has no leading zero, while day, hour, minute
        /// and second always have two digits. The leading underscore separates the timestamp from
        /// the serial number in the file name.
        /// </summary>
        private const string DefaultDateTimeFormat = "_yyyy_M_dd_HH_mm_ss";
        private const string DefaultFileExtension = ".xml";
        private const string DefaultRootName = "Events";

        /// <summary>
        /// Null or empty makes the DateTimeFormat getter return DefaultDateTimeFormat, so assigning
        /// an empty string restores the default.
        /// </summary>
        private string _dateTimeFormat = string.Empty;
        /// <summary>
        /// Set by Save and read by CollectEvents. Each true flag triggers one device read, except
        /// the settings flag, which triggers two.
        /// </summary>
        private bool _trips;
        private bool _alarms;
        private bool _errors;
        private bool _diagnostics;
        private bool _operations;
        private bool _settings;
        private bool _customAlarms;
        private bool _productTests;
        /// <summary>
        /// Null or empty makes the FileExtension getter fall back to ".xml".
        /// </summary>
        private string _fileExtension = string.Empty;
        /// <summary>
        /// When empty, SaveEvents writes to Common.Utils.DeletedDeviceLogsFolder instead.
        /// </summary>
        private string _directoryPath = string.Empty;

        /// <summary>
        /// CollectEvents fills this list and SaveEvents consumes and clears it. It is not readonly
        /// because CollectEvents replaces it with the converted list.
        /// </summary>
        private List<Event> _events;
        private readonly IDeviceHandler _deviceHandler;
        private readonly EventConvertor _eventConverter;

        /// <summary>
        /// Sets the format used to add time stamp.
        /// </summary>
        public string DateTimeFormat
        {
            get
            {
                if (string.IsNullOrEmpty(_dateTimeFormat))
                {
                    return DefaultDateTimeFormat;
                }

                return _dateTimeFormat;
            }
            set => _dateTimeFormat = value;
        }

        /// <summary>
        /// Sets path where file will be saved
        /// </summary>
        public string DirectoryPath
        {
            get => _directoryPath;
            set => _directoryPath = value;
        }

        /// <summary>
        /// Sets default file extension.
        /// </summary>
        public string FileExtension
        {
            get
            {
                if (string.IsNullOrEmpty(_fileExtension))
                {
                    return DefaultFileExtension;
                }

                return _fileExtension;
            }
            set => _fileExtension = value;
        }

        public EventSaverHelper()
        {
            // GetRequiredService throws if IDeviceHandler is not registered in the global
            // provider, so construction fails rather than leaving the handler null.
            _deviceHandler = DependencyInjection.ServiceProvider.GetRequiredService<IDeviceHandler>();
            _eventConverter = new EventConvertor();
            _events = new List<Event>();
        }

        /// <summary>
        /// Reads all events required and collect them in a list
        /// </summary>
        private void CollectEvents()
        {
            // The local list and the product's shared event list are both reset, so events from an
            // earlier save are not written again.
            _events.Clear();
            ConstantsProperties.GetProduct().EventsFromDevice = new List<Common.DTOs.Data.LibraryEvent>();

            // Each ReadEvent call passes 0 as its second argument; only the category string
            // differs between calls.
            if (_alarms)
                _deviceHandler.ReadEvent("ALARM", 0);
            if (_customAlarms)
                _deviceHandler.ReadEvent("CUSTOM ALARM", 0);
            if (_errors)
                _deviceHandler.ReadEvent("ERROR", 0);
            if (_diagnostics)
                _deviceHandler.ReadEvent("DIAGNOSTIC", 0);
            if (_operations)
                _deviceHandler.ReadEvent("OPERATION", 0);
            if (_settings)
            {
                // One settings flag covers two categories: protection and measure.
                _deviceHandler.ReadEvent("SETTINGS PROTECTION", 0);
                _deviceHandler.ReadEvent("SETTINGS MEASURE", 0);
            }

            if (_productTests)
                _deviceHandler.ReadEvent("PRODUCT TEST", 0);
            if (_trips)
                _deviceHandler.ReadEvent("TRIP", 0);



            // If the product's list is null after the reads, an empty list results and SaveEvents
            // writes nothing.
            _events =  ConstantsProperties.GetProduct().EventsFromDevice != null ? _eventConverter.ConvertLibraryEventToUiEvent(ConstantsProperties.GetProduct().EventsFromDevice) : new List<Event>();
        }

        /// <summary>
        /// Generate a file name
        /// </summary>
        /// <returns></returns>
        private string GetFileName()
        {

            var fileName = string.Empty;

            if (_deviceHandler != null)
            {
                // For example, serial "AB12" with default settings gives
                // "AB12_yyyy_M_dd_HH_mm_ss", filled in with the current local time and followed by
                // ".xml".
                fileName = new StringBuilder()
                                .Append(ConstantsProperties.GetProduct().SerialNumber)
                                .Append(DateTime.Now.ToString(DateTimeFormat))
                                .Append(FileExtension)
                                .ToString();
            }

            return fileName;
        }

        /// <summary>
        /// Save events
        /// </summary>
        /// <param name="trips"></param>
        /// <param name="alarms"></param>
        /// <param name="errors"></param>
        /// <param name="diagnostics"></param>
        /// <param name="operations"></param>
        /// <param name="settings"></param>
        /// <param name="customAlarms"></param>
        /// <param name="productTests"></param>
        public void Save(bool trips, bool alarms, bool errors, bool diagnostics, bool operations, bool settings,
            bool customAlarms, bool productTests)
        {
            // The flags must be stored before CollectEvents runs, because it reads them.
            // SaveEvents then writes whatever CollectEvents gathered.
            _trips = trips;
            _alarms = alarms;
            _errors = errors;
            _diagnostics = diagnostics;
            _operations = operations;
            _settings = settings;
            _customAlarms = customAlarms;
            _productTests = productTests;

            CollectEvents();
            SaveEvents();

        }

        /// <summary>
        /// Generate a new .xml file in a specified path and write the selected events to it
        /// </summary>
        private void SaveEvents()
        {

            // With no collected events, no folder or file is created.
            if (_events.Count > 0)
            {
                try
                {
                    string path = string.IsNullOrEmpty(DirectoryPath) ? Common.Utils.DeletedDeviceLogsFolder : DirectoryPath;

                    // CreateDirectory also creates missing parent folders and does nothing if the
                    // folder already exists.
                    Directory.CreateDirectory(path);
                    using FileStream stream = new FileStream(Path.Join(path, GetFileName()), FileMode.Create);
                    // The explicit root names the XML element "Events" instead of XmlSerializer's
                    // default "ArrayOfEvent".
                    var serializer = new XmlSerializer(typeof(List<Event>), new XmlRootAttribute(DefaultRootName));
                    serializer.Serialize(stream, _events);
                }
                catch (System.Exception ex)
                {
                    // Errors are logged and not rethrown, so Save returns normally even when no
                    // file was written.
                    NLog.LogManager.GetCurrentClassLogger().Error(ex);
                }
                finally
                {
                    // Because this runs in finally, the list is emptied whether or not the write
                    // succeeded.
                    _events.Clear();
                }
            }
        }
    }
}
