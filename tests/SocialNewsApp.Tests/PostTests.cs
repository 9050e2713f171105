/*
 * Checks the post screens through the main view model: the details view and the way back to the
 * feed, the editor for new and edited posts, the author-only edit and delete commands, deletion,
 * and upvotes in both the feed and the details. Submit from the Harness always posts a fixed link
 * and the body "Body", then opens the post's details. The later checks rely on those values. Tests
 * run one at a time because of the assembly attribute in Harness, so the newest post is the one
 * the current test just made.
 */
using System.Threading.Tasks;
using Xunit;
using static SocialNewsApp.Tests.Harness;

namespace SocialNewsApp.Tests
{
    public class PostTests
    {
        [Fact]
        public async Task DetailsShowThePostAndBackReturnsToTheFeed()
        {
            var author = await LogIn();
            await author.Submit("With details");
            // Adds one comment, which the other program start should see as a comment count of 1.
            await author.SelectedPost.CommentCommand.ExecuteAsync("Said");
            var main = await Start();
            await main.Feed.Posts.Find(p => p.Title == "With details").DetailsCommand.ExecuteAsync(null);
            Assert.True(main.IsPostDetailsVisible);
            var post = main.SelectedPost;
            Assert.Equal(("example.com", "https://example.com/a", "Body", author.CurrentUser.Name, 1, 0, "0 minutes ago"), (post.Domain, post.Url, post.Text, post.Author.Name, post.CommentCount, post.Score, post.Age));
            Assert.Equal("Said", post.Comments[0].Content);
            main.GoBackCommand.Execute(null);
            Assert.True(main.IsPostListVisible);
        }

        [Fact]
        public async Task NewPostIsSubmittedAndAnEmptyTitleIsRefused()
        {
            var main = await LogIn();
            main.NewPostCommand.Execute(null);
            Assert.Equal(("New post", true), (main.PostEditor.Heading, main.IsPostEditorVisible));
            (main.PostEditor.Link, main.PostEditor.LinkType, main.PostEditor.Category) = ("https://example.com/new", "article", "news");
            await main.PostEditor.SubmitCommand.ExecuteAsync(null);
            Assert.Equal("The title must not be empty.", main.Message);
            // A refused submit keeps the editor open with the values already entered, so only the
            // title has to be added.
            Assert.Equal(("https://example.com/new", true), (main.PostEditor.Link, main.IsPostEditorVisible));
            main.PostEditor.Title = "Fresh";
            await main.PostEditor.SubmitCommand.ExecuteAsync(null);
            Assert.Equal("Post submitted.", main.Message);
            Assert.True(main.IsPostListVisible);
            Assert.Contains(main.Feed.Posts, p => (p.Title, p.Link, p.LinkType, p.Category) == ("Fresh", "https://example.com/new", "article", "news"));
        }

        [Fact]
        public async Task EditPostSavesTheChange()
        {
            var main = await LogIn();
            await main.Submit("Before");
            // Opening the editor for an existing post fills it with that post's current title and
            // text.
            main.SelectedPost.EditCommand.Execute(null);
            Assert.Equal(("Edit post", "Before", "Body"), (main.PostEditor.Heading, main.PostEditor.Title, main.PostEditor.Text));
            main.PostEditor.Title = "After";
            await main.PostEditor.SubmitCommand.ExecuteAsync(null);
            // Saving an edit returns to the details view, not to the feed.
            Assert.True(main.IsPostDetailsVisible);
            Assert.Equal(("After", "Body"), (main.SelectedPost.Title, main.SelectedPost.Text));
        }

        [Fact]
        public async Task OnlyTheAuthorMayEditOrDelete()
        {
            var author = await LogIn();
            var own = await author.Submit();
            Assert.NotNull(own.EditCommand);
            Assert.NotNull(own.DeleteCommand);
            var other = await LogIn();
            // Both users come from LogIn with different generated names. Sorting by new puts the
            // first user's post at index 0.
            await other.SortCommand.ExecuteAsync("new");
            await other.Feed.Posts[0].DetailsCommand.ExecuteAsync(null);
            // Commands the user may not use are null, not present but disabled.
            Assert.Null(other.SelectedPost.EditCommand);
            Assert.Null(other.SelectedPost.DeleteCommand);
        }

        [Fact]
        public async Task DeletePostRemovesIt()
        {
            var main = await LogIn();
            await main.Submit("Doomed");
            await main.SelectedPost.DeleteCommand.ExecuteAsync(null);
            Assert.Equal("Post deleted.", main.Message);
            Assert.True(main.IsPostListVisible);
            Assert.DoesNotContain(main.Feed.Posts, p => p.Title == "Doomed");
        }

        [Fact]
        public async Task UpvoteTogglesInTheFeedAndTheDetails()
        {
            var main = await LogIn();
            var details = await main.Submit();
            await details.UpvoteCommand.ExecuteAsync(null);
            Assert.Equal((1, true), (details.Score, details.IsUpvoted));
            // The feed keeps the new sort order set by Submit, so index 0 is the same post and
            // should show the vote made in the details.
            await main.RefreshCommand.ExecuteAsync(null);
            var post = main.Feed.Posts[0];
            Assert.Equal((1, true), (post.Score, post.Voted));
            // Voting a second time takes the vote back: the score drops to 0 and the post is no
            // longer marked as voted.
            await post.VoteCommand.ExecuteAsync(null);
            Assert.Equal((0, false), (post.Score, post.Voted));
            await main.LogOutCommand.ExecuteAsync(null);
            // After logging out, posts offer no vote command at all.
            Assert.Null(main.Feed.Posts[0].VoteCommand);
        }
    }
}
