// Stand-in for the Android host (Mono.Android): the framework's own resource ids (android.R).
namespace Android
{
	public sealed partial class Resource
	{
		public sealed partial class Id
		{
			public const int Content = 0x01020002;
			public const int TabContent = 0x01020011;
			public const int TabHost = 0x01020012;
			public const int Tabs = 0x01020013;
		}

		public sealed partial class Color
		{
			public const int Transparent = 0x0106000d;
		}
	}
}
