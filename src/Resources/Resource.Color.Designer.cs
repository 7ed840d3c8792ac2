#pragma warning disable 1591

namespace LanviZa
{
	/// <summary>
	///  Auto-generated Resource For Android
	/// </summary>
	public partial class Resource
	{
		public partial class Color
		{
			static Color()
			{
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color()
			{
			}
		}
	}
}
#pragma warning restore 1591
