/*
 * Puts a Parser and a Framer behind one facade: Init loads the dictionary and refinement files
 * into the parser, then initialises the framer with that parser, and every later call forwards to
 * one of the two. Call Init first, because the framer is set up from the parser's definitions.
 * Each forwarding method rethrows whatever the inner call throws. Only a BCLException raised
 * during Init is logged before it is rethrown.
 */
using LibSolviZo.Models;
using System;
using System.Collections.Generic;

namespace LibSolviZo.Components
{
    internal class Bpip
    {
        private readonly Parser _Parser;
        private readonly Framer _Framer;
        private BCLLogger _Logger;

        /// <summary>
        /// Returns the framer's own list object, so callers see and share the same instance.
        /// </summary>
        public List<BpipFrame> Frames
        {
            get { return _Framer.Frames; }
        }

        public Bpip()
        {
            _Framer = new Framer();
            _Parser = new Parser();
        }

        /// <summary>
        /// Returns false as soon as either step reports failure, and the framer is initialised only
        /// after the parser succeeds. A null logger is allowed and turns off logging.
        /// </summary>
        public bool Init(string pDictionaryFile, string pRefinementFile, BCLLogger pLogger = null)
        {
            try
            {
                _Logger = pLogger;
                if (!_Parser.Init(pDictionaryFile, pRefinementFile, _Logger)) return false;

                if (!_Framer.Init(_Parser,pLogger)) return false;

                return true;
            }
            catch (BCLException ex)
            {
                // Logged at Level0 under module BPIP and operation Init. Other exception types
                // pass through without a log entry.
                _Logger?.Log(LocalLogLevel.Level0, "BPIP", "Init", ex.Message);
                throw ex;
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// This and the next three accessors hand back the parser's collections unchanged, typed as
        /// plain objects.
        /// </summary>
        public IEnumerable<object> GetDictFrames()
        {
            try
            {
                return _Parser.DictFrames;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public IEnumerable<object> GetDictRegisters()
        {
            try
            {
                return _Parser.DictRegisters;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public IEnumerable<object> GetRefFrames()
        {
            try
            {
                return _Parser.RefFrames;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public IEnumerable<object> GetRefRegisters()
        {
            try
            {
                return _Parser.RefRegisters;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// The framer returns a tuple of command id, sending code, and data arguments keyed by
        /// string name.
        /// </summary>
        public (int commandId, string commandSendingCode, Dictionary<string, object> commandDataArgs) Decode(IEnumerable<byte> pEncodedFrame)
        {
            try
            {
                return _Framer.Decode(pEncodedFrame);
                
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// plsAResponse is passed to the framer to choose between encoding a response and encoding
        /// a request for the command.
        /// </summary>
        public IEnumerable<byte> Encode(object pCommand, Dictionary<string, object> pDataArgs, bool plsAResponse)
        {
            try
            {
                return _Framer.Encode(pCommand, pDataArgs, plsAResponse);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// The result is nullable and comes straight from the framer.
        /// </summary>
        public int? GetDataId(object pAliasName)
        {
            try
            {
                return _Framer.GetDataId(pAliasName);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public string GetDataNameFromAlias(string pAliasName)
        {
            try
            {
                return _Framer.GetDataNameFromAlias(pAliasName);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public DataFrame GetFrameForData(object pDataIdentifier)
        {
            try
            {
                return _Framer.GetFrameForData(pDataIdentifier);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// plsAResponse defaults to false when the caller leaves it out.
        /// </summary>
        public IEnumerable<object> GetFrameDependencies(object pCommand, bool plsAResponse = false)
        {
            try
            {
                return _Framer.GetFrameDependencies(pCommand, plsAResponse);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
