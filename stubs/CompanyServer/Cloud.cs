// Stand-in for the company's server: the cloud store of houses (HouseClient.CouldAres.CouldHelper). Requests and
// replies are protobuf messages (protobuf-net contracts of the client, read and written here at the
// wire level, field by field, so this program needs no copy of the client's classes). What a user
// sends is kept under data/cloud/<UserId>/; image files under data/cloud/images/<crc>.
//
// All handlers take ?u=&p= (the account, as in Accounts.cs); a wrong one fails with status 500.
// POST Handler/UpdateHouseHandler.ashx&maxcount=N   HouseData -> HouseSaveResponse {Id, Images}
//      (a new house gets the next id; its images get ids, HouseId and a file name; Id 0 when N
//      houses are kept already)
// POST Handler/getHouseHandler.ashx?o=get      GetHouseDataArgs -> HouseDataResponse {Data, PostItems}
//                                  o=getlist  HouseListRequest -> HouseListPage {RecoredCount, List}
//                                  o=us       HouseStatusArgs -> 1 (0 for an unknown house)
//                                  o=d|rd|pd  DeleteArgs -> 1 (d: to the recycle bin, rd: back, pd: gone)
// POST Handler/UpdateFreeUserPostCount.ashx   List<HousePostItem> -> count kept
// POST Handler/GetHouseAllImagesHandler.ashx  List<HouseImage> -> List<HouseAllImageRsp> of those kept
// POST Handler/UpImageModule.ashx?a=1         multipart (Crc, CreateTime, ServerId, file) -> "1" when
//                                             the file's MD5 is Crc, else "0"
//                                  a=2        UploadImageArgs -> UploadImageArgs with Buffer
// GET  Handler/OssImage.ashx?server=&path=yyMM/dd/<UserId>/<HouseId>/<crc>   the uploaded file (500 when
//                                             none); the picture host of appSettings OssImageHost
// POST Handler/HouseFollowUpHandler.ashx?o=add|addlist|get    -> HouseFollowUpAddResult {Code 200} /
//                                                                HouseFollowUpSearchResult {List}
// POST Handler/HouseShareHandler.ashx?o=addlist   HouseShareAddArgs {MobileNo, List} -> {Code 200}, kept for the
//                                    account with that mobile number; 404 when no account has it
//                                    o=isval&mobileno=X   -> {Code 200} when an account has mobile X, else 404
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace CompanyServer;

public static class Cloud
{
    // Field numbers of the client's contracts (src/HouseClient and src/HouseClient/Domain; HouseData
    // and HouseImage in src/HouseClient).
    const int DataDbId = HouseDataTags.DbId, DataUserId = HouseDataTags.UserId, DataType = HouseDataTags.DataType,
              DataSubType = HouseDataTags.SubType, DataStatus = HouseDataTags.Status, DataSaveImages = HouseDataTags.HouseSaveImages,
              DataTitle = HouseDataTags.Title, DataPrice = HouseDataTags.Price, DataBuildArea = HouseDataTags.BuildArea;
    const int ImageId = HouseImageTags.Id, ImageHouseId = HouseImageTags.HouseId, ImageMd5 = HouseImageTags.Md5,
              ImageLocalName = HouseImageTags.HouseLocalName;

    static readonly object sync = new object();
    static string Root => Path.Combine(Program.DataPath, "cloud");

    static int UserId(HttpListenerRequest request, byte[] body)
    {
        var account = Accounts.Find(request.QueryString["u"], request.QueryString["p"]);
        if (account == null) throw new UnauthorizedAccessException("wrong user name or password");
        return (int)account["UserId"];
    }

    static string Dir(params string[] parts)
    {
        var dir = Path.Combine(new[] { Root }.Concat(parts).ToArray());
        Directory.CreateDirectory(dir);
        return dir;
    }

    static string HouseFile(int userId, int id) => Path.Combine(Dir(userId.ToString(), "houses"), id + ".bin");
    static string DeletedMark(int userId, int id) => Path.Combine(Dir(userId.ToString(), "houses"), id + ".deleted");

    // The next number kept in data/cloud/<name>.seq (ids of houses, images, follow-ups).
    static int NextId(string name)
    {
        var file = Path.Combine(Dir(), name + ".seq");
        int id = (File.Exists(file) ? int.Parse(File.ReadAllText(file)) : 0) + 1;
        File.WriteAllText(file, id.ToString());
        return id;
    }

