/*
 * Holds the server's handshake reply: service version, session ID, and the contract's method list
 * kept as serialized bytes. Methods decodes those bytes on first read, with a double-checked lock
 * so concurrent readers decode once, and returns null when no bytes were sent, which
 * RemotingClient takes as keeping its cached list. SessionID is settable so a later handshake can
 * refresh it in place.
 */
using System;
using System.Collections.Generic;

using Garberex.Serialization;

namespace Garberex.DataComm.Remoting
{
    internal class RemotingLoginResultValue
    {
        byte[] _methodsBytes;

        [NonSerialized]
        List<MethodSyncInfo> _Methods;
        int _ServiceVersion;
        string _SessionID;

        public List<MethodSyncInfo> Methods
        {
            get
            {
                if(_Methods == null && _methodsBytes != null) lock(this)
                    {
                        if(_Methods == null && _methodsBytes != null)
                        {
                            _Methods = RemotingShare.Formatter.FastReadBytes<List<MethodSyncInfo>>(_methodsBytes);
                        }
                    }

                return _Methods;
            }
        }

        public int ServiceVersion => _ServiceVersion;

        public string SessionID
        {
            get => _SessionID;
            set => _SessionID = value;
        }

        RemotingLoginResultValue() { }

        internal RemotingLoginResultValue(int serviceVersion, string sessionID, byte[] methodsBytes)
        {
            this._ServiceVersion = serviceVersion;
            this._SessionID = sessionID;
            this._methodsBytes = methodsBytes;
        }
    }
}
