// Stand-in for the Android host: .NET values carried as Java objects (what Xamarin's value wrappers do).
namespace Android.Host
{
	internal static class JavaValues
	{
		sealed class Holder : Java.Lang.Object
		{
			public Holder(object instance)
			{
				Instance = instance;
			}

			public object Instance { get; }

			public override string ToString() => Instance?.ToString();
		}

		public static Java.Lang.Object Wrap(object value)
		{
			switch (value)
			{
				case null:
					return null;
				case Java.Lang.Object o:
					return o;
				case string s:
					return s;
				case int i:
					return i;
				case bool b:
					return b;
				default:
					return new Holder(value);
			}
		}
	}
}
