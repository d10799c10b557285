// Stand-in for the game's PHP web backend: the news posts and their uploaded images (img/news/),
// kept in memory while the backend runs.
using System;
using System.Collections.Generic;
using System.Linq;

public class NewsPost
{
    public int ID;
    public string Title;
    public string ShortBody;
    public int ActionID;
    public string ActionData;
    /// <summary>"yyyy-MM-dd" (UTC), the last day the post is shown, or "0" for never.</summary>
    public string EndDate;
    /// <summary>An absolute URL, or a file name under img/news/.</summary>
    public string ImgUrl;
}

public class NewsImage
{
    public byte[] Data;
    public string ContentType;
}

public class NewsStore
{
    public readonly object Gate = new object();
    readonly List<NewsPost> posts = new List<NewsPost>();
    readonly Dictionary<string, NewsImage> images = new Dictionary<string, NewsImage>(StringComparer.Ordinal);
    int nextId = 1;

    public NewsPost Find(int id) { lock (Gate) return posts.FirstOrDefault(p => p.ID == id); }

    public NewsPost Add(NewsPost post)
    {
        lock (Gate)
        {
            post.ID = nextId++;
            posts.Add(post);
            return post;
        }
    }

    public bool Remove(int id) { lock (Gate) return posts.RemoveAll(p => p.ID == id) > 0; }

    /// <summary>The newest `max` posts not yet expired on `today`, oldest first.</summary>
    public List<NewsPost> Current(DateTime today, int max)
    {
        string day = today.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
        lock (Gate)
        {
            var live = posts.Where(p => p.EndDate == "0" || string.CompareOrdinal(p.EndDate, day) >= 0).ToList();
            return live.Skip(Math.Max(0, live.Count - Math.Max(0, max))).ToList();
        }
    }

    public void SaveImage(string fileName, NewsImage image) { lock (Gate) images[fileName] = image; }

    public NewsImage Image(string fileName) { lock (Gate) return images.TryGetValue(fileName, out var i) ? i : null; }
}
