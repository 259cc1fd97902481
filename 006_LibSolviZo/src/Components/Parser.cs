/*
 * Loads a device dictionary (enums, registers, frames grouped in categories) and, optionally, a
 * refinement that selects and adjusts a subset of it, exposing both as lists of ConfigEnum,
 * ConfigRegister and ConfigFrame. Init picks the path: a plain XML dictionary alone, or an
 * AES-encrypted refinement plus an AES-encrypted dictionary. On both paths the dictionary is
 * parsed first, enums before registers before frames, because registers store enum indexes and
 * frames store register indexes. Refinement registers are then copied from the dictionary and
 * overridden, and refinement frames are resolved against the dictionary. Side lists collect
 * unknown ids, revision mismatches and extra attribute names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LibSolviZo.Models;
using Newtonsoft.Json;
using LibSolviZo.Helpers;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using System.Security.Cryptography;
using Nito.HashAlgorithms;

namespace LibSolviZo.Components
{
    /// <summary>
    /// Classe intermédiare de parsing des fichier Refinment et d'historique
    /// </summary>
    internal class Parser
    {
        private string _DefaultResourcePath
        {
            // Resource folder under the application base directory, used by GetDictFile to resolve
            // a dictionary file name.
            get { return System.IO.Path.Join(AppContext.BaseDirectory, "Resources"); }
        }

        /// <summary>
        /// Optional; when null, Log writes nothing.
        /// </summary>
        private BCLLogger? _Logger;
        private DictionaryVersion _DictionaryVersion;
        private ProtocolVersion _ProtocolVersion;

        // ===================== REFINMENT ==========================

        // records
        private readonly List<ConfigEnum> _RefEnums;
        /// <summary>
        /// Not readonly because ParseRefRegisters replaces it with a new list on every refinement
        /// load.
        /// </summary>
        private List<ConfigRegister> _RefRegisters;
        private readonly List<ConfigFrame> _RefFrames;
        /// <summary>
        /// Category name paired with its ConfigCategory; ParseRefFrames adds at most one pair per
        /// name, and frames holds indexes into _RefFrames.
        /// </summary>
        private readonly List<KeyValuePair<string, ConfigCategory>> _RefCategories;

        // Dictionnary
        private List<ConfigEnum> _DictEnums;
        private readonly List<ConfigRegister> _DictRegisters;
        private readonly List<ConfigFrame> _DictFrames;
        /// <summary>
        /// Keyed by category name; frames holds indexes into _DictFrames.
        /// </summary>
        private readonly Dictionary<string, ConfigCategory> _DictCategories;

        // tools
        private readonly List<ConfigRegister> _MissRegisters;
        /// <summary>
        /// Refined registers whose reg_revision differs from the dictionary's.
        /// </summary>
        private readonly List<ConfigRegister> _BadRegisters;
        /// <summary>
        /// Refined frames whose frame_revision differs from the dictionary subcommand's revision;
        /// they are still kept in _RefFrames.
        /// </summary>
        private readonly List<ConfigFrame> _BadFrames;
        /// <summary>
        /// Ids from the refinement register list that were not found in the dictionary.
        /// </summary>
        private readonly List<int> _UnknownReg;
        /// <summary>
        /// Refined frames whose command or subcommand id is not in the dictionary; they are left
        /// out of _RefFrames.
        /// </summary>
        private readonly List<ConfigUnknownFrame> _UnknownFrames;

        /// <summary>
        /// Names of extra attributes seen on refined frames and registers, shared by ParseRefFrames
        /// and RefineRegister, each name stored once.
        /// </summary>
        private readonly List<string> _RefinOtherFrameKey;
        /// <summary>
        /// Ids consulted by ParseRefRegisters: a missing register whose id is here is not reported
        /// in _UnknownReg.
        /// </summary>
        private readonly List<int> _BitfieldItem;

        /// <summary>
        /// Registres du dictionnaire actuel chargé dans l'API
        /// </summary>
        public List<ConfigRegister> DictRegisters
        {
            get { return _DictRegisters; }
        }

        /// <summary>
        /// Trames du dictionnaire actuel chargé dans l'API
        /// </summary>
        public List<ConfigFrame> DictFrames
        {
            get { return _DictFrames; }
        }

        /// <summary>
        /// Trames du raffinement actuel chargé dans l'API
        /// </summary>
        public List<ConfigFrame> RefFrames
        {
            get { return _RefFrames; }
        }

        /// <summary>
        /// Accesseur vers la liste des Enums bruts du Dictionnary actuellement chargé dans l'API
        /// </summary>
        public List<ConfigEnum> DictEnums
        {
            get { return _DictEnums; }
        }

        /// <summary>
        /// Accesseur vers la liste des Registers bruts du Dictionnary actuellement chargé dans l'API
        /// </summary>
        public List<ConfigRegister> RefRegisters
        {
            get { return _RefRegisters; }
        }

        /// <summary>
        /// Numeric parts of the dictionary protocol_version attribute, filled by
        /// LoadOnlyDictionary; read it after Init has succeeded.
        /// </summary>
        public List<int> ProtocolVersionList
        {
            get { return _ProtocolVersion.list; }
        }

        public Parser()
        {
            _RefinOtherFrameKey = new List<string>();
            _UnknownFrames = new List<ConfigUnknownFrame>();
            _BadFrames = new List<ConfigFrame>();
            _MissRegisters = new List<ConfigRegister>();
            _BadRegisters = new List<ConfigRegister>();
            _BitfieldItem = new List<int>();

            _UnknownReg = new List<int>();
            _RefEnums = new List<ConfigEnum>();
            _RefCategories = new List<KeyValuePair<string, ConfigCategory>>();
            _RefFrames = new List<ConfigFrame>();
            _RefRegisters = new List<ConfigRegister>();
            _DictCategories = new Dictionary<string, ConfigCategory>();
            _DictFrames = new List<ConfigFrame>();
            _DictRegisters = new List<ConfigRegister>();
        }

        private void Log(LocalLogLevel iLevel, string sMethod, string sTrace)
        {
            // Every entry is tagged with the component name "BPIP" and the calling method name.
            if (_Logger != null)  _Logger.Log(iLevel, "BPIP", sMethod, sTrace);
        }
                
        /// <summary>
        /// Initialisation du parser
        /// </summary>
        /// <param name="aDictFile"></param>
        /// <param name="aRefinFile"></param>
        /// <param name="pLogger"></param>
        /// <returns></returns>
        public bool Init(string aDictFile, string? aRefinFile = null, BCLLogger? pLogger =null)
        {
            try
            {
                _Logger = pLogger;
                // Without a refinement the dictionary path is read as plain XML; with one, both
                // files are decrypted before parsing.
                if (aRefinFile == null) return LoadOnlyDictionary(aDictFile);
                else return InitFromRefinmentFile(aRefinFile, aDictFile);
            }
            catch(Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Fonction d'accés à la liste des Registers Raffinés
        /// </summary>
        /// <returns></returns>
        public List<ConfigRegister> GetRefRegisters()
        {
            return _RefRegisters;
        }

        /// <summary>
        /// Anciendement "GetRegisters"
        /// </summary>
        /// <returns>Liste des Registers du dictionnaire</returns>
        public List<ConfigRegister> GetDictRegisters()
        {
            return _DictRegisters;
        }
        /// <summary>
        /// Fonction d'accés à la liste des Frames du Raffinement
        /// </summary>
        /// <returns></returns>
        public List<ConfigFrame> GetRefFrames()
        {
            return _RefFrames;
        }
        /// <summary>
        /// Anciendement: "GetFrames"
        /// </summary>
        /// <returns></returns>
        public IEnumerable<object> GetDictFrames()
        {
            return _DictFrames;
        }
        /// <summary>
        /// Fonction d'accés à la liste des Enums Raffinés
        /// </summary>
        /// <returns></returns>
        public List<ConfigEnum> GetRefEnums()
        {
            return _RefEnums;
        }

        /// <summary>
        /// Fonction d'accés à la liste des Registers soit Raffinés
        /// ou Dictionnary si pas de raffinement
        /// </summary>
        /// <returns></returns>
        public List<ConfigRegister> GetRegisters()
        {
            // Falls back to the dictionary registers when no refinement has produced any register,
            // including a refinement whose registers were all unknown.
            if (_RefRegisters != null && _RefRegisters.Count > 0) return _RefRegisters;
            else return _DictRegisters;
        }
        /// <summary>
        /// Fonction d'accés à la liste des Frames soit Raffinés
        /// ou Dictionnary si pas de raffinement
        /// </summary>
        /// <returns></returns>
        public List<ConfigFrame> GetFrames()
        {
            // Same fallback rule as GetRegisters, applied to frames.
            if (_RefFrames != null && _RefFrames.Count > 0) return _RefFrames;
            else return _DictFrames;
        }

        private static string DecryptStringFromBytes_Aes(byte[] cipherText, byte[] Key, byte[] IV)
        {
            // An empty array is rejected the same way as a null one, with ArgumentNullException.
            if (cipherText == null || cipherText.Length <= 0) throw new ArgumentNullException("cipherText");
            if (Key == null || Key.Length <= 0) throw new ArgumentNullException("Key");
            if (IV == null || IV.Length <= 0) throw new ArgumentNullException("IV");

            string plaintext = null;

            // Aes.Create defaults to CBC mode with PKCS7 padding, so a wrong key, IV or damaged
            // file usually surfaces as a CryptographicException while reading.
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = Key;
                aesAlg.IV = IV;

                ICryptoTransform dec = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, dec, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            // The whole decrypted stream is read as text through StreamReader's
                            // default encoding handling and returned as one string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
            return plaintext;
        }
        // ===================== REFINMENT PARSING ==========================

        private const string _key = "YOUR_32_CHARACTER_AES_KEY_HERE!!";////32 bytes
        /// <summary>
        /// Both constants are turned into bytes with ASCII, so the key must be 32 characters (a
        /// 256-bit AES key) and the IV 16 characters (one AES block).
        /// </summary>
        private const string _iv = "YOUR_16_CHAR_IV_";////16 bytes

        private bool InitFromRefinmentFile(string aRefinFile, string aDictFile)
        {
            try
            {
                Log(LocalLogLevel.Level3, "initFromRefinmentFile", "Load Refinment ...");
                // Both files must exist before anything is read or parsed.
                if (!System.IO.File.Exists(aRefinFile)) throw new BCLException(ErrorCode.USE_ERROR, "Refinment File not exist");
                if (!System.IO.File.Exists(aDictFile)) throw new BCLException(ErrorCode.USE_ERROR, "Dictionary File not exist");

                byte[] bufferRefin = System.IO.File.ReadAllBytes(aRefinFile);
                byte[] bufferDict = System.IO.File.ReadAllBytes(aDictFile);
                byte[] key = System.Text.Encoding.ASCII.GetBytes(_key);
                byte[] iv = System.Text.Encoding.ASCII.GetBytes(_iv);

                string sTxtRefinment = string.Empty;
                string sTxtDict = string.Empty;

                using (Aes aesAlg = Aes.Create())
                {
                    aesAlg.Key = key;
                    aesAlg.IV = iv;

                    sTxtRefinment = DecryptStringFromBytes_Aes(bufferRefin, aesAlg.Key, aesAlg.IV);
                    // Both files are decrypted with the same key and IV.
                    sTxtDict = DecryptStringFromBytes_Aes(bufferDict, aesAlg.Key, aesAlg.IV);
                   
                }
                // load refinment file
                XmlDocument refinDoc = new XmlDocument();

                // LoadXml throws XmlException when the decrypted text is not well-formed XML.
                refinDoc.LoadXml(sTxtRefinment);               

                if (refinDoc == null) throw new BCLException(ErrorCode.USE_ERROR, "Refinment File not valid");

                XmlDocument dictDoc = new XmlDocument();

                dictDoc.LoadXml(sTxtDict);

                if (dictDoc == null) throw new BCLException(ErrorCode.USE_ERROR, "Dictionary File not valid");

                // The dictionary must be loaded before the version check because that check reads
                // _DictionaryVersion, which LoadOnlyDictionary sets.
                if (!LoadOnlyDictionary(dictDoc)) throw new BCLException(ErrorCode.USE_ERROR, "Dictionary File not valid");

                // check version
                XmlNode refinDict = refinDoc.GetElementsByTagName("dictionary")[0];
                // Uses the version attribute of the first dictionary element in the refinement.
                string srefi_dict_version = refinDict.Attributes.GetNamedItem("version").Value;
                // Exact text comparison: for instance "1.2" and "1.2.0" count as different
                // versions.
                if (srefi_dict_version != _DictionaryVersion.str)
                {
                    throw new BCLException(ErrorCode.USE_ERROR, string.Format("Dictionary File linked in refinment file has not good version : Dict Version : {0}, Refi Dict Version : {1}", _DictionaryVersion.str, srefi_dict_version));
                }
                Log(LocalLogLevel.Level3, "initFromRefinmentFile", "Load Refinment ...");
                RefinInfo refInfo = new RefinInfo();
                // The refinement root element must carry name and version attributes.
                refInfo.name = refinDoc.DocumentElement.Attributes.GetNamedItem("name").Value;

                refInfo.version = new InfoVersion();
                refInfo.version.str = refinDoc.DocumentElement.Attributes.GetNamedItem("version").Value;
                // Version text split into integers with '.' as separator.
                refInfo.version.list = Convertor.ToListInt(refInfo.version.str, '.');

                // Only the first registers element and the first frames element of the refinement
                // are used.
                XmlNode refinRegNode = refinDoc.GetElementsByTagName("registers")[0];
                XmlNode refinSCFNode = refinDoc.GetElementsByTagName("frames")[0];

                Log(LocalLogLevel.Level3, "initFromRefinmentFile", "Load Registers ...");
                // Registers must be parsed before frames: GetListRegScmd looks frame registers up
                // in _RefRegisters to set their index and used flag, so reversing the order would
                // leave every index at -1 and fill _MissRegisters.
                ParseRefRegisters(refinRegNode, dictDoc);

                Log(LocalLogLevel.Level3, "initFromRefinmentFile", "Load Frames ...");
                ParseRefFrames(refinSCFNode, dictDoc);
                
                Log(LocalLogLevel.Level3, "initFromRefinmentFile", "Load Refinment succeed");

                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// A la vue de la description d'un fichier raffiné contenant le dictionnaire associé: 
        /// calcule du chemin du dictionnaire. 
        /// </summary>
        /// <param name="wRefinTree">fichier xml du raffinement BDDAT</param>
        /// <returns></returns>
        private string GetDictFile(XmlDocument wRefinTree)
        {
            // The refinement must contain a dictionary element with a file attribute; the name is
            // joined to the Resources folder, for instance "dict.xml" becomes
            // BaseDirectory/Resources/dict.xml.
            XmlNode dictNode = wRefinTree.GetElementsByTagName("dictionary")[0];
            string sDictFileName = dictNode.Attributes.GetNamedItem("file").Value;

            string sHomeDir = _DefaultResourcePath;

            return Path.Join(sHomeDir, sDictFileName);
        }

        // Important
        // Charge un fichier xml contenant les informations du dictionnaire ici donc 
        // appelle LoadOnlyDictionary(XmlDocument wDictionary)
        private bool LoadOnlyDictionary(string aDictFile)
        {
            // Plain-XML entry point used when Init receives no refinement file.
            if (!System.IO.File.Exists(aDictFile)) throw new BCLException(ErrorCode.USE_ERROR, "Dictionary File not exist");

            XmlDocument wDictionary = XMLHelper.LoadXmlFile(aDictFile);
            // A null document from XMLHelper.LoadXmlFile is reported as an invalid format.
            if (wDictionary == null) throw new BCLException(ErrorCode.USE_ERROR, "Dictionary File Format not valid");

            return LoadOnlyDictionary(wDictionary);
        }

        private bool LoadOnlyDictionary(XmlDocument wDictionary)
        {
            try
            {
                Log(LocalLogLevel.Level3, "LoadOnlyDictionary", "Load Dictionary ...");
                _DictionaryVersion = new DictionaryVersion();
                // The root element must carry version and protocol_version attributes; both are
                // kept as text and as a list of integers.
                _DictionaryVersion.str = wDictionary.DocumentElement.Attributes.GetNamedItem("version").Value;
                _DictionaryVersion.list = Convertor.ToListInt(_DictionaryVersion.str, '.');
                _ProtocolVersion = new ProtocolVersion();
                _ProtocolVersion.str = wDictionary.DocumentElement.Attributes.GetNamedItem("protocol_version").Value;
                _ProtocolVersion.list = Convertor.ToListInt(_ProtocolVersion.str, '.');
                
                Log(LocalLogLevel.Level3, "LoadOnlyDictionary", "Load Enums...");
                // Enums are parsed first because GetDictRegisterData resolves enum_index against
                // _DictEnums.
                ParseDictEnums(wDictionary);

                Log(LocalLogLevel.Level3, "LoadOnlyDictionary", "Load Registers...");
                ParseDictRegisters(wDictionary);

                Log(LocalLogLevel.Level3, "LoadOnlyDictionary", "Load Frames...");
                // Frames come last because GetDictRegisterFrame resolves register indexes against
                // _DictRegisters.
                ParseDictFrames(wDictionary);
                Log(LocalLogLevel.Level3, "LoadOnlyDictionary", "Load Dictionary succeed...");
                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private void ParseDictEnums(XmlDocument aDictionary)
        {
            // Replaced with a new list on each load, while _DictRegisters and _DictFrames are
            // appended to without being cleared.
            _DictEnums = new List<ConfigEnum>();
            XmlNodeList enumDictList = aDictionary.SelectNodes("/dictionary/enums_definition/enum");
            foreach (XmlNode enumDictNode in enumDictList)
            {
                string enumType = enumDictNode.Attributes.GetNamedItem("enum_type").Value;
                // Only the enum_type "integer" gives integer values; any other type keeps string
                // values.
                bool isIntegerEnum = enumType == "integer";
                ConfigEnum cEnum = new()
                {
                    id = XMLHelper.GetAttributeValue<int>(enumDictNode, "id"),
                    type_name = enumDictNode.Attributes.GetNamedItem("type_name").Value,
                    name = enumDictNode.Attributes.GetNamedItem("name").Value,
                    enum_type = enumType,
                    values = isIntegerEnum ? XMLHelper.ParseValueEnum<int>(enumDictNode) : XMLHelper.ParseValueEnum<string>(enumDictNode)
                };

                _DictEnums.Add(cEnum);
            }
        }

        private void ParseDictRegisters(XmlDocument aDictionary)
        {
            XmlNodeList registersDictList = aDictionary.SelectNodes("/dictionary/registers_definition/register");
            foreach (XmlNode regDictNode in registersDictList)
            {
                // Appends in document order, so a register's index in _DictRegisters is its
                // position among the register elements.
                _DictRegisters.Add(GetDictRegisterData(aDictionary, regDictNode));
            }
        }

        private void ParseDictFrames(XmlDocument aDictionary)
        {
            XmlNodeList categoryDictList = aDictionary.SelectNodes("/dictionary/frames_definition/category");
            foreach (XmlNode category in categoryDictList)
            {
                List<int> listCategorieFrame = new List<int>();
                // Every command/subcommand pair becomes one ConfigFrame, so a command with three
                // subcommands yields three frames in the category.
                foreach (XmlNode command in category.SelectNodes("command"))
                {
                    foreach (XmlNode scommand in command.SelectNodes("subcommand"))
                    {
                        // Each subcommand is expected to have a request and a response child;
                        // their attributes are read below without a null check.
                        XmlNode requestNode = scommand.SelectNodes("request")[0];
                        XmlNode responseNode = scommand.SelectNodes("response")[0];

                        // Ids are hexadecimal text: "1A" or "0x1A" both give 26.
                        int iCmdId = Convert.ToInt32(command.Attributes.GetNamedItem("id").Value, 16);
                        int iScmdId = Convert.ToInt32(scommand.Attributes.GetNamedItem("id").Value, 16);

                        ConfigFrame cFrame = new()
                        {
                            cmd_id = iCmdId,
                            scmd_id = iScmdId,
                            category = category.Attributes.GetNamedItem("name").Value,
                            cmd_name = command.Attributes.GetNamedItem("name").Value,
                            scmd_name = scommand.Attributes.GetNamedItem("name").Value,
                            frame_revision = Convertor.ToInt(scommand.Attributes.GetNamedItem("revision").Value),
                            req_size = Convertor.ToInt(requestNode.Attributes.GetNamedItem("data_size").Value),
                            request = GetDictRegisterFrame(requestNode),
                            resp_size = Convertor.ToInt(responseNode.Attributes.GetNamedItem("data_size").Value),
                            response = GetDictRegisterFrame(responseNode),
                            alias = scommand.Attributes.GetNamedItem("alias").Value
                        };

                        _DictFrames.Add(cFrame);
                        // The category keeps the frame's position in _DictFrames rather than the
                        // frame itself.
                        listCategorieFrame.Add(_DictFrames.IndexOf(cFrame));
                    }
                }

                string name = category.Attributes.GetNamedItem("name").Value;
                ConfigCategory categoryDict = new()
                {
                    name = name,
                    id = XMLHelper.GetAttributeValue<int>(category, "id"),
                    frames = listCategorieFrame
                };

                // Dictionary.Add throws ArgumentException when two categories share a name.
                _DictCategories.Add(name, categoryDict);
            }
        }

        private void ParseRefRegisters(XmlNode aRegistersRefin, XmlDocument aDictionary)
        {
            // A new list on each refinement load, so registers from an earlier load are not kept.
            _RefRegisters = new List<ConfigRegister>();

            //Parcourt la liste des registres du Dictionnaire BDDAT, recherche le registre dans le dictionnaire DLL et renseigne la refinement, index du dictionnaire et la propriété used du Register créé par le raffinement pour chaque registre
            foreach (XmlNode regRefin in aRegistersRefin.SelectNodes("register"))
            {
                int wId = XMLHelper.GetAttributeValue<int>(regRefin, "id");
                // Builds a new register from the dictionary definition; the refinement attributes
                // are then applied to it in RefineRegister.
                ConfigRegister register = GetRegisterDict(wId, aDictionary, aRegistersRefin);
                if (register == null)
                {
                    // Ids listed in _BitfieldItem are skipped silently; any other unknown id is
                    // recorded in _UnknownReg.
                    if (!_BitfieldItem.Exists(x => x == wId)) _UnknownReg.Add(wId);
                    continue;
                }
                RefineRegister(regRefin, register);
                _RefRegisters.Add(register);
            }
        }
        //Parcourt la liste des frames du Dictionnaire BDDAT et refine les trames soit GETSET soit SET (sauf GET)
        private void ParseRefFrames(XmlNode aFramesRefin, XmlDocument aDictionary)
        {
            try
            {
                foreach (XmlNode frame in aFramesRefin.SelectNodes("frame"))
                {
                    // Command and subcommand ids in the refinement are hexadecimal text, as in the
                    // dictionary.
                    int cmd_id = Convert.ToInt32(frame.Attributes.GetNamedItem("cmd_id").Value, 16);
                    int scmd_id = Convert.ToInt32(frame.Attributes.GetNamedItem("scmd_id").Value, 16);
                    // records
                    ConfigFrame sharingFrame = new ConfigFrame();
                    sharingFrame.cmd_id = cmd_id;
                    sharingFrame.scmd_id = scmd_id;
                    // revision is the refinement's own number; frame_revision is read separately
                    // and checked against the dictionary further down.
                    sharingFrame.revision = XMLHelper.GetAttributeValue<int>(frame, "revision");
                    sharingFrame.mode = frame.Attributes.GetNamedItem("mode").Value;
                    foreach (XmlAttribute wAtt in frame.Attributes)
                    {
                        // Every attribute other than the five handled fields is kept as an
                        // extension property, for instance a hypothetical "timeout" attribute
                        // would be stored as ("timeout", its value).
                        if (wAtt.Name != "cmd_id" && wAtt.Name != "scmd_id" && wAtt.Name != "frame_revision" && wAtt.Name !="revision" && wAtt.Name != "mode" )
                        {
                            sharingFrame.AddExtProperty(wAtt.Name, wAtt.Value);
                            if (!_RefinOtherFrameKey.Exists(x => x == wAtt.Name)) _RefinOtherFrameKey.Add(wAtt.Name);                            
                        }
                    }

                    // Looks up the dictionary command whose id equals cmd_id; a missing command or
                    // subcommand puts the frame in _UnknownFrames and skips it.
                    XmlNode cmdNode = XMLHelper.GetXmlNode(aDictionary, "/dictionary/frames_definition/category/command", "id", sharingFrame.cmd_id);
                    if (cmdNode== null)
                    {
                        _UnknownFrames.Add(new ConfigUnknownFrame { cmd_id = sharingFrame.cmd_id, scmd_id = sharingFrame.scmd_id });
                        continue;
                    }
                    XmlNode scmdNode = XMLHelper.GetXmlNode(cmdNode, "subcommand", "id", sharingFrame.scmd_id);
                    if (scmdNode == null)
                    {
                        _UnknownFrames.Add(new ConfigUnknownFrame { cmd_id = sharingFrame.cmd_id, scmd_id = sharingFrame.scmd_id });
                        continue;
                    }

                    // The category comes from the command's parent element in the dictionary, not
                    // from the refinement.
                    string wCategoryName = cmdNode.ParentNode.Attributes.GetNamedItem("name").Value;
                    sharingFrame.cmd_name = cmdNode.Attributes.GetNamedItem("name").Value;
                    sharingFrame.scmd_name = scmdNode.Attributes.GetNamedItem("name").Value;
                    sharingFrame.category = wCategoryName;
                    sharingFrame.frame_revision = XMLHelper.GetAttributeValue<int>(scmdNode, "revision");
                    
                    // Register lists come from the dictionary subcommand; GetListRegScmd links
                    // each one to the refined registers.
                    sharingFrame.request = GetListRegScmd("request", scmdNode, aDictionary, aFramesRefin);
                    sharingFrame.req_size = Convert.ToInt64(XMLHelper.GetXmlNodes(scmdNode, "request")[0].Attributes.GetNamedItem("data_size").Value);
                    
                    sharingFrame.response = GetListRegScmd("response", scmdNode, aDictionary, aFramesRefin);
                    sharingFrame.resp_size = Convert.ToInt64(XMLHelper.GetXmlNodes(scmdNode, "response")[0].Attributes.GetNamedItem("data_size").Value);
                    
                    _RefFrames.Add(sharingFrame);

                    // A category is created the first time one of its frames is refined, with its
                    // id read from the dictionary category element.
                    if (!_RefCategories.Exists(x => x.Key == wCategoryName))
                    {
                        long wCategoryId = Convert.ToInt64(cmdNode.ParentNode.Attributes.GetNamedItem("id").Value);
                        _RefCategories.Add(new KeyValuePair<string, ConfigCategory>(wCategoryName, new ConfigCategory { name = wCategoryName, id = wCategoryId, frames = new List<int>() }));
                    }
                    // Count - 1 is the index of the frame added just above, so categories refer to
                    // frames by position in _RefFrames.
                    _RefCategories.Find(x => x.Key == wCategoryName).Value.frames.Add(_RefFrames.Count - 1);
                    // A revision mismatch flags the frame in _BadFrames but does not remove it
                    // from _RefFrames.
                    if (XMLHelper.GetAttributeValue<int>(frame, "frame_revision") != sharingFrame.frame_revision)
                    {
                        _BadFrames.Add(sharingFrame); 
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        //Parcourt la liste des refinment du dictionnaire refiné et 
        private void RefineRegister(XmlNode aRegNode, ConfigRegister aRegister)
        {
            try
            {
                // Each refined register gets fresh refinement properties, replacing any from the
                // dictionary copy.
                aRegister.refiprops = new ConfigRegisterRefiProp();
                // Ajoute le numéro de révision, min, max au nouveau registre
                aRegister.refiprops.revision = Convertor.ToInt(aRegNode.Attributes.GetNamedItem("revision").Value);
                aRegister.refiprops.min_ref = aRegNode.Attributes.GetNamedItem("min").Value;
                aRegister.refiprops.max_ref = aRegNode.Attributes.GetNamedItem("max").Value;
                // The literal "default" keeps the dictionary min or max; any other text replaces
                // it, while min_ref and max_ref keep the raw text either way.
                if(aRegNode.Attributes.GetNamedItem("min").Value != "default") aRegister.min = Convertor.ToNumber(aRegNode.Attributes.GetNamedItem("min").Value);
                if(aRegNode.Attributes.GetNamedItem("max").Value != "default") aRegister.max = Convertor.ToNumber(aRegNode.Attributes.GetNamedItem("max").Value);
                
                // Ajoute le type_api, bit_length_api, offset_api, res_api au nouveau registre (en base du type, bit_length, offset et res associé aux constantes DC)
                if (aRegNode.Attributes.GetNamedItem("type") == null) aRegister.refiprops.type_api = aRegister.type;
                else aRegister.refiprops.type_api = aRegNode.Attributes.GetNamedItem("type").Value;

                // Each API field falls back to the dictionary value when the refinement omits the
                // attribute.
                if (aRegNode.Attributes.GetNamedItem("bit_length") == null) aRegister.refiprops.bit_length_api = aRegister.bit_length;
                else aRegister.refiprops.bit_length_api = Convertor.ToInt(aRegNode.Attributes.GetNamedItem("bit_length").Value);
                
                if (aRegNode.Attributes.GetNamedItem("offset") == null) aRegister.refiprops.offset_api = aRegister.offset;
                else aRegister.refiprops.offset_api = Convertor.ToDecimal(aRegNode.Attributes.GetNamedItem("offset").Value);
                
                if (aRegNode.Attributes.GetNamedItem("res") == null) aRegister.refiprops.res_api = aRegister.res;
                else aRegister.refiprops.res_api = Convertor.ToDecimal(aRegNode.Attributes.GetNamedItem("res").Value);

                //Ajoute les attributs (autres que DC) au nouveau registre
                foreach (XmlAttribute wAtt in aRegNode.Attributes)
                {
                    // Skips the attributes handled above and reg_revision, which is checked below;
                    // the rest become extension properties.
                    if (wAtt.Name != "id" && wAtt.Name != "reg_revision" && wAtt.Name != "revision" && wAtt.Name != "min" && wAtt.Name != "max" && wAtt.Name != "type" && wAtt.Name != "bit_length" && wAtt.Name != "offset" && wAtt.Name != "res")
                    {
                        aRegister.refiprops.ext_props.Add(wAtt.Name, wAtt.Value);
                        if (!_RefinOtherFrameKey.Contains(wAtt.Name)) _RefinOtherFrameKey.Add(wAtt.Name);
                        // Runs once after each extension property is added, so the register's
                        // basic properties reflect every extension added so far.
                        aRegister.SetBasicProperties();
                    }
                }
                //vérifie si la révision indiquée dans le registre refiné est la même que celle dans la verion dite 'dictionary'
                // check if register refinment file and dictionary file have the same version
                object wRefRev = Convertor.ToNumber(aRegNode.Attributes.GetNamedItem("reg_revision").Value);
                // When either revision is a string the two are compared as text; otherwise both
                // are converted to Int64, so 3 and 3.0 count as equal.
                if (wRefRev is string || aRegister.reg_revision is string)
                {
                    if (Convert.ToString(wRefRev) != Convert.ToString(aRegister.reg_revision)) _BadRegisters.Add(aRegister);
                }
                else
                {
                    if (Convert.ToInt64(wRefRev) != Convert.ToInt64(aRegister.reg_revision)) _BadRegisters.Add(aRegister);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        // Use by ParseRefRegister for adding info Enum from enum_id this news info too in the refine register
        private int ParseRefEnums(long aIdEnum, XmlDocument aDictionary)
        { 
            // Enums are copied into _RefEnums only when first needed, so several registers using
            // the same enum share one entry and index.
            int wEnumIndex = GetKeyIndex(_RefEnums, aIdEnum);
            if (wEnumIndex == -1)
            {
                foreach (XmlNode enumDictNode in aDictionary.SelectNodes("/dictionary/enums_definition/enum"))
                {
                    // The enum id attribute is compared as a decimal integer with the requested
                    // id.
                    if (aIdEnum == Convert.ToInt64(enumDictNode.Attributes.GetNamedItem("id").Value))
                    {
                        string enumType = enumDictNode.Attributes.GetNamedItem("enum_type").Value;
                        bool isIntegerEnum = enumType == "integer";
                        ConfigEnum refineEnum = new ConfigEnum
                        {
                            id = Convert.ToInt64(enumDictNode.Attributes.GetNamedItem("id").Value),
                            type_name = enumDictNode.Attributes.GetNamedItem("type_name").Value,
                            name = enumDictNode.Attributes.GetNamedItem("name").Value,
                            enum_type = enumType,
                            values = isIntegerEnum ? XMLHelper.ParseValueEnum<int>(enumDictNode) : XMLHelper.ParseValueEnum<string>(enumDictNode)
                        };

                        _RefEnums.Add(refineEnum);
                        // Index of the enum just added, returned to the caller as the register's
                        // enum_index.
                        wEnumIndex = _RefEnums.IndexOf(refineEnum);
                    }
                }
            }
            return wEnumIndex;
        }
        
        private List<TramInfo> GetListRegScmd(string aTrameType, XmlNode aSCmd, XmlDocument aDictionary, XmlNode aRegistersRefin)
        {
            List<TramInfo> wTramInfo = new List<TramInfo>();

            // Pour chacun des registres de la partie requête
            foreach (XmlNode regScmd in aSCmd.SelectNodes(aTrameType+ "/register"))
            {
                // numéro d'ID du registre
                int intIdReg = XMLHelper.GetAttributeValue<int>(regScmd, "id");

                // Register with GetKeyIndex(this._RefRegisters, Convert.ToInt64(regScmd.Attributes.GetNamedItem("id").Value)) (exemple 0x823)
                int regIndex = GetKeyIndex(_RefRegisters, intIdReg);

                // Registers in a refined frame that were not refined themselves keep index -1 and
                // are recorded once in _MissRegisters, built from the dictionary definition.
                if (regIndex == -1)
                {
                    if (GetKeyIndex(_MissRegisters, intIdReg) == -1)
                    {
                        // Register not found in refinment from the id_reg in aSCmd (frame)
                        ConfigRegister tempRegister = GetRegisterDict(intIdReg, aDictionary, aRegistersRefin);
                        _MissRegisters.Add(tempRegister);
                    }
                }
                else
                {
                    // Marks refined registers that appear in at least one refined frame.
                    _RefRegisters[regIndex].used = true;
                }
                TramInfo tramInfo = new();

                tramInfo.id = intIdReg;
                tramInfo.start_bit = Convert.ToInt64(regScmd.Attributes.GetNamedItem("start_bit").Value);
                // Index into _RefRegisters, or -1 when the register was not refined.
                tramInfo.register = regIndex;

                wTramInfo.Add(tramInfo);
            }
            return wTramInfo;
        }

        /// <summary>
        /// Returns null when the dictionary has no register with this id.
        /// </summary>
        private ConfigRegister GetRegisterDict(int aIdReg, XmlDocument aDictionary, XmlNode aRegistersRefin)
        {
            XmlNode dictReg = XMLHelper.GetRegisterXmlNode(aIdReg, aDictionary);

            if (dictReg != null)
            {
                ConfigRegister register = GetRefRegisterData(aDictionary, dictReg, aRegistersRefin);
                return register;
            }
            else return null;
        }

        // search the register id element in the dictionnary refiné
        private ConfigRegister GetRefRegisterData(XmlDocument aDictionary, XmlNode aRegNode, XmlNode aRegistersRefin)
        {
            try
            {
                // Built from the dictionary register node; only the type-specific data is added
                // below.
                ConfigRegister refRegister = new(aRegNode);
                if (aRegNode.Attributes.GetNamedItem("alias") != null)
                {
                    refRegister.alias = aRegNode.Attributes.GetNamedItem("alias").Value;
                }
                if (refRegister.type == "enum")
                {
                    refRegister.enum_id = Convert.ToInt64(aRegNode.Attributes.GetNamedItem("enum_id").Value);
                    // Unlike the dictionary path, the enum index points into _RefEnums, copying
                    // the enum there if needed.
                    refRegister.enum_index = ParseRefEnums(refRegister.enum_id, aDictionary);
                }
                else if (refRegister.type == "bit_field")
                {
                    refRegister.items = new List<ConfigRegister>();
                    XmlNodeList itemNodeList = aRegNode.SelectNodes("item");
                    foreach (XmlNode itemNode in itemNodeList)
                    {
                        // Bit-field items are parsed recursively with the same rules; each item's
                        // start_bit comes from its own item element.
                        ConfigRegister item = GetRefRegisterData(aDictionary, itemNode, aRegistersRefin);
                        item.start_bit = Convert.ToInt64(itemNode.Attributes.GetNamedItem("start_bit").Value);
                        refRegister.items.Add(item);
                    }
                }
                else if (refRegister.type == "array")
                {
                    refRegister.array_length = Convert.ToInt64(aRegNode.Attributes.GetNamedItem("array_length").Value);
                }
                return refRegister;
            }
            catch (Exception)
            {
                // Any failure while building the register is reported as a BCLException carrying
                // the node's inner XML.
                throw new BCLException($"Failed to convert Node to DictRegister : {aRegNode.InnerXml}");
            }
        }
        /// <summary>
        /// Same construction as GetRefRegisterData, but enum indexes point into _DictEnums and no
        /// enum is copied.
        /// </summary>
        private ConfigRegister GetDictRegisterData(XmlDocument aDictionary, XmlNode aRegNode)
        {
            try
            {
                ConfigRegister dictRegister = new(aRegNode);
                if (aRegNode.Attributes.GetNamedItem("alias") != null)
                {
                    dictRegister.alias = aRegNode.Attributes.GetNamedItem("alias").Value;
                }
                if (dictRegister.type == "enum")
                {
                    dictRegister.enum_id = Convert.ToInt64(aRegNode.Attributes.GetNamedItem("enum_id").Value);
                    // GetKeyIndex returns -1 when the enum_id is not in _DictEnums.
                    dictRegister.enum_index = GetKeyIndex(_DictEnums, dictRegister.enum_id);
                }
                else if (dictRegister.type == "bit_field")
                {
                    dictRegister.items = new List<ConfigRegister>();
                    XmlNodeList itemNodeList = aRegNode.SelectNodes("item");
                    foreach (XmlNode itemNode in itemNodeList)
                    {
                        ConfigRegister item = GetDictRegisterData(aDictionary, itemNode);
                        item.start_bit = Convert.ToInt64(itemNode.Attributes.GetNamedItem("start_bit").Value);
                        dictRegister.items.Add(item);
                    }
                }
                else if (dictRegister.type == "array")
                {
                    dictRegister.array_length = Convert.ToInt64(aRegNode.Attributes.GetNamedItem("array_length").Value);
                }
                return dictRegister;
            }
            catch (Exception)
            {
                throw new BCLException($"Failed to convert Node to DictRegister : {aRegNode.InnerXml}");
            }
        }

        /// <summary>
        /// Builds the register layout of a dictionary request or response: id, start bit and index
        /// in _DictRegisters, or -1 when the id is unknown.
        /// </summary>
        private List<TramInfo> GetDictRegisterFrame(XmlNode aNode)
        {
            List<TramInfo> wTramInfo = new List<TramInfo>();
            XmlNodeList regsNode = aNode.SelectNodes("register");
            foreach (XmlNode reg in regsNode)
            {
                int intIdReg = XMLHelper.GetAttributeValue<int>(reg, "id");

                TramInfo cTramInfo = new TramInfo();
                cTramInfo.id = intIdReg;
                cTramInfo.start_bit = Convert.ToInt64(reg.Attributes.GetNamedItem("start_bit").Value);
                cTramInfo.register = GetKeyIndex(_DictRegisters, intIdReg);
                wTramInfo.Add(cTramInfo);
            }
            return wTramInfo;
        }

        private int GetKeyIndex(List<ConfigRegister> ldata, long iValue)
        {
            // Returns the position of the first entry with the given id, or -1; for ids [5, 9, 9]
            // and 9 it returns 1.
            if (ldata.Exists(x => x.id == iValue)) return ldata.IndexOf(ldata.Find(x => x.id == iValue));
            else return -1;
        }

        private int GetKeyIndex(List<ConfigEnum> ldata, long iValue)
        {
            // Same lookup as the register overload, applied to enums.
            if (ldata.Exists(x => x.id == iValue)) return ldata.IndexOf(ldata.Find(x => x.id == iValue));
            else return -1;
        }
    }

}
