/*
 * Describes one server contract method by ident, name and parameter type names in a serialisable
 * form. The parameter Type objects are resolved from those names on first use, and only the
 * strings are serialised.
 */
using System;
using Garberex.DataComm.Remoting.Client;
using Garberex.DataComm.Remoting.Server;

namespace Garberex.DataComm.Remoting
{
    [Serializable]
    internal class MethodSyncInfo
    {
        public Int32 MethodIdent;
        public String MethodName;
        private String[] ParameterTypeStrings;
        /// <summary>
        /// Left out of serialisation, so a copy read from bytes resolves its types again on first
        /// access.
        /// </summary>
        [NonSerialized]
        private Type[] _ParameterTypes;

        public MethodSyncInfo()
        { }

        public MethodSyncInfo(int ident, String name, String[] parameterTypeStrings)
        {
            MethodIdent = ident;
            MethodName = name;
            ParameterTypeStrings = parameterTypeStrings;
        }

        public Type[] ParameterTypes
        {
            get
            {
                // Resolved once and then cached; Type.GetType(string) returns null for a name it
                // cannot load, which leaves a null entry in the array.
                if (_ParameterTypes == null)
                {
                    _ParameterTypes = new Type[ParameterTypeStrings.Length];
                    for (int i = 0; i < ParameterTypeStrings.Length; i++)
                        _ParameterTypes[i] = Type.GetType(ParameterTypeStrings[i]);
                }
                return _ParameterTypes;
            }
        }
    }
}
