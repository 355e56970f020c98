/*
 * Event data for InstanceCreating. A handler stores the service object in Instance, and
 * ServiceSetting.FindInstance rejects a null one.
 */
using System;

namespace Garberex.DataComm.Remoting.Server.Settings
{
    public class InstanceCreatingEventArgs : ServerEventArgs
    {
        private Object _Instance;

        public Object Instance
        {
            get { return _Instance; }
            set { _Instance = value; }
        }

        public InstanceCreatingEventArgs(IServer server)
            : base(server)
        { 
        }
    }
}
