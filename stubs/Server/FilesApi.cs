// Backend stand-in: the file store that photo answers and receipts are uploaded to, kept in memory.
using BrivoRia.Models;
using BrivoRia.Models.Responses;

namespace RenneRio.Stubs.Server;

/// <summary>A file that the app uploaded: its stored path (under the upload's folder) and bytes.</summary>
public class StoredFile
{
    public string Path { get; set; }
    public string FamilyCode { get; set; }
    public byte[] Bytes { get; set; }
    public DateTime CreatedAt { get; set; }
}

public partial class StandInState
{
    public List<StoredFile> Files { get; } = new();
    public StoredFile StoredFile(string path) => Files.FirstOrDefault(f => f.Path == path);
}

public static partial class Api
{
    /// <summary>The URL at which this server serves a stored file's path.</summary>
    public static string FileUrl(HttpContext c, string path) => $"{c.Request.Scheme}://{c.Request.Host}{c.Request.PathBase}/files{path}";

    static partial void MapFiles(WebApplication app, RouteGroupBuilder api, StandInState S)
    {
        // POST /api/File?mode=upload&path=/folder with multipart "files": each file is stored under the folder
        // with a new name; the answer lists each stored file with its path.
        api.MapPost("File", async (HttpContext c) =>
        {
            if (c.Request.Query["mode"] != "upload") return Text("Only mode=upload is served.", 400);
            if (!c.Request.HasFormContentType) return Text("A multipart body with files is required.", 400);
            var folder = "/" + c.Request.Query["path"].ToString().Trim('/');
            var form = await c.Request.ReadFormAsync();
            var h = Caller(c);
            var answer = new UploadFileResponse();
            foreach (var file in form.Files)
            {
                using var bytes = new MemoryStream();
                await file.CopyToAsync(bytes);
                var ext = new string(System.IO.Path.GetExtension(Uri.UnescapeDataString(file.FileName).Trim('"')).Where(char.IsLetterOrDigit).ToArray());
                lock (S)
                {
                    var name = $"{S.NewId()}.{(ext == "" ? "jpg" : ext)}";
                    var path = (folder == "/" ? "" : folder) + "/" + name;
                    S.Files.Add(new StoredFile { Path = path, FamilyCode = h.FamilyCode, Bytes = bytes.ToArray(), CreatedAt = DateTime.Now });
                    answer.Data.Add(new UploadFileResponseItem
                    {
                        Id = path, Type = "file",
                        Attributes = new Attributes { Name = name, Extension = ext, Path = path, Readable = 1, Size = bytes.Length },
                    });
                }
            }
            if (answer.Data.Count == 0) return Text("No file was sent.", 400);
            return Json(answer);
        });

        // GET /files/{path}: a stored file, by the path that the upload answered (no token, as an image URL).
        app.MapGet("/files/{**path}", (string path) =>
        {
            lock (S)
            {
                var f = S.StoredFile("/" + path);
                return f == null ? Text($"No file /{path}.", 404) : Results.File(f.Bytes, "image/jpeg");
            }
        });
    }
}
