// Stand-in for the work behind the cloud web service's API (see CloudServerHost.cs): accounts, sign-in,
// password-reset mails (kept in Outbox), per-user library indexes merged with ValdaNex's own CloudIndex and
// CloudDiff, device limits and storage quota, user files and thumbnails by hash (chunked uploads), the store
// catalogue of Studio3 designs with purchases, files made elsewhere (AddFile). State lives in memory, and in
// <dataDir>/state.json when a folder is given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using DraveBex.Studio3;
using SkiaSharp;
using TalnoZo.File.Studio3;
using TalnoZo.Path;
using ValdaNex;

namespace CloudServer
{
    public class CloudService
    {
        private const string HomeId = "1000000000006";
        private const string PurchasesFolderId = "1000000000003";
        private const int ChunkSize = 10000;
        private static readonly string[] SpecialFolders = { "CLOUD_ID_FONTS", "CLOUD_ID_PATTERNS", "CLOUD_ID_PROJECT_DESIGNS", "CLOUD_ID_RECENT_DOWNLOADS", "CLOUD_ID_USER_DESIGNS", "CLOUD_ID_RECYCLE_BIN" };
        private static readonly string EmptyHash = new CloudIndex().Hash;
        private static readonly JsonSerializer snakeCase = JsonSerializer.Create(new JsonSerializerSettings
            { ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() } });
        // blank 1x1 PNG: the store's thumbnails are placeholders
        private static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAQAAAC1HAwCAAAAC0lEQVR42mNkYAAAAAYAAjCB0C8AAAAASUVORK5CYII=");

        public int MaxDevices { get; set; } = 5;
        public int MaxActiveDevices { get; set; } = 3;
        public long DefaultQuota { get; set; } = 100L * 1024 * 1024;

        private class Device { public string Name; public bool Active; public List<string> Base; }
        private class User
        {
            public long Id; public string Email, Password, Name, Country = "US", Currency = "USD"; public bool News; public long Quota;
            public List<string> Index = new List<string>(); public List<long> Purchases = new List<long>();
            public Dictionary<string, Device> Devices = new Dictionary<string, Device>();
        }
        private class Design
        {
            public long Id; public string CutType, Filename, FileType, Status, Keywords; public float Price; public int Released, Downloads;
            public byte[] Data, Thumb;
        }
        private class State
        {
            public List<User> Users = new List<User>();
            public List<Design> Store = new List<Design>();
            public Dictionary<string, byte[]> Blobs = new Dictionary<string, byte[]>();
            public Dictionary<string, byte[][]> Uploads = new Dictionary<string, byte[][]>();
            public List<string> Outbox = new List<string>();
            public long NextOrderId = 5000;
        }

        private readonly string statePath;
        private readonly State state;
        // the API secret shared with the client (setting DRAVEBEX_CLOUD_SECRET), as it was at start
        private readonly string secret = CloudUtils.CreatePw(0);

        public CloudService(string dataDir)
        {
            if (dataDir != null)
            {
                Directory.CreateDirectory(dataDir);
                statePath = Path.Combine(dataDir, "state.json");
            }
            state = statePath != null && File.Exists(statePath) ? JsonConvert.DeserializeObject<State>(File.ReadAllText(statePath)) : new State { Store = Catalogue() };
        }

        /// <summary>Password-reset mails sent so far.</summary>
        public IReadOnlyList<string> Outbox { get { lock (state) return state.Outbox.ToList(); } }

        /// <summary>Sets an account's storage quota in bytes.</summary>
        public void SetQuota(string email, long bytes)
        {
            lock (state)
                FindUser(email).Quota = bytes;
        }

