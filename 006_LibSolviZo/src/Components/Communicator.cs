/*
 * Sits between callers and a device link. Named data items are turned into protocol frames by a
 * Bpip instance and sent over a Ptp transport, and the decoded replies are mapped back to the
 * caller's names. Init connects the transport to the link and loads the dictionary files into
 * Bpip. Connect opens the link and, when a positive echo period is set, starts a timer that keeps
 * sending echoes. GetData, GetIndexedData, SetData and SendCommand refuse to run unless the link
 * reports connected. Reads and writes group items under the frame with the fewest dependencies,
 * and every data exchange goes through query, which encodes, sends and decodes one frame.
 */
using LibSolviZo.Helpers;
using LibSolviZo.Interfaces;
using LibSolviZo.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace LibSolviZo.Components
{
    internal class Communicator
    {
        /// <summary>
        /// Protocol dictionary: resolves names to ids and frames, lists frame dependencies, and
        /// encodes and decodes frames.
        /// </summary>
        readonly Bpip _Bpip;
        /// <summary>
        /// Transport that owns the physical link; query hands it encoded bytes and gets the raw
        /// reply back.
        /// </summary>
        readonly Ptp _Ptp;
        /// <summary>
        /// Echo period handed to System.Timers.Timer as its interval, which that class reads in
        /// milliseconds; zero or less means no periodic echo. Init resets it to 0.
        /// </summary>
        int _Periodic_echo;
        /// <summary>
        /// Current periodic echo timer, or null when none was started; Echo replaces it on each
        /// call.
        /// </summary>
        Timer _Periodic_timer;
        /// <summary>
        /// May stay null; Log checks it, so calls made before Init simply log nothing.
        /// </summary>
        BCLLogger _Logger;

        /// <summary>
        /// Data ids checked in InternalGetData; a requested id found here sets the ASCII flag
        /// there.
        /// </summary>
        public readonly int[] StringAsciiIdentifierId = { 0x70, 0x71, 0x73, 0x308, 0x309, 0x36D, 0x36A, 0x3cb };
        /// <summary>
        /// Data ids whose output entries InternalGetData overwrites with the data name itself once
        /// the reads are done.
        /// </summary>
        public readonly int[] CharIdentifierId = { 0x62 };

        /// <summary>
        /// Only creates the two collaborators; the logger, link and dictionary files are supplied
        /// later through Init.
        /// </summary>
        public Communicator()
        {
            _Ptp = new Ptp();
            _Bpip = new Bpip();
        }

        #region Public functions

        /// <summary>
        /// Stores the logger, initializes the transport on the given link, loads the dictionary and
        /// refinement files into Bpip, then clears the echo state. A BCLException from any step
        /// comes back as a BCLResponse carrying its error code and message, while any other
        /// exception propagates. Success returns a default BCLResponse.
        /// </summary>
        public BCLResponse Init(IPhysicalLink pLink, BCLLogger pLogger, string pDictionaryPath, string pRefinementPath)
        {
            try
            {
                _Logger = pLogger;
                _Ptp.Init(pLink, _Logger, null);
                _Bpip.Init(pDictionaryPath, pRefinementPath, _Logger);
                _Periodic_echo = 0;
                _Periodic_timer = null;

                return new BCLResponse();
            }
            catch (BCLException e) { return new BCLResponse(e.Error, e.Message); }
            catch (Exception e) { throw e; }
        }
        /// <summary>
        /// Returns the transport's result. The echo timer starts only when the link opened and a
        /// positive period is set, so a failed connect leaves no timer running.
        /// </summary>
        public bool Connect()
        {
            try
            {
                bool res = _Ptp.Connect();
                if (res && (_Periodic_echo > 0))
                {
                    Log(LocalLogLevel.Level1, "Connect", $"Starting periodic echo with period = {_Periodic_echo.ToString()} s");
                    _Periodic_timer = new Timer(_Periodic_echo);
                    // Each tick calls Echo, which stops this timer and creates a new one, so
                    // echoes keep following one another at the set period.
                    _Periodic_timer.Elapsed += periodic_echo;
                    _Periodic_timer.Start();
                }
                return res;
            }
            catch (Exception e) { throw e; }
        }
        /// <summary>
        /// Closes any echo timer first, then returns the transport's disconnect result.
        /// </summary>
        public bool Disconnect()
        {
            try
            {
                // stop periodic echo
                if (_Periodic_timer != null)
                {
                    _Periodic_timer.Close();
                    Log(LocalLogLevel.Level1, "Disconnect", $"Stopping periodic echo");
                }

                return _Ptp.Disconnect();
            }
            catch (Exception e) { throw e; }
        }
        public bool IsConnected()
        {
            try { return _Ptp.IsConnected(); }
            catch (Exception e) { throw e; }
        }
        /// <summary>
        /// Passes the parameters straight to the transport and returns true whenever that call does
        /// not throw.
        /// </summary>
        public bool Configure(IEnumerable<KeyValuePair<string, object>> pParams)
        {
            try
            {
                _Ptp.Configure(pParams);
                return true;
            }
            catch (Exception e) { throw e; }
        }
        /// <summary>
        /// Stopping and recreating the timer on every echo means the next periodic echo is counted
        /// from this one, whether a caller or the timer itself sent it. The returned result comes
        /// from the transport's echo.
        /// </summary>
        public bool Echo()
        {
            try
            {
                Log(LocalLogLevel.Level1, "Echo", "Sending echo");
                _Periodic_timer?.Stop();
                if (_Periodic_echo > 0)
                {
                    _Periodic_timer = new Timer(_Periodic_echo);
                    _Periodic_timer.Elapsed += periodic_echo;
                    _Periodic_timer.Start();
                }
                return _Ptp.Echo();
            }
            catch (Exception e) { throw e; }
        }

        /// <summary>
        /// Like GetData, but pIds are passed on as index values and the dictionary is returned as
        /// is, even when empty.
        /// </summary>
        public object GetIndexedData(List<string> pData, IEnumerable<KeyValuePair<string, object>> pIds)
        {
            try
            {
                // A disconnected link throws USE_ERROR before anything is encoded; the catch
                // rethrows it unchanged.
                if (!IsConnected())
                    throw new BCLException(ErrorCode.USE_ERROR, "BPIP_BEFOR_CONNECT");

                return InternalGetData(pData, pIds);
            }
            catch (Exception e) { throw e; }
        }
        /// <summary>
        /// Returns the name-to-value dictionary from InternalGetData, or null when it is empty.
        /// Items whose alias was missing from a frame reply map to the string "KO".
        /// </summary>
        public object GetData(IEnumerable<string> pListData)
        {
            if (!IsConnected())
                throw new BCLException(ErrorCode.USE_ERROR, "BPIP_BEFOR_CONNECT");

            try
            {
                var res = InternalGetData(pListData);
                if (res is Dictionary<string, object>)
                {
                    Dictionary<string, object> res_dict = (Dictionary<string, object>)res;
                    if (res_dict.Count == 0) return null;
                    return res;
                }
                return null;
            }
            catch (Exception e) { throw e; }
        }
        /// <summary>
        /// Returns one entry per written item, keyed by the caller's original name. The value is
        /// true when the reply to its write frame has Error Code "OK". Failures inside come back as
        /// TECH_ERROR BCLExceptions.
        /// </summary>
        public Dictionary<string, object> SetData(IEnumerable<KeyValuePair<string, object>> pListData)
        {
            if (!IsConnected())
                throw new BCLException(ErrorCode.USE_ERROR, "BPIP_BEFOR_CONNECT");

            try
            {
                return InternalSetData(pListData);
            }
            catch (Exception e) { throw e; }
        }
        public IEnumerable<KeyValuePair<string, object>> SendCommand(string command, IEnumerable<KeyValuePair<string, object>> idx = null)
        {
            if (!IsConnected())
                throw new BCLException(ErrorCode.USE_ERROR, "BPIP_BEFOR_CONNECT");

            try
            {
                string result_key = command;
                // A command that exactly matches a frame alias is rewritten: the lowercased
                // command has the alias replaced by the frame's command and subcommand names. For
                // example, alias "reset" with names "sys" and "rst" gives "sys rst".
                if (_Bpip.Frames.Exists(x => x.alias == command))
                {
                    BpipFrame frame = _Bpip.Frames.Find(x => x.alias.ToLower() == command.ToLower());
                    if (frame != null)
                    {
                        result_key = command.ToLower().Replace(frame.alias.ToLower(), $"{frame.data.cmd_name} {frame.data.scmd_name}");
                    }
                }

                // Index values are copied into a new dictionary because query takes a Dictionary;
                // a duplicate key in idx makes Add throw.
                Dictionary<string, object> index_params = new Dictionary<string, object>();
                if (idx != null)
                {
                    foreach (var ele in idx) index_params.Add(ele.Key, ele.Value);
                }

                var res = query(result_key, index_params);
                var dict_ret = new Dictionary<string, object>();
                // The result holds one entry, result_key mapped to whether the reply's Error Code
                // is "OK". It stays empty when query returned null or an empty reply.
                if (res != null && ((Dictionary<string, object>)res).Count > 0)
                {
                    dict_ret.Add(result_key, (string)((Dictionary<string, object>)res)["Error Code"] == "OK");
                }
                return dict_ret;
            }
            catch (Exception e) { throw e; }
        }
        #endregion

        /// <summary>
        /// Turns a stored caller name back into the key used in SetData's output.
        /// </summary>
        private string FormatOutDictResult(Object aCmd)
        {
            return aCmd.ToString();
        }

        /// <summary>
        /// Builds and sends write frames for name/value pairs in three passes. First it picks a
        /// write frame for each item. Next it drops pending dependencies that the caller's own
        /// items supply. Last it sends each chosen frame and reports its status against every
        /// caller item the frame depends on. Names with no data id are skipped without error. Any
        /// exception, USE_ERROR ones included, is logged and rethrown as a TECH_ERROR BCLException
        /// with the same message.
        /// </summary>
        private Dictionary<string, object> InternalSetData(IEnumerable<KeyValuePair<string, object>> pListData)
        {
            Dictionary<string, object> output = new Dictionary<string, object>();

            List<string> readFrames = new List<string>();
            long? read_pindex = null;
            long write_pindex = 0;

            try
            {
                List<int> read_pindex_list = new List<int>();

                // check pdata
                if (pListData == null)
                {
                    Log(LocalLogLevel.Level0, "SetData", "pListData cannot be null");
                    throw new BCLException(ErrorCode.USE_ERROR, "MISSING_PLIST_DATA");
                }

                List<int> write_pindex_list = new List<int>();

                // pdata list given 
                Dictionary<string, object> dic = new Dictionary<string, object>();

                // reverse dict to easilly map given cmd with initial dat used
                Dictionary<int, string> identified_cmds = new Dictionary<int, string>();
                
                List<Dictionary<string, object>> cmds_with_data = new List<Dictionary<string, object>>();

                bool d_concurrentF2D = false;
                // Names are normalized as formatData does and then lowercased, e.g. "Foo_Bar"
                // becomes "foo bar". dic maps that form back to the caller's key so the output can
                // use the original spelling.
                foreach (KeyValuePair<string, object> item in pListData)
                {
                    string dat = item.Key;
                    object value = item.Value;
                    int? id = getDataId(dat);
                    if (id.HasValue)
                    {
                        string formatted_data = formatData(dat).ToLower();
                        cmds_with_data.Add(new Dictionary<string, object> { { formatted_data, value } });
                        dic[formatted_data] = dat;
                        identified_cmds[id.Value] = formatted_data;
                    }
                }

                d_concurrentF2D = true;

                Dictionary<long, Dictionary<string, object>> write_ordereddict = new Dictionary<long, Dictionary<string, object>>();
                List<string> augmented_deps = new List<string>();
                // filterCmds is recomputed over the whole list for each item. It returns, per
                // item, the write frames left after redundant ones are dropped.
                foreach (Dictionary<string, object> d in cmds_with_data)
                {
                    foreach (string dat in d.Keys)
                    {
                        Dictionary<object, List<int>> filters_ret = (Dictionary<object, List<int>>)filterCmds(cmds_with_data);
                        List<int> _cmds = filters_ret[dat];
                        Log(LocalLogLevel.Level1, "SetData", $"cmds for {dat} is {Utils.RenderListValues(_cmds)}");
                        if (_cmds != null)
                        {
                            List<int> _cmds_deps_len = _cmds.Select(cmd => _Bpip.GetFrameDependencies(cmd).Count()).ToList();
                            // Among the candidates the frame with the fewest dependencies wins,
                            // the first one on a tie. For example, candidates [20, 21] with 4 and
                            // 2 dependencies pick 21.
                            int _index_of_shortest_cmd = _cmds_deps_len.IndexOf(_cmds_deps_len.Min());

                            // handling giver index_list given in call parameteres
                            if (!augmented_deps.Contains(dat.ToLower()) || (read_pindex_list.Count() > 0))
                            {
                                // The frame joins the send list only when this item, under its own
                                // name or its reference name, is not already a dependency of a
                                // frame picked earlier. The frame's dependencies are then queued
                                // in readFrames.
                                string ref_name = _Bpip.GetDataNameFromAlias(dat);
                                if (((ref_name == null) || !augmented_deps.Contains(ref_name.ToLower())) || (read_pindex_list.Count > 0))
                                {
                                    // pick frame with few dependencies, to avoid exhaustive message length
                                    write_pindex_list.Add(_cmds[_index_of_shortest_cmd]);
                                    readFrames.AddRange((IEnumerable<string>)_Bpip.GetFrameDependencies(write_pindex_list[write_pindex_list.Count - 1]));
                                    augmented_deps.AddRange(((List<string>)_Bpip.GetFrameDependencies(write_pindex_list[write_pindex_list.Count - 1])).Select(x => x.ToLower()).ToList());
                                }
                            }

                            // Items are grouped under their chosen frame, so one frame carries all
                            // its values. The same item twice under one frame throws USE_ERROR.
                            if (!write_ordereddict.ContainsKey(_cmds[_index_of_shortest_cmd]))
                            {
                                write_ordereddict[_cmds[_index_of_shortest_cmd]] = new Dictionary<string, object> { { dat, d[dat] } };
                            }
                            else
                            {
                                if (write_ordereddict[_cmds[_index_of_shortest_cmd]].Keys.Contains(dat))
                                {
                                    throw new BCLException(ErrorCode.USE_ERROR, "This tool doesnt support multiple indexed call for same command");
                                }
                                write_ordereddict[_cmds[_index_of_shortest_cmd]].Add(dat, d[dat]);
                            }
                        }
                        else
                        {
                            Log(LocalLogLevel.Level0, "SetData", $"Failed to identify write frame to send for data \"\"\"{dat}\"\"\"");
                            throw new BCLException(ErrorCode.TECH_ERROR, "Failed to identify write frame to send");
                        }
                    }
                }
                // The flag is true at this point, so the HashSet branch runs and duplicate
                // dependency names are dropped.
                if (d_concurrentF2D)
                {
                    readFrames = new HashSet<string>(readFrames).ToList();
                }
                else
                {
                    readFrames = readFrames.ToList();
                }
                // augmented_deps is rebuilt as the lowercased twin of readFrames, so one index
                // removes the same entry from both lists below.
                augmented_deps = (from x in readFrames select x.ToLower()).ToList();

                foreach (Dictionary<string, object> dict_of_data in cmds_with_data)
                {
                    foreach (string dat in dict_of_data.Keys)
                    {
                        string formatted_dat = dat;
                        // A dependency the caller supplies, under its own name or under the
                        // reference name its alias maps to, is removed from the pending list. The
                        // alias case also maps the reference name in dic to the caller's key, so
                        // the output lookup below still finds it.
                        if (!augmented_deps.Contains(dat))
                        {
                            string ref_name = _Bpip.GetDataNameFromAlias(dat);
                            if (ref_name != null)
                            {
                                ref_name = ref_name.ToLower();
                                dic[ref_name] = dic[dat];
                                formatted_dat = ref_name;
                            }
                        }

                        if (augmented_deps.Contains(formatted_dat))
                        {
                            int index = augmented_deps.IndexOf(formatted_dat);
                            readFrames.RemoveAt(index);
                            augmented_deps.RemoveAt(index);
                        }
                    }
                }

                // Dependencies still pending are only logged, and the list is then emptied, so the
                // send branch below runs either way.
                if (readFrames.Count > 0)
                {
                    foreach (var t in Utils.Zip(write_pindex_list, read_pindex_list.ToList()))
                    {
                        long? rpidx = t.Item1;
                        long wpidx = t.Item2;
                        Log(LocalLogLevel.Level1, "SetData", $"Identified given index ({rpidx}) as {wpidx} parameter");
                    }
                    readFrames = new List<string>();
                }

                if (readFrames.Count == 0)
                {
                    if (d_concurrentF2D)
                    {
                        write_pindex_list = new List<int>(write_pindex_list);
                    }
                    // The zip pairs write frames with the read index list, which is always empty
                    // here. So the loop only sends anything if Utils.Zip pads the shorter list.
                    // Item1 comes from the read index list (null past its end) and Item2, from the
                    // write list, is the frame id.
                    foreach (var t in Utils.Zip(write_pindex_list, read_pindex_list.ToList()))
                    {
                        read_pindex = t.Item1;
                        write_pindex = t.Item2;
                        var query_params = new Dictionary<string, object>();
                        // Every value grouped under this frame becomes a query parameter, and the
                        // frame id as text is the command passed to query.
                        write_ordereddict[write_pindex].ToList().ForEach(x => query_params.Add(x.Key, x.Value));
                        Dictionary<string, object> query_out = (Dictionary<string, object>)query(write_pindex.ToString(), query_params);
                        IEnumerable<object> deps_of_wpindex = _Bpip.GetFrameDependencies(write_pindex, false);

                        // Each dependency of the frame that names a caller item gets the frame's
                        // status: true when the reply's Error Code is "OK", false when query
                        // returned null. For example, a frame depending on "foo bar", written for
                        // caller key "Foo_Bar", yields output["Foo_Bar"] = true on an OK reply.
                        foreach (string dep in _Bpip.GetFrameDependencies(write_pindex, false).Select(x => ((string)x).ToLower()).ToList())
                        {
                            if (dic.ContainsKey(dep))
                            {
                                string res = FormatOutDictResult(dic[dep]);
                                if (query_out != null)
                                {
                                    output[res] = ((string)query_out["Error Code"] == "OK");
                                }
                                else
                                {
                                    output[res] = false;
                                }
                            }
                        }
                    }
                }
                else
                {
                    Log(LocalLogLevel.Level0, "SetData", $"Can not send write frame, missing dependencies : dependency list=[{readFrames}]");
                    throw new BCLException(ErrorCode.TECH_ERROR, "Can not send write frame");
                }
            }
            catch (Exception e)
            {
                Log(LocalLogLevel.Level0, "SetData", $"SetData failed with error {e.Message}");
                throw new BCLException(ErrorCode.TECH_ERROR, e.Message);
            }

            return output;
        }
        /// <summary>
        /// Reads named items. Each name is resolved to a data id and a read frame, items sharing a
        /// frame are read with one query, and each reply value is stored under the caller's name.
        /// Unknown names, items with no read frame and duplicate results throw BCLException, which
        /// the catch logs and rethrows unchanged.
        /// </summary>
        private object InternalGetData(IEnumerable<string> data_list, IEnumerable<KeyValuePair<string, object>> idx = null)
        {
            // Working copies of the inputs; a null idx becomes an empty dictionary.
            if (idx != null)
            {
                idx = new Dictionary<string, object>(idx);
            }
            else
            {
                idx = new Dictionary<string, object>();
            }

            bool concurrent_frames_to_data = true;
            string d_byte = null;

            if (data_list != null)
            {
                data_list = new List<string>(data_list);
            }

            List<int> read_frames = new List<int>();
            Dictionary<string, object> output_dict = new Dictionary<string, object>();
            Dictionary<int, string> formated_data_dict = new Dictionary<int, string>();

            bool d_asciiEncoding = false;
            bool d_charEncoding = false;

            try
            {
                // Every name must resolve to a data id, or the whole call fails with
                // UNRECOGNIZED_DATA before anything is sent.
                foreach (string adata in data_list)
                {
                    int? id = getDataId(adata);
                    if (id.HasValue)
                    {
                        int data_id = id.Value;
                        formated_data_dict[data_id] = adata;
                        d_asciiEncoding = StringAsciiIdentifierId.Contains(data_id);
                        d_charEncoding = CharIdentifierId.Contains(data_id);
                    }
                    else
                    {
                        Log(LocalLogLevel.Level1, "internalGetData", $"Unable to find data id for \"\"\"{adata}\"\"\"");
                        throw new BCLException(ErrorCode.USE_ERROR, "UNRECOGNIZED_DATA");
                    }
                }

                // pick read command to send
                Dictionary<object, List<string>> write_ordereddict = new Dictionary<object, List<string>>();
                foreach (string it in (from x in data_list select formatData(x).ToLower()).ToList())
                {
                    DataFrame item = _Bpip.GetFrameForData(it);
                    int read_command = 0;
                    if (item != null)
                    {
                        // pick read command to send
                        if (item.read != null)
                        {
                            // A read frame already chosen for an earlier item is reused when this
                            // item can also be read through it, so several items share one query.
                            // Otherwise the frame with the fewest dependencies is picked, e.g.
                            // read [5, 7] with 3 and 1 dependencies picks 7.
                            IEnumerable<int> cmd_intersec = item.read.Intersect(read_frames);
                            if (cmd_intersec.Any() & concurrent_frames_to_data)
                            {
                                read_command = cmd_intersec.ElementAt(0);
                            }
                            else
                            {
                                List<int> cmds_deps_len = (from cmd in item.read select _Bpip.GetFrameDependencies(cmd).Count()).ToList();
                                // With an empty read list no frame is added, and the item is
                                // grouped under key 0.
                                if (item.read.Count > 0)
                                {
                                    read_command = item.read[cmds_deps_len.IndexOf(cmds_deps_len.Min())];
                                    read_frames.Add(read_command);
                                }
                            }
                            // write_ordereddict maps each read frame to the lowercased names it
                            // will answer for.
                            if (!write_ordereddict.ContainsKey(read_command))
                            {
                                write_ordereddict[read_command] = new List<string>();
                            }
                            write_ordereddict[read_command].Add(it);
                        }
                        else
                        {
                            Log(LocalLogLevel.Level0, "internalGetData", $"Failed to find read frame to send for data \"\"\"{it}\"\"\"");
                            throw new BCLException(ErrorCode.TECH_ERROR, "CANNOT_FIND_READ_FRAME");
                        }
                    }
                    else
                    {
                        Log(LocalLogLevel.Level0, "internalGetData", $"Failed to identify read frame to send for data \"\"\"{it}\"\"\"");
                        throw new BCLException(ErrorCode.TECH_ERROR, "CANNOT_IDENTIFY_READ_FRAME");
                    }
                }

                // The idx values are cast to int, so any index value that is not an int throws.
                // Item1 is the index value (null past its end), read as param, and Item2 is the
                // read frame.
                foreach (var tmp in Utils.Zip(read_frames, ((Dictionary<string, object>)idx).Values.ToList().Select(s => (int)s).ToList()))
                {
                    // A non-null index fills the frame's dependencies as parameters: the i-th
                    // dependency takes the i-th idx value, and any dependency past the idx count
                    // takes param itself. A null index sends the frame with no parameters.
                    object param = tmp.Item1;
                    int rf = tmp.Item2;
                    Dictionary<string, object> query_params = new Dictionary<string, object>();
                    IEnumerable<object> deps_of_frame = _Bpip.GetFrameDependencies(rf, false);
                    object query_result = null;

                    if (param != null)
                    {
                        if (param is System.Collections.DictionaryBase)
                        {
                            Dictionary<object, string> tmp_param = (Dictionary<object, string>)param;
                            if (deps_of_frame.Count() == tmp_param.Values.Count)
                            {
                                foreach (var dep in deps_of_frame)
                                {
                                    if (tmp_param.ContainsKey(dep.ToString()))
                                    {
                                        query_params[dep.ToString()] = tmp_param[dep.ToString()];
                                    }
                                    else
                                    {
                                        Log(LocalLogLevel.Level0, "internalGetData", $"Error missing \"\"\"{dep.ToString()}\"\"\" in given parameters {param} ");
                                        throw new BCLException(ErrorCode.TECH_ERROR, "Error missing \"\"\"{0}\"\"\" in given parameters {1}");
                                    }
                                }
                            }
                            else
                            {
                                Log(LocalLogLevel.Level0, "internalGetData", $"Error dependency list len {deps_of_frame} != {tmp_param.Values}");
                                throw new BCLException(ErrorCode.TECH_ERROR, "LIST_LENGHT_ERROR");
                            }
                        }
                        else
                        {
                            int i = 0;
                            foreach (var dep in deps_of_frame)
                            {
                                if (((Dictionary<string, object>)idx).Values.Count > i)
                                {
                                    query_params[dep.ToString()] = ((Dictionary<string, object>)idx).Values.ElementAtOrDefault(i);
                                }
                                else
                                {
                                    query_params[dep.ToString()] = param;
                                }
                                i++;
                            }
                        }
                        query_result = query(rf.ToString(), query_params);
                    }
                    else
                    {
                        query_result = query(rf.ToString(), null);
                    }

                    // The reply status is read once per frame. Each requested item grouped under
                    // this frame is then looked up by its alias name in the decoded reply.
                    Dictionary<string, object> d_query_results_dict = query_result == null ? null : (Dictionary<string, object>)query_result;
                    if (d_query_results_dict != null)
                    {
                        bool d_cmdStatus = Convert.ToString(d_query_results_dict["Error Code"]) == "OK";

                        // result check for indexed data
                        foreach (string adata in data_list)
                        {
                            if (!write_ordereddict.Keys.Contains(rf))
                            {
                                continue;
                            }
                            if (!write_ordereddict[rf].Contains(formatData(adata).ToLower()))
                            {
                                continue;
                            }
                            string data_alias = _Bpip.GetDataNameFromAlias(formatData(adata));
                            
                            Log(LocalLogLevel.Level1, "internalGetData", $"alias for \"\"\"{formatData(adata)}\"\"\" is \"\"\"{data_alias}\"\"\"");

                            // An item whose alias is missing from the reply is reported as the
                            // string "KO" instead of failing the call.
                            if (!d_query_results_dict.ContainsKey(data_alias))
                            {
                                output_dict[adata] = "KO";
                                continue;
                            }
                            object query_output = d_query_results_dict[data_alias];

                            if (param is System.Collections.DictionaryBase)
                            {
                                var dict_param = (Dictionary<string, object>)param;
                                output_dict = Utils.Merge(new List<Dictionary<string, object>> { output_dict, dict_param });
                            }

                            // On an OK status the value is stored under the caller's name; on any
                            // other status it is left out. In both cases a name already present in
                            // the output throws MULTIPLE_COMMANDS.
                            if (d_cmdStatus)
                            {
                                if (output_dict.Keys.Contains(adata))
                                {
                                    Log(LocalLogLevel.Level0, "internalGetData", "Muliple Indexed commands are not supported");
                                    throw new BCLException(ErrorCode.USE_ERROR, "MULTIPLE_COMMANDS");
                                }
                                output_dict[adata] = query_output;
                            }
                            else
                            {
                                if (output_dict.Keys.Contains(adata))
                                {
                                    Log(LocalLogLevel.Level0, "internalGetData", "Muliple Indexed commands are not supported");
                                    throw new BCLException(ErrorCode.USE_ERROR, "MULTIPLE_COMMANDS");
                                }
                            }
                        }
                    }
                }

                // if char encoding
                if (output_dict != null)
                {
                    // When the char flag is set, each requested char id has its output entry set
                    // to the item's own name string, replacing the value read.
                    if (d_charEncoding)
                    {
                        foreach (int key in CharIdentifierId)
                        {
                            if (formated_data_dict.ContainsKey(key))
                            {
                                d_byte = formated_data_dict[key];
                                output_dict[d_byte] = d_byte;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log(LocalLogLevel.Level0, "internalGetData", $"__internalGetData failed with error {e}");
                throw e;
            }

            return output_dict;
        }
        /// <summary>
        /// Null when the dictionary has no id for the name after formatData.
        /// </summary>
        private int? getDataId(object aData) { return _Bpip.GetDataId(formatData(aData)); }
        /// <summary>
        /// Underscores become spaces, e.g. "foo_bar" gives "foo bar". Case is left as is, so
        /// callers lowercase when they need to.
        /// </summary>
        private string formatData(object aData) { return aData.ToString().Replace("_", " "); }
        /// <summary>
        /// Encodes the command and parameters, sends the bytes through the transport and returns
        /// the decoded field dictionary. When encoding yields null or no bytes, nothing is sent and
        /// null is returned, which callers treat as a failed reply.
        /// </summary>
        private object query(string command, Dictionary<string, object> parameters)
        {
            Log(LocalLogLevel.Level1, "query", $"query cmd={command} query={Utils.RenderDictionnaryValues(parameters)}");
            // send query 
            object query_result = null;
            IEnumerable<byte> r = _Bpip.Encode(command, parameters, false);
            if (r != null && r.Any())
            {
                IEnumerable<byte> resp = _Ptp.Send(r);
                ValueTuple<int, string, Dictionary<string, object>> result = _Bpip.Decode(resp);
                int cmd0 = result.Item1;
                string scmd = result.Item2;
                Dictionary<string, object> query_result_tmp = result.Item3;
                query_result = query_result_tmp;
            }

            return query_result;
        }
        /// <summary>
        /// Timer callback; runs Echo, which also schedules the next tick.
        /// </summary>
        private void periodic_echo(object source, ElapsedEventArgs e)
        {
            try { Echo(); }
            catch (Exception exp) { throw exp; }
        }
        /// <summary>
        /// Maps each item name to the write frames that can carry it, after dropping frames whose
        /// items are all covered by a frame carrying at least as many. For each pair where the
        /// first list is at least as long, the first's items are stripped from the second list in
        /// place, and the second is marked when it empties. For example, frame 10 writes [a, b] and
        /// frame 11 writes [a]: 11 is emptied and dropped, giving a → [10] and b → [10]. Of two
        /// frames with the same items, the one reached first survives.
        /// </summary>
        private object filterCmds(List<Dictionary<string, object>> aDataDictList)
        {
            Dictionary<int, List<object>> used_cmds_dict = new Dictionary<int, List<object>>();

            // traverse command and extract plateform focused info for each cmd
            foreach (Dictionary<string, object> arrangedDict in aDataDictList)
            {
                foreach (string aData in arrangedDict.Keys)
                {
                    DataFrame df = _Bpip.GetFrameForData(aData);
                    if (!df.write.Any())
                    {
                        Log(LocalLogLevel.Level1, "filterCmds", $"Error: No cmd to write {aData} found");
                    }
                    foreach (long cmd in df.write)
                    {
                        int scmd = (int)cmd;
                        if (used_cmds_dict.ContainsKey(scmd))
                        {
                            used_cmds_dict[scmd].Add(aData);
                        }
                        else
                        {
                            used_cmds_dict[scmd] = new List<object> { aData };
                        }
                    }
                }
            }

            // identify and delete useless command
            List<object> uc = new List<object>();
            foreach (KeyValuePair<int, List<object>> data_used_dict in used_cmds_dict)
            {
                // read dict to extract key and submitted data
                int cmd_key = data_used_dict.Key;
                List<object> data_used = data_used_dict.Value;

                // iterate command keys
                foreach (KeyValuePair<int, List<object>> tmp_data_used_dict in used_cmds_dict)
                {
                    int tmp_cmd_key = tmp_data_used_dict.Key;
                    List<object> tmp_data_used = tmp_data_used_dict.Value;

                    // avoid auto comparison
                    if (tmp_cmd_key == cmd_key)
                    {
                        continue;
                    }

                    // if we are not studying the longest command then continue
                    if (data_used.Count < tmp_data_used.Count)
                    {
                        continue;
                    }

                    // if yes remove from longest list every id located in the "shorter" list 
                    foreach (object d in data_used)
                    {
                        if (tmp_data_used.Contains(d))
                        {
                            tmp_data_used.Remove(d);
                        }
                    }

                    // mark them to be deleted
                    if ((tmp_data_used.Count == 0) && (!uc.Contains(tmp_cmd_key)))
                    {
                        uc.Add(tmp_cmd_key);
                    }
                }
            }

            // delete cmd marked 
            foreach (int cmd_key in uc)
            {
                used_cmds_dict.Remove(cmd_key);
            }

            // reverse dict to add command that can address __data "unitary" 
            Dictionary<object, List<int>> data_cmd_dict = new Dictionary<object, List<int>>();
            foreach (KeyValuePair<int, List<object>> data_used_dict in used_cmds_dict)
            {
                // read dict found alone in the json tree with the key and value (here used in reversed)
                int cmd_key = data_used_dict.Key;
                List<object> datas = data_used_dict.Value;

                // traverse data listed in current cmd
                foreach (object data in datas)

                {
                    if (data_cmd_dict.ContainsKey(data))
                    {
                        data_cmd_dict[data].Add(cmd_key);
                    }
                    else
                    {
                        data_cmd_dict[data] = new List<int> { cmd_key };
                    }
                }
            }

            return data_cmd_dict;
        }

        /// <summary>
        /// Writes nothing when no logger was given.
        /// </summary>
        private void Log(LocalLogLevel level, string sOperation, string sTrace)
        {
            if (_Logger != null)
                _Logger.Log(level, "MCCB_Com", sOperation, sTrace);
        }
    }
}
