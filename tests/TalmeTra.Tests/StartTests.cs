/*
 * Walks the app through the hosted phone from the start page to a detail page and back, checking
 * page types, the fourth pivot header and screen text, and finally that no errors were recorded.
 */
using Microsoft.Phone.Controls;
using PhoneHost;
using TalmeTra.Views;
using Xunit;

namespace TalmeTra.Tests
{
    [Collection("app")]
    public class StartTests
    {
        private readonly Phone phone;

        public StartTests(AppFixture app)
        {
            phone = app.Phone;
        }

        [Fact]
        public void TheAppStartsOnMainPageWithTheRecommendationsAndOpensOne()
        {
            phone.Go(Phone.StartPage);
            Assert.IsType<MainPage>(phone.Page);
            // Items is zero-based, so index 3 is the fourth pivot item.
            Assert.Equal("频道", ((PivotItem)phone.Find<Pivot>("mainPagePivot").Items[3]).Header);
            Assert.Contains("星河彼岸", phone.ScreenText());

            phone.Tap("@1", 1);
            Assert.IsType<DetailPage>(phone.Page);
            Assert.Contains("青石巷人家", phone.ScreenText());

            phone.Back();
            Assert.IsType<MainPage>(phone.Page);
            Assert.Empty(phone.Errors);
        }
    }
}
