// Stand-in for the Android host (Mono.Android): Android.Content.PM — the app's own package info; every permission is granted on the stand-in device.
using System;
using System.Collections.Generic;
using Android.Host;
using Android.Runtime;

namespace Android.Content.PM
{
	public enum ScreenOrientation
	{
		Portrait = 1,
	}

	public enum LaunchMode
	{
		SingleTop = 1,
	}

	public enum Permission
	{
		Denied = -1,
		Granted = 0,
	}

	[Flags]
	public enum PackageInfoFlags
	{
		Activities = 1,
	}

	public class PackageInfo : Java.Lang.Object
	{
		public string PackageName { get; set; }
		public string VersionName { get; set; }
		public int VersionCode { get; set; }
	}

	public sealed class InstallSourceInfo : Java.Lang.Object
	{
		public string InstallingPackageName => null;
	}

	public class PackageManager : Java.Lang.Object
	{
		internal static readonly PackageManager Instance = new PackageManager();

		/// <summary>Only the app itself is installed on the stand-in device.</summary>
		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			if (packageName != AndroidHost.PackageName)
				throw new NameNotFoundException(packageName);
			return new PackageInfo { PackageName = packageName, VersionName = AndroidHost.VersionName, VersionCode = AndroidHost.VersionCode };
		}

		/// <summary>The app was not installed from a store on the stand-in device.</summary>
		public string GetInstallerPackageName(string packageName)
		{
			GetPackageInfo(packageName, 0);
			return null;
		}

		public InstallSourceInfo GetInstallSourceInfo(string packageName)
		{
			GetPackageInfo(packageName, 0);
			return new InstallSourceInfo();
		}

		public IList<PackageInfo> GetInstalledPackages(PackageInfoFlags flags) => new List<PackageInfo> { GetPackageInfo(AndroidHost.PackageName, flags) };

		public class NameNotFoundException : Java.Lang.Exception
		{
			public NameNotFoundException(string message) : base(message)
			{
			}
		}
	}
}

namespace Android
{
	public static class Manifest
	{
		public static class Permission
		{
			public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
			public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
			public const string Camera = "android.permission.CAMERA";
		}
	}
}
