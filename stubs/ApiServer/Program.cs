// Stand-in for the API server that the players talk to (that server commands the players and
// can't be had). It serves the data folder it is given, on 127.0.0.1 only:
//   POST /v2/            modules newer than the versions sent, put_* stored under received/ (sent
//                        messages also join modules/messages.json), wta 0
//   GET  /v2/track       ?tag=T the next file of tracks/T (in turn, per device); ?id=N that file
//   GET  /v2/video?id=N  videos/N.*
//   GET  /files/<name>   files/<name>
//   GET  /htmladvert.php htmladvert.html with HtmlAdvertId from htmladvert.id
// It is also the licence side of work time and always refuses: wta is always 0.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

string data = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "data"));
int port = args.Length > 1 ? int.Parse(args[1]) : 8080;
var turns = new Dictionary<string, int>();

var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"API server stand-in on http://127.0.0.1:{port}/v2/ serving {data}");

while (true)
{
    var context = listener.GetContext();
    var req = context.Request;
    var resp = context.Response;
    resp.AddHeader("Cyderex", "stand-in");
    string device = req.Headers["X-Device-Uid"] ?? "";
    string path = req.Url.AbsolutePath;
    Console.WriteLine($"{req.HttpMethod} {req.Url.PathAndQuery} ({device})");
    try
    {
        if (req.HttpMethod == "POST" && path == "/v2/")
            SendText(resp, Exchange(new StreamReader(req.InputStream).ReadToEnd(), device));
        else if (path == "/v2/track" && req.QueryString["tag"] is string tag)
            SendFile(resp, NextTrack(tag, device), true);
        else if (path == "/v2/track" && req.QueryString["id"] is string id)
            SendFile(resp, Directory.Exists(Path.Combine(data, "tracks"))
                ? Directory.GetDirectories(Path.Combine(data, "tracks")).Select(d => Find(d, id)).FirstOrDefault(f => f != null) : null, true);
        else if (path == "/v2/video")
            SendFile(resp, Find(Path.Combine(data, "videos"), req.QueryString["id"]), false);
        else if (path.StartsWith("/files/"))
            SendFile(resp, Path.Combine(data, "files", Path.GetFileName(path)), false);
        else if (path == "/htmladvert.php")
        {
            string idFile = Path.Combine(data, "htmladvert.id");
            if (File.Exists(idFile))
                resp.AddHeader("HtmlAdvertId", File.ReadAllText(idFile).Trim());
            SendFile(resp, Path.Combine(data, "htmladvert.html"), false);
        }
        else
            resp.StatusCode = 404;
    }
    catch (Exception e)
    {
        Console.WriteLine(e);
        resp.StatusCode = 500;
    }
    resp.Close();
}

string Exchange(string body, string device)
{
    var answer = new JsonObject();
    string devices = Path.Combine(data, "devices");
    if (File.Exists(devices) && !File.ReadAllLines(devices).Select(l => l.Trim()).Contains(device))
    {
        answer["error"] = "Device not found";
        return answer.ToJsonString();
    }

    var request = JsonNode.Parse(body).AsObject();
    if (request["put_messages"]?["messages"] is JsonArray sent)
        AddMessages(sent);
    if (request["version"] is JsonObject versions)
    {
        foreach (var (name, version) in versions)
        {
            string file = Path.Combine(data, "modules", name + ".json");
            if (!File.Exists(file)) continue;
            var module = JsonNode.Parse(File.ReadAllText(file));
            if ((int)module["version"] > (int)version)
                answer[name] = module;
        }
    }

    foreach (var (name, value) in request.Where(p => p.Key.StartsWith("put_")).ToList())
    {
        Directory.CreateDirectory(Path.Combine(data, "received"));
        File.AppendAllText(Path.Combine(data, "received", name + ".json"), $"{{\"device\": \"{device}\", \"{name}\": {value?.ToJsonString() ?? "null"}}}\n");
    }
    if (request.ContainsKey("put_logs"))
        answer["put_logs_result"] = "OK";

    if (request.ContainsKey("get_videos") && File.Exists(Path.Combine(data, "videos.json")))
        answer["videos"] = JsonNode.Parse(File.ReadAllText(Path.Combine(data, "videos.json")));

    answer["wta"] = 0;
    return answer.ToJsonString();
}

// Sent messages join the conversation in the messages module, whose version goes up so that the
// device takes it back (and clears what it marked as created).
void AddMessages(JsonArray sent)
{
    string file = Path.Combine(data, "modules", "messages.json");
    var module = File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file)) : new JsonObject { ["version"] = 0, ["messages"] = new JsonArray() };
    var messages = module["messages"].AsArray();
    int id = messages.Select(m => int.Parse((string)m["id"])).DefaultIfEmpty(0).Max();
    foreach (var m in sent)
        messages.Add(new JsonObject { ["id"] = (++id).ToString(), ["dateTimeUtc"] = m["dateTimeUtc"]?.DeepClone(), ["message"] = m["message"]?.DeepClone() });
    module["version"] = (int)module["version"] + 1;
    File.WriteAllText(file, module.ToJsonString());
}

string NextTrack(string tag, string device)
{
    string dir = Path.Combine(data, "tracks", Path.GetFileName(tag));
    if (!Directory.Exists(dir)) return null;
    var files = Directory.GetFiles(dir).OrderBy(f => f).ToArray();
    if (files.Length == 0) return null;
    string key = device + "/" + tag;
    int turn = turns.TryGetValue(key, out int t) ? t : 0;
    turns[key] = turn + 1;
    return files[turn % files.Length];
}

string Find(string dir, string id)
{
    return Directory.Exists(dir) && id != null ? Directory.GetFiles(dir, Path.GetFileName(id) + ".*").FirstOrDefault() : null;
}

void SendText(HttpListenerResponse resp, string text)
{
    byte[] bytes = Encoding.UTF8.GetBytes(text);
    resp.ContentType = "application/json; charset=utf-8";
    resp.OutputStream.Write(bytes, 0, bytes.Length);
}

void SendFile(HttpListenerResponse resp, string file, bool track)
{
    if (file == null || !File.Exists(file))
    {
        resp.StatusCode = 404;
        return;
    }
    if (track)
        resp.AddHeader("TrackId", Path.GetFileNameWithoutExtension(file));
    resp.AddHeader("Content-Disposition", $"attachment; filename=\"{Path.GetFileName(file)}\"");
    byte[] bytes = File.ReadAllBytes(file);
    resp.ContentLength64 = bytes.Length;
    resp.OutputStream.Write(bytes, 0, bytes.Length);
}
