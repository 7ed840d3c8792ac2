// Stand-in for the Android host (Mono.Android): Android.Net.Uri and Android.Database.DataSetObserver.
using System;
using Android.Runtime;

namespace Android.Net
{
	public abstract class Uri : Java.Lang.Object
	{
		public static Uri Parse(string uriString) => new StringUri(uriString);

		public abstract string Scheme { get; }
		public abstract string Path { get; }
		public abstract string Host { get; }

		sealed class StringUri : Uri
		{
			readonly string text;

			public StringUri(string text)
			{
				// A null string throws ArgumentNullException here, while Android's Uri.parse
				// throws a NullPointerException for null.
				this.text = text ?? throw new ArgumentNullException(nameof(text));
			}

			public override string Scheme
			{
				get
				{
					int colon = text.IndexOf(':');
					return colon > 0 && text.IndexOf('/') is int slash && (slash < 0 || colon < slash) ? text.Substring(0, colon) : null;
				}
			}

			System.Uri Parsed => System.Uri.TryCreate(text, UriKind.Absolute, out System.Uri u) ? u : null;

			public override string Path
			{
				get
				{
					if (Scheme == null)
						return text.Split('?', '#')[0];
					System.Uri u = Parsed;
					return u == null || u.IsFile ? u?.LocalPath : u.AbsolutePath == "" ? null : System.Uri.UnescapeDataString(u.AbsolutePath);
				}
			}

			public override string Host => Parsed?.Host;

			public override string ToString() => text;
		}
	}
}

namespace Android.Database
{
	public abstract class DataSetObserver : Java.Lang.Object
	{
		public virtual void OnChanged()
		{
		}

		public virtual void OnInvalidated()
		{
		}
	}
}
