/*
 * Wraps one comment, and through Replies its whole reply subtree, for display. Its commands are
 * fixed when it is built, from the login state at that moment. A viewer who is not logged in gets
 * no commands. Any logged-in user can upvote and reply, and only the comment's author also gets
 * edit and delete. Upvote updates the local counts itself, while reply, edit and delete go through
 * MainViewModel.Change, which reopens the post so the whole tree is rebuilt.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SocialNewsApp.Models;
using System.Collections.Generic;
using System.Linq;

namespace SocialNewsApp.ViewModels
{
    public partial class CommentViewModel : ObservableObject
    {
        private readonly Comment comment;

        public string Content => comment.Text;
        public string Date => Post.Ago(comment.CreatedAt);
        public User User => comment.Author;
        /// <summary>
        /// These read the Comment on every access and raise nothing themselves; only UpvotesCount
        /// and IsUpvoted are re-announced, by the upvote command.
        /// </summary>
        public int UpvotesCount => comment.Score;
        public bool IsUpvoted => comment.Voted;
        /// <summary>
        /// These hold state for the view's reply and edit boxes; the commands take their text as a
        /// parameter and don't read these fields.
        /// </summary>
        [ObservableProperty] private bool isReplying;
        [ObservableProperty] private string replyText;
        [ObservableProperty] private bool isEditing;
        [ObservableProperty] private string editText;
        public List<CommentViewModel> Replies { get; }

        public IAsyncRelayCommand UpvoteCommand { get; }
        public IAsyncRelayCommand<string> ReplyCommand { get; }
        public IAsyncRelayCommand<string> EditCommand { get; }
        public IAsyncRelayCommand DeleteCommand { get; }

        public CommentViewModel(MainViewModel main, int postId, Comment comment)
        {
            this.comment = comment;
            // Sets the field directly, so no notification is raised; the edit box starts from the
            // current text.
            editText = comment.Text;
            // Built before the login check, so a logged-out viewer still sees every reply; each
            // reply gets the same main and postId, so its commands reopen the same post.
            Replies = comment.Replies.Select(c => new CommentViewModel(main, postId, c)).ToList();
            // Login state is read only here, so a view model built while logged out keeps null
            // commands.
            if (!main.IsLoggedIn)
                return;
            UpvoteCommand = new AsyncRelayCommand(async () =>
            {
                // The local counts change only when the call succeeds; a failure leaves them as
                // they were and puts the error in Message.
                if (await main.Call(() => main.Api.UpvoteComment(comment.Id)))
                {
                    // Mirrors a toggle: a first upvote gives score+1 and voted, and a second gives
                    // score-1 and not voted (0, then 1, then 0 in UpvoteToggles).
                    comment.Voted = !comment.Voted;
                    comment.Score += comment.Voted ? 1 : -1;
                    // Needed because both properties read through to comment and would otherwise
                    // never notify the view.
                    OnPropertyChanged(nameof(UpvotesCount));
                    OnPropertyChanged(nameof(IsUpvoted));
                }
            });
            // The call's task goes to Change, which awaits it, puts its answer in Message and, on
            // success, reopens postId, so the new reply shows in a freshly built tree.
            ReplyCommand = new AsyncRelayCommand<string>(text => main.Change(main.Api.ChildComment(comment.Id, text), postId));
            // Authorship is compared by user id; CurrentUser is non-null here because IsLoggedIn
            // was checked above.
            if (main.CurrentUser.Id != comment.Author.Id)
                return;
            EditCommand = new AsyncRelayCommand<string>(text => main.Change(main.Api.EditComment(comment.Id, text), postId));
            DeleteCommand = new AsyncRelayCommand(() => main.Change(main.Api.DeleteComment(comment.Id), postId));
        }
    }
}
