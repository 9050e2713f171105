/*
 * Backs the post editor. It copies a post's contents into plain settable fields, or leaves them
 * null for a new post, and on submit sends them as a PostContents. A new post returns to the
 * refreshed feed through Change, while an edit reopens the same post so its details show the saved
 * text.
 */
using CommunityToolkit.Mvvm.Input;
using SocialNewsApp.Models;

namespace SocialNewsApp.ViewModels
{
    public class PostEditorViewModel
    {
        public string Heading { get; }
        public string Title { get; set; }
        public string Link { get; set; }
        public string LinkType { get; set; }
        public string Text { get; set; }
        public string Category { get; set; }
        public IAsyncRelayCommand SubmitCommand { get; }

        /// <summary>An editor for a new post when post is null, else for editing post.</summary>
        public PostEditorViewModel(MainViewModel main, Post post)
        {
            Heading = post == null ? "New post" : "Edit post";
            Title = post?.Title;
            Link = post?.Link;
            LinkType = post?.LinkType;
            Text = post?.Text;
            Category = post?.Category;
            SubmitCommand = new AsyncRelayCommand(() =>
            {
                // The fields are read when the command runs, so the latest values set by the view
                // are sent.
                var contents = new PostContents { Title = Title, Link = Link, LinkType = LinkType, Text = Text, Category = Category };
                return post == null ? main.Change(main.Api.SubmitPost(contents)) : main.Change(main.Api.EditPost(post.Id, contents), post.Id);
            });
        }
    }
}
