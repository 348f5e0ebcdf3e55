// Stand-in for the engine's player (UnityEngine): the frame loop, its main-thread context, and typed commands for the person at the screen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>
    /// Runs the scene's frames in real time and reads typed commands, one a line: show, click NAME,
    /// type NAME TEXT, pick NAME INDEX, toggle NAME, wait SECONDS, png NAME FILE, quit.
    /// </summary>
    public static class Player
    {
        /// <summary>
        /// Frames are paced to 60 a second here. In Unity, the rate follows
        /// Application.targetFrameRate and vsync.
        /// </summary>
        private const double FrameSeconds = 1.0 / 60;
        private const int FramesAfterCommand = 3;

        private static readonly FrameContext context = new FrameContext();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static double lastFrame;

        /// <summary>From now on created objects are loading: no lifecycle calls until EndLoad.</summary>
        public static void BeginLoad()
        {
            Enter();
            Lifecycle.loading = true;
        }

        /// <summary>Awake/OnEnable for the active loaded objects in creation order; Start comes before their first Update.</summary>
        public static void EndLoad()
        {
            Enter();
            Lifecycle.EndLoad();
        }

        /// <summary>One frame: queued continuations, Start/Update, end-of-frame destroys.</summary>
        public static void Frame()
        {
            Enter();
            if (Lifecycle.loading)
            {
                Lifecycle.EndLoad();
            }
            double now = clock.Elapsed.TotalSeconds;
            // deltaTime is the raw wall-clock gap since the last frame and is never capped. A long
            // command or wait therefore gives one large step, whereas Unity clamps deltaTime to
            // Time.maximumDeltaTime.
            Time.deltaTime = (float)(now - lastFrame);
            Time.time = (float)now;
            lastFrame = now;

            context.Pump();
            Lifecycle.Tick();
            Lifecycle.EndOfFrame();
        }

        /// <summary>Runs frames in real time for that many seconds.</summary>
        public static void RunFor(double seconds)
        {
            double end = clock.Elapsed.TotalSeconds + seconds;
            do
            {
                Pace();
                Frame();
            }
            while (clock.Elapsed.TotalSeconds < end);
        }

        /// <summary>Destroys all objects and clears the frame loop's state.</summary>
        public static void Reset()
        {
            Enter();
            Lifecycle.Reset();
            context.Clear();
            clock.Restart();
            lastFrame = 0;
            Time.time = 0;
            Time.deltaTime = 0;
        }

        /// <summary>Ends loading, runs the first frame, then commands from input until quit or end of input.</summary>
        public static int Run(TextReader input, TextWriter output)
        {
            Enter();
            Frame();

            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                try
                {
                    string line;
                    while ((line = input.ReadLine()) != null)
                    {
                        lines.Add(line);
                    }
                }
                finally
                {
                    lines.CompleteAdding();
                }
            }) { IsBackground = true, Name = "typed commands" };
            reader.Start();

            while (true)
            {
                int wait = (int)Math.Max(0, (lastFrame + FrameSeconds - clock.Elapsed.TotalSeconds) * 1000);
                if (lines.TryTake(out string line, wait))
                {
                    if (line.Trim() == "quit")
                    {
                        return 0;
                    }
                    output.Write(Execute(line));
                    output.Flush();
                }
                else if (lines.IsCompleted)
                {
                    return 0;
                }
                else
                {
                    Frame();
                }
            }
        }

        /// <summary>Runs one typed command (then a few frames so the UI reacts) and returns what it printed.</summary>
        public static string Execute(string commandLine)
        {
            Enter();
            var output = new StringWriter();
            string[] words = commandLine.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return "";
            }

            string arg = words.Length > 2 ? words[2] : "";
            bool named = words[0] is "click" or "type" or "pick" or "toggle" or "png";
            GameObject target = named && words.Length > 1 ? FindActive(words[1]) : null;
            if (named && target is null)
            {
                output.WriteLine(words.Length > 1 ? $"error: no active object named '{words[1]}'" : $"error: {words[0]} needs a NAME");
                return output.ToString();
            }

            try
            {
                switch (words[0])
                {
                    case "show":
                        Show(output);
                        return output.ToString();
                    case "quit":
                        return "";
                    case "wait" when words.Length > 1 && double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds):
                        RunFor(seconds);
                        output.WriteLine($"waited {seconds} s");
                        return output.ToString();
                    case "click" when Control<Button>(target, output) is Button button:
                        output.WriteLine($"clicked {target.name}");
                        button.onClick.Invoke();
                        break;
                    case "type":
                        InputField input = target.GetComponent<InputField>();
                        if (input is null)
                        {
                            output.WriteLine($"error: {target.name} is no input field");
                            return output.ToString();
                        }
                        if (!Usable(input, output))
                        {
                            return output.ToString();
                        }
                        output.WriteLine($"typed \"{arg}\" into {target.name}");
                        input.text = arg;
                        input.onEndEdit.Invoke(input.text);
                        break;
                    case "pick" when Control<Dropdown>(target, output) is Dropdown dropdown:
                        if (!int.TryParse(arg, out int index) || index < 0 || index >= dropdown.options.Count)
                        {
                            output.WriteLine($"error: {target.name} has no option '{arg}' (0..{dropdown.options.Count - 1})");
                            return output.ToString();
                        }
                        output.WriteLine($"picked {index} \"{dropdown.options[index].text}\" in {target.name}");
                        dropdown.value = index;
                        break;
                    case "toggle" when Control<Toggle>(target, output) is Toggle toggle:
                        output.WriteLine($"toggled {target.name} {(toggle.isOn ? "off" : "on")}");
                        toggle.isOn = !toggle.isOn;
                        break;
                    case "png" when words.Length > 2:
                        Texture2D texture = Texture(target);
                        if (texture is null)
                        {
                            output.WriteLine($"error: {target.name} shows no texture");
                            return output.ToString();
                        }
                        Png.Write(texture, arg);
                        output.WriteLine($"wrote {arg} ({texture.width}x{texture.height})");
                        return output.ToString();
                    case "click":
                    case "pick":
                    case "toggle":
                        return output.ToString();
                    default:
                        output.WriteLine($"error: cannot run '{commandLine.Trim()}'");
                        return output.ToString();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            for (int i = 0; i < FramesAfterCommand; i++)
            {
                Pace();
                Frame();
            }
            return output.ToString();
        }

        private static void Enter()
        {
            if (SynchronizationContext.Current != context)
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
            context.threadId = Environment.CurrentManagedThreadId;
        }

        private static void Pace()
        {
            double wait = lastFrame + FrameSeconds - clock.Elapsed.TotalSeconds;
            if (wait > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
        }

        private static T Control<T>(GameObject target, TextWriter output) where T : Component
        {
            T control = target.GetComponent<T>();
            if (control is null)
            {
                output.WriteLine($"error: {target.name} is no {typeof(T).Name}");
                return null;
            }
            return control is Selectable s && !Usable(s, output) ? null : control;
        }

        private static bool Usable(Selectable control, TextWriter output)
        {
            if (!control.interactable || !control.enabled)
            {
                output.WriteLine($"{control.name} is not interactable");
                return false;
            }
            return true;
        }

        private static Texture2D Texture(GameObject target) =>
            target.GetComponentsInChildren<RawImage>().Select(x => x.texture).OfType<Texture2D>().FirstOrDefault(x => x != null);

        //
        //  ---  What is on the screen  ---
        //

        /// <summary>
        /// Every active object in drawing order (a parent before its children, later siblings over earlier ones).
        /// </summary>
        private static IEnumerable<GameObject> Drawn(GameObject root) =>
            root.activeInHierarchy ? Lifecycle.Subtree(root).Where(x => x.activeInHierarchy) : Enumerable.Empty<GameObject>();

        /// <summary>
        /// NAME, or SCREEN/NAME: the active object of that name drawn on top (the last one drawn); failing a name,
        /// a control whose label reads NAME.
        /// </summary>
        private static GameObject FindActive(string path)
        {
            GameObject found = null;
            IEnumerable<GameObject> scope = Lifecycle.roots.ToArray().SelectMany(Drawn);
            foreach (string part in path.Split('/'))
            {
                found = scope.LastOrDefault(x => x.name == part) ??
                    scope.LastOrDefault(x => x.GetComponent<Selectable>() != null && Label(x) == part);
                if (found is null)
                {
                    return null;
                }
                scope = Drawn(found).Skip(1);
            }
            return found;
        }

        /// <summary>
        /// The top-level panels: the active children of the scene roots that show something (a root that shows
        /// something itself is a panel). The first is the screen; later ones are drawn over it, so they are dialogs.
        /// </summary>
        private static List<GameObject> Panels()
        {
            var panels = new List<GameObject>();
            foreach (GameObject root in Lifecycle.roots.ToArray().Where(x => x.activeInHierarchy))
            {
                if (Shows(root))
                {
                    panels.Add(root);
                }
                else
                {
                    panels.AddRange(root.transform.m_Children.Select(x => x.gameObject)
                        .Where(x => x.activeInHierarchy && Drawn(x).Any(Shows)));
                }
            }
            return panels;
        }

        private static bool Shows(GameObject go) =>
            go.m_Components.Any(c => c is Text || c is Selectable || c is RawImage || c is Image);

        private static void Show(TextWriter output)
        {
            List<GameObject> panels = Panels();
            if (panels.Count == 0)
            {
                output.WriteLine("(nothing on screen)");
            }
            for (int i = 0; i < panels.Count; i++)
            {
                output.WriteLine($"{(i == 0 ? "screen" : "dialog")} {panels[i].name}");
                var labels = new HashSet<Text>();
                foreach (GameObject go in Drawn(panels[i]))
                {
                    foreach (Component c in go.m_Components)
                    {
                        string line = Describe(c, labels);
                        if (line != null)
                        {
                            output.WriteLine("  " + line);
                        }
                    }
                }
            }
        }

        private static string Describe(Component c, HashSet<Text> labels)
        {
            if (c is Selectable control)
            {
                labels.UnionWith(control.GetComponentsInChildren<Text>());
            }
            string name = c.name;
            string off = c is Selectable s && (!s.interactable || !s.enabled) ? " (not interactable)" : "";
            switch (c)
            {
                case Button _:
                    string label = Label(c.gameObject);
                    return $"button {name}{(label != null && label != name ? $" \"{Escape(label)}\"" : "")}{off}";
                case InputField field:
                    return $"input {name} = \"{Escape(field.text)}\"{off}";
                case Dropdown d:
                    string options = string.Join(", ", d.options.Select((o, i) => $"{i} \"{Escape(o.text)}\""));
                    string chosen = d.options.Count > d.value ? $" \"{Escape(d.options[d.value].text)}\"" : "";
                    return $"dropdown {name} = {d.value}{chosen} of [{options}]{off}";
                case Toggle t:
                    return $"toggle {name} [{(t.isOn ? "x" : " ")}]{(Label(c.gameObject) is string l ? $" \"{Escape(l)}\"" : "")}{off}";
                case Text text when !labels.Contains(text) && text.enabled && text.text.Length > 0:
                    return $"text {name}: \"{Escape(text.text)}\"";
                case RawImage image when image.texture != null:
                    return $"image {name} ({image.texture.width}x{image.texture.height})";
                case Image image when image.enabled && Hex(image.color) != "FFFFFFFF":
                    return $"image {name} color #{Hex(image.color)}";
                default:
                    return null;
            }
        }

        private static string Label(GameObject control) => control.GetComponentInChildren<Text>()?.text;

        private static string Hex(Color32 c) => $"{c.r:X2}{c.g:X2}{c.b:X2}{c.a:X2}";

        private static string Escape(string text) => text.Replace("\r", "").Replace("\n", "\\n");

        /// <summary>The frame loop's SynchronizationContext: posted work runs on the frame thread, once a frame.</summary>
        private sealed class FrameContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback call, object state)> queue =
                new ConcurrentQueue<(SendOrPostCallback, object)>();

            internal int threadId;

            public override void Post(SendOrPostCallback d, object state) => queue.Enqueue((d, state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Environment.CurrentManagedThreadId == threadId)
                {
                    d(state);
                    return;
                }
                using var done = new ManualResetEventSlim();
                Post(_ =>
                {
                    try
                    {
                        d(state);
                    }
                    finally
                    {
                        done.Set();
                    }
                }, null);
                done.Wait();
            }

            public override SynchronizationContext CreateCopy() => this;

            /// <summary>Runs what was posted before this call; work it posts waits for the next frame.</summary>
            internal void Pump()
            {
                for (int n = queue.Count; n > 0 && queue.TryDequeue(out var item); n--)
                {
                    try
                    {
                        item.call(item.state);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }

            internal void Clear() => queue.Clear();
        }

        /// <summary>Minimal PNG writer: 8-bit RGBA, one IDAT chunk, top row first.</summary>
        private static class Png
        {
            private static readonly uint[] crcTable = Enumerable.Range(0, 256).Select(n =>
            {
                uint c = (uint)n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                return c;
            }).ToArray();

            internal static void Write(Texture2D texture, string path)
            {
                int w = texture.width;
                int h = texture.height;
                var data = new MemoryStream();
                using (var z = new ZLibStream(data, CompressionLevel.Optimal, true))
                {
                    var row = new byte[1 + (w * 4)];
                    for (int y = h - 1; y >= 0; y--)
                    {
                        for (int x = 0; x < w; x++)
                        {
                            Color32 c = texture.GetPixel(x, y);
                            row[1 + (x * 4)] = c.r;
                            row[2 + (x * 4)] = c.g;
                            row[3 + (x * 4)] = c.b;
                            row[4 + (x * 4)] = c.a;
                        }
                        z.Write(row);
                    }
                }

                string full = Path.GetFullPath(path);
                Directory.CreateDirectory(Path.GetDirectoryName(full));
                using FileStream file = File.Create(full);
                file.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
                var header = new byte[13];
                BigEndian(header, 0, (uint)w);
                BigEndian(header, 4, (uint)h);
                header[8] = 8;
                header[9] = 6;
                Chunk(file, "IHDR", header);
                Chunk(file, "IDAT", data.ToArray());
                Chunk(file, "IEND", Array.Empty<byte>());
            }

            private static void Chunk(Stream s, string type, byte[] data)
            {
                var head = new byte[8];
                BigEndian(head, 0, (uint)data.Length);
                Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
                uint crc = 0xFFFFFFFF;
                foreach (byte b in head.Skip(4).Concat(data))
                {
                    crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
                }
                var tail = new byte[4];
                BigEndian(tail, 0, crc ^ 0xFFFFFFFF);
                s.Write(head);
                s.Write(data);
                s.Write(tail);
            }

            private static void BigEndian(byte[] buffer, int offset, uint value)
            {
                buffer[offset] = (byte)(value >> 24);
                buffer[offset + 1] = (byte)(value >> 16);
                buffer[offset + 2] = (byte)(value >> 8);
                buffer[offset + 3] = (byte)value;
            }
        }
    }
}
