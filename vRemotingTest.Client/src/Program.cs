/*
 * Console client that registers a tcp address for IService, waits for Enter, then creates a proxy
 * and runs a fixed series of calls on it, printing each result. Calls with ref and out arguments
 * print the variable afterwards, so the output shows what came back through the proxy.
 */
using System;
using System.Linq;
using vRemotingTest.Comm;
using Garberex.DataComm.vRemoting.Client;

namespace vRemotingTest.Client
{
    class Program
    {
        static void Main(string[] args)
        {
            // Registration comes before Create, which is given only the interface type and no
            // address.
            ProxyFactory.Register<IService>("tcp://localhost:8000/One/HelloService.v");

            Console.WriteLine("Press enter continue..");
            Console.ReadLine();

            IService proxy = ProxyFactory.Create<IService>();

            Console.WriteLine(proxy.Sum(2, 3));
            
            int[] values = new int[] { 2, 3, 4, 5, 6, 7, 8, 9 };
            Console.WriteLine(proxy.Sum(values));

            Console.WriteLine(proxy.ToUpper("this string used to be lower case"));

            string lower = "this was a lower case string";
            // lower is passed by ref, so the next line prints whatever value the call leaves in
            // it.
            proxy.MakeStringUpperCase(ref lower);
            Console.WriteLine(lower);

            string upper;
            proxy.MakeStringLowerCase("THIS WAS AN UPPER CASE STRING", out upper);
            Console.WriteLine(upper);

            Rectangle rect = new Rectangle(30, 40);
            Console.WriteLine(string.Format("Area before call : {0}", rect.Area));
            // Area is printed before and after the call, so the two lines show whether the 30 by
            // 40 rectangle came back changed.
            proxy.CalculateArea(ref rect);
            Console.WriteLine(string.Format("Area after call : {0}", rect.Area));

            long squared;
            proxy.Square(123, out squared);
            Console.WriteLine(string.Format("123 squared is {0}", squared));

            ((IDisposable)proxy).Dispose();

            Console.WriteLine("...................................");
            Console.WriteLine("Test Completed...");
            // Waits for Enter again so the output stays visible before Main returns.
            Console.ReadLine();
        }
    }
}
