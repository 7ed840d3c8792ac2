// Stand-in for the Android host (Mono.Android): Android.Runtime glue types.
using System;

namespace Android.Runtime
{
	public enum JniHandleOwnership
	{
		DoNotTransfer = 0,
	}

	public interface IJavaObject : IDisposable
	{
	}

	public static class ResourceIdManager
	{
		/// <summary>Xamarin rewrites library resource ids here; the stand-in has one assembly of resources, so nothing changes.</summary>
		public static void UpdateIdValues()
		{
		}
	}

	[AttributeUsage(AttributeTargets.ReturnValue | AttributeTargets.Parameter, AllowMultiple = false)]
	public sealed class GeneratedEnumAttribute : Attribute
	{
	}

	public static class Extensions
	{
		public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
		{
			return (TResult)(object)instance;
		}
	}
}