    static IEnumerable<int> HouseIds(int userId) =>
        Directory.GetFiles(Dir(userId.ToString(), "houses"), "*.bin").Select(f => int.Parse(Path.GetFileNameWithoutExtension(f)));

    static byte[] Int(int value) => new Proto().Add(1, value).ToBytes();

    [Handler("Handler/UpdateHouseHandler.ashx")]
    static byte[] SaveHouse(HttpListenerRequest request, byte[] body)
    {
        int userId = UserId(request, body);
        var house = Proto.Parse(body);
        var reply = new Proto();
        lock (sync)
        {
            int id = house.Int(DataDbId);
            if (id == 0 || !File.Exists(HouseFile(userId, id)))
            {
                int.TryParse(request.QueryString["maxcount"], out int max);
                if (max > 0 && HouseIds(userId).Count(h => !File.Exists(DeletedMark(userId, h))) >= max)
                    return reply.Add(1, 0).ToBytes();
                id = NextId("house");
            }
            house.Set(DataDbId, id).Set(DataUserId, userId);
            var images = new List<byte[]>();
            foreach (var raw in house.All(DataSaveImages))
            {
                var image = Proto.Parse(raw);
                if (image.Int(ImageId) == 0) image.Set(ImageId, NextId("image"));
                image.Set(ImageHouseId, id);
                // The name the client files the image under in the house's image folder.
                if (string.IsNullOrEmpty(image.String(ImageLocalName))) image.Set(ImageLocalName, image.Int(ImageId) + ".jpg");
                images.Add(image.ToBytes());
            }
            house.Remove(DataSaveImages);
            foreach (var image in images) house.Add(DataSaveImages, image);
            File.WriteAllBytes(HouseFile(userId, id), house.ToBytes());
            reply.Add(1, id);
            foreach (var image in images) reply.Add(2, image);
        }
        return reply.ToBytes();
    }

    [Handler("Handler/getHouseHandler.ashx")]
    static byte[] Houses(HttpListenerRequest request, byte[] body)
    {
        int userId = UserId(request, body);
        var args = Proto.Parse(body);
        lock (sync)
        {
            switch (request.QueryString["o"])
            {
                case "get":
                {
                    // GetHouseDataArgs {1 HouseId, 2 UserId} -> HouseDataResponse {1 Data, 2 PostItems}
                    int id = args.Int(1), owner = args.Int(2) == 0 ? userId : args.Int(2);
                    var reply = new Proto();
                    if (File.Exists(HouseFile(owner, id)))
                    {
                        reply.Add(1, File.ReadAllBytes(HouseFile(owner, id)));
                        foreach (var item in PostItems(owner).Where(i => Proto.Parse(i).Int(1) == id)) reply.Add(2, item);
                    }
                    return reply.ToBytes();
                }
                case "getlist":
                {
                    // HouseListRequest {1 UserId, 2 SubType, 3 Type} -> HouseListPage {2 RecoredCount, 3 List}
                    var list = HouseIds(userId).OrderByDescending(h => h)
                        .Where(h => !File.Exists(DeletedMark(userId, h)))
                        .Select(h => File.ReadAllBytes(HouseFile(userId, h)))
                        .Where(b => { var h = Proto.Parse(b); return h.Int(DataSubType) == args.Int(2) && h.Int(DataType) == args.Int(3); })
                        .ToList();
                    var reply = new Proto().Add(2, list.Count);
                    foreach (var house in list) reply.Add(3, house);
                    return reply.ToBytes();
                }
                case "us":
                {
                    // HouseStatusArgs {1 CreateDate, 2 HouseId, 3 UserId, 4 Stauts}
                    var file = HouseFile(userId, args.Int(2));
                    if (!File.Exists(file)) return Int(0);
                    File.WriteAllBytes(file, Proto.Parse(File.ReadAllBytes(file)).Set(DataStatus, args.String(4)).ToBytes());
                    return Int(1);
                }
                case "d":
                case "rd":
                case "pd":
                {
                    // DeleteArgs {1 List, 2 UserId, 3 RegDate}
                    foreach (int id in args.Ints(1))
                    {
                        if (!File.Exists(HouseFile(userId, id))) continue;
                        if (request.QueryString["o"] == "d") File.WriteAllText(DeletedMark(userId, id), DateTime.Now.ToString("s"));
                        else File.Delete(DeletedMark(userId, id));
                        if (request.QueryString["o"] == "pd") File.Delete(HouseFile(userId, id));
                    }
                    return Int(1);
                }
            }
        }
        throw new ArgumentException("unknown o=" + request.QueryString["o"]);
    }

