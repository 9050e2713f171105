/*
 * Checks comments through the view models: adding one and refusing an empty one, nested replies,
 * editing, deleting together with replies, toggling an upvote, and which commands a non-author
 * gets. After each change the tests read main.SelectedPost again, because a successful Change
 * reopens the post and replaces every comment view model.
 */
using System.Threading.Tasks;
using Xunit;
using static SocialNewsApp.Tests.Harness;

namespace SocialNewsApp.Tests
{
    public class CommentTests
    {
        [Fact]
        public async Task CommentIsAddedAndAnEmptyOneRefused()
        {
            var main = await LogIn();
            await main.Submit();
            // An empty comment fails inside Change, so the post is not reopened and only Message
            // changes.
            await main.SelectedPost.CommentCommand.ExecuteAsync("");
            Assert.Equal("The comment must not be empty.", main.Message);
            await main.SelectedPost.CommentCommand.ExecuteAsync("First!");
            // Read from SelectedPost again, because the successful comment reopened the post.
            var comment = main.SelectedPost.Comments[0];
            Assert.Equal(("First!", main.CurrentUser.Name, 0, "0 minutes ago", 1), (comment.Content, comment.User.Name, comment.UpvotesCount, comment.Date, main.SelectedPost.CommentCount));
            await main.LogOutCommand.ExecuteAsync(null);
            await main.Feed.Posts[0].DetailsCommand.ExecuteAsync(null);
            // Opening the post again while logged out gives a view model with null commands.
            Assert.Null(main.SelectedPost.CommentCommand);
        }

        [Fact]
        public async Task RepliesNest()
        {
            var main = await LogIn();
            await (await main.Submit()).CommentCommand.ExecuteAsync("Top");
            await main.SelectedPost.Comments[0].ReplyCommand.ExecuteAsync("Reply");
            // Goes through the reopened tree, since the reply above replaced all the view models.
            await main.SelectedPost.Comments[0].Replies[0].ReplyCommand.ExecuteAsync("Reply to reply");
            Assert.Equal("Reply to reply", main.SelectedPost.Comments[0].Replies[0].Replies[0].Content);
            // Replies stay nested under their parent and don't appear among the top-level
            // comments.
            Assert.Single(main.SelectedPost.Comments);
        }

        [Fact]
        public async Task EditCommentSavesTheText()
        {
            var main = await LogIn();
            await (await main.Submit()).CommentCommand.ExecuteAsync("Old");
            var comment = main.SelectedPost.Comments[0];
            // EditText starts as the comment's current text.
            Assert.Equal("Old", comment.EditText);
            await comment.EditCommand.ExecuteAsync("New");
            // The old comment variable still shows the old text, so the result is read from the
            // reopened post.
            Assert.Equal("New", main.SelectedPost.Comments[0].Content);
        }

        [Fact]
        public async Task DeleteCommentTakesItsReplies()
        {
            var main = await LogIn();
            await (await main.Submit()).CommentCommand.ExecuteAsync("Going");
            await main.SelectedPost.CommentCommand.ExecuteAsync("Staying");
            await main.SelectedPost.Comments[0].ReplyCommand.ExecuteAsync("Going too");
            // Comments[0] is expected to be "Going", the first comment added; deleting it takes
            // its reply with it.
            await main.SelectedPost.Comments[0].DeleteCommand.ExecuteAsync(null);
            Assert.Equal("Staying", Assert.Single(main.SelectedPost.Comments).Content);
            // A count of 1 shows that the reply went with its parent.
            Assert.Equal(1, main.SelectedPost.CommentCount);
        }

        [Fact]
        public async Task UpvoteToggles()
        {
            var main = await LogIn();
            await (await main.Submit()).CommentCommand.ExecuteAsync("Liked");
            var comment = main.SelectedPost.Comments[0];
            // The upvote updates this same view model in place, with no reopen, so the same
            // variable shows both toggles.
            await comment.UpvoteCommand.ExecuteAsync(null);
            Assert.Equal((1, true), (comment.UpvotesCount, comment.IsUpvoted));
            await comment.UpvoteCommand.ExecuteAsync(null);
            Assert.Equal((0, false), (comment.UpvotesCount, comment.IsUpvoted));
        }

        [Fact]
        public async Task OnlyTheAuthorMayEditOrDelete()
        {
            var author = await LogIn();
            await (await author.Submit()).CommentCommand.ExecuteAsync("Mine");
            Assert.NotNull(author.SelectedPost.Comments[0].EditCommand);
            var other = await LogIn();
            // Sorting by new should put the author's post, the latest one, first.
            await other.SortCommand.ExecuteAsync("new");
            await other.Feed.Posts[0].DetailsCommand.ExecuteAsync(null);
            var comment = other.SelectedPost.Comments[0];
            // Another logged-in user gets no edit or delete command but can still reply.
            Assert.Equal((null, null), (comment.EditCommand, comment.DeleteCommand));
            Assert.NotNull(comment.ReplyCommand);
        }
    }
}
