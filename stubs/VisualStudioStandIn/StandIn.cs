// STAND-IN for Visual Studio, the host of the 022 XSqlModelGenerator add-in (Visual Studio is not
// here; only its interface types come from the served envdte/envdte80/CommandBars packages).
// A plain object plays each DTE object: its public members carry the names of the interface
// members 022 calls, and StandIn.Of<T> hands it out as that interface (a transparent proxy that
// forwards each call by name). Members 022 does not call are not there and throw if called.
using System;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace VisualStudioStandIn
{
    public class StandIn : RealProxy, IRemotingTypeInfo
    {
        private readonly object _Target;

        private StandIn(Type type, object target) : base(type)
        {
            _Target = target;
        }

        /// <summary>The plain object seen as the host interface T.</summary>
        public static T Of<T>(object target)
        {
            return (T)new StandIn(typeof(T), target).GetTransparentProxy();
        }

        /// <summary>The plain object behind a value handed out by Of, else the value itself.</summary>
        public static object Target(object value)
        {
            var proxy = value != null && RemotingServices.IsTransparentProxy(value) ? RemotingServices.GetRealProxy(value) as StandIn : null;
            return proxy == null ? value : proxy._Target;
        }

        public string TypeName { get; set; }

        /// <summary>COM objects answer casts to any of their interfaces; so does a stand-in.</summary>
        public bool CanCastTo(Type fromType, object o)
        {
            return fromType.IsInterface;
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            string name = call.MethodName;
            var type = _Target.GetType();
            // get_X / set_X are properties, get_Item is the indexer method Item; the rest are methods.
            MethodInfo method = type.GetMethod(name);
            if (method == null && (name.StartsWith("get_") || name.StartsWith("set_")))
            {
                var property = type.GetProperty(name.Substring(4));
                method = property == null ? type.GetMethod(name.Substring(4)) : name[0] == 'g' ? property.GetGetMethod() : property.GetSetMethod();
            }
            if (method == null && name == "GetEnumerator")
                method = type.GetMethod("GetEnumerator");
            if (method == null)
                return new ReturnMessage(new NotImplementedException("Visual Studio stand-in: " + type.Name + "." + name), call);
            try
            {
                var args = call.Args;
                var result = method.Invoke(_Target, args);
                return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
            }
            catch (TargetInvocationException e)
            {
                return new ReturnMessage(e.InnerException, call);
            }
        }
    }
}