    static string PostItemsFile(int userId) => Path.Combine(Dir(userId.ToString()), "postitems.bin");

    // HousePostItem messages kept for a user (a List<HousePostItem> message: field 1 repeated).
    static List<byte[]> PostItems(int userId) =>
        File.Exists(PostItemsFile(userId)) ? Proto.Parse(File.ReadAllBytes(PostItemsFile(userId))).All(1).ToList() : new List<byte[]>();

    [Handler("Handler/UpdateFreeUserPostCount.ashx")]
    static byte[] SavePostItems(HttpListenerRequest request, byte[] body)
    {
        int userId = UserId(request, body);
        lock (sync)
        {
            var kept = new Proto();
            foreach (var item in PostItems(userId).Concat(Proto.Parse(body).All(1))) kept.Add(1, item);
            File.WriteAllBytes(PostItemsFile(userId), kept.ToBytes());
            return Int(kept.All(1).Count());
        }
    }

    static string ImageFile(string crc) => Path.Combine(Dir("images"), Path.GetFileName(crc));

    [Handler("Handler/GetHouseAllImagesHandler.ashx")]
    static byte[] KnownImages(HttpListenerRequest request, byte[] body)
    {
        int userId = UserId(request, body);
        var reply = new Proto();
        lock (sync)
        {
            foreach (var image in Proto.Parse(body).All(1).Select(Proto.Parse))
            {
                string crc = image.String(ImageMd5);
                if (string.IsNullOrEmpty(crc) || !File.Exists(ImageFile(crc))) continue;
                // HouseAllImageRsp {1 Crc, 2 ServerId, 3 CreateDate, 4 Number}: Number counts the houses using it.
                int number = Directory.GetDirectories(Root).Where(d => Directory.Exists(Path.Combine(d, "houses")))
                    .SelectMany(d => Directory.GetFiles(Path.Combine(d, "houses"), "*.bin"))
                    .Count(f => Proto.Parse(File.ReadAllBytes(f)).All(DataSaveImages).Any(i => Proto.Parse(i).String(ImageMd5) == crc));
                var info = File.ReadAllText(ImageFile(crc) + ".info").Split(',');
                reply.Add(1, new Proto().Add(1, crc).Add(2, int.Parse(info[0])).Add(3, info[1]).Add(4, number).ToBytes());
            }
        }
        return reply.ToBytes();
    }

    [Handler("Handler/UpImageModule.ashx")]
    static byte[] Images(HttpListenerRequest request, byte[] body)
    {
        UserId(request, body);
        lock (sync)
        {
            if (request.QueryString["a"] == "1")
            {
                var form = Multipart(request, body);
                string crc = form.TryGetValue("Crc", out var c) ? Encoding.UTF8.GetString(c) : "";
                if (!form.TryGetValue("file", out var file) || crc.Length == 0 || Md5(file) != crc.ToUpperInvariant())
                    return Program.Text("0");
                File.WriteAllBytes(ImageFile(crc), file);
                File.WriteAllText(ImageFile(crc) + ".info", Encoding.UTF8.GetString(form["ServerId"]) + "," + Encoding.UTF8.GetString(form["CreateTime"]));
                return Program.Text("1");
            }
            // UploadImageArgs {1 Crc, 2 CreateTime, 3 ServerId, 4 UserId, 5 HouseId, 6 Buffer}
            var args = Proto.Parse(body);
            var path = ImageFile(args.String(1));
            if (File.Exists(path)) args.Set(6, File.ReadAllBytes(path));
            return args.ToBytes();
        }
    }

    [Handler("Handler/OssImage.ashx")]
    static byte[] OssImage(HttpListenerRequest request, byte[] body)
    {
        lock (sync)
        {
            var path = ImageFile((request.QueryString["path"] ?? "").Split('/').Last());
            if (!File.Exists(path)) throw new FileNotFoundException(path);
            return File.ReadAllBytes(path);
        }
    }

