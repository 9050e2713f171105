/*
 * Wraps a loaded post and its comment tree for the details page, with one CommentViewModel per
 * top-level comment, each of which builds its own replies. As with comments, the commands are
 * fixed when it is built: none when logged out, upvote and comment for any logged-in user, and
 * edit and delete only for the post's author.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SocialNewsApp.Models;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace SocialNewsApp.ViewModels
{
    public partial class PostViewModel : ObservableObject
    {
        private readonly PostWithComments post;

        public string Title => post.Title;
        public string Domain => post.Domain;
        public string Url => post.Url;
        public string Text => post.Text;
        public User Author => post.Author;
        public string Age => post.TimeAgo;
        public int CommentCount => post.CommentCount;
        /// <summary>
        /// Read through to post without notifying; the upvote command re-announces these two.
        /// </summary>
        public int Score => post.Score;
        public bool IsUpvoted => post.Voted;
        [ObservableProperty] private string commentText;
        public List<CommentViewModel> Comments { get; }

        public IAsyncRelayCommand UpvoteCommand { get; }
        public IAsyncRelayCommand<string> CommentCommand { get; }
        public ICommand EditCommand { get; }
        public IAsyncRelayCommand DeleteCommand { get; }

        public PostViewModel(MainViewModel main, PostWithComments post)
        {
            this.post = post;
            Comments = post.Comments.Select(c => new CommentViewModel(main, post.Id, c)).ToList();
            if (!main.IsLoggedIn)
                return;
            UpvoteCommand = new AsyncRelayCommand(async () =>
            {
                // Vote flips the values only on success; the notifications below are raised either
                // way, and after a failure they just re-read the unchanged values.
                await main.Vote(post);
                OnPropertyChanged(nameof(Score));
                OnPropertyChanged(nameof(IsUpvoted));
            });
            CommentCommand = new AsyncRelayCommand<string>(text => main.Change(main.Api.TopComment(post.Id, text), post.Id));
            if (main.CurrentUser.Id != post.Author.Id)
                return;
            // A plain command: it only opens the editor on this post and makes no server call.
            EditCommand = new RelayCommand(() => main.OpenEditor(post));
            // There is no post to reopen, so Change goes back to a refreshed feed.
            DeleteCommand = new AsyncRelayCommand(() => main.Change(main.Api.DeletePost(post.Id)));
        }
    }
}
