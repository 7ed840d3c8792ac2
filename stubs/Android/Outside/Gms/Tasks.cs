// Stand-in for the Google Play services binding (Xamarin.GooglePlayServices.Tasks): the Task that the services' calls return and its await support.
using System.Runtime.CompilerServices;

namespace Android.Gms.Tasks
{
	public class Task : Java.Lang.Object
	{
		internal Task(System.Threading.Tasks.Task<Java.Lang.Object> work)
		{
			Work = work;
		}

		internal System.Threading.Tasks.Task<Java.Lang.Object> Work { get; }

		/// <summary>
		/// These tasks are finished when made; Play services tasks usually complete later, when the
		/// service answers.
		/// </summary>
		internal static Task FromResult(Java.Lang.Object result) => new Task(System.Threading.Tasks.Task.FromResult(result));

		internal static Task FromException(string message) => new Task(System.Threading.Tasks.Task.FromException<Java.Lang.Object>(new Java.Lang.Exception(message)));

		internal static Task FromCanceled() => new Task(System.Threading.Tasks.Task.FromCanceled<Java.Lang.Object>(new System.Threading.CancellationToken(true)));
	}
}

namespace Android.Gms.Extensions
{
	public static class TasksExtensions
	{
		public static TaskAwaiter<Java.Lang.Object> GetAwaiter(this Android.Gms.Tasks.Task task) => task.Work.GetAwaiter();
	}
}
