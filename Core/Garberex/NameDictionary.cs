using System;
using System.Collections.Generic;

namespace Garberex
{
    /// <summary>Values by name, with a lock object for callers that share it between threads.</summary>
    public class NameDictionary : Dictionary<string, object>
    {
        private readonly object _SyncRoot = new object();

        public NameDictionary() { }

        public NameDictionary(IEqualityComparer<string> comparer) : base(comparer) { }

        public object SyncRoot { get { return _SyncRoot; } }
    }
}
