/*
 * Holds one or two static values for each closed generic type, reading and writing every value
 * under a lock. Static fields of a generic class are separate for each set of type arguments, so
 * RemotingCacher<A> and RemotingCacher<B> keep independent values and locks.
 */
namespace Garberex.DataComm.vRemoting
{
    internal static class RemotingCacher<T>
    {
        /// <summary>
        /// In the two-argument class both properties share this lock, so reads and writes of
        /// Instance1 and Instance2 wait on each other.
        /// </summary>
        private static volatile object SyncObject = new object();

        private static T _Instance;
        /// <summary>
        /// Returns default(T) until a value is set; the lock covers each single get or set, not a
        /// get followed by a set.
        /// </summary>
        public static T Instance
        {
            get 
            {
                lock (SyncObject)
                {
                    return _Instance;
                }
            }
            set 
            {
                lock (SyncObject)
                {
                    _Instance = value;
                }
            }
        }
    }

    internal static class RemotingCacher<T1, T2>
    {
        private static volatile object SyncObject = new object();

        private static T1 _Instance1;
        public static T1 Instance1
        {
            get
            {
                lock (SyncObject)
                {
                    return _Instance1;
                }
            }
            set
            {
                lock (SyncObject)
                {
                    _Instance1 = value;
                }
            }
        }

        private static T2 _Instance2;
        public static T2 Instance2
        {
            get
            {
                lock (SyncObject)
                {
                    return _Instance2;
                }
            }
            set
            {
                lock (SyncObject)
                {
                    _Instance2 = value;
                }
            }
        }
    }
}