        /// <summary>Takes one signed API call and gives the HTTP status and the JSON reply.</summary>
        public (int, JObject) Handle(string body, string baseUrl)
        {
            JObject request;
            try
            {
                request = JObject.Parse(body);
            }
            catch (JsonException)
            {
                return (400, null);
            }
            var name = (string)request["method"]?["method_name"];
            var p = request["method"]?["parameters"] as JObject ?? new JObject();
            var signature = (string)request["authentication"]?["password"];
            bool signed = !string.IsNullOrEmpty(signature) && CloudUtils.GetHexSha1(body.Replace(signature, secret)) == signature;
            lock (state)
            {
                if (!signed)
                    return name == "authenticate_user" ? (200, Fail("401", "login_success")) : (401, null);
                JObject reply;
                try
                {
                    reply = name switch
                    {
                        "authenticate_user" => Auth(p) is User u
                            ? new JObject { ["login_success"] = true, ["user_id"] = u.Id, ["token"] = CloudUtils.GenerateUuid(32) } : Fail("403", "login_success"),
                        "create_user" => CreateUser(p),
                        "send_password_reset_email" => SendPasswordReset((string)p["email"]),
                        "library_compare_index" => CompareIndex(p, false),
                        "library_compare_index_and_merge" => CompareIndex(p, true),
                        "flush_user_library_data" => Flush(p),
                        "get_designs" => GetDesigns(p),
                        "get_user_data" => Auth(p) is User v ? new JObject { ["country_code"] = v.Country, ["currency_code"] = v.Currency } : Fail("403"),
                        "get_design_image_list" => new JObject { ["image_urls"] = new JObject(p["design_ids"].Values<long>()
                            .Where(id => state.Store.Any(d => d.Id == id)).Select(id => new JProperty(id.ToString(), $"{baseUrl}/thumbs/{id}.png"))) },
                        "get_design_data" => state.Store.FirstOrDefault(d => d.Id.ToString() == (string)p["design_id"]) is Design d
                            ? new JObject { ["file_type"] = d.FileType } : Fail("404"),
                        "download_cloud_user_created_file" => state.Blobs.TryGetValue((string)p["hash"], out var blob)
                            ? new JObject { ["success"] = true, ["file_data"] = Convert.ToBase64String(blob) } : Fail("404"),
                        "download_cloud_purchased_file" => DownloadPurchased((string)p["design_id"], (string)p["email"], (string)p["password"], (string)p["override"], (string)p["token"]) is byte[] data
                            ? new JObject { ["success"] = true, ["file_data"] = Convert.ToBase64String(data) } : Fail("403"),
                        "upload_cloud_user_created_file_chunks" => UploadChunks((string)p["hash"], (long)p["filesize"], (JObject)p["chunks"]),
                        "upload_cloud_user_created_file" => Store((string)p["hash"], Convert.FromBase64String((string)p["file_data"])),
                        _ => null,
                    };
                }
                catch (Exception e) when (e is CloudException || e is ArgumentException || e is FormatException || e is NullReferenceException)
                {
                    reply = Fail("500");
                }
                if (reply == null)
                    return (404, null);
                Save();
                return (200, reply);
            }
        }

        private static JObject Fail(string code, string key = "success") => new JObject { [key] = false, ["status_code"] = code };

