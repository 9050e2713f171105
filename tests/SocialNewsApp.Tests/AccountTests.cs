/*
 * Drives MainViewModel through its commands, as a view would, and checks Message, the page flags,
 * CurrentUser and the stored token after registration, login, logout, a restart and voting.
 */
using SocialNewsApp.Persistence;
using System.Threading.Tasks;
using Xunit;
using static SocialNewsApp.Tests.Harness;

namespace SocialNewsApp.Tests
{
    public class AccountTests
    {
        [Fact]
        public async Task RegisterShowsTheServersAnswer()
        {
            var main = await Start();
            main.ShowLoginCommand.Execute(null);
            Assert.True(main.IsLoginVisible);
            (main.UserName, main.Password) = (NewName(), "secret");
            // The same fields register once, then meet the taken name, then fail on the empty
            // password; the login page stays visible throughout, because Register never changes
            // Page.
            await main.RegisterCommand.ExecuteAsync(null);
            Assert.StartsWith("Registered", main.Message);
            await main.RegisterCommand.ExecuteAsync(null);
            Assert.Equal("That name is taken.", main.Message);
            main.Password = "";
            await main.RegisterCommand.ExecuteAsync(null);
            Assert.Equal("Name and password must not be empty.", main.Message);
            Assert.True(main.IsLoginVisible);
        }

        [Fact]
        public async Task LogInShowsTheUserAndAWrongPasswordIsRefused()
        {
            var name = NewName();
            var main = await LogIn(name);
            Assert.True(main.IsPostListVisible);
            Assert.True(main.IsLoggedIn);
            // A fresh user is expected to have no points.
            Assert.Equal((name, 0), (main.CurrentUser.Name, main.CurrentUser.Points));
            await main.LogOutCommand.ExecuteAsync(null);
            main.ShowLoginCommand.Execute(null);
            (main.UserName, main.Password) = (name, "wrong");
            // The refused login fails inside Change, so it neither leaves the login page nor
            // refreshes, and the user stays logged out.
            await main.LogInCommand.ExecuteAsync(null);
            Assert.Equal("Wrong name or password.", main.Message);
            Assert.True(main.IsLoginVisible);
            Assert.False(main.IsLoggedIn);
        }

        [Fact]
        public async Task CancelGoesBackToTheFeed()
        {
            var main = await Start();
            main.ShowLoginCommand.Execute(null);
            main.GoBackCommand.Execute(null);
            Assert.True(main.IsPostListVisible);
        }

        [Fact]
        public async Task LogOutForgetsTheToken()
        {
            var main = await LogIn();
            Assert.NotNull(SettingsStorage.Token);
            await main.LogOutCommand.ExecuteAsync(null);
            Assert.False(main.IsLoggedIn);
            Assert.Null(SettingsStorage.Token);
        }

        [Fact]
        public async Task ALoginOutlivesARestartWhileTheServerKnowsIt()
        {
            var name = NewName();
            await LogIn(name);
            // A second Start stands in for a restart and is expected to find the same user through
            // the stored token.
            Assert.Equal(name, (await Start()).CurrentUser.Name);
            // A token written straight to storage that the server does not know is expected to end
            // the login, set the message and clear the stored token on the next start.
            SettingsStorage.Token = "unknown";
            var main = await Start();
            Assert.Equal("You have been logged out, your token may have expired.", main.Message);
            Assert.False(main.IsLoggedIn);
            Assert.Null(SettingsStorage.Token);
        }

        [Fact]
        public async Task PointsCountTheVotesOnTheUsersPostsAndComments()
        {
            var author = await LogIn();
            var post = await author.Submit();
            await post.CommentCommand.ExecuteAsync("A comment");
            var voter = await LogIn();
            // The post is found by its author's name, not by its position in the feed.
            var voted = voter.Feed.Posts.Find(p => p.Author.Name == author.CurrentUser.Name);
            await voted.VoteCommand.ExecuteAsync(null);
            await voted.DetailsCommand.ExecuteAsync(null);
            await voter.SelectedPost.Comments[0].UpvoteCommand.ExecuteAsync(null);
            await author.RefreshCommand.ExecuteAsync(null);
            // One vote on the post from the feed and one on its comment from the details page; the
            // author's Refresh re-reads the user, so the expected total is 2.
            Assert.Equal(2, author.CurrentUser.Points);
        }
    }
}