    static string Md5(byte[] data)
    {
        using (var md5 = MD5.Create()) return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "");
    }

    // The parts of a multipart/form-data body by field name.
    static Dictionary<string, byte[]> Multipart(HttpListenerRequest request, byte[] body)
    {
        var parts = new Dictionary<string, byte[]>();
        string type = request.ContentType ?? "";
        int b = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
        if (b < 0) return parts;
        var latin = Encoding.GetEncoding(28591); // one char per byte, so offsets are byte offsets
        string text = latin.GetString(body), boundary = "--" + type.Substring(b + 9).Trim('"');
        foreach (var part in text.Split(new[] { boundary }, StringSplitOptions.None))
        {
            int head = part.IndexOf("\r\n\r\n");
            if (head < 0) continue;
            var name = System.Text.RegularExpressions.Regex.Match(part.Substring(0, head), "name=\"([^\"]*)\"");
            if (!name.Success) continue;
            string value = part.Substring(head + 4);
            if (value.EndsWith("\r\n")) value = value.Substring(0, value.Length - 2);
            parts[name.Groups[1].Value] = latin.GetBytes(value);
        }
        return parts;
    }

    static string FollowUpsFile(int userId) => Path.Combine(Dir(userId.ToString()), "followups.bin");

    [Handler("Handler/HouseFollowUpHandler.ashx")]
    static byte[] FollowUps(HttpListenerRequest request, byte[] body)
    {
        int userId = UserId(request, body);
        var args = Proto.Parse(body);
        lock (sync)
        {
            // Kept as a List<HouseFollowUp> message; HouseFollowUp {1 Id, 2 HouseId, 3 UserId, 4 Content, 5 CreateTime}
            var kept = File.Exists(FollowUpsFile(userId)) ? Proto.Parse(File.ReadAllBytes(FollowUpsFile(userId))) : new Proto();
            switch (request.QueryString["o"])
            {
                case "add":     // HouseFollowUpAddArgs {1 HouseFollowUp}
                case "addlist": // List<HouseFollowUp>
                    foreach (var raw in args.All(1))
                        kept.Add(1, Proto.Parse(raw).Set(1, NextId("followup")).Set(3, userId).ToBytes());
                    File.WriteAllBytes(FollowUpsFile(userId), kept.ToBytes());
                    return new Proto().Add(1, 200).ToBytes();
                case "get":     // HouseFollowUpSearchArgs {1 HouseId, 2 UserId} -> HouseFollowUpSearchResult {1 List}
                    var reply = new Proto();
                    foreach (var raw in kept.All(1).Where(f => Proto.Parse(f).Int(2) == args.Int(1))) reply.Add(1, raw);
                    return reply.ToBytes();
            }
        }
        throw new ArgumentException("unknown o=" + request.QueryString["o"]);
    }

    [Handler("Handler/HouseShareHandler.ashx")]
    static byte[] Shares(HttpListenerRequest request, byte[] body)
    {
        int userId = UserId(request, body);
        var accounts = Accounts.All();
        Dictionary<string, object> WithMobile(string mobile) => accounts.FirstOrDefault(a => a.TryGetValue("MobileNO", out var m) && (string)m == mobile);
        if (request.QueryString["o"] == "isval")
            return new Proto().Add(1, WithMobile(request.QueryString["mobileno"]) != null ? 200 : 404).ToBytes();
        // HouseShareAddArgs {1 MobileNo, 2 List<HouseData>}: each house is kept for the account with that mobile
        // number, as an item of user/sharehouse.aspx (HouseLists.cs).
        var args = Proto.Parse(body);
        var to = WithMobile(args.String(1));
        if (to == null) return new Proto().Add(1, 404).ToBytes();
        var from = accounts.First(a => (int)a["UserId"] == userId);
        lock (sync)
        {
            var shares = SharedHouses();
            foreach (var house in args.All(2).Select(Proto.Parse))
            {
                bool sell = house.Int(DataType) == 0;
                shares.Add(new Dictionary<string, object>
                {
                    ["ToUserId"] = to["UserId"], ["From"] = from["DisplayName"], ["Type"] = sell ? "出售" : "出租", ["Title"] = house.String(DataTitle),
                    ["Price"] = house.Float(DataPrice) + (sell ? "万" : "元/月"), ["Area"] = house.Float(DataBuildArea) + "平米", ["Date"] = DateTime.Today.ToString("yyyy-MM-dd"),
                });
            }
            File.WriteAllText(SharesFile, Program.Json.Serialize(shares));
        }
        return new Proto().Add(1, 200).ToBytes();
    }

    static string SharesFile => Path.Combine(Dir(), "shares.json");

    // The houses shared so far.
    public static List<Dictionary<string, object>> SharedHouses()
    {
        lock (sync)
            return File.Exists(SharesFile) ? Program.Json.Deserialize<List<Dictionary<string, object>>>(File.ReadAllText(SharesFile)) : new List<Dictionary<string, object>>();
    }
}

// A protobuf message at the wire level: its fields in order, each kept as raw bytes.
public class Proto
{
    readonly List<(int Tag, int Wire, byte[] Raw)> fields = new List<(int, int, byte[])>();

