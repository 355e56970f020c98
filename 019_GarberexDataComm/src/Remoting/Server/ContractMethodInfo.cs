/*
 * Server-side record of one contract method: its ident, reflection info, a Boolean flag per
 * parameter as given, and a dynamic invocation handler built for the service type.
 */
using System;
using System.Reflection;
using Garberex.Dynamic;

namespace Garberex.DataComm.Remoting.Server
{
    class ContractMethodInfo
    {
        public readonly int Ident;
        public readonly MethodInfo Method;
        public readonly Boolean[] RefParameters;
        public readonly Garberex.Dynamic.Factories.DynamicMethodHandler Handler;

        internal ContractMethodInfo(int ident, MethodInfo method, Boolean[] refParameters, Type serviceType)
        {
            Ident = ident;
            Method = method;
            RefParameters = refParameters;
            // The handler is created once when the record is built, and every use of the record
            // reuses it.
            Handler = Garberex.Dynamic.Factories.DynamicMethodFactory.Instance.Create(method, serviceType);
        }
    }
}
