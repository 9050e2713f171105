/*
 * Holds the application state: the page shown, the feed and its sort order, the logged-in user,
 * the login fields, the editor, the opened post, and Message for the latest answer or error. Every
 * server call runs through Call, which turns any exception into Message and a false result. Change
 * builds on Call: it shows a change's answer, then either reopens a post or returns to a refreshed
 * feed. Feed posts get their commands in Hook, and child view models build theirs from IsLoggedIn
 * when they are created, so a change of login shows in the feed only once it is loaded again.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SocialNewsApp.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace SocialNewsApp.ViewModels
{
    public partial class MainViewModel : ObservableObject
    {
        /// <summary>
        /// Shared with the child view models, which make their own calls through it.
        /// </summary>
        internal API Api { get; }

        /// <summary>The page shown: "list", "details", "login" or "editor".</summary>
        [ObservableProperty, NotifyPropertyChangedFor(nameof(IsPostListVisible), nameof(IsPostDetailsVisible), nameof(IsLoginVisible), nameof(IsPostEditorVisible))]
        private string page = "list";
        /// <summary>
        /// NotifyPropertyChangedFor raises all four flags whenever Page changes, so one string
        /// decides which page shows; any other value shows none of them.
        /// </summary>
        public bool IsPostListVisible => Page == "list";
        public bool IsPostDetailsVisible => Page == "details";
        public bool IsLoginVisible => Page == "login";
        public bool IsPostEditorVisible => Page == "editor";

        [ObservableProperty] private PostPage feed;
        /// <summary>
        /// GetPage treats any value other than "new" and "top" as hot.
        /// </summary>
        [ObservableProperty] private string sortOrder = "hot";
        /// <summary>
        /// A null user means logged out, and IsLoggedIn is raised with every change to it.
        /// </summary>
        [ObservableProperty, NotifyPropertyChangedFor(nameof(IsLoggedIn))] private User currentUser;
        public bool IsLoggedIn => CurrentUser != null;
        [ObservableProperty] private string userName;
        [ObservableProperty] private string password;
        [ObservableProperty] private PostEditorViewModel postEditor;
        [ObservableProperty] private PostViewModel selectedPost;
        [ObservableProperty] private string message;

        public MainViewModel(API api)
        {
            Api = api;
            // Execute on an async command does not wait, so the constructor returns while the user
            // and the feed are still loading.
            RefreshCommand.Execute(null);
        }

        /// <summary>Runs a server call; its failure goes to Message. True when it succeeded.</summary>
        internal async Task<bool> Call(Func<Task> action)
        {
            // Catches every exception type and keeps only its message text; a success leaves any
            // earlier Message in place instead of clearing it.
            try
            {
                await action();
                return true;
            }
            catch (Exception e)
            {
                Message = e.Message;
                return false;
            }
        }

        [RelayCommand]
        internal async Task Refresh()
        {
            // On success the user is assigned inside the lambda; on any failure CurrentUser
            // becomes null, so a user the server won't return leaves the app logged out.
            if (!await Call(async () => CurrentUser = await Api.GetCurrentUser()))
                CurrentUser = null;
            // The feed loads after the user is settled, so Hook attaches vote commands according
            // to the new login state.
            await LoadFeed();
        }

        [RelayCommand]
        private async Task Sort(string order)
        {
            // Set before loading because GetPage reads SortOrder.
            SortOrder = order;
            await LoadFeed();
        }

        /// <summary>
        /// Always asks from offset 0 and replaces the whole feed; a failed load leaves the old
        /// Feed.
        /// </summary>
        private Task LoadFeed() => Call(async () => Feed = Hook(await GetPage(0)));

        [RelayCommand]
        private async Task LoadMore() => await Call(async () =>
        {
            // The offset is the count already shown, so with 10 posts loaded it asks from 10. If
            // no feed has loaded yet, Feed.Posts throws inside Call and the error goes to Message.
            var next = Hook(await GetPage(Feed.Posts.Count));
            // Joins the old and new posts into a new PostPage and assigns it, so that Feed raises
            // its change; adding to the existing list would raise nothing.
            Feed = new PostPage { Posts = Feed.Posts.Concat(next.Posts).ToList(), HasMore = next.HasMore };
        });

        private Task<PostPage> GetPage(int offset) => SortOrder switch
        {
            "new" => Api.GetNewPostPage(offset),
            "top" => Api.GetTopPostPage(offset),
            _ => Api.GetHotPostPage(offset),
        };

        /// <summary>
        /// Attaches the commands a feed row needs to each post just loaded. VoteCommand is null
        /// when logged out, judged when the page loads.
        /// </summary>
        private PostPage Hook(PostPage feed)
        {
            foreach (var post in feed.Posts)
            {
                // Each lambda captures its own post, because a foreach variable is fresh on every
                // iteration.
                post.DetailsCommand = new AsyncRelayCommand(() => Open(post.Id));
                post.VoteCommand = IsLoggedIn ? new AsyncRelayCommand(() => Vote(post)) : null;
            }
            return feed;
        }

        /// <summary>
        /// Flips the post only after UpvotePost returns, so a failed call leaves it as it was. Both
        /// the feed rows and PostViewModel use this.
        /// </summary>
        internal Task<bool> Vote(Post post) => Call(async () =>
        {
            await Api.UpvotePost(post.Id);
            post.Voted = !post.Voted;
            post.Score += post.Voted ? 1 : -1;
        });

        /// <summary>Loads a post's details, with its comments, and shows them.</summary>
        internal Task<bool> Open(int id) => Call(async () =>
        {
            // The view model is built before Page changes, so a failed load leaves both Page and
            // SelectedPost as they were.
            SelectedPost = new PostViewModel(this, await Api.GetPostDetails(id));
            Page = "details";
        });

        /// <summary>
        /// Shows what a change answers; when it succeeded, shows post reopen again, or the
        /// reloaded feed when reopen is null.
        /// </summary>
        internal async Task Change(Task<string> change, int? reopen = null)
        {
            // Awaiting the change inside Call catches its failure; then there is no reopen and no
            // refresh, and the user stays on the current page with the error in Message.
            if (!await Call(async () => Message = await change))
                return;
            if (reopen != null)
                await Open(reopen.Value);
            else
            {
                // The list is shown first, then Refresh re-reads the user and the feed, for
                // example after a login, a new post or a deleted post.
                Page = "list";
                await Refresh();
            }
        }

        [RelayCommand]
        private void ShowLogin() => Page = "login";

        /// <summary>
        /// Goes through Change with no post to reopen: a successful login lands on the refreshed
        /// feed with the new user, and a refused one stays on the login page.
        /// </summary>
        [RelayCommand]
        private Task LogIn() => Change(Api.Login(new NamePassword(UserName, Password)));

        /// <summary>
        /// Only shows the answer; it neither logs in nor changes the page.
        /// </summary>
        [RelayCommand]
        private async Task Register() => await Call(async () => Message = await Api.Register(new NamePassword(UserName, Password)));

        [RelayCommand]
        private async Task LogOut()
        {
            // Not passed through Call; the Refresh after it re-reads the user, which the tests
            // expect to leave the app logged out.
            Api.Logout();
            await Refresh();
        }

        [RelayCommand]
        private void NewPost() => OpenEditor(null);

        /// <summary>Shows the editor: for a new post when post is null, else for editing it.</summary>
        internal void OpenEditor(Post post)
        {
            // A new editor every time, so its fields start from the post given, or empty for a new
            // post.
            PostEditor = new PostEditorViewModel(this, post);
            Page = "editor";
        }

        [RelayCommand]
        private void GoBack() => Page = "list";
    }
}
