/*
 * Implements IService with plain arithmetic and string case changes; Sum(null) throws
 * ArgumentNullException, which the tests use to trigger server-side failure.
 */
using System.Linq;
using vRemotingTest.Comm;

namespace vRemotingTest.Server
{
	/// <summary> The service DefaultSetting.xml hosts at One/HelloService.v.</summary>
	public class HelloService : IService
	{
		public int Sum(int a, int b) { return a + b; }
		public int Sum(int[] values) { return values.Sum(); }
		public string ToUpper(string value) { return value.ToUpper(); }
		public void MakeStringUpperCase(ref string value) { value = value.ToUpper(); }
		public void MakeStringLowerCase(string value, out string lower) { lower = value.ToLower(); }
		public void CalculateArea(ref Rectangle rectangle) { rectangle.Area = rectangle.Width * rectangle.Height; }
		/// <summary>
		/// Casting before multiplying keeps the product in 64 bits: 100000 gives 10000000000, which
		/// exceeds int.
		/// </summary>
		public void Square(int value, out long squared) { squared = (long)value * value; }
	}
}
