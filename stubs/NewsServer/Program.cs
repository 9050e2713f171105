// Stand-in for the social news site's server that SocialNewsApp talks to: the API that
// src/SocialNewsApp/Models/API.cs calls, kept in memory and empty at each start. Not the real server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

NewsServer.Build(args).Run();

public static class NewsServer
{
    class Account { public int Id; public string Name, Password; }
    class Entry { public int Id, PostId, ParentId, AuthorId; public string Title, Link, LinkType, Text, Category; public DateTime CreatedAt; public HashSet<int> Votes = new(); }
    public record Credentials(string Name, string Password);
    public record PostBody(string Title, string Link, string LinkType, string Text, string Category);
    public record CommentBody(int PostId, int ParentCommentId, string Text);

    public static WebApplication Build(string[] args)
    {
        var accounts = new List<Account>();
        var tokens = new Dictionary<string, Account>();
        var posts = new List<Entry>();
        var comments = new List<Entry>();
        int nextId = 1;
        var gate = new SemaphoreSlim(1);

        var app = WebApplication.CreateBuilder(args).Build();
        // One request at a time, so the lists need no locks of their own.
        app.Use(async (context, next) => { await gate.WaitAsync(); try { await next(); } finally { gate.Release(); } });
        var api = app.MapGroup("/api");

        IResult Msg(string msg, int status = 200) => Results.Json(new { msg }, statusCode: status);
        Account Caller(HttpRequest request) => tokens.GetValueOrDefault(request.Headers.Authorization.ToString().Replace("Bearer ", ""));
        object UserJson(int id)
        {
            var a = accounts.First(a => a.Id == id);
            return new { id, name = a.Name, points = posts.Concat(comments).Where(e => e.AuthorId == id).Sum(e => e.Votes.Count) };
        }
        Dictionary<string, object> PostJson(Entry p, Account caller) => new()
        {
            ["id"] = p.Id, ["title"] = p.Title, ["link"] = p.Link, ["linkType"] = p.LinkType, ["text"] = p.Text, ["category"] = p.Category, ["createdAt"] = p.CreatedAt,
            ["author"] = UserJson(p.AuthorId), ["score"] = p.Votes.Count, ["voted"] = caller != null && p.Votes.Contains(caller.Id), ["commentCount"] = comments.Count(c => c.PostId == p.Id),
        };
        object CommentJson(Entry c, Account caller) => new
        {
            id = c.Id, text = c.Text, createdAt = c.CreatedAt, author = UserJson(c.AuthorId), score = c.Votes.Count, voted = caller != null && c.Votes.Contains(caller.Id),
            replies = comments.Where(r => r.ParentId == c.Id).Select(r => CommentJson(r, caller)).ToList(),
        };
        IResult Page(HttpRequest request, int offset, Func<Entry, double> rank) =>
            Results.Json(new { posts = posts.OrderByDescending(rank).Skip(offset).Take(10).Select(p => PostJson(p, Caller(request))).ToList(), hasMore = posts.Count > offset + 10 });
        // Checks that the caller is logged in, that the entry exists and, when owned, that the caller wrote it.
        IResult Refusal(Account caller, Entry entry, bool owned = false) =>
            caller == null ? Msg("You must log in first.", 401) : entry == null ? Msg("Not found.", 404) : owned && entry.AuthorId != caller.Id ? Msg("That is not yours.", 403) : null;
        void Delete(Entry c) { comments.Remove(c); comments.Where(r => r.ParentId == c.Id).ToList().ForEach(Delete); }

        api.MapPost("/register", (Credentials body) =>
        {
            if (string.IsNullOrWhiteSpace(body.Name) || string.IsNullOrWhiteSpace(body.Password))
                return Msg("Name and password must not be empty.", 400);
            if (accounts.Any(a => a.Name == body.Name))
                return Msg("That name is taken.", 409);
            accounts.Add(new Account { Id = nextId++, Name = body.Name, Password = body.Password });
            return Msg($"Registered {body.Name}; you can log in now.");
        });
        api.MapPost("/login", (Credentials body) =>
        {
            var account = accounts.FirstOrDefault(a => a.Name == body.Name && a.Password == body.Password);
            if (account == null)
                return Msg("Wrong name or password.", 401);
            var token = Guid.NewGuid().ToString("N");
            tokens[token] = account;
            return Results.Json(new { msg = $"Logged in as {account.Name}.", token });
        });
        api.MapGet("/me", (HttpRequest request) => Caller(request) is { } caller ? Results.Json(UserJson(caller.Id)) : Msg("Unknown token.", 401));

        api.MapGet("/posts", (HttpRequest request, int offset) => Page(request, offset, p => (p.Votes.Count + 1) / Math.Pow((DateTime.UtcNow - p.CreatedAt).TotalHours + 2, 1.5)));
        api.MapGet("/posts/new", (HttpRequest request, int offset) => Page(request, offset, p => p.Id));
        api.MapGet("/posts/top", (HttpRequest request, int offset) => Page(request, offset, p => p.Votes.Count));
        api.MapGet("/posts/{id:int}", (HttpRequest request, int id) =>
        {
            var post = posts.FirstOrDefault(p => p.Id == id);
            if (post == null)
                return Msg("Not found.", 404);
            var json = PostJson(post, Caller(request));
            json["comments"] = comments.Where(c => c.PostId == id && c.ParentId == 0).Select(c => CommentJson(c, Caller(request))).ToList();
            return Results.Json(json);
        });
        api.MapPost("/posts", (HttpRequest request, PostBody body) =>
        {
            var caller = Caller(request);
            if (caller == null)
                return Msg("You must log in first.", 401);
            if (string.IsNullOrWhiteSpace(body.Title))
                return Msg("The title must not be empty.", 400);
            posts.Add(new Entry { Id = nextId++, AuthorId = caller.Id, Title = body.Title, Link = body.Link, LinkType = body.LinkType, Text = body.Text, Category = body.Category, CreatedAt = DateTime.UtcNow });
            return Msg("Post submitted.");
        });
        api.MapPut("/posts/{id:int}", (HttpRequest request, int id, PostBody body) =>
        {
            var post = posts.FirstOrDefault(p => p.Id == id);
            if (Refusal(Caller(request), post, true) is { } refusal)
                return refusal;
            if (string.IsNullOrWhiteSpace(body.Title))
                return Msg("The title must not be empty.", 400);
            (post.Title, post.Link, post.LinkType, post.Text, post.Category) = (body.Title, body.Link, body.LinkType, body.Text, body.Category);
            return Msg("Post saved.");
        });
        api.MapDelete("/posts/{id:int}", (HttpRequest request, int id) =>
        {
            var post = posts.FirstOrDefault(p => p.Id == id);
            if (Refusal(Caller(request), post, true) is { } refusal)
                return refusal;
            posts.Remove(post);
            comments.RemoveAll(c => c.PostId == id);
            return Msg("Post deleted.");
        });

        IResult Vote(HttpRequest request, Entry entry)
        {
            var caller = Caller(request);
            if (Refusal(caller, entry) is { } refusal)
                return refusal;
            if (!entry.Votes.Remove(caller.Id))
                entry.Votes.Add(caller.Id);
            return Msg("Vote counted.");
        }
        api.MapPost("/postVote/{id:int}", (HttpRequest request, int id) => Vote(request, posts.FirstOrDefault(p => p.Id == id)));
        api.MapPost("/commentVote/{id:int}", (HttpRequest request, int id) => Vote(request, comments.FirstOrDefault(c => c.Id == id)));

        IResult AddComment(HttpRequest request, CommentBody body, int postId, int parentId)
        {
            var caller = Caller(request);
            if (Refusal(caller, posts.FirstOrDefault(p => p.Id == postId)) is { } refusal)
                return refusal;
            if (string.IsNullOrWhiteSpace(body.Text))
                return Msg("The comment must not be empty.", 400);
            comments.Add(new Entry { Id = nextId++, PostId = postId, ParentId = parentId, AuthorId = caller.Id, Text = body.Text, CreatedAt = DateTime.UtcNow });
            return Msg("Comment added.");
        }
        api.MapPost("/topComment", (HttpRequest request, CommentBody body) => AddComment(request, body, body.PostId, 0));
        api.MapPost("/childComment", (HttpRequest request, CommentBody body) =>
            AddComment(request, body, comments.FirstOrDefault(c => c.Id == body.ParentCommentId)?.PostId ?? 0, body.ParentCommentId));
        api.MapPut("/comments/{id:int}", (HttpRequest request, int id, CommentBody body) =>
        {
            var comment = comments.FirstOrDefault(c => c.Id == id);
            if (Refusal(Caller(request), comment, true) is { } refusal)
                return refusal;
            if (string.IsNullOrWhiteSpace(body.Text))
                return Msg("The comment must not be empty.", 400);
            comment.Text = body.Text;
            return Msg("Comment saved.");
        });
        api.MapDelete("/comments/{id:int}", (HttpRequest request, int id) =>
        {
            var comment = comments.FirstOrDefault(c => c.Id == id);
            if (Refusal(Caller(request), comment, true) is { } refusal)
                return refusal;
            Delete(comment);
            return Msg("Comment deleted.");
        });
        return app;
    }
}
