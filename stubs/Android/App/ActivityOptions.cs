// Stand-in for the Android host (Mono.Android): ActivityOptions — custom transition animations are kept in the options bundle (nothing is animated).
using Android.Content;
using Android.OS;

namespace Android.App
{
	public class ActivityOptions : Java.Lang.Object
	{
		readonly Bundle bundle = new Bundle();

		public static ActivityOptions MakeCustomAnimation(Context context, int enterResId, int exitResId)
		{
			var options = new ActivityOptions();
			options.bundle.PutInt("android:activity.animEnterRes", enterResId);
			options.bundle.PutInt("android:activity.animExitRes", exitResId);
			return options;
		}

		public Bundle ToBundle() => new Bundle(bundle);
	}
}
