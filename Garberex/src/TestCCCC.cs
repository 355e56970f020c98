/// <summary>
/// Holds a single settable Name string and nothing else.
/// </summary>
public class TestCCCC
{

    public string Name { get; set; }

    


}
