/*
 * Exercises the feed screen end to end against the local test server: what appears at startup,
 * refresh, the new and top sort orders, paging and an unreachable address. Each test creates its
 * own users and posts through the Harness helpers LogIn, Submit and Start, which drive the same
 * view model commands the screens use. Posts made by one MainViewModel reach another only when
 * that one loads its feed again.
 */
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static SocialNewsApp.Tests.Harness;

namespace SocialNewsApp.Tests
{
    public class FeedTests
    {
        [Fact]
        public async Task StartShowsTheHotFeed()
        {
            var author = await LogIn();
            await author.Submit("Shown at start");
            // A second, independent program start, so the feed it loads at startup must already
            // hold the post submitted above.
            var main = await Start();
            Assert.True(main.IsPostListVisible);
            Assert.Equal("hot", main.SortOrder);
            var post = main.Feed.Posts.First(p => p.Title == "Shown at start");
            Assert.Equal(("example.com", "https://example.com/a", author.CurrentUser.Name, 0, 0, "0 minutes ago"), (post.Domain, post.Url, post.Author.Name, post.Score, post.CommentCount, post.TimeAgo));
            Assert.StartsWith("<svg", post.Author.Avatar);
            Assert.Equal(post.Author.Avatar, author.CurrentUser.Avatar);
        }

        [Fact]
        public async Task RefreshReloadsTheFeed()
        {
            var main = await Start();
            await (await LogIn()).Submit("Posted later");
            // This feed was loaded before the post existed, and nothing updates it until a
            // refresh.
            Assert.DoesNotContain(main.Feed.Posts, p => p.Title == "Posted later");
            await main.RefreshCommand.ExecuteAsync(null);
            Assert.Contains(main.Feed.Posts, p => p.Title == "Posted later");
        }

        [Fact]
        public async Task SortOrdersByNewAndTop()
        {
            var main = await LogIn();
            await main.Submit("Voted");
            // Submit leaves the feed sorted by new, so index 0 is the post just submitted. Voting
            // on it gives at least one post a positive score for the top check below.
            await main.Feed.Posts[0].VoteCommand.ExecuteAsync(null);
            await main.Submit("Newest");
            Assert.Equal("new", main.SortOrder);
            Assert.Equal("Newest", main.Feed.Posts[0].Title);
            await main.SortCommand.ExecuteAsync("top");
            Assert.Equal("top", main.SortOrder);
            Assert.Equal(main.Feed.Posts.Select(p => p.Score).OrderDescending(), main.Feed.Posts.Select(p => p.Score));
            Assert.True(main.Feed.Posts[0].Score > 0);
        }

        [Fact]
        public async Task MoreAppendsPagesUntilTheLast()
        {
            var author = await LogIn();
            for (int i = 0; i < 12; i++)
                await author.Submit($"Paged {i}");
            var main = await Start();
            Assert.Equal(10, main.Feed.Posts.Count);
            Assert.True(main.Feed.HasMore);
            // Capped at 10 pages so the test ends even if HasMore never turns false.
            for (int page = 0; page < 10 && main.Feed.HasMore; page++)
                await main.LoadMoreCommand.ExecuteAsync(null);
            Assert.Equal(12, main.Feed.Posts.Count(p => p.Title.StartsWith("Paged")));
            // Equal counts mean no post appears twice across the appended pages.
            Assert.Equal(main.Feed.Posts.Count, main.Feed.Posts.Select(p => p.Id).Distinct().Count());
        }

        [Fact]
        public async Task AFailureShowsAsAMessage()
        {
            var main = await Start("http://127.0.0.1:9/api/");
            Assert.NotEmpty(main.Message);
            Assert.Null(main.Feed);
            // The test passes only if loading more with no feed returns without throwing.
            await main.LoadMoreCommand.ExecuteAsync(null);
        }
    }
}
