using System;
using System.Linq;
using Xunit;
using Xunit.Abstractions;

namespace LanviZa.Tests
{
	public class ProfileLoyaltyTests
	{
		readonly ITestOutputHelper log;
		public ProfileLoyaltyTests(ITestOutputHelper log) { this.log = log; }

		[Fact]
		public void Explore()
		{
			using var app = AppSession.Start();
			log.WriteLine(app.Do("push type=news title=Акция body=Скидка url=https://lanviza.example/promo", "wait 3", "notification", "wait 5"));
			log.WriteLine(app.Screen());
			log.WriteLine(app.Do("push type=news title=Акция2 body=Скидка2 url=https://lanviza.example/promo2", "wait 3", "notification", "wait 5"));
			log.WriteLine(app.Screen());
			log.WriteLine(app.Do("tap Нет", "push type=balance title=Бонусы body=Начислено", "wait 3", "notification", "wait 5"));
			log.WriteLine(app.Screen());
		}
	}
}
