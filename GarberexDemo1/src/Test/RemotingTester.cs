/*
 * Hosts a remoting server and logs its activity to the console. Start loads settings from
 * DefaultSetting.xml, attaches a static handler to each RemotingApplication event, and opens the
 * application, returning the Result of Open. Each client handler reads the certificate from
 * RemotingContext.Current and prints its address, contract name and username. The invoke handlers
 * add the method name, and the failure handler adds the exception. Tester supplies the Add
 * operation.
 */
using System;
using Garberex.DataComm;
using Garberex.DataComm.Remoting;
using Garberex.DataComm.Remoting.Server;
using RemotingInterfaces;

namespace GarberexDemo1.Test
{
    public class Tester : ITest
    {
        /// <summary>
        /// Returns the plain double sum, so Add(2.5, 1.5) gives 4.
        /// </summary>
        public double Add(double x, double y)
        {
            return x + y;
        }
    }

    public class RemotingTester
    {
        public static Result Start()
        {
            // Settings are loaded before any handler is attached or Open is called.
            RemotingApplication.Initialization("DefaultSetting.xml");
            // Handlers are attached before Open so any events raised while opening are printed
            // too. They are never detached.
            RemotingApplication.ApplicationStateChanged += new CommunicationStateEventHandler(RemotingApplication_ApplicationStateChanged);
            RemotingApplication.ServerStateChanged += new CommunicationStateEventHandler(RemotingApplication_ServerStateChanged);
            RemotingApplication.ClientJoined += new EventHandler(RemotingApplication_ClientJoined);
            RemotingApplication.ClientQuitted += new EventHandler(RemotingApplication_ClientQuitted);
            RemotingApplication.ClientInvoking += new EventHandler(RemotingApplication_ClientInvoking);
            RemotingApplication.ClientInvoked += new ClientInvokedEventHandler(RemotingApplication_ClientInvoked);
            RemotingApplication.ClientFailed += new ClientFailedEventHandler(RemotingApplication_ClientFailed);
            return RemotingApplication.Open();
        }

        /// <summary>
        /// Prints e.Exception in full along with the certificate fields of the failing call.
        /// </summary>
        private static void RemotingApplication_ClientFailed(object sender, ClientFailedEventArgs e)
        {
            RemotingCertificate certificate = RemotingContext.Current.Certificate;
            Console.WriteLine("<<Failed>>Address:{0}\tContractName:{1}\tUsername:{2}\tFailed:{3}",
                certificate.Address, certificate.ContractName, certificate.Username, e.Exception);
        }

        /// <summary>
        /// Logs the same fields as the invoking handler, taking the method name from
        /// RemotingContext.Current.Invoking rather than from e.
        /// </summary>
        private static void RemotingApplication_ClientInvoked(object sender, ClientInvokedEventArgs e)
        {
            RemotingCertificate certificate = RemotingContext.Current.Certificate;
            Console.WriteLine("<<Invoked>>Address:{0}\tContractName:{1}\tUsername:{2}\tMethodName:{3}",
                certificate.Address, certificate.ContractName, certificate.Username, RemotingContext.Current.Invoking.Method.Name);
        }

        private static void RemotingApplication_ClientInvoking(object sender, EventArgs e)
        {
            RemotingCertificate certificate = RemotingContext.Current.Certificate;
            Console.WriteLine("<<Invoking>>Address:{0}\tContractName:{1}\tUsername:{2}\tMethodName:{3}",
                certificate.Address, certificate.ContractName, certificate.Username, RemotingContext.Current.Invoking.Method.Name);
        }

        /// <summary>
        /// The password column is a fixed mask, and no certificate password is read or printed.
        /// </summary>
        private static void RemotingApplication_ClientQuitted(object sender, EventArgs e)
        {
            RemotingCertificate certificate = RemotingContext.Current.Certificate;
            Console.WriteLine("<<Quitted>>Address:{0}\tContractName:{1}\tUsername:{2}\tPassword:******",
                certificate.Address, certificate.ContractName, certificate.Username);
        }

        private static void RemotingApplication_ClientJoined(object sender, EventArgs e)
        {
            RemotingCertificate certificate = RemotingContext.Current.Certificate;
            Console.WriteLine("<<Joined>>Address:{0}\tContractName:{1}\tUsername:{2}\tPassword:******",
                certificate.Address, certificate.ContractName, certificate.Username);
        }

        /// <summary>
        /// Server and application state changes print only the state from the event arguments.
        /// </summary>
        private static void RemotingApplication_ServerStateChanged(object sender, CommunicationStateEventArgs e)
        {
            Console.WriteLine("Server State {0}", e.State);
        }

        private static void RemotingApplication_ApplicationStateChanged(object sender, CommunicationStateEventArgs e)
        {
            Console.WriteLine("Application State {0}", e.State);
        }
    }
}
