using System.Linq;
using Xunit;

namespace LanviZa.Tests
{
	public class StartTests
	{
		[Fact]
		public void StartDownloadsTheMenuAndOpensTheTabs()
		{
			using var app = AppSession.Start();
			string screen = app.Screen();
			Assert.StartsWith("TabHostForm", screen);
			Assert.NotEmpty(app.Invoke(() => DatabaseHelper.GetGroupList()));
		}
	}
}
