/*
 * Translates between raw frame bytes and dictionaries of named register values, using frame and
 * register definitions read from a Parser. Init must run before anything else: it builds one
 * BpipFrame per configured frame, records which frames read or write each register id, and
 * lower-cases register names and aliases. Decode reads a two-byte big-endian header, then a status
 * byte for responses, then walks the frame layout and pulls each register out by bit position,
 * scaling raw integers by resolution and offset. Encode runs the other way: resolve the frame, map
 * argument keys to register ids, check and normalise values, then pack header, status byte and
 * payload. Frame and register lookups accept aliases, names, numeric ids or numeric strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Text;
using LibSolviZo.Models;
using LibSolviZo.Helpers;

namespace LibSolviZo.Components
{
    /// <summary>
    /// The constructor leaves every collection null, so the lookup, decode and encode methods rely
    /// on Init having filled them.
    /// </summary>
    internal class Framer
    {
        /// <summary>
        /// May stay null, in which case Log writes nothing.
        /// </summary>
        private BCLLogger _Logger;
        private Parser _Parser;
        /// <summary>
        /// Parser registers in parser order, followed by the items of every bit-field register;
        /// TramInfo.register values are positions in this list and stay valid because the items are
        /// appended after the parser's entries.
        /// </summary>
        private List<ConfigRegister> _mRegisters;
        /// <summary>
        /// One entry per configured frame, kept even when mapping its registers to frames failed.
        /// </summary>
        private List<BpipFrame> _mFrames;
        /// <summary>
        /// Keyed by register id, with bit-field items under their own ids; "read" lists frames
        /// whose response carries the value and "write" lists frames whose request carries it.
        /// </summary>
        private Dictionary<int, BpipFrameRegister> _FramesByData;
        /// <summary>
        /// Enum wrappers with lower-case names that keep a reference to the parser's enum.
        /// </summary>
        private List<BpipEnum> _mEnums;
        /// <summary>
        /// List of registered Dictionary of BCL frames
        /// </summary>
        public List<BpipFrame> Frames => _mFrames;

        /// <summary>
        /// Does nothing; Init has to be called before the instance is used.
        /// </summary>
        public Framer()
        {
        }

        /// <summary>
        /// Returns true once all collections are built; exceptions go back to the caller.
        /// InitFrames runs before names are lower-cased and before bit-field items are appended, so
        /// its index lookups only reach the parser's own register positions.
        /// </summary>
        public bool Init(Parser parser, BCLLogger pLogger = null)
        {
            try
            {
                _Logger = pLogger;

                _Parser = parser;

                // Each call creates fresh collections, so a second Init rebuilds state instead of
                // adding to the earlier one.
                _FramesByData = new();

                _mRegisters = new();
                _mRegisters.AddRange(parser.GetRegisters());

                //Initialise les frames existantes
                InitFrames();

                // Items are gathered apart and appended after the loop, because adding to
                // _mRegisters while the foreach walks it would make List enumeration throw
                // InvalidOperationException.
                List<ConfigRegister> bitRegisters = new List<ConfigRegister>();

                foreach (var register in _mRegisters)
                {
                    // Only the items of a bit field are normalised; the bit-field register itself
                    // keeps its name and alias as given.
                    if (register.type == "bit_field")
                    {
                        foreach (var item in register.items)
                        {
                            string smallSimpleName = item.name.ToLower();
                            string smallAlias = smallSimpleName;

                            // An item without an alias uses its name, so an item named "Mode" ends
                            // up with name and alias both "mode".
                            if (item.alias != null)
                                smallAlias = item.alias.ToLower();

                            item.name = smallSimpleName;
                            item.alias = smallAlias;

                            bitRegisters.Add(item);
                        }
                    }
                    else
                    {
                        register.name = register.name.ToLower();

                        // Ordinary registers follow the same rule: the alias defaults to the
                        // lower-case name.
                        if (register.alias == null)
                            register.alias = register.name.ToLower();
                        else
                            register.alias = register.alias.ToLower();
                    }
                }
                // From here GetRegister can find bit-field items by name, alias or id; because
                // List.Find returns the first match, a parser register wins over an item with the
                // same key.
                _mRegisters.AddRange(bitRegisters);

                _mEnums = new();

                // Each parser enum is wrapped with a lower-case name and a reference to the
                // original enum.
                foreach (var refEnum in parser.GetRefEnums())
                {
                    _mEnums.Add(new BpipEnum()
                    {
                        id = refEnum.id,
                        name = refEnum.name.ToLower(),
                        RefEnum = refEnum
                    });
                }

                return true;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Decode request encoded as string
        /// </summary>
        /// <param name="pEncodedFrame">Encoded frame to decode</param>
        /// <returns>Decoded request as a Dictionary of keys and values</returns>
        public (int, string, Dictionary<string, object>) Decode(IEnumerable<byte> pEncodedFrame)
        {
            try
            {
                // Stays -1 when the buffer holds fewer than two bytes; GetFrame masks that to
                // 0xFF7F, and if no frame has that id the method logs and returns an empty
                // dictionary.
                int frameId = -1;
                string frameName = string.Empty;
                Dictionary<string, object> result = new Dictionary<string, object>();

                var listBuffer = pEncodedFrame.ToList();

                Log(LocalLogLevel.Level2, "Decode", $"Trying to decode buffer ({Utils.SprintBuffer(listBuffer)}) ");

                // The header is read big-endian, so bytes 0x10 0x82 give frameId 0x1082; the rest
                // becomes the payload, and register start bits count from its first byte.
                if (listBuffer.Count >= 2)
                {
                    var restFrame = Utils.GetSubArray(listBuffer.ToArray(), 0, 2);
                    var tempFrame = StructConverter.Unpack(">H", restFrame);
                    frameId = Convert.ToUInt16(tempFrame[0]);

                    listBuffer = Utils.GetSubArray(listBuffer.ToArray(), 2, listBuffer.Count - 2).ToList();
                }

                // GetFrame clears bit 0x80, so request 0x1002 and response 0x1082 both resolve to
                // the same BpipFrame.
                BpipFrame bpipFrame = GetFrame(frameId);

                if (bpipFrame == null)
                {
                    Log(LocalLogLevel.Level0, "Decode", $"Failed to identify frame to decode (header : {frameId:X2}) ");
                }
                else
                {
                    Log(LocalLogLevel.Level1, "Decode", $"Decoding \"{bpipFrame.name}\" frame");
                    frameName = bpipFrame.name;

                    bool blsCheckInErrorCode = false;

                    // The response flag is bit 0x80 of the low header byte, which is the
                    // subcommand byte written by Encode.
                    bool isAResponse = (frameId & 0x80) == 0x80;

                    if (isAResponse)
                    {
                        // With no status byte the method logs and goes on as though the status
                        // were zero, and the result holds no "Error Code" entry.
                        if (listBuffer.Count == 0)
                            Log(LocalLogLevel.Level0, "Decode", "Response frame does not contain the status code");
                        else
                        {
                            var restFrame = Utils.GetSubArray(listBuffer.ToArray(), 0, 1);
                            var tempFrame = StructConverter.Unpack(">B", restFrame);
                            long errorCode = Convert.ToInt64(tempFrame[0]);
                            // The status is stored under "Error Code" as whatever
                            // ErrorManager.Bpip_Error returns, and its byte is dropped so register
                            // start bits count from the byte after it.
                            result.Add("Error Code", ErrorManager.Bpip_Error(errorCode));
                            listBuffer = Utils.GetSubArray(listBuffer.ToArray(), 1, listBuffer.Count - 1).ToList();

                            // A non-zero status stops payload decoding, so the result holds only
                            // "Error Code".
                            if (errorCode != 0)
                            {
                                blsCheckInErrorCode = true;
                                Log(LocalLogLevel.Level0, "Decode", $"Response frame return error (header : {frameId:X2}) : {errorCode} ");
                            }
                        }
                    }

                    if (!blsCheckInErrorCode)
                    {
                        List<TramInfo> framesData;
                        long nbDataBytesFrame;
                        if (isAResponse)
                        {
                            framesData = bpipFrame.data.response;
                            nbDataBytesFrame = bpipFrame.data.resp_size;
                        }
                        else
                        {
                            framesData = bpipFrame.data.request;
                            nbDataBytesFrame = bpipFrame.data.req_size;
                        }

                        // A payload shorter than the configured size is logged and not decoded; a
                        // longer one passes this check.
                        if (listBuffer.Count < nbDataBytesFrame)
                            Log(LocalLogLevel.Level0, "Decode", $"Frame to small (header : {frameId:X2})");
                        else
                        {
                            // Collects messages for the whole frame; a register that fails its
                            // check is left out of the result, while the other registers are still
                            // returned.
                            var badParams = new List<string>();

                            foreach (var frameData in framesData)
                            {
                                // frameData.register is a position in _mRegisters, and start_bit
                                // is measured from the start of the payload.
                                var register = _mRegisters[(int)frameData.register];
                                var startBit = frameData.start_bit;

                                if (register.type == "bit_field")
                                    DecodeBitField(ref result, register, startBit, listBuffer, ref badParams);
                                else
                                    DecodeValue(ref result, register, startBit, listBuffer, ref badParams);
                            }
                            if (badParams.Count > 0)
                                Log(LocalLogLevel.Level0, "Decode", $"Bad parameters :\n{string.Join(", ", badParams)}\n");
                            else
                                Log(LocalLogLevel.Level1, "Decode", $"Successfully decoded frame '{frameName}' ({Utils.FormatDictionary(result)})");
                        }
                    }
                }
                // frameId is returned as read, so a response keeps its 0x80 bit.
                return (frameId, frameName, result);
            }
            catch (Exception exc)
            {
                throw exc;
            }

        }

        /// <summary>
        /// Encode Dictionary of Object in string
        /// </summary>
        /// <param name="oCommand"></param>
        /// <param name="pDataArgs"></param>
        /// <returns></returns>
        public IEnumerable<byte> Encode(object oCommand, Dictionary<string, object> pDataArgs, bool isAResponse)
        {
            try
            {
                byte[] endcodedFrame = null;
                bool isParamsOk = true;

                // Copying into a new object-keyed dictionary lets later steps re-key and rewrite
                // values without changing the caller's dictionary.
                Dictionary<object, object> clDataArgs = new Dictionary<object, object>();

                if (pDataArgs != null)
                {
                    foreach (var dataArg in pDataArgs)
                        clDataArgs.Add(dataArg.Key, dataArg.Value);
                }

                // identify frame
                BpipFrame bpipFrame = GetFrame(oCommand);
                // An unresolvable command always throws; no empty frame is returned.
                if (bpipFrame == null)
                {
                    Log(LocalLogLevel.Level0, "Encode", "Failed to identify frame to encode");
                    throw new BCLException(ErrorCode.TECH_BPIP_FRAMER_ERROR, "DEVICE_UNSUPPORT_CMD");
                }

                List<TramInfo> framesData = null;
                long nbDataBytesFrame = -1;
                // The subcommand comes from the configuration without the response bit; it is
                // added below when needed.
                var scmdId = bpipFrame.data.scmd_id;
                if (isParamsOk)
                {
                    Log(LocalLogLevel.Level1, "Encode", $"Encoding '{bpipFrame.name}' frame");

                    // An int command decides request or response from its own bit 0x80 and
                    // overrides the caller's flag; string or long commands keep the flag as
                    // passed.
                    if (oCommand is int)
                        isAResponse = ((int)oCommand & 0x80) == 0x80;

                    if (isAResponse)
                    {
                        // For example, a configured subcommand of 0x02 is sent as 0x82 in a
                        // response.
                        scmdId = (byte)(scmdId | (byte)0x80);
                        framesData = bpipFrame.data.response;
                        nbDataBytesFrame = bpipFrame.data.resp_size;

                        // Only matches command 0xE0 with configured subcommand 0, because 0 | 0x80
                        // equals 128. The first three entries of ProtocolVersionList go under the
                        // string keys "701", "702" and "703", which ConvertEncodeArgsToRegister
                        // resolves by alias, by name or as a numeric id. Dictionary.Add throws
                        // ArgumentException if the caller already passed one of these exact string
                        // keys.
                        if (bpipFrame.data.cmd_id == 0xE0 && scmdId == 128)
                        {
                            var protocol_version = _Parser.ProtocolVersionList;
                            clDataArgs.Add("701", protocol_version[0]);
                            clDataArgs.Add("702", protocol_version[1]);
                            clDataArgs.Add("703", protocol_version[2]);
                        }
                    }
                    else
                    {
                        framesData = bpipFrame.data.request;
                        nbDataBytesFrame = bpipFrame.data.req_size;
                    }

                    // Afterwards keys are register ids plus "Error Code", which is always present
                    // (0 when the caller gave none).
                    clDataArgs = this.ConvertEncodeArgsToRegister(clDataArgs);

                    // Passed by ref because checking rewrites values in place: enum names become
                    // numeric values, bools become 1 or 0 and arrays become object[].
                    isParamsOk = CheckAllParameters(framesData, ref clDataArgs);
                }

                if (isParamsOk)
                {
                    // Two bytes, command then subcommand with any response bit, matching the
                    // big-endian header that Decode reads.
                    byte[] cmdHeader = StructConverter.Pack("BB", [bpipFrame.data.cmd_id, scmdId]);

                    bool blCheckErrorCode = true;
                    if (isAResponse)
                    {
                        // Responses carry the status byte right after the header; the "Error Code"
                        // entry is guaranteed by ConvertEncodeArgsToRegister.
                        byte[] errorCode = StructConverter.PackSingle("B", clDataArgs["Error Code"]);
                        cmdHeader = cmdHeader.Concat(errorCode).ToArray();

                        // With a non-zero status the frame stops after the status byte, e.g. 0x10
                        // 0x82 0x05, and no payload is encoded.
                        if (clDataArgs.ContainsKey("Error Code") && (Convert.ToInt64(clDataArgs["Error Code"]) != 0))
                        {
                            blCheckErrorCode = false;
                        }
                    }
                    endcodedFrame = cmdHeader;

                    if (blCheckErrorCode)
                    {
                        // The payload is exactly the configured size; bytes that no register
                        // writes stay zero.
                        byte[] dataFrame = EncodeRegisters(framesData, nbDataBytesFrame, clDataArgs);

                        List<byte> buffer = new List<byte>();
                        buffer.AddRange(cmdHeader);
                        buffer.AddRange(dataFrame);

                        endcodedFrame = new byte[buffer.Count];
                        buffer.CopyTo(endcodedFrame);
                    }
                    Log(LocalLogLevel.Level1, "Encode", $"Successfully encoded frame ({Utils.SprintBuffer(endcodedFrame)})");
                }

                return endcodedFrame;

            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// Get data Identifier
        /// </summary>
        /// <param name="pAliasName"></param>
        /// <returns></returns>
        public int? GetDataId(object pAliasName)
        {
            // Resolves through GetRegister's alias, name, id and numeric-string order; null when
            // nothing matches.
            var InnerReg = GetRegister(pAliasName);

            if (InnerReg != null)
                return InnerReg.id;

            return null;
        }

        /// <summary>
        /// Get data name from alias
        /// </summary>
        /// <param name="pAliasName"></param>
        /// <returns></returns>
        public string GetDataNameFromAlias(object pAliasName)
        {
            // Returns the stored name, which is lower case for ordinary registers and bit-field
            // items but keeps its original case for a bit-field register itself.
            var InnerReg = GetRegister(pAliasName);

            if (InnerReg != null)
                return InnerReg.name;

            return null;
        }

        /// <summary>
        /// Identify frame's dependencies
        /// </summary>
        /// <param name="pCommand"></param>
        /// <param name="pIsAResponse"></param>
        /// <returns></returns>
        public IEnumerable<object> GetFrameDependencies(object pCommand, bool pIsAResponse)
        {
            // An unknown command gives an empty list instead of an error.
            BpipFrame bpipFrame = GetFrame(pCommand);

            List<string> framePartsNameList = new List<string>();

            if (bpipFrame != null)
            {

                // As in Encode, an int command's bit 0x80 overrides the flag passed in.
                if (pCommand is int)
                {
                    long frameId = Convert.ToInt64(pCommand);
                    pIsAResponse = (frameId & 0x80) == 0x80;
                }

                List<TramInfo> framesData;

                if (pIsAResponse)
                    framesData = bpipFrame.data.response;
                else
                    framesData = bpipFrame.data.request;

                foreach (var frameData in framesData)
                {
                    var register = _mRegisters[(int)frameData.register];

                    // Bit fields are listed by their items' names, since those are the keys Decode
                    // produces and CheckAllParameters checks for.
                    if (register.type == "bit_field")
                    {
                        foreach (var item in register.items)
                            framePartsNameList.Add(item.name);
                    }
                    else
                        framePartsNameList.Add(register.name);
                }

            }

            return framePartsNameList;
        }

        /// <summary>
        /// Lists the ids of frames that carry the given register, split into response frames (read)
        /// and request frames (write).
        /// </summary>
        public DataFrame GetFrameForData(object pDataIdentifier)
        {
            var InnerReg = GetRegister(pDataIdentifier);
            DataFrame FramesName = new();

            // An unresolvable identifier returns an empty DataFrame; a known register that no
            // frame carries throws NO_FRAME.
            if (InnerReg != null)
            {
                if (_FramesByData.ContainsKey(InnerReg.id))
                {
                    BpipFrameRegister tmpframelist = _FramesByData[InnerReg.id];
                    // Stored frame ids have no response bit, so read entries are the same ids as
                    // the request frames.
                    foreach (BpipFrame Myframe in tmpframelist.read)
                        FramesName.read.Add(Myframe.frame_id);

                    foreach (BpipFrame Myframe in tmpframelist.write)
                        FramesName.write.Add(Myframe.frame_id);
                }
                else
                {
                    Log(LocalLogLevel.Level0, "GetFrameForData", $"no frame found matching id={InnerReg.id}");
                    throw new BCLException(ErrorCode.TECH_BPIP_FRAMER_ERROR, "NO_FRAME");
                }
            }

            return FramesName;
        }

        #region Private Methods

        private bool InitFrames()
        {
            try
            {

                _mFrames = new List<BpipFrame>();
                List<ConfigFrame> _tmpParserFrames = _Parser.GetFrames();

                foreach (var readedFrame in _tmpParserFrames)
                {
                    BpipFrame myFrame = new BpipFrame();
                    // Command in the high byte and subcommand in the low byte: cmd_id 0x10 with
                    // scmd_id 0x02 gives 0x1002; the masks keep each part to one byte.
                    int int_id = ((readedFrame.cmd_id << 8) & (0xff00)) + (readedFrame.scmd_id & 0xff);
                    // The name joins both lower-case names with a space, so "Config" and "Get"
                    // become "config get".
                    string smallName = readedFrame.cmd_name.ToLower() + " " + readedFrame.scmd_name.ToLower();
                    string smallAlias = smallName;

                    // A configured alias is kept in its own case; GetFrame compares
                    // case-insensitively.
                    if (readedFrame.alias != null)
                        smallAlias = readedFrame.alias;

                    myFrame.frame_id = int_id;
                    myFrame.name = smallName;
                    myFrame.alias = smallAlias;
                    myFrame.data = readedFrame;

                    // The frame is added before mapping so it stays usable even if the register
                    // mapping below throws.
                    _mFrames.Add(myFrame);

                    // A mapping failure is only logged; entries added before it stay in
                    // _FramesByData and the loop goes on with the next frame.
                    try
                    {
                        this.FillRequestFrameByRegister(myFrame);
                        this.FillResponseFrameByRegister(myFrame);
                    }
                    catch (Exception)
                    {
                        Log(LocalLogLevel.Level0, "InitFrames", $"Failed to Init Frame command {readedFrame.cmd_id} - subcommand {readedFrame.scmd_id}");
                    }
                }
                return true;
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Creates the register's entry on first use; any aType other than "read" is treated as
        /// write, and a frame that lists a register twice is added twice.
        /// </summary>
        private void AddFrameByRegister(int aId, string aType, BpipFrame aFrame)
        {
            try
            {
                if (!this._FramesByData.ContainsKey(aId))
                {
                    this._FramesByData.Add(aId, new BpipFrameRegister(aId));
                }
                if (aType == "read")
                    this._FramesByData[aId].read.Add(aFrame);
                else
                    this._FramesByData[aId].write.Add(aFrame);
            }
            catch (Exception ex)
            {
                throw new Exception("AddFrameByRegister Failed : " + aId + " - " + ex.Message);
            }
        }

        /// <summary>
        /// Registers in a request are indexed as "write"; for a bit field each item is indexed by
        /// its own id, and the bit-field register's id is not.
        /// </summary>
        private void FillRequestFrameByRegister(BpipFrame aFrame)
        {
            try
            {
                foreach (var framepartData in aFrame.data.request)
                {
                    ConfigRegister tmpRegister = _mRegisters[(int)framepartData.register];

                    if (tmpRegister == null)
                        throw new BCLException($"Register Index {framepartData.register} not found!");

                    if (tmpRegister.type == "bit_field")
                    {
                        foreach (var item in tmpRegister.items)
                        {
                            this.AddFrameByRegister(item.id, "write", aFrame);
                        }
                    }
                    else
                        this.AddFrameByRegister(tmpRegister.id, "write", aFrame);
                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown with the frame id added so the log in InitFrames can be
                // traced to a register index.
                throw new Exception("FillRequestFrameByRegister Failed : " + aFrame.frame_id + " - " + ex.Message);
            }
        }

        /// <summary>
        /// Mirrors FillRequestFrameByRegister for the response layout, indexing registers as
        /// "read".
        /// </summary>
        private void FillResponseFrameByRegister(BpipFrame aFrame)
        {
            try
            {
                foreach (TramInfo framepartData in aFrame.data.response)
                {
                    ConfigRegister tmpRegister = _mRegisters[(int)framepartData.register];

                    if (tmpRegister == null)
                        throw new BCLException($"Register Index {framepartData.register} not found!");

                    if (tmpRegister.type == "bit_field")
                    {
                        foreach (ConfigRegister item in tmpRegister.items)
                        {
                            this.AddFrameByRegister(item.id, "read", aFrame);
                        }
                    }
                    else
                        this.AddFrameByRegister(tmpRegister.id, "read", aFrame);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("FillResponseFrameByRegister Failed : " + aFrame.name + " - " + ex.Message);
            }
        }
        #endregion

        #region Private Utils Methods

        /// <summary>
        /// Get matching register
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private ConfigRegister GetRegister(object key)
        {
            // Tries a string key as alias, then as name, both case-insensitive; then an Int32 or
            // Int64 key as id; then a numeric string as id. A string "12" therefore matches a
            // register named or aliased "12" before register id 12.
            ConfigRegister result = null;

            if (key is String && _mRegisters.Exists(x => x.alias?.ToLower() == Convert.ToString(key).ToLower()))
            {
                result = _mRegisters.Find(x => x.alias?.ToLower() == Convert.ToString(key).ToLower());
            }
            else if (key is String && _mRegisters.Exists(x => x.name.ToLower() == Convert.ToString(key).ToLower()))
            {
                result = _mRegisters.Find(x => x.name.ToLower() == Convert.ToString(key).ToLower());
            }
            else if ((key is Int32 || key is Int64) && _mRegisters.Exists(x => x.id == Convert.ToInt64(key)))
            {
                result = _mRegisters.Find(x => x.id == Convert.ToInt64(key));
            }
            else if (key is string)
            {
                //Possible to call via dataName as registerId (Chiffre)
                int? IKey = Convertor.TryConvertToInt(Convert.ToString(key));
                if (IKey.HasValue && _mRegisters.Exists(x => x.id == IKey))
                    result = _mRegisters.Find(x => x.id == IKey);
            }

            return result;
        }

        /// <summary>
        /// Get matching frame
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private BpipFrame GetFrame(object key)
        {
            // Same lookup order as GetRegister; numeric keys are masked with 0xFF7F to clear the
            // response bit, so 0x1082 finds frame 0x1002.
            BpipFrame result = null;

            if (key is string && _mFrames.Exists(x => x.alias.ToLower() == Convert.ToString(key).ToLower()))
            {
                result = _mFrames.Find(x => x.alias.ToLower() == Convert.ToString(key).ToLower());
            }
            else if (key is string && _mFrames.Exists(x => x.name.ToLower() == Convert.ToString(key).ToLower()))
            {
                result = _mFrames.Find(x => x.name.ToLower() == Convert.ToString(key).ToLower());
            }
            else if ((key is Int32 || key is Int64) && _mFrames.Exists(x => x.frame_id == (Convert.ToInt64(key) & 0xFF7F)))
            {
                result = _mFrames.Find(x => x.frame_id == (Convert.ToInt64(key) & 0xFF7F));
            }
            else if (key is string)
            {
                int? IKey = Convertor.TryConvertToInt(Convert.ToString(key));
                if (IKey.HasValue && _mFrames.Exists(x => x.frame_id == (IKey.GetValueOrDefault() & 0xFF7F)))
                    result = _mFrames.Find(x => x.frame_id == (IKey.GetValueOrDefault() & 0xFF7F));
            }

            return result;
        }

        /// <summary>
        /// Every entry is tagged "BPIP" along with the operation name.
        /// </summary>
        private void Log(LocalLogLevel level, string sOperation, string sTrace)
        {
            if (_Logger != null)
                _Logger.Log(level, "BPIP", sOperation, sTrace);
        }

        #region encode

        /// <summary>
        /// Convert encoding Dictionary arg keys from names to ids
        /// </summary>
        /// <param name="aDataArgs"></param>
        /// <returns></returns>
        private Dictionary<object, object> ConvertEncodeArgsToRegister(Dictionary<object, object> aDataArgs)
        {
            // Keys that resolve to no register are dropped silently, except a case-insensitive
            // "error code", which is kept under "Error Code".
            Dictionary<object, object> result = new Dictionary<object, object>();

            bool hasError = false;

            foreach (var paramData in aDataArgs)
            {
                object key = paramData.Key;
                object data = paramData.Value;

                ConfigRegister iReg = this.GetRegister(key);

                // Two caller keys that resolve to the same register, such as its name and its
                // alias, make Dictionary.Add throw ArgumentException.
                if (iReg != null)
                    result.Add(iReg.id, data);
                else
                {
                    if (key is String && (Convert.ToString(key).ToLower() == "error code"))
                    {
                        hasError = true;
                        result.Add("Error Code", data);
                    }
                }
            }
            // Guarantees the "Error Code" key that Encode and CheckAllParameters read, with 0
            // meaning success.
            if (!hasError) result.Add("Error Code", 0);
            return result;
        }

        /// <summary>
        /// Check that all mandatory parameters are present
        /// and parameters values are coherent
        /// AND complete Dictionary if there is missing error code
        /// </summary>
        /// <param name="aFramesData"></param>
        /// <param name="aDataArgs"></param>
        /// <returns></returns>
        private bool CheckAllParameters(List<TramInfo> aFramesData, ref Dictionary<object, object> aDataArgs)
        {
            // Each register is checked with fresh lists, so one register's failure does not affect
            // how the next is judged.
            bool blCheck = true;

            List<string> iMissingParams = new List<string>();
            List<string> iBadParams = new List<string>();

            foreach (var frameData in aFramesData)
            {
                var iRegister = _mRegisters[(int)frameData.register];

                if (iRegister.type == "bit_field")
                {
                    // Each item of a bit field is checked on its own; the bit-field register
                    // itself needs no entry.
                    foreach (var item in iRegister.items)
                    {
                        List<string> iMissingBitParams = new List<string>();
                        List<string> iBadBitParams = new List<string>();

                        if (!this.CheckEncodeParam(item, ref aDataArgs, ref iMissingBitParams, ref iBadBitParams))
                        {
                            iMissingParams.AddRange(iMissingBitParams);
                            iBadParams.AddRange(iBadBitParams);
                        }
                    }
                }
                else
                {
                    List<string> iMissingSimpleParams = new List<string>();
                    List<string> iBadSimpleParams = new List<string>();

                    if (!this.CheckEncodeParam(iRegister, ref aDataArgs, ref iMissingSimpleParams, ref iBadSimpleParams))
                    {
                        iMissingParams.AddRange(iMissingSimpleParams);
                        iBadParams.AddRange(iBadSimpleParams);
                    }
                }
            }

            // With a non-zero error code, missing or bad values are ignored and true is returned,
            // so a failure response can be encoded without payload values.
            if ((iMissingParams.Count > 0 || iBadParams.Count > 0)
            //Not take care of missing/bad params if there is an error to encode : just signal the error code
            && Convert.ToInt64(aDataArgs["Error Code"]) == 0)
            {
                StringBuilder errorSb = new();

                blCheck = false;

                if (iMissingParams.Count > 0)
                {
                    Log(LocalLogLevel.Level0, "CheckAllParameters", $"Missing parameters : {string.Join(", ", iMissingParams.ToArray())}");
                    errorSb.Append($"Missing parameters :\n {string.Join(", ", iMissingParams.ToArray())}");
                }
                if (iBadParams.Count > 0)
                {
                    Log(LocalLogLevel.Level0, "CheckAllParameters", $"Bad parameters : {string.Join(", ", iBadParams.ToArray())}");
                    errorSb.Append($"Bad parameters :\n {string.Join(", ", iBadParams.ToArray())}");
                }

                // When the condition above holds at least one list is non-empty, so this throws
                // USE_ERROR with every message joined.
                if (errorSb.Length > 0)
                    throw new BCLException(ErrorCode.USE_ERROR, errorSb.ToString());
            }

            return blCheck;
        }
        /// <summary>
        /// Records the register name when its id is absent; otherwise rewrites the value in
        /// aDataArgs into encodable form and records range or enum problems. Returns true only when
        /// this call found nothing.
        /// </summary>
        private bool CheckEncodeParam(ConfigRegister aRegister, ref Dictionary<object, object> aDataArgs, ref List<string> wMissingParams, ref List<string> wBadParams)
        {
            if (!aDataArgs.ContainsKey(aRegister.id))
                wMissingParams.Add(aRegister.name);
            else
            {
                object iVal = aDataArgs[aRegister.id];

                // An enum value given as tag, name or number is replaced by its numeric value; if
                // the lookup fails, the original value is written back unchanged.
                if (aRegister.type == "enum")
                {
                    var tmpEnum = GetEnumValue(aRegister.enum_id, iVal);

                    if (tmpEnum == null)
                        wBadParams.Add(string.Format("The parameter {0} has an unknown enum value: {1}"
                        , aRegister.name, iVal));
                    else
                        iVal = tmpEnum.val;

                    aDataArgs[aRegister.id] = iVal;
                }
                else if (aRegister.type == "bool" && iVal is bool)
                {
                    // Only an actual bool becomes 1 or 0; numeric input for a bool register passes
                    // through as given.
                    iVal = (bool)iVal ? 1 : 0;
                    aDataArgs[aRegister.id] = iVal;
                }


                // CheckAllParameters passes empty lists, so this means the enum lookup, if any,
                // succeeded.
                if (wBadParams.Count == 0)
                {
                    if (aRegister.type == "array")
                    {
                        List<object> iList = new List<object>();
                        // An int is split into its decimal digits as doubles: 407 becomes [4.0,
                        // 0.0, 7.0].
                        if (iVal is int)
                        {
                            string sVal = Convert.ToString(iVal);
                            for (int i = 0; i < sVal.Length; i++)
                            {
                                char c = sVal[i];
                                iList.Add(char.GetNumericValue(c));
                            }
                        }
                        else if (iVal is string)
                        {
                            // A string becomes its UTF-16 character codes: "AB" becomes [65, 66].
                            string sVal = Convert.ToString(iVal);
                            for (int i = 0; i < sVal.Length; i++)
                            {
                                char c = sVal[i];
                                iList.Add(Convert.ToInt64(c));
                            }
                        }
                        else if (iVal is Array)
                        {
                            Array iValues = (Array)iVal;

                            foreach (var item in iValues)
                                iList.Add(item);

                        }
                        else if (iVal is IList)
                        {
                            IList iValues = (IList)iVal;

                            foreach (var item in iValues)
                                iList.Add(item);
                        }
                        // A value of any other type leaves iList empty and so becomes an empty
                        // array.
                        iVal = iList.ToArray();
                        aDataArgs[aRegister.id] = iVal;

                        // Longer than array_length is rejected; shorter arrays pass, and unfilled
                        // element slots stay zero in the payload.
                        if (aRegister.array_length < iList.Count)
                            wBadParams.Add(string.Format("The array {0} is too long. Max length : {1}", aRegister.name, aRegister.array_length));
                        else
                        {
                            foreach (var val in iList)
                            {
                                // Elements are compared against min and max in caller units,
                                // before scaling.
                                if (Convert.ToDouble(val) < Convert.ToDouble(aRegister.min))
                                    wBadParams.Add(string.Format("{0} parameter is below minimal {1} value", aRegister.name, aRegister.min));
                                else if (Convert.ToDouble(val) > Convert.ToDouble(aRegister.max))
                                    wBadParams.Add(string.Format("{0} parameter is over maximal {1} value", aRegister.name, aRegister.max));
                            }
                        }
                    }
                    else
                    {
                        // Scalars are compared as doubles; an enum is compared by the numeric
                        // value set above.
                        if (Convert.ToDouble(iVal) < Convert.ToDouble(aRegister.min))
                            wBadParams.Add(string.Format("{0} parameter is below minimal {1} value", aRegister.name, aRegister.min));
                        else if (Convert.ToDouble(iVal) > Convert.ToDouble(aRegister.max))
                            wBadParams.Add(string.Format("{0} parameter is over maximal {1} value", aRegister.name, aRegister.max));
                    }
                }
            }

            return (wMissingParams.Count == 0 && wBadParams.Count == 0);
        }

        /// <summary>
        /// Get enum value for encode
        /// </summary>
        /// <param name="aEnumId"></param>
        /// <param name="aValueIdentifier"></param>
        /// <returns></returns>
        private ConfigEnumValue GetEnumValue(long aEnumId, object aValueIdentifier)
        {
            // Returns null when the enum id is unknown or no entry matches.
            ConfigEnum iEnum = this._Parser.DictEnums.Find(x => x.id == aEnumId);
            ConfigEnumValue wValue = null;

            if (iEnum != null)
            {
                // The loop does not stop at a match, so the last matching entry wins; entries
                // named "reserved" never match.
                foreach (var value in iEnum.values)
                {
                    if (value.name != "reserved")
                    {
                        // Strings match tag or name case-insensitively; ints and longs match the
                        // numeric value, or, for an "integer" enum, a name equal to their text.
                        // For an "integer" enum with an entry named "3" of value 1, both 1 and 3
                        // find it.
                        if (aValueIdentifier is string && Convert.ToString(aValueIdentifier).ToLower() == value.tag.ToLower())
                            wValue = value;
                        else if (aValueIdentifier is string && Convert.ToString(aValueIdentifier).ToLower() == value.name.ToLower())
                            wValue = value;
                        else if ((aValueIdentifier is int || aValueIdentifier is long) && Convert.ToInt64(aValueIdentifier) == value.val)
                            wValue = value;
                        else if ((aValueIdentifier is int || aValueIdentifier is long) && iEnum.enum_type == "integer" && Convert.ToString(aValueIdentifier) == value.name)
                            wValue = value;
                        else if (aValueIdentifier is string)
                        {
                            // A string that parses as a number is then tried with the same two
                            // numeric rules.
                            int? intToCheck = Convertor.ConvertStringToInt(Convert.ToString(aValueIdentifier));

                            if (intToCheck != null && intToCheck == value.val)
                                wValue = value;
                            else if (intToCheck != null && iEnum.enum_type == "integer" && Convert.ToString(intToCheck) == value.name)
                                wValue = value;
                        }
                    }
                }
            }
            return wValue;
        }

        /// <summary>
        /// Encode for send
        /// </summary>
        /// <param name="aFramesData"></param>
        /// <param name="aFrameDataSize"></param>
        /// <param name="aDataArgs"></param>
        /// <returns></returns>
        private byte[] EncodeRegisters(List<TramInfo> aFramesData, long aFrameDataSize, Dictionary<object, object> aDataArgs)
        {
            // The buffer starts zeroed, which EncodeValue depends on because it ORs each field's
            // bits into place.
            byte[] encoded = new byte[aFrameDataSize];

            foreach (TramInfo frameData in aFramesData)
            {
                ConfigRegister iRegister = _mRegisters[(int)frameData.register];
                if (iRegister.type == "bit_field")
                {
                    // A bit field occupies whole bytes: 12 bits need 2.
                    var nbBytes = (int)Math.Ceiling(Convert.ToDouble(iRegister.bit_length) / 8);

                    byte[] bytes = new byte[nbBytes];

                    foreach (ConfigRegister childRegister in iRegister.items)
                    {
                        // A missing item is only logged; its bits stay zero.
                        if (!aDataArgs.ContainsKey(childRegister.id))
                            Log(LocalLogLevel.Level0, "EncodeRegisters", "Missing parameters :\n - " + childRegister.name);
                        else
                        {
                            // Item start bits are numbered from the field's least significant bit,
                            // while EncodeValue counts from the first bit: in a 16-bit field,
                            // start_bit 15 becomes 0 and start_bit 3 becomes 12.
                            long relativeStartBit = Math.Abs(childRegister.start_bit - (iRegister.bit_length - 1));
                            // Items are packed big-endian into a local buffer the size of the
                            // field.
                            EncodeValue(ref bytes, childRegister, aDataArgs[childRegister.id], relativeStartBit, true);
                        }
                    }
                    long iStartBit = frameData.start_bit;
                    var iFormat = Utils.GetStructFormat(nbBytes, iRegister.type, true);
                    // The filled buffer is read back as one big-endian integer and written at the
                    // field's own start bit like a scalar, using the field's res and offset.
                    object iTemp = StructConverter.Unpack(iFormat, bytes)[0];

                    EncodeValue(ref encoded, iRegister, iTemp, iStartBit);
                }
                else
                {
                    if (!aDataArgs.ContainsKey(iRegister.id))
                        Log(LocalLogLevel.Level0, "EncodeRegisters", "Missing parameters :\n - " + iRegister.name);
                    else
                    {
                        long iStartBit = frameData.start_bit;
                        EncodeValue(ref encoded, iRegister, aDataArgs[iRegister.id], iStartBit);
                    }
                }
            }
            return encoded;
        }

        /// <summary>
        /// Encode Dictionary to byte array using register Dictionary
        /// </summary>
        /// <param name="aBuf"></param>
        /// <param name="aRegister"></param>
        /// <param name="aValue"></param>
        /// <param name="aStartBit"></param>
        /// <param name="aBigEndian"></param>
        private void EncodeValue(ref byte[] aBuf, ConfigRegister aRegister, object aValue, long aStartBit, bool aBigEndian = false)
        {
            // iByteNb is the byte holding aStartBit; Utils.GetNbBytes gives how many bytes the
            // write spans.
            long iByteNb = (long)(aStartBit) / 8;
            long nbBytes = Utils.GetNbBytes(aRegister.bit_length, aStartBit);

            string iFormat = Utils.GetStructFormat(nbBytes, aRegister.type, aBigEndian);

            // Each array element is scaled and packed into its own nbBytes slot starting at
            // iByteNb, so element i begins i * nbBytes bytes later.
            if ("array" == aRegister.type)
            {
                object[] iValue = (object[])aValue;
                for (int i = 0; i < iValue.Length; i++)
                {
                    long iScaledValue = GetEncodeScaledValue(Convert.ToDecimal(iValue[i]), aRegister);
                    byte[] iBuf = StructConverter.PackSingle(iFormat, iScaledValue);

                    for (int j = 0; j < nbBytes; j++)
                        aBuf[iByteNb + i * nbBytes + j] |= iBuf[j];
                }
            }
            else
            {
                long iScaledValue = GetEncodeScaledValue(Convert.ToDecimal(aValue), aRegister);
                byte[] iBuf;
                // 48-bit values are split into the low 32 bits and the high 16 and packed as two
                // values: 0x123456789ABC becomes 0x56789ABC and 0x1234.
                if (aRegister.bit_length == 48)
                {
                    long iHighValue = iScaledValue & 0xFFFF00000000;
                    iHighValue = iHighValue >> 32;
                    long iLowValue = iScaledValue & 0xFFFFFFFF;

                    iBuf = StructConverter.Pack(iFormat, new object[] { iLowValue, iHighValue });
                }
                else
                {
                    long iOffBit = aStartBit % 8;
                    // A field that is not byte-aligned or not a whole number of bytes, and spans
                    // more than one byte, is packed big-endian so its bits stay contiguous.
                    if (iOffBit != 0 || aRegister.bit_length % 8 != 0) //BIT FIELDS BETWEEN BYTES :
                    {
                        long iLastByteOwningValue = (long)(aStartBit + aRegister.bit_length - 1) / 8;
                        if (iByteNb != iLastByteOwningValue)
                        {
                            iFormat = Utils.GetStructFormat(nbBytes, aRegister.type, true);
                        }
                    }

                    // Left shift that puts the value's top bit at aStartBit inside the nbBytes
                    // window, counting bits from the first bit. If GetNbBytes gives 1, a 4-bit
                    // field at start bit 0 shifts by 7 - 3 = 4 (high nibble) and at start bit 4 by
                    // 3 - 3 = 0 (low nibble).
                    int _offset = (int)(nbBytes * 8 - 1 + 8 * iByteNb - aStartBit) - (aRegister.bit_length - 1);
                    var _val = iScaledValue << _offset;

                    iBuf = StructConverter.PackSingle(iFormat, _val);
                }

                // ORing lets several fields share a byte, provided their bits do not overlap.
                for (int i = 0; i < nbBytes; i++)
                    aBuf[iByteNb + i] |= iBuf[i];
            }
        }

        /// <summary>
        /// Inverse of DecodedGetScaledValue: subtract the offset, then divide by the resolution.
        /// With res 0.5 and offset 10, 12.3 gives 4.6, which Convert.ToInt64 rounds to 5; a res of
        /// 0 makes decimal division throw DivideByZeroException.
        /// </summary>
        public static long GetEncodeScaledValue(decimal aValue, ConfigRegister aRegister)
        {
            decimal iResolution = aRegister.res;
            decimal iOffsetVal = aRegister.offset;

            aValue -= iOffsetVal;
            aValue /= iResolution;

            return Convert.ToInt64(aValue);
        }
        #endregion

        #region decode
        /// <summary>
        /// Reads the whole field once and pulls out each item by mask and shift; values go into the
        /// result under the item names, not the field's name.
        /// </summary>
        private bool DecodeBitField(ref Dictionary<string, object> aFrameParams, ConfigRegister aRegister, long aStartBit, List<byte> aEncodedStr, ref List<string> wBadParams)
        {
            long iByteNb = aStartBit / 8;
            long nbBytes = Utils.GetNbBytes(aRegister.bit_length, aStartBit);
            int _offset;

            string iFormat = Utils.GetStructFormat(nbBytes, aRegister.type, false);

            // The field is read with the non-big-endian format, at the byte holding its start bit.
            long wStartVal = Convert.ToInt64(StructConverter.Unpack(iFormat, aEncodedStr, iByteNb)[0]);

            foreach (ConfigRegister iReg in aRegister.items)
            {
                // Mask for bits start_bit down to start_bit - bit_length + 1: start_bit 7 with
                // length 3 gives 256 - 32 = 0xE0, and the shift by 5 below leaves a 3-bit value.
                long iMask = (long)Math.Pow(2, (1 + iReg.start_bit)) - (long)Math.Pow(2, (1 + iReg.start_bit - iReg.bit_length));
                long iTempVal = wStartVal & iMask;
                _offset = (int)(1 + iReg.start_bit - iReg.bit_length);
                iTempVal = iTempVal >> _offset;
                // The scaled result is rounded to a whole long, so fractional results from an
                // item's res or offset do not survive.
                iTempVal = Convert.ToInt64(DecodedGetScaledValue(iTempVal, iReg));

                var iTempVal2 = iTempVal as object;
                var iRes = CheckDecodeParam(ref iTempVal2, iReg, ref wBadParams);

                if (iRes)
                    aFrameParams[iReg.name] = iTempVal2;
            }

            return (wBadParams.Count == 0);
        }

        /// <summary>
        /// Decodes one ordinary register, scalar or array, into aFrameParams under its name,
        /// appending any range or enum problems to wBadParams.
        /// </summary>
        private bool DecodeValue(ref Dictionary<string, object> aFrameParams, ConfigRegister aRegister, long aStartBit, List<byte> aEncodedStr, ref List<string> wBadParams)
        {
            long iByteNb = aStartBit / 8;
            long nbBytes = Utils.GetNbBytes(aRegister.bit_length, aStartBit);

            string iFormat = Utils.GetStructFormat(nbBytes, aRegister.type, false);

            object wTempValue;
            if ("array" == aRegister.type)
            {
                var iReturn = new List<object>();
                // Reads exactly array_length elements of nbBytes each, one after another, and
                // scales each to a decimal.
                for (long i = 0; i < aRegister.array_length; i++)
                {
                    object[] buffer = new object[] { };
                    buffer = StructConverter.Unpack(iFormat, aEncodedStr, iByteNb + (i * nbBytes));
                    object iVal = buffer[0];
                    iVal = DecodedGetScaledValue(iVal, aRegister);

                    iReturn.Add(iVal);
                }
                wTempValue = iReturn;
            }
            else
            {
                long iMask = Convertor.GetMask(aStartBit, iByteNb, aRegister.bit_length, nbBytes);

                if (48 == aRegister.bit_length)
                {
                    // The low 32 bits and the high 16 bits that EncodeValue packs as "LH" are
                    // read one at a time.
                    long lowValue = Convert.ToInt64(StructConverter.Unpack("<L", aEncodedStr, iByteNb)[0]);
                    // The high 16 bits sit at bits 32 to 47 of the combined value.
                    long highValue = Convert.ToInt64(StructConverter.Unpack("<H", aEncodedStr, iByteNb + 4)[0]) << 32;
                    long _tmpValue = lowValue | highValue;

                    // Shifting left then arithmetically right by 16 copies bit 47 into the upper
                    // bits, so 0xFFFFFFFFFFFF becomes -1.
                    if (aRegister.type == "signed")
                        _tmpValue = (_tmpValue << 16) >> 16;

                    wTempValue = _tmpValue;
                }
                else
                {
                    long iOffBit = aStartBit % 8;
                    // Same rule as EncodeValue: a field that spans bytes without being
                    // byte-aligned and whole is read big-endian.
                    if (iOffBit != 0 || aRegister.bit_length % 8 != 0) //BIT FIELDS BETWEEN BYTES :
                    {
                        long iLastByteOwningValue = (aStartBit + aRegister.bit_length - 1) / 8;
                        if (iByteNb != iLastByteOwningValue)
                        {
                            iFormat = Utils.GetStructFormat(nbBytes, aRegister.type, true);
                        }
                    }

                    wTempValue = StructConverter.Unpack(iFormat, aEncodedStr, iByteNb)[0];
                }

                // Unsigned values are masked and shifted down by the same offset EncodeValue
                // shifted up by; signed values skip this step and are used as unpacked.
                if (aRegister.type != "signed")
                {
                    var _tmpVal2 = Utils.GetValueFromMask(wTempValue, iMask);
                    int _offset = (int)(nbBytes * 8 - 1 + 8 * iByteNb - aStartBit) - (aRegister.bit_length - 1);
                    wTempValue = GetUnsignedValue(_tmpVal2, _offset);
                }

                // Raw value times res plus offset: raw 200 with res 0.1 and offset -40 gives
                // -20.0.
                wTempValue = DecodedGetScaledValue(wTempValue, aRegister);
            }

            var wRes = CheckDecodeParam(ref wTempValue, aRegister, ref wBadParams);

            // A value that fails its check is left out of the result.
            if (wRes) aFrameParams[aRegister.name] = wTempValue;

            return (wBadParams.Count == 0);
        }


        /// <summary>
        /// Shifts according to the boxed runtime type; byte, sbyte, short and ushort are promoted
        /// by C#, so their result is boxed as int. Any other type gives null.
        /// </summary>
        private object GetUnsignedValue(object iVal, int iOffset)
        {
            if (iVal is ushort) return (ushort)iVal >> iOffset;
            else if (iVal is short) return (short)iVal >> iOffset;
            else if (iVal is UInt32) return (UInt32)iVal >> iOffset;
            else if (iVal is Int32) return (Int32)iVal >> iOffset;
            else if (iVal is ulong) return (ulong)iVal >> iOffset;
            else if (iVal is Int64) return (Int64)iVal >> iOffset;
            else if (iVal is byte) return (byte)iVal >> iOffset;
            else if (iVal is sbyte) return (sbyte)iVal >> iOffset;
            else
                return null;
        }

        /// <summary>
        /// Checks range and then rewrites aValue into its output form (rounded decimal, enum name
        /// or bool). Returns true only when this register produced no message.
        /// </summary>
        private bool CheckDecodeParam(ref object aValue, ConfigRegister aRegister, ref List<string> wBadParams)
        {
            List<string> _tmpBadParams = new List<string>();

            // Array values must come as List<object> or object[]; anything else throws.
            if (aRegister.type == "array")
            {
                object[] iValues;
                if (aValue is List<object>)
                {
                    List<object> iValList = (List<object>)aValue;
                    iValues = iValList.ToArray();
                }
                else if (aValue is object[])
                {
                    iValues = (object[])aValue;
                }
                else
                    throw new BCLException(ErrorCode.TECH_BPIP_PARSER_ERROR, "Value not available : Expected array value");

                if (aRegister.array_length < iValues.Length)
                    _tmpBadParams.Add(string.Format("The string {0} is too long. Max length : {1}", aRegister.name, aRegister.array_length));
                else
                {
                    // Each of the array_length elements is compared in decimal against min and
                    // max.
                    for (int i = 0; i < aRegister.array_length; i++)
                    {
                        if (Convert.ToDecimal(iValues[i]) < Convert.ToDecimal(aRegister.min))
                            _tmpBadParams.Add(string.Format("{0} parameter is below minimal {1} value", aRegister.name, aRegister.min));
                        else if (Convert.ToDecimal(iValues[i]) > Convert.ToDecimal(aRegister.max))
                            _tmpBadParams.Add(string.Format("{0} parameter is over maximal {1} value", aRegister.name, aRegister.max));
                    }
                }
            }
            else
            {
                if (Convert.ToDecimal(aValue) < Convert.ToDecimal(aRegister.min))
                    _tmpBadParams.Add(string.Format("{0} parameter is below minimal {1} value", aRegister.name, aRegister.min));
                else if (Convert.ToDecimal(aValue) > Convert.ToDecimal(aRegister.max))
                    _tmpBadParams.Add(string.Format("{0} parameter is over maximal {1} value", aRegister.name, aRegister.max));

                // Values are rounded to as many places as the resolution's text has after its
                // separator: res 0.01 gives 2, so 12.3456 becomes 12.35. Both comma and dot are
                // handled because Convert.ToString follows the current culture.
                if (aRegister.res < 1)
                {
                    string iDecimals = string.Empty;
                    var iVal = Convert.ToString(aRegister.res);

                    if (iVal.IndexOf(",") != -1)
                        iDecimals = iVal.Split(",")[1];
                    else if (iVal.IndexOf(".") != -1)
                        iDecimals = iVal.Split(".")[1];

                    var iDecimalsNb = iDecimals.Length;
                    aValue = Math.Round(Convert.ToDecimal(aValue), iDecimalsNb);
                }
            }

            if (aRegister.type == "enum")
            {
                // The rounded number is looked up in the register's enum and replaced by the
                // matching entry's name.
                var iTmpEnum = GetEnumValue(aRegister.enum_id, Convert.ToInt64(aValue));

                if (iTmpEnum == null)
                    _tmpBadParams.Add(string.Format("The parameter {0} has an unknown enum value: {1}"
                   , aRegister.name, aValue));
                else
                    aValue = iTmpEnum.name;
            }
            else if (aRegister.type == "bool")
            {
                // Only exactly 1 gives true; every other number gives false.
                aValue = Convert.ToInt64(aValue) == 1;
            }

            // Messages are appended to the caller's shared list so Decode can report all of a
            // frame's problems together.
            wBadParams.AddRange(_tmpBadParams);

            return (_tmpBadParams.Count == 0);
        }

        /// <summary>
        /// Inverse of GetEncodeScaledValue: raw 5 with res 0.5 and offset 10 gives 12.5.
        /// </summary>
        private decimal DecodedGetScaledValue(object aValue, ConfigRegister aRegister)
        {
            decimal iResolution = aRegister.res;
            decimal iOffsetVal = aRegister.offset;

            decimal wRes = Convert.ToDecimal(aValue);
            wRes *= iResolution;
            wRes += iOffsetVal;

            return wRes;

        }
        #endregion

        #endregion
    }
}
