// Stand-in for the study server (study.example) and the download host (downloads.example), reached as an HTTP proxy on 127.0.0.1.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

public static class StudyServer
{
    static string data, storage;

    /// <summary>Usage: Server [port] [data folder] [storage folder]; defaults 8642 (or SERVER_PORT), ./data beside this file, ./storage beside it.</summary>
    public static void Main(string[] args)
    {
        int port = int.Parse(args.ElementAtOrDefault(0) ?? Environment.GetEnvironmentVariable("SERVER_PORT") ?? "8642");
        string dir = Path.GetDirectoryName(Here());
        Start(port, args.ElementAtOrDefault(1) ?? Path.Combine(dir, "data"), args.ElementAtOrDefault(2) ?? Path.Combine(dir, "storage"));
        Console.Error.WriteLine($"Study server stand-in on 127.0.0.1:{port}");
        Task.Delay(-1).Wait();
    }

    static string Here([System.Runtime.CompilerServices.CallerFilePath] string path = "") => path;

    /// <summary>Listens on the loopback port (0: a free one) in the background; returns the port.</summary>
    public static int Start(int port, string dataFolder, string storageFolder)
    {
        data = dataFolder;
        storage = storageFolder;
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                TcpClient client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Serve(client));
            }
        });
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    static void Serve(TcpClient client)
    {
        using (client)
        using (NetworkStream stream = client.GetStream())
        {
            string[] request = ReadLine(stream).Split(' ');
            string host = null, line;
            int length = 0;
            while ((line = ReadLine(stream)).Length > 0)
            {
                string[] header = line.Split(':', 2);
                if (header[0].Equals("Host", StringComparison.OrdinalIgnoreCase)) host = header[1].Trim();
                if (header[0].Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) length = int.Parse(header[1]);
            }

            // Only a Content-Length header sizes the body, so a request body sent with chunked
            // transfer encoding, which HTTP/1.1 servers must decode, is read here as empty.
            byte[] body = new byte[length];
            stream.ReadExactly(body);
            var uri = new Uri(request[1].StartsWith("http://") ? request[1] : $"http://{host}{request[1]}");
            int status = 200;
            byte[] answer;
            try
            {
                answer = Answer(request[0], uri, body);
            }
            catch (Exception e)
            {
                status = e is FileNotFoundException || e is DirectoryNotFoundException ? 404 : e is ArgumentException ? 400 : 500;
                answer = Encoding.UTF8.GetBytes(new JsonObject { ["error"] = e.Message }.ToJsonString());
            }

            Console.Error.WriteLine($"{request[0]} {uri} -> {status} ({answer.Length} bytes)");
            // Each connection gets one answer and then Connection: close, whereas HTTP/1.1 keeps a
            // connection open for further requests unless a side asks to close it.
            stream.Write(Encoding.ASCII.GetBytes(
                $"HTTP/1.1 {status} {(HttpStatusCode)status}\r\nContent-Length: {answer.Length}\r\nConnection: close\r\n\r\n"));
            stream.Write(answer);
        }
    }

    static string ReadLine(Stream stream)
    {
        var line = new StringBuilder();
        for (int b; (b = stream.ReadByte()) >= 0 && b != '\n';)
        {
            if (b != '\r') line.Append((char)b);
        }
        return line.ToString();
    }

    static byte[] Answer(string method, Uri uri, byte[] body)
    {
        string path = Uri.UnescapeDataString(uri.AbsolutePath);
        string file = Path.GetFileName(path);
        // Sent straight here (STUDY_SERVER_URL pointing at the stand-in) it is the study server.
        switch (uri.IsLoopback ? "study.example" : uri.Host, method, path)
        {
            case ("study.example", "GET", "/version"):
                // Accepted from the lowest accepted version, held in the data folder, up.
                return Json(new JsonObject { ["accepted"] = Version.TryParse(Query(uri)["version"], out Version version)
                    && version >= Version.Parse(File.ReadAllText(Path.Combine(data, "MinimumVersion.txt"))) });
            case ("study.example", "POST", "/users"):
                return Json(CreateUser(JsonNode.Parse(body)));
            case ("study.example", "PUT", "/logs"):
                var query = Query(uri);
                string folder = Path.Combine(storage, query["organization"], query["study"], query["user"]);
                Directory.CreateDirectory(folder);
                File.WriteAllBytes(Path.Combine(folder, query["file"]), body);
                return Json(new JsonObject { ["stored"] = query["file"] });
            case ("downloads.example", "GET", _) when path == $"/Batteries/{file}" || path == $"/Assessments/{file}":
                return File.ReadAllBytes(Path.Combine(data, path.Split('/')[1], file));
            case ("downloads.example", "GET", "/gamefiles/PART/Modules/Digits.zip"):
                return Zip(Enumerable.Range(1, 9).Select(d => ($"Digit_{d:D2}.wav", Tones((110 * Math.Pow(2, d / 4.0), 0.3)))));
            case ("downloads.example", "GET", "/gamefiles/PART/Modules/DSI.zip"):
                return Zip(Enumerable.Range(1, 6).Select(i => ($"DSI_{i}.wav",
                    Tones(Enumerable.Range(0, 6).Select(k => (150 * Math.Pow(2, (i * k % 7) / 7.0), 0.2)).ToArray()))));
            case ("downloads.example", "GET", _) when path.StartsWith("/gamefiles/PART/Modules/CRM/") && file.EndsWith(".zip"):
                return Crm(Path.GetFileNameWithoutExtension(file));
            case ("downloads.example", "GET", "/noisefiles/Modules/TEN+noise+HDA-200.wav"):
                var random = new Random(1);
                return Wav(2, Enumerable.Range(0, 2 * 44100 * 10).Select(_ => (float)(random.NextDouble() - 0.5) * 0.5f).ToArray());
            case ("study.example" or "downloads.example", _, _):
                throw new FileNotFoundException($"No {method} {path} here");
            default:
                throw new ArgumentException($"{uri.Host} is not served: nothing goes outside this machine");
        }
    }

    static System.Collections.Generic.Dictionary<string, string> Query(Uri uri) => uri.Query.TrimStart('?').Split('&')
        .Select(x => x.Split('=', 2)).ToDictionary(x => x[0], x => Path.GetFileName(Uri.UnescapeDataString(x[1])));

    static byte[] Json(JsonNode node) => Encoding.UTF8.GetBytes(node.ToJsonString());

    /// <summary>The study's data for a new participant: condition and protocol as JSON strings.</summary>
    static JsonObject CreateUser(JsonNode request)
    {
        string code = ((string)request["studyCode"] ?? "").Trim().ToUpperInvariant();
        string studyFile = Path.Combine(data, "Studies", code + ".json");
        if (code.Length == 0 || code.Any(c => !char.IsLetterOrDigit(c)) || !File.Exists(studyFile))
        {
            throw new FileNotFoundException($"Unknown study code \"{code}\"");
        }

        JsonNode study = JsonNode.Parse(File.ReadAllText(studyFile));
        return new JsonObject
        {
            ["bucket"] = (string)study["bucket"],
            ["uploadDirectory"] = (string)study["uploadDirectory"],
            ["loggingName"] = $"{code}-{request["userName"]}",
            ["condition"] = study["condition"].ToJsonString(),
            ["protocol"] = study["protocol"].ToJsonString()
        };
    }

    static readonly string[] CallSigns = { "Arrow", "Baron", "Charlie", "Eagle", "Hopper", "Laker", "Ringo", "Tiger" };
    static readonly string[] Colors = { "Blue", "Red", "White", "Green" };

    /// <summary>A talker's phrases: "ready", call sign, colour and number each a tone at its own pitch, around the talker's own.</summary>
    static byte[] Crm(string talker)
    {
        int index = new[] { "Male0", "Male1", "Male2", "Male3", "Female0", "Female1", "Female2", "Female3" }.ToList().IndexOf(talker);
        if (index < 0) throw new FileNotFoundException($"No talker {talker}");
        double f0 = index < 4 ? 100 + 12 * index : 190 + 20 * (index - 4);
        return Zip(from c in Enumerable.Range(0, 8) from k in Enumerable.Range(0, 4) from n in Enumerable.Range(1, 8)
                   select ($"{CallSigns[c]}_{Colors[k]}_{n}.wav",
                       Tones((f0, 0.08), (f0 * (1 + c / 8.0), 0.1), (f0 * (1 + k / 4.0), 0.1), (f0 * (1 + n / 8.0), 0.1))));
    }

    /// <summary>Mono WAV of harmonic complexes (three harmonics) in turn, each ramped on and off.</summary>
    static byte[] Tones(params (double f0, double duration)[] segments) => Wav(1, segments.SelectMany(s => Segments.GetOrAdd(s, s =>
    {
        int count = (int)(s.duration * 44100);
        return Enumerable.Range(0, count).Select(i =>
            (float)(Math.Min(1, Math.Min(i, count - i) / 441.0)
                * Enumerable.Range(1, 3).Sum(h => Math.Sin(2 * Math.PI * h * s.f0 * i / 44100) / h) * 0.2)).ToArray();
    })).ToArray());

    static readonly System.Collections.Concurrent.ConcurrentDictionary<(double f0, double duration), float[]> Segments = new();

    static byte[] Wav(int channels, float[] samples)
    {
        var output = new MemoryStream();
        var writer = new BinaryWriter(output);
        writer.Write(Encoding.ASCII.GetBytes("RIFF"));
        writer.Write(36 + samples.Length * 2);
        writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
        writer.Write(16);
        writer.Write((short)1);
        writer.Write((short)channels);
        writer.Write(44100);
        writer.Write(44100 * channels * 2);
        writer.Write((short)(channels * 2));
        writer.Write((short)16);
        writer.Write(Encoding.ASCII.GetBytes("data"));
        writer.Write(samples.Length * 2);
        foreach (float sample in samples) writer.Write((short)(Math.Clamp(sample, -1, 1) * 32767));
        return output.ToArray();
    }

    static byte[] Zip(System.Collections.Generic.IEnumerable<(string name, byte[] contents)> files)
    {
        var output = new MemoryStream();
        using (var archive = new ZipArchive(output, ZipArchiveMode.Create, true))
        {
            foreach ((string name, byte[] contents) in files)
            {
                using Stream entry = archive.CreateEntry(name, CompressionLevel.Fastest).Open();
                entry.Write(contents);
            }
        }
        return output.ToArray();
    }
}
