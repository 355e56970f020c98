using System;

namespace vRemotingTest.Comm
{
	/// <summary> The service contract 008 calls.</summary>
	public interface IService
	{
		int Sum(int a, int b);
		int Sum(int[] values);
		string ToUpper(string value);
		void MakeStringUpperCase(ref string value);
		void MakeStringLowerCase(string value, out string lower);
		void CalculateArea(ref Rectangle rectangle);
		void Square(int value, out long squared);
	}

	/// <summary> A rectangle whose Area is filled in by IService.CalculateArea.</summary>
	[Serializable]
	public struct Rectangle
	{
		public int Width;
		public int Height;
		public int Area;

		public Rectangle(int width, int height)
		{
			Width = width;
			Height = height;
			Area = 0;
		}
	}
}
