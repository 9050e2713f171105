/*
 * Data shapes for posts and their comments. The user-written fields sit in PostContents, which a
 * full Post extends and which the editor sends on its own. A PostWithComments carries a comment
 * tree whose Replies nest to any depth. Post alone raises change notifications, and only for Score
 * and Voted, so a feed row updates when a vote toggles them. Its DetailsCommand and VoteCommand
 * are set afterwards by MainViewModel.Hook, not when the post is read.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;

namespace SocialNewsApp.Models
{
    /// <summary>
    /// PostEditorViewModel sends just these fields, both for a new post and for an edit.
    /// </summary>
    public class PostContents
    {
        public string Title { get; set; }
        public string Link { get; set; }
        public string LinkType { get; set; }
        public string Text { get; set; }
        public string Category { get; set; }
    }

    [INotifyPropertyChanged]
    public partial class Post : PostContents
    {
        public int Id { get; set; }
        public DateTime CreatedAt { get; set; }
        public User Author { get; set; }
        /// <summary>
        /// The generated Score and Voted properties raise PropertyChanged, which MainViewModel.Vote
        /// relies on when it flips them after a vote.
        /// </summary>
        [ObservableProperty] private int score;
        [ObservableProperty] private bool voted;
        public int CommentCount { get; set; }

        /// <summary>
        /// Gives the host of an absolute link, else an empty string, so a text post with no link or
        /// with a relative link shows no domain.
        /// </summary>
        public string Domain => Uri.TryCreate(Link, UriKind.Absolute, out var uri) ? uri.Host : "";
        public string Url => Link;
        /// <summary>
        /// Computed on every read, so the text only moves on when a binding reads it again.
        /// </summary>
        public string TimeAgo => Ago(CreatedAt);

        public IAsyncRelayCommand DetailsCommand { get; set; }
        public IAsyncRelayCommand VoteCommand { get; set; }

        public static string Ago(DateTime time)
        {
            // Both times are taken to UTC so the difference holds whatever Kind the value has;
            // ToUniversalTime treats an Unspecified Kind as local time.
            var age = DateTime.UtcNow - time.ToUniversalTime();
            // Picks the largest unit whose whole count is at least one, then truncates: 1 day 23
            // hours gives 1 day, 90 minutes gives 1 hour, and 30 seconds gives 0 minutes.
            var (count, unit) = age.TotalDays >= 1 ? ((int)age.TotalDays, "day") : age.TotalHours >= 1 ? ((int)age.TotalHours, "hour") : ((int)age.TotalMinutes, "minute");
            // Only a count of exactly 1 drops the s, so a new item reads "0 minutes ago", as
            // CommentTests expects.
            return $"{count} {unit}{(count == 1 ? "" : "s")} ago";
        }
    }

    public class PostPage
    {
        public List<Post> Posts { get; set; }
        public bool HasMore { get; set; }
    }

    public class PostWithComments : Post
    {
        public List<Comment> Comments { get; set; }
    }

    public class Comment
    {
        public int Id { get; set; }
        public string Text { get; set; }
        public DateTime CreatedAt { get; set; }
        public User Author { get; set; }
        public int Score { get; set; }
        public bool Voted { get; set; }
        /// <summary>
        /// CommentViewModel calls Select on this list for every comment, so it must be non-null,
        /// and empty for a comment with no replies.
        /// </summary>
        public List<Comment> Replies { get; set; }
    }
}