    public static Proto Parse(byte[] data)
    {
        var msg = new Proto();
        int pos = 0;
        while (pos < data.Length)
        {
            ulong key = ReadVarint(data, ref pos);
            int wire = (int)(key & 7), start = pos;
            switch (wire)
            {
                case 0: ReadVarint(data, ref pos); break;
                case 1: pos += 8; break;
                case 5: pos += 4; break;
                case 2: int len = (int)ReadVarint(data, ref pos); start = pos; pos += len; break;
                default: throw new InvalidDataException("wire type " + wire);
            }
            msg.fields.Add(((int)(key >> 3), wire, data.Skip(start).Take(pos - start).ToArray()));
        }
        return msg;
    }

    static ulong ReadVarint(byte[] data, ref int pos)
    {
        ulong value = 0;
        for (int shift = 0; ; shift += 7)
        {
            byte b = data[pos++];
            value |= (ulong)(b & 0x7f) << shift;
            if (b < 0x80) return value;
        }
    }

    static void WriteVarint(Stream s, ulong value)
    {
        while (value >= 0x80) { s.WriteByte((byte)(value | 0x80)); value >>= 7; }
        s.WriteByte((byte)value);
    }

    static byte[] Varint(long value)
    {
        var ms = new MemoryStream();
        WriteVarint(ms, (ulong)value);
        return ms.ToArray();
    }

    public int Int(int tag)
    {
        var f = fields.LastOrDefault(x => x.Tag == tag && x.Wire == 0);
        if (f.Raw == null) return 0;
        int pos = 0;
        return (int)ReadVarint(f.Raw, ref pos);
    }

    // A repeated int field, packed or not.
    public IEnumerable<int> Ints(int tag)
    {
        foreach (var f in fields.Where(x => x.Tag == tag))
        {
            int pos = 0;
            while (pos < f.Raw.Length) yield return (int)ReadVarint(f.Raw, ref pos);
        }
    }

    public float Float(int tag)
    {
        var f = fields.LastOrDefault(x => x.Tag == tag && x.Wire == 5);
        return f.Raw == null ? 0 : BitConverter.ToSingle(f.Raw, 0);
    }

    public string String(int tag) => fields.Where(x => x.Tag == tag && x.Wire == 2).Select(x => Encoding.UTF8.GetString(x.Raw)).LastOrDefault();

    public IEnumerable<byte[]> All(int tag) => fields.Where(x => x.Tag == tag && x.Wire == 2).Select(x => x.Raw);

    public Proto Remove(int tag) { fields.RemoveAll(x => x.Tag == tag); return this; }

    public Proto Add(int tag, int value) { fields.Add((tag, 0, Varint(value))); return this; }
    public Proto Add(int tag, byte[] value) { fields.Add((tag, 2, value)); return this; }
    public Proto Add(int tag, string value) => Add(tag, Encoding.UTF8.GetBytes(value));

    // Replaces the field, keeping its place among the others when it is there.
    Proto Set(int tag, int wire, byte[] raw)
    {
        int i = fields.FindIndex(x => x.Tag == tag);
        fields.RemoveAll(x => x.Tag == tag);
        if (i < 0 || i > fields.Count) fields.Add((tag, wire, raw)); else fields.Insert(i, (tag, wire, raw));
        return this;
    }

    public Proto Set(int tag, int value) => value == 0 ? Remove(tag) : Set(tag, 0, Varint(value));
    public Proto Set(int tag, string value) => value == null ? Remove(tag) : Set(tag, 2, Encoding.UTF8.GetBytes(value));
    public Proto Set(int tag, byte[] value) => Set(tag, 2, value);

    public byte[] ToBytes()
    {
        var ms = new MemoryStream();
        foreach (var f in fields)
        {
            WriteVarint(ms, (ulong)(f.Tag << 3 | f.Wire));
            if (f.Wire == 2) WriteVarint(ms, (ulong)f.Raw.Length);
            ms.Write(f.Raw, 0, f.Raw.Length);
        }
        return ms.ToArray();
    }
}

// Field numbers of the client's HouseData and HouseImage (src/HouseClient).
static class HouseDataTags { public const int DbId = 1, UserId = 3, DataType = 5, SubType = 6, Status = 7, Title = 16, Price = 24, BuildArea = 25, HouseSaveImages = 41; }
static class HouseImageTags { public const int Id = 1, HouseId = 2, HouseLocalName = 6, Md5 = 9; }