        private static bool IsEmail(string email) => email != null && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        private User FindUser(string email) => state.Users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));

        private User Auth(JObject p) => FindUser((string)p["email"]) is User u && u.Password == (string)p["password"] ? u : null;

        private JObject CreateUser(JObject p)
        {
            var email = (string)p["email"];
            if (!IsEmail(email))
                return Fail("400");
            if (FindUser(email) != null)
                return Fail("409");
            var user = new User
            {
                Id = state.Users.Count == 0 ? 1001 : state.Users.Max(u => u.Id) + 1, Email = email, Password = (string)p["password"],
                Name = (string)p["name"], News = (bool?)p["news"] ?? false, Quota = DefaultQuota,
            };
            // a new library holds home and the special folders below it
            user.Index.Add(HomeId + "\t0\t!");
            user.Index.AddRange(SpecialFolders.Select((folder, i) => $"100000000000{i}\t0\t{folder}:100000000000{i}/!"));
            state.Users.Add(user);
            return new JObject { ["success"] = true, ["user_id"] = user.Id };
        }

        private JObject SendPasswordReset(string email)
        {
            if (!IsEmail(email))
                return Fail("400");
            if (FindUser(email) == null)
                return Fail("404");
            state.Outbox.Add($"To: {email}\nSubject: Password reset\nYour reset code: {CloudUtils.GenerateUuid(12)}");
            return new JObject { ["success"] = true };
        }

        /// <summary>
        /// Compares a device's index with the account's; with merge, merges the device's changes since its last
        /// sync into the account's index and answers the diff that takes the device to the merged index.
        /// </summary>
        private JObject CompareIndex(JObject p, bool merge)
        {
            var user = Auth(p);
            if (user == null)
                return Fail("403");
            var deviceHash = (string)p["device_hash"];
            if (!user.Devices.TryGetValue(deviceHash, out var device))
            {
                if (user.Devices.Count >= MaxDevices)
                    return Fail("551");
                device = new Device();
            }
            if (!device.Active && user.Devices.Values.Count(d => d.Active) >= MaxActiveDevices)
                return Fail("550");
            user.Devices[deviceHash] = device;
            device.Active = true;
            device.Name = (string)p["device_name"];

            var server = Load(user.Index);
            var clientHash = (string)p["index_hash"];
            if (!merge)
            {
                if (clientHash == server.Hash)
                    device.Base = user.Index.ToList();
                return new JObject { ["success"] = true, ["merge_type"] = clientHash == server.Hash ? 0 : clientHash == EmptyHash ? 2 : 3 };
            }

            // the device's index at its last sync: what this server last gave it, or nothing at all
            var client = device.Base != null && Load(device.Base).Hash == clientHash ? Load(device.Base) : clientHash == EmptyHash ? new CloudIndex() : null;
            if (client == null)
                return Fail("500");
            var diff = new CloudDiff();
            diff.Populate((JObject)p["diff"] ?? new JObject());
            client.ApplyDiff(diff);
            if (client.Hash != (string)p["new_index_hash"])
                return Fail("500");

            var merged = Merge(Load(user.Index), diff);
            long used = Usage(merged);
            if (used > user.Quota && used > Usage(server))
                return Fail("553");
            user.Index = merged.Entries.Select(e => e.ToString()).ToList();
            device.Base = user.Index.ToList();
            return new JObject { ["success"] = true, ["diff"] = JObject.FromObject(client.ComputeDiff(merged), snakeCase) };
        }

        /// <summary>
        /// The last writer wins: the device's additions and changes replace the account's, except changes to entries
        /// deleted meanwhile. Then every entry is put back below its parent: paths are re-based on a moved or renamed
        /// parent, and an entry whose parent is gone (or that a crossed move made its own ancestor) goes to home.
        /// </summary>
        private static CloudIndex Merge(CloudIndex index, CloudDiff diff)
        {
            foreach (var entry in diff.Deletions)
                index.RemoveDisplayEntryById(entry.Id);
            foreach (var entry in diff.Additions)
                index.Add(entry);
            foreach (var entry in diff.Moves.Where(e => index.FindEntryById(e.Id) != null))
                index.Modify(entry);

            var home = index.FindEntryById(HomeId);
            var done = new HashSet<string> { HomeId };
            CloudEntry Place(CloudEntry entry, HashSet<string> path)
            {
                if (done.Contains(entry.Id))
                    return index.FindEntryById(entry.Id);
                path.Add(entry.Id);
                var parent = index.FindEntryById(entry.GetParentId());
                parent = parent == null || !parent.IsFolder || path.Contains(parent.Id) ? home : Place(parent, path);
                var placed = entry.Move(parent);
                if (placed.ToString() != entry.ToString())
                    index.Modify(placed);
                done.Add(entry.Id);
                return placed;
            }
            foreach (var entry in index.Entries.ToList())
                Place(entry, new HashSet<string>());
            return Load(index.Entries.Select(e => e.ToString()));
        }

        private static long Usage(CloudIndex index) =>
            index.Entries.Where(e => e.Type == CloudEntryType.UserCreatedFile).Sum(e => long.TryParse(e.GetVariable("file_size"), out var size) ? size : 0);

        private static CloudIndex Load(IEnumerable<string> lines)
        {
            var index = new CloudIndex();
            using (var reader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(string.Join("\n", lines)))))
                index.Deserialize(reader);
            return index;
        }

        /// <summary>Permanent: the device's sync base is forgotten, so its next sync starts afresh. Else its session ends.</summary>
        private JObject Flush(JObject p)
        {
            var user = FindUser((string)p["email"]);
            if (user == null)
                return Fail("404");
            if (user.Devices.TryGetValue((string)p["device_hash"], out var device))
            {
                if ((bool)p["permanent_delete"])
                    device.Base = null;
                else
                    device.Active = false;
            }
            return new JObject { ["success"] = true };
        }

        private JObject GetDesigns(JObject p)
        {
            var types = p["cut_types"]?.Values<string>().ToList();
            var words = ((string)p["search_term"] ?? "").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            bool Has(Design d, string word) => d.Filename.Contains(word, StringComparison.OrdinalIgnoreCase) || d.Keywords.Contains(word, StringComparison.OrdinalIgnoreCase);
            var found = state.Store.Where(d => d.Status == "A" && (types == null || types.Contains(d.CutType)) && words.All(w => Has(d, w)));
            found = (string)p["sort_by"] switch
            {
                "release_new_old" => found.OrderByDescending(d => d.Released),
                "downloads" or "trending" => found.OrderByDescending(d => d.Downloads),
                "relevance" => found.OrderByDescending(d => words.Count(w => d.Filename.Contains(w, StringComparison.OrdinalIgnoreCase))),
                _ => found.OrderBy(d => d.Id),
            };
            return new JObject { ["results"] = new JArray(found.Skip((int?)p["offset"] ?? 0).Take((int?)p["limit"] ?? 20).Select(d => new JObject
            {
                ["id"] = d.Id, ["cut_type"] = d.CutType, ["filename"] = d.Filename, ["file_type"] = d.FileType, ["price"] = d.Price, ["status"] = d.Status,
            })) };
        }

        public byte[] GetStoreThumb(long id)
        {
            lock (state)
                return state.Store.FirstOrDefault(d => d.Id == id)?.Thumb;
        }

        /// <summary>A purchased design's file, for its buyer with a valid override (sha1 of id, email, secret and token).</summary>
        public byte[] DownloadPurchased(string designId, string email, string password, string overrideHash, string token)
        {
            lock (state)
            {
                var user = FindUser(email);
                var design = state.Store.FirstOrDefault(d => d.Id.ToString() == designId);
                if (user == null || user.Password != password || design == null || !user.Purchases.Contains(design.Id) ||
                    overrideHash != CloudUtils.GetHexSha1(designId + email + secret + token))
                    return null;
                design.Downloads++;
                return design.Data;
            }
        }

        /// <summary>Records a store purchase: the design shows in the buyer's library, in Recent downloads.</summary>
        public bool Purchase(string email, long designId)
        {
            lock (state)
            {
                var user = FindUser(email);
                var design = state.Store.FirstOrDefault(d => d.Id == designId);
                if (user == null || design == null)
                    return false;
                var index = Load(user.Index);
                if (!user.Purchases.Contains(designId))
                {
                    user.Purchases.Add(designId);
                    var entry = index.FindEntryById(PurchasesFolderId).CreateChildFile(new CloudFileProperties { Id = designId.ToString(), Name = design.Filename });
                    index.Add(CloudEntry.Deserialize(entry + "\tkeywords=" + Uri.EscapeDataString(design.Keywords) + "\torderid=" + state.NextOrderId++));
                    user.Index = index.Entries.Select(e => e.ToString()).ToList();
                    Save();
                }
                return true;
            }
        }

        /// <summary>
        /// Puts a file made elsewhere (another device, the web) into a user's library: into the named folder below home
        /// (made when missing, home for null), with its data and thumbnail stored by hash. Gives the entry's id.
        /// </summary>
        public string AddFile(string email, string folder, string name, byte[] data, byte[] thumb)
        {
            lock (state)
            {
                var user = FindUser(email);
                var index = Load(user.Index);
                var parent = index.FindEntryById(HomeId);
                if (folder != null)
                {
                    var found = index.FindDisplayEntryByPath(parent, folder);
                    if (found == null)
                        index.Add(found = parent.CreateChildFolder(folder));
                    parent = found;
                }
                var hash = CloudUtils.GetHexSha1(new MemoryStream(data));
                var entry = parent.CreateChildFile(new CloudFileProperties { Name = name, FileHash = hash, FileSize = data.Length.ToString(), DeviceName = "web" });
                index.Add(entry);
                state.Blobs[hash] = data;
                if (thumb != null)
                    state.Blobs[hash + ".thumb"] = thumb;
                user.Index = index.Entries.Select(e => e.ToString()).ToList();
                Save();
                return entry.Id;
            }
        }

        private JObject UploadChunks(string hash, long fileSize, JObject chunks)
        {
            int count = (int)((fileSize + ChunkSize - 1) / ChunkSize);
            if (!state.Blobs.ContainsKey(hash))
            {
                if (!state.Uploads.TryGetValue(hash, out var parts) || parts.Length != count)
                    state.Uploads[hash] = parts = new byte[count][];
                foreach (var chunk in chunks)
                    if (int.TryParse(chunk.Key, out var i) && i >= 0 && i < count)
                        parts[i] = Convert.FromBase64String((string)chunk.Value);
                if (parts.Any(part => part == null))
                    return new JObject { ["success"] = true, ["chunk_status"] = string.Concat(parts.Select(part => part == null ? '0' : '1')) };
                state.Blobs[hash] = parts.SelectMany(part => part).ToArray();
                state.Uploads.Remove(hash);
            }
            return new JObject { ["success"] = true, ["chunk_status"] = new string('1', count) };
        }

        private JObject Store(string hash, byte[] data)
        {
            state.Blobs[hash] = data;
            return new JObject { ["success"] = true };
        }

        private void Save()
        {
            if (statePath != null)
                File.WriteAllText(statePath, JsonConvert.SerializeObject(state));
        }

        // a Studio3 file holding one rectangle, wider for each next item
        private static byte[] Studio3Rect(long n)
        {
            var root = new SCShape();
            root.AddChild(new SCShape(new SCPath(SCPathCreate.Rect(new SKRect(10, 10, 30 + 10 * n, 40))), SKColors.Transparent, SKColors.Black));
            var ms = new MemoryStream();
            using var thumb = new SKBitmap(1, 1);
            new S3_StudioFile().WriteToBinaryStream(ms, ConverterSF2SC.ExportStudio3(root, false, SKMatrix.Identity), new Dictionary<string, SKImage>(), thumb).GetAwaiter().GetResult();
            return ms.ToArray();
        }

        private static List<Design> Catalogue()
        {
            Design Item(long id, string cutType, string name, float price, string keywords, int released, int downloads) => new Design
            {
                Id = id, CutType = cutType, Filename = name, FileType = ".studio3", Price = price, Status = "A", Keywords = keywords,
                Released = released, Downloads = downloads, Thumb = BlankPng,
                Data = Studio3Rect(id - 1000),
            };
            return new List<Design>
            {
                Item(1001, "C", "flower_card.studio3", 0.99f, "flower,card,spring", 20240301, 340),
                Item(1002, "3", "flower_box.studio3", 2.49f, "flower,box,3d", 20240115, 120),
                Item(1003, "P", "birthday_banner.studio3", 1.49f, "birthday,banner,party", 20231120, 510),
                Item(1004, "S", "mountain_sketch.studio3", 0.79f, "mountain,landscape,sketch", 20240410, 45),
                Item(1005, "C", "snowflake.studio3", 0.59f, "winter,snowflake,christmas", 20231201, 800),
                Item(1006, "F", "script_font.studio3", 3.99f, "font,script", 20240205, 60),
            };
        }
    }
}
