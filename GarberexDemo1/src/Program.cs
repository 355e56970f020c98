/*
 * Starts the remoting server, prints its start result as text, waits for Enter, then closes the
 * remoting application.
 */
using System;
using Garberex.DataComm;
using GarberexDemo1.Test;

namespace GarberexDemo1
{
    class Program
    {
        static void Main(string[] args)
        {
            Result result = RemotingTester.Start();
            Console.WriteLine((string)result);
            Console.ReadLine();
            Garberex.DataComm.Remoting.Server.RemotingApplication.Close();
        }
    }
}
