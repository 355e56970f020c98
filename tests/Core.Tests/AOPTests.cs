/*
 * Tests for Garberex.AOP interception, where constructor, property and method calls on an
 * AOPObject, or on a ContextBoundObject marked with the AOP attribute, reach the handlers
 * registered for that type through AOPSetting. RecordingHandler logs every enter and leave as text
 * and can deny a call from the enter message. Each test registers in a try block and unregisters
 * in finally, so no handler stays behind for later tests. AOPSetting is static and global, so
 * these tests share the "AOPSetting" collection to keep them from running in parallel.
 */
using System;
using System.Collections.Generic;
using Garberex.AOP;
using Xunit;

namespace Garberex.Tests
{
    public class Account : AOPObject
    {
        private int _Balance;

        public Account() { }

        public int Balance
        {
            get { return _Balance; }
            set { _Balance = value; }
        }

        /// <summary>
        /// Deposit returns the new balance. After Balance is set to 10, Deposit(5) gives 15, and
        /// the test expects 15 in both the leave message and the next getter.
        /// </summary>
        public int Deposit(int amount) { return _Balance += amount; }
    }

    public class DeniedAccount : AOPObject
    {
        /// <summary>
        /// Runs is static so it can be checked after a denied call. It must still be 0, which shows
        /// that the body never ran.
        /// </summary>
        public static int Runs;
        public int Deposit(int amount) { Runs++; return amount; }
    }

    /// <summary>
    /// Enabled False on the attribute keeps this type out of interception while the global setting
    /// is on, so its handler records nothing.
    /// </summary>
    [AOP(Enabled = BooleanValue.False)]
    public class ClosedAccount : ContextBoundObject
    {
        public int Deposit(int amount) { return amount; }
    }

    /// <summary>
    /// Enabled True keeps this type intercepted after the test turns AOPSetting.Enabled off.
    /// </summary>
    [AOP(Enabled = BooleanValue.True, RaiseOnEvent = BooleanValue.True)]
    public class EventAccount : ContextBoundObject
    {
        public int Deposit(int amount) { return amount; }
    }

    public class RecordingHandler : IAOPHandler
    {
        public readonly List<string> Calls = new List<string>();
        public bool Deny;

        public void EnterInvoke(EnterInvokeMessage msg)
        {
            // Arguments are joined with commas, so a call without arguments, such as a constructor
            // or getter, leaves a trailing space: "enter Constructor .ctor ".
            Calls.Add("enter " + msg.Action + " " + msg.Call.MethodName + " " + string.Join(",", msg.Call.Args));
            // Deny is read on each enter, so setting it after construction affects only the calls
            // that follow.
            msg.CallDenied = Deny;
        }

        public void LeaveInvoke(LeaveInvokeMessage msg)
        {
            // For the constructor, Value prints as the new object's type name. For a setter it is
            // the assigned value.
            Calls.Add("leave " + msg.Action + " " + msg.Call.MethodName + " = " + msg.Value);
        }
    }

    [Collection("AOPSetting")]
    public class AOPTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts with global interception
        /// switched back on.
        /// </summary>
        public AOPTests() { AOPSetting.Enabled = true; }

        [Fact]
        public void HandlerSeesConstructorMethodsAndProperties()
        {
            RecordingHandler handler = new RecordingHandler();
            // The handler is registered before the object is created, so the constructor call is
            // logged too.
            AOPSetting.RegisterHandler<Account>(handler);
            try
            {
                Account account = new Account();
                account.Balance = 10;
                Assert.Equal(15, account.Deposit(5));
                Assert.Equal(15, account.Balance);
            }
            finally { AOPSetting.UnregisterHandler<Account>(handler); }

            Assert.Equal(new[] {
                "enter Constructor .ctor ", "leave Constructor .ctor = Garberex.Tests.Account",
                "enter PropertySetter set_Balance 10", "leave PropertySetter set_Balance = 10",
                "enter InvokeMethod Deposit 5", "leave InvokeMethod Deposit = 15",
                "enter PropertyGetter get_Balance ", "leave PropertyGetter get_Balance = 15" }, handler.Calls);
        }

        [Fact]
        public void DeniedCallDoesNotRun()
        {
            RecordingHandler handler = new RecordingHandler();
            AOPSetting.RegisterHandler<DeniedAccount>(handler);
            try
            {
                DeniedAccount account = new DeniedAccount();
                handler.Deny = true;
                Assert.Throws<UnauthorizedAccessException>(() => account.Deposit(3));
                Assert.Equal(0, DeniedAccount.Runs);
                // Denying the constructor also throws UnauthorizedAccessException. A denied call
                // logs an enter with no matching leave.
                Assert.Throws<UnauthorizedAccessException>(() => new DeniedAccount());
            }
            finally { AOPSetting.UnregisterHandler<DeniedAccount>(handler); }
            Assert.Equal(new[] { "enter Constructor .ctor ", "leave Constructor .ctor = Garberex.Tests.DeniedAccount",
                "enter InvokeMethod Deposit 3", "enter Constructor .ctor " }, handler.Calls);
        }

        [Fact]
        public void EnabledAttributeOverridesTheGlobalSetting()
        {
            RecordingHandler closed = new RecordingHandler(), events = new RecordingHandler();
            AOPSetting.RegisterHandler<ClosedAccount>(closed);
            AOPSetting.RegisterHandler<EventAccount>(events);
            try
            {
                // Mono calls a method straight on a new object's expression, past its proxy: keep locals.
                ClosedAccount closedAccount = new ClosedAccount();
                Assert.Equal(4, closedAccount.Deposit(4));
                // The global switch is turned off before EventAccount is created, to show that its
                // attribute still wins.
                AOPSetting.Enabled = false;
                EventAccount eventAccount = new EventAccount();
                Assert.Equal(6, eventAccount.Deposit(6));
            }
            finally
            {
                AOPSetting.UnregisterHandler<ClosedAccount>(closed);
                AOPSetting.UnregisterHandler<EventAccount>(events);
            }
            Assert.Empty(closed.Calls);
            Assert.Contains("leave InvokeMethod Deposit = 6", events.Calls);
        }

        [Fact]
        public void RegisterRejectsNullAndUnregisterReportsUnknownType()
        {
            Assert.Throws<ArgumentNullException>(() => AOPSetting.RegisterHandler(null, new RecordingHandler()));
            Assert.Throws<ArgumentNullException>(() => AOPSetting.RegisterHandler<Account>(null));
            // Unregistering from a type with no such handler returns false rather than throwing.
            Assert.False(AOPSetting.UnregisterHandler(typeof(ClosedAccount), new RecordingHandler()));
        }
    }
}
