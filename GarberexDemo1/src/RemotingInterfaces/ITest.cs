namespace RemotingInterfaces
{
    /// <summary>
    /// The contract the demo
    /// server hosts. A client compiles this same file (or references GarberexDemo1.exe) and calls
    /// it through ProxyFactory&lt;ITest&gt;; the server matches it by full name.
    /// </summary>
    public interface ITest
    {
        double Add(double x, double y);
    }
}
