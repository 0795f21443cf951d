/*
 * Tests for the utility helpers: token encryption and AccessTokenFormat tickets, token cache keys,
 * the twin enum helpers EnumHelper and EnumHelpers, appsettings reading, the twin table converters
 * DataTableExtension and DataTableHelper, string conversions, car record reshaping, templates,
 * geometry, IPv4 numbers, DES and payment signing, chunked file upload, JSON-to-class generation
 * and type and request checks. Paired helpers get the same inputs and must agree. Row, Counted,
 * Numbers and the static lists are shared inputs, and the upload handles set in one test are
 * static, so they stay set for the rest of the run.
 */
using System.Data;
using System.Security.Cryptography;
using System.Text;
using EnumSample;
using EnumSample.Pay;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using QuasaRio.Utility.Configuration;
using QuasaRio.Utility.Extensions;
using QuasaRio.Utility.Filters;
using QuasaRio.Utility.Helpers;
using QuasaRio.Utility.JWTFormat;
using Xunit;

namespace QuasaRio.Utility.Tests
{
    public class HelperTests
    {
        [Fact]
        public void Tokens_RoundTripAuthInfo_AndRefuseTampering()
        {
            // ExpireDate carries milliseconds, so the comparison below also checks that the token
            // keeps sub-second precision.
            var info = new AuthInfo { UserID = 7, UserRole = 2, Source = 3, APPID = "app", SourceKey = "sk", ExpireDate = new DateTime(2030, 1, 2, 3, 4, 5, 678) };
            var token = new BaseToken().EncryptToken(info);

            // Comparing serialized forms checks that every public property survives encryption and
            // decoding.
            Assert.Equal(JsonConvert.SerializeObject(info), JsonConvert.SerializeObject(new BaseToken().DecodeToken(token)));
            // A tampered token, or one signed with another key, makes DecodeToken return null
            // instead of throwing.
            Assert.Null(new BaseToken().DecodeToken(token + "x"));
            Assert.Null(new BaseToken().DecodeToken(new BaseToken { JwtSecretKey = "other" }.EncryptToken(info)));
            // An explicitly keyed instance accepts a token from a default BaseToken, so this
            // literal must equal the default instance's key.
            Assert.NotNull(new BaseToken { JwtSecretKey = "tests-jwt-secret" }.DecodeToken(token));
            // This literal is not the key in effect: a token signed with it is refused.
            Assert.Null(new BaseToken().DecodeToken(new BaseToken { JwtSecretKey = "<jwt-fallback-secret-key>" }.EncryptToken(info)));

            var format = new AccessTokenFormat();
            // ToAuthInfo rebuilds AuthInfo from the claims ToIdentity produced, so those two
            // conversions must stay symmetric.
            var ticket = format.Unprotect(format.Protect(new AuthenticationTicket(info.ToIdentity(), "Bearer")));
            Assert.Equal(JsonConvert.SerializeObject(info), JsonConvert.SerializeObject(ticket.Principal.ToAuthInfo()));
            Assert.Null(format.Unprotect(token + "x"));
        }

        [Fact]
        public void CreateToken_StoresUnderTokenEnumKey()
        {
            var info = new AuthInfo { UserID = 7, Source = (int)TokenEnum.配服, ExpireDate = DateTime.Now.AddHours(1) };
            (string Key, string Token, double Seconds) stored = default;

            // The callback receives the cache key, the token and the seconds left until
            // ExpireDate.
            var token = info.CreateToken((k, t, s) => stored = (k, t, s));

            Assert.Equal(("PeifuUser_7", token), (stored.Key, stored.Token));
            // The lower bound allows ten seconds between setting ExpireDate one hour ahead and
            // CreateToken computing the remainder.
            Assert.InRange(stored.Seconds, 3590, 3600);
            info.APPID = "app";
            Assert.Equal("PeifuUser_7_app", AuthInfoExtension.GetKey(info));
            info.SourceKey = "Own";
            // A SourceKey replaces the prefix derived from Source: "Own", then "_7", then "_app".
            Assert.Equal("Own_7_app", AuthInfoExtension.GetKey(info));
            // A null AuthInfo yields an empty key rather than an exception.
            Assert.Equal("", AuthInfoExtension.GetKey(null));
        }

        [Fact]
        public void EnumHelpers_ListValuesNamesAndTemplates()
        {
            var expected = new[] { "0:操作失败", "1:操作成功", "2:未登录", "3:没有权限", "4:系统异常" };
            Assert.Equal(expected, EnumHelper.GetList<ResponseStatusEnum>().Select(m => m.Value + ":" + m.Name));
            Assert.Equal(expected, EnumHelpers.GetList<ResponseStatusEnum>().Select(m => m.Value + ":" + m.Name));

            var template = "<option value='{Value}'{Selected}>{Name}</option>";
            // {Value} and {Name} are filled per member, and {Selected} becomes the last argument
            // only for the matching member; here the match is by value 5, so only Card is marked.
            Assert.Equal("<option value='0'>Cash</option><option value='5' selected>Card</option>", EnumHelper.EnumToTemplate(template, typeof(PayType), 5, null, " selected"));
            // With a null value, selection falls back to the name, marking Cash.
            Assert.Equal("<option value='0' selected>Cash</option><option value='5'>Card</option>", EnumHelpers.EnumToTemplate(template, typeof(PayType), null, "Cash", " selected"));
            Assert.Equal("Card", EnumHelper.GetEnumeName(PayType.Card));
            Assert.Equal("Paid", EnumHelpers.GetEnumeName(OrderState.Paid));
            // Non-enum input throws a plain Exception, not BusinessException, in both helpers.
            Assert.Equal("只支持枚举类", Assert.Throws<Exception>(() => EnumHelper.GetList(typeof(string))).Message);
            Assert.Equal("只支持枚举类", Assert.Throws<Exception>(() => EnumHelpers.GetEnumeName("x")).Message);
        }

        [Fact]
        public void GetEnumList_LoadsEnumAssemblyNamedInAppSettings()
        {
            // Lookup ignores case and searches the assembly named by AppSettings:EnumAssemblyName.
            Assert.Equal(new[] { "Created", "Paid" }, EnumHelper.GetEnumList("orderstate").Select(m => m.Name));
            // With "Pay" as the extra argument the lookup finds PayType, which lives in
            // EnumSample.Pay.
            Assert.Equal(new[] { 0, 5 }, EnumHelper.GetEnumList("PayType", "Pay").Select(m => m.Value));
            Assert.Equal(new[] { "Created", "Paid" }, EnumHelpers.GetEnumList("OrderState").Select(m => m.Name));
            // EnumHelpers takes an additional argument before the namespace part; with "PayEnums"
            // there the lookup still succeeds.
            Assert.Equal(new[] { 0, 5 }, EnumHelpers.GetEnumList("PayType", "PayEnums", "Pay").Select(m => m.Value));
            // An unknown name throws a plain Exception, while an empty name below throws
            // BusinessException, so callers catching one type miss the other.
            Assert.Equal("无效的枚举类类名", Assert.Throws<Exception>(() => EnumHelpers.GetEnumList("Missing")).Message);
            Assert.Equal("枚举名称不能为空", Assert.Throws<BusinessException>(() => EnumHelper.GetEnumList("")).Message);
            Assert.Equal("枚举名称不能为空", Assert.Throws<BusinessException>(() => EnumHelpers.GetEnumList("")).Message);
            // The empty-name check runs even when the other two arguments are given.
            Assert.Equal("枚举名称不能为空", Assert.Throws<BusinessException>(() => EnumHelpers.GetEnumList("", "EnumAssemblyName", "")).Message);
        }

        [Fact]
        public void ConfigurationRead_ReadsAppSettingsOfCurrentFolder()
        {
            Assert.Equal("EnumSample", ConfigurationRead.GetAppSettings("AppSettings:EnumAssemblyName"));
            Assert.Equal(20, ConfigurationRead.GetAppSettings<int>("AppSettings:PageSize"));
            // A missing key gives null from the string reader and default(T) from the typed
            // reader.
            Assert.Null(ConfigurationRead.GetAppSettings("AppSettings:Missing"));
            Assert.Equal(0, ConfigurationRead.GetAppSettings<int>("Missing"));
        }

        /// <summary>
        /// Created is non-nullable, so a row that never sets it holds default(DateTime).
        /// </summary>
        public class Row
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public int State { get; set; }
            public DateTime Created { get; set; }
        }

        public class Counted
        {
            public int Id { get; set; }
            public int? Count { get; set; }
            public DateTime? Paid { get; set; }
        }

        static readonly List<Row> Rows = new()
        {
            new Row { Id = 1, Name = "a", State = 2, Created = new DateTime(2020, 1, 1) },
            new Row { Id = 2, Name = "b", State = 9 },
        };

        static readonly List<Counted> CountedRows = new() { new Counted { Id = 1, Count = 3, Paid = new DateTime(2020, 1, 2) }, new Counted { Id = 2 } };

        /// <summary>
        /// A single int column "N" holds 0 to count-1, so a row's value equals its original
        /// position in the split checks.
        /// </summary>
        static DataTable Numbers(int count)
        {
            var table = new DataTable();
            table.Columns.Add("N", typeof(int));
            for (var i = 0; i < count; i++) table.Rows.Add(i);
            return table;
        }

        [Fact]
        public void DataTableExtension_FiltersMapsConvertsAndSplits()
        {
            var table = DataTableExtension.ListToTable(Rows);
            // The second row's default DateTime is written as DBNull rather than as its minimum
            // value.
            Assert.Equal(DBNull.Value, table.Rows[1]["Created"]);
            // Null nullable properties also become DBNull; the flattened order shows columns
            // follow property order Id, Count, Paid.
            Assert.Equal(new object[] { 1, 3, new DateTime(2020, 1, 2), 2, DBNull.Value, DBNull.Value }, DataTableExtension.ListToTable(CountedRows).Rows.Cast<DataRow>().SelectMany(r => r.ItemArray));

            // With false, only the listed columns are kept.
            Assert.Equal(new[] { "Id", "Name" }, DataTableExtension.ToDynamicList(table, false, "Id", "Name")[0].Keys);
            // With true, the listed columns are dropped: excluding Created leaves Id, Name, State.
            Assert.Equal(new[] { "Id", "Name", "State" }, DataTableExtension.ToDynamicList(table, true, "Created")[0].Keys);
            // A column mapped to an enum keeps its raw value and gains a key named column plus
            // "Text" holding the member name.
            var mapped = DataTableExtension.ToDynamicList(table, true, new[] { "State", "Created" }, new Dictionary<string, Type> { { "State", typeof(OrderState) } });
            Assert.Equal((2, "Paid"), (mapped[0]["State"], mapped[0]["StateText"]));
            // State 9 matches no OrderState member, so that row gets no StateText key at all.
            Assert.False(mapped[1].ContainsKey("StateText"));

            // TableToList rewrites the source table's column names in place: the Id column reads
            // as ID afterwards.
            var list = table.TableToList<Row>("");
            // The second row's DBNull Created maps back to default(DateTime), matching a freshly
            // built Row.
            Assert.Equal(JsonConvert.SerializeObject(new[] { Rows[0], new Row { Id = 2, Name = "b", State = 9 } }), JsonConvert.SerializeObject(list));
            Assert.Equal("ID", table.Columns[0].ColumnName);
            // With prefix "P_", column p_id fills property Id, so the prefix is stripped
            // regardless of case; Paid has no column and stays null.
            var counted = DataTableExtension.ToDataTable(new[] { new { p_id = 1, p_count = (int?)3 }, new { p_id = 2, p_count = (int?)null } }).TableToList<Counted>("P_");
            Assert.Equal("[{\"Id\":1,\"Count\":3,\"Paid\":null},{\"Id\":2,\"Count\":null,\"Paid\":null}]", JsonConvert.SerializeObject(counted));
            // 25 rows in chunks of 10 give 10, 10 and 5.
            Assert.Equal(new[] { 10, 10, 5 }, DataTableExtension.SplitDataTable(Numbers(25), 10).Tables.Cast<DataTable>().Select(t => t.Rows.Count));
            // Row order is kept: the last chunk holds values 20 to 24.
            Assert.Equal(new[] { 20, 21, 22, 23, 24 }, DataTableExtension.SplitDataTable(Numbers(25), 10).Tables[2].Rows.Cast<DataRow>().Select(r => (int)r["N"]));
            // A table already in a DataSet cannot be added to another, so SplitDataTable must not
            // insert it directly even when one chunk suffices.
            var owned = new DataSet();
            owned.Tables.Add(Numbers(2));
            Assert.Equal(2, DataTableExtension.SplitDataTable(owned.Tables[0], 3).Tables[0].Rows.Count);
        }

        [Fact]
        public void DataTableHelper_FiltersMapsConvertsAndSplits()
        {
            var table = DataTableHelper.ListToTable(Rows);
            Assert.Equal(DBNull.Value, table.Rows[1]["Created"]);
            Assert.Equal(new object[] { 1, 3, new DateTime(2020, 1, 2), 2, DBNull.Value, DBNull.Value }, DataTableHelper.ListToTable(CountedRows).Rows.Cast<DataRow>().SelectMany(r => r.ItemArray));

            // Rows come back as dynamic dictionary-backed objects, hence the cast to read the
            // keys.
            Assert.Equal(new[] { "Id" }, ((IDictionary<string, object>)DataTableHelper.ToDynamicList(table, false, "Id")[0]).Keys);
            var mapped = DataTableHelper.ToDynamicList(table, true, new[] { "Created" }, new Dictionary<string, Type> { { "State", typeof(OrderState) } });
            Assert.Equal("Paid", mapped[0].StateText);
            Assert.Equal(2, DataTableHelper.ToDataTable(Rows).Rows.Count);
            // 7 rows in chunks of 3 give 3, 3 and 1.
            Assert.Equal(new[] { 3, 3, 1 }, DataTableHelper.SplitDataTable(Numbers(7), 3).Tables.Cast<DataTable>().Select(t => t.Rows.Count));
            var single = Numbers(2);
            // Unlike DataTableExtension, a table that fits in one chunk and has no owning DataSet
            // is placed in the result as the same instance.
            Assert.Same(single, DataTableHelper.SplitDataTable(single, 3).Tables[0]);
            Assert.Equal(2, DataTableHelper.SplitDataTable(single, 3).Tables[0].Rows.Count);
        }

        public class Car
        {
            public string Name { get; set; }
            public int Seats { get; set; }
        }

        [Fact]
        public void StringHelper_ConvertsWithDefaults_CutsAndSerializesXml()
        {
            // A failed parse returns 0 or the given fallback instead of throwing.
            Assert.Equal((12, 0, -1), ("12".ToInt32(), "x".ToInt32(), "x".ToInt32(-1)));
            Assert.Equal((12L, 5L), ("12".ToInt64(), "x".ToInt64(5)));
            Assert.Equal((1.5m, 2m), ("1.5".ToDecimal(), "y".ToDecimal(2)));
            Assert.Equal(new DateTime(2020, 1, 2), "2020-01-02".ToDateTime());
            Assert.Equal(new DateTime(2000, 1, 1), "bad".ToDateTime(new DateTime(2000, 1, 1)));
            // Rounds to two places half away from zero: 2.345 gives 2.35 and -2.345 gives -2.35,
            // where banker's rounding would give 2.34.
            Assert.Equal((2.35m, -2.35m, 5m), (2.345m.ToDecimalFor4to5(), "-2.345".ToDecimalFor4to5(), "abc".ToDecimalFor4to5(5)));

            // Takes at most the first 3 characters; shorter strings come back whole.
            Assert.Equal(("abc", "ab"), ("abcdef".SubString(3), "ab".SubString(3)));
            // Chinese characters count as width two: 中 and 文 fill 4 of 5, 字 would reach 6, so the
            // cut falls before it and the suffix is added; text within the limit gets no suffix.
            Assert.Equal(("abcde...", "abc", "中文…"), ("abcdef".StrCut(5, "..."), "abc".StrCut(5, "..."), "中文字".StrCut(5, "…")));
            // The object overload cuts the value's string form and maps null to an empty string.
            Assert.Equal(("123~", ""), (((object)12345).StrCut(3, "~"), ((object)null).StrCut(3, "~")));
            // StringClear lower-cases and strips spaces, hyphens, hashes, commas, pipes and double
            // quotes.
            Assert.Equal(("abcd", ""), (" A-b#c,D|\" ".StringClear(), ((string)null).StringClear()));

            var xml = new Car { Name = "A", Seats = 5 }.XmlSerializer();
            // The output carries no XML declaration or namespace attributes.
            Assert.Equal("<Car><Name>A</Name><Seats>5</Seats></Car>", xml);
            Assert.Equal(5, xml.XmlDeserialize<Car>().Seats);
        }

        [Fact]
        public void CarInfoToJson_BuildsStoredShape_AndCallsCallbacks()
        {
            var calls = new List<string>();
            Func<string, string, int> level = (name, logo) => { calls.Add("level:" + name); return 3; };
            // Receives the level id 3 as its last argument and returns the series id 8, which
            // carClass then receives.
            Func<string, string, string, string, string, string, string, int, int> series = (name, logo, brand, brandLogo, corp, corpLogo, price, carLevel) => { calls.Add($"series:{name},{brand},{corp},{price},{carLevel}"); return 8; };
            Func<string, int, int> carClass = (year, seriesId) => { calls.Add($"class:{year},{seriesId}"); return 11; };
            var images = "{\"img_list\":[{\"img_url\":\"w.jpg\"}]}";
            var old = "{\"serial_level_name\":\"SUV\",\"serial_white_logo\":\"s.png\",\"serial_zh_name\":\"X3\",\"brand_zh_name\":\"B\",\"brand_logo_url\":\"b.png\",\"corp_zh_name\":\"C\",\"corp_logo_url\":\"c.png\",\"serial_guide_price_range\":\"30-40\",\"car_year\":\"2024\",\"car_id\":\"99\",\"car_guide_price\":\"31.5\",\"car_name\":\"X3 2024\","
                + "\"car_info\":[{\"name\":\"基本信息\",\"item\":[{\"name\":\"发动机\",\"value\":\"2.0T 1.5L\"},{\"name\":\"车身级别\",\"value\":\"5座SUV\"}]}],"
                + $"\"waiguan\":{images},\"zuoyi\":{images},\"xijie\":{images},\"yinqingdipan\":{images},\"neishi\":{images},\"tushuo\":{images},\"car_new_engine_is_xinnengyuan\":1}}";

            // The callbacks run in the order level, series, carClass, each fed the id returned
            // before it.
            var car = JObject.Parse(old.CarInfoToJson(level, series, carClass));

            Assert.Equal(new[] { "level:SUV", "series:X3,B,C,30-40,3", "class:2024,8" }, calls);
            // Guide price 31.5 is multiplied by 10000 to give 315000; ccLevel 1500 matches 1.5 ×
            // 1000 from the "1.5L" part, not "2.0T"; seat number 5 is the digit before 座.
            Assert.Equal(("99", 315000m, 3, 8, 2024, 11, 1500, 5, 1), (car.Value<string>("carId"), car.Value<decimal>("carGuidePrice"), car.Value<int>("carLevel"), car.Value<int>("seriesId"), car.Value<int>("carYear"), car.Value<int>("classId"), car.Value<int>("ccLevel"), car.Value<int>("seatNumber"), car.Value<int>("new_energy_car_tag")));
            Assert.Equal("[{\"name\":\"基本信息\",\"item\":[{\"name\":\"发动机\",\"value\":\"2.0T 1.5L\"},{\"name\":\"车身级别\",\"value\":\"5座SUV\"}]}]", car.Value<string>("carInfo"));
            // serialLogo becomes a JSON array string of one logo, and each image section becomes
            // an array of pairs with an empty name and the image URL as item.
            Assert.Equal(("[\"s.png\"]", "[{\"name\":\"\",\"item\":\"w.jpg\"}]"), (car.Value<string>("serialLogo"), car.Value<string>("tushuo")));
            var partial = JObject.Parse(old);
            partial.Remove("xijie");
            // In the old format an absent image section leaves its field null.
            Assert.Null(JObject.Parse(partial.ToString().CarInfoToJson(level, series, carClass)).Value<string>("xijie"));

            calls.Clear();
            // New camelCase record: the empty serialLevelName falls back to serialAutoTypeName,
            // the year is not numeric, and specs sit under car_data.
            var fresh = "{\"serialLevelName\":\"\",\"serialAutoTypeName\":\"MPV\",\"serialWhiteLogo\":\"s.png\",\"serialZhName\":\"Y\",\"brandZhName\":\"B\",\"corpZhName\":\"C\",\"serialGuidePriceRange\":\"10\",\"carYear\":\"new\",\"carId\":\"7\",\"carGuidePrice\":\"1\",\"carName\":\"Y\","
                + "\"car_data\":[{\"name\":\"基本信息\",\"item\":[{\"name\":\"车身级别\",\"value\":\"5门7座MPV\"}]}],\"carNewEngineIsXinNengYuan\":0}";
            car = JObject.Parse(fresh.NewCarInfoToJson(level, series, carClass));

            Assert.Equal(new[] { "level:MPV", "series:Y,B,C,10,3", "class:new,8" }, calls);
            // Price "1" becomes 10000 and the non-numeric year 0; no engine item gives ccLevel 0;
            // seat number 7 is the digit just before 座, not the first digit; missing image
            // sections become "[]" here, not null.
            Assert.Equal((10000m, 0, 0, 7, "[]"), (car.Value<decimal>("carGuidePrice"), car.Value<int>("carYear"), car.Value<int>("ccLevel"), car.Value<int>("seatNumber"), car.Value<string>("waiguan")));
        }

        [Fact]
        public void ListToTemplate_FillsOneTemplatePerItem()
        {
            var data = new[] { new { Id = 1, Title = "A" }, new { Id = 2, Title = "B" } };

            // Value and name come from the properties Id and Title; value 2 matches, so only the
            // second item gets the selected text.
            Assert.Equal("<1:A><2:B on>", ListHelper.ListToTemplate("<{Value}:{Name}{Selected}>", data, "Id", "Title", 2, null, " on"));
            // Without property names, Value and Name are read and selection matches by name.
            Assert.Equal("<1:A on><2:B>", ListHelper.ListToTemplate("<{Value}:{Name}{Selected}>", new[] { new { Value = 1, Name = "A" }, new { Value = 2, Name = "B" } }, SelectName: "A", SelectedProperty: " on"));
            // A single object that is not a sequence yields an empty string.
            Assert.Equal("", ListHelper.ListToTemplate("<{Value}>", new { Value = 1 }, "Value", "Name"));
        }

        [Fact]
        public void LocationHelper_MeasuresMetresAndFindsPointInPolygon()
        {
            // One degree of arc at zero latitude is 111319.49 metres, the figure for an earth
            // radius of 6378137 metres.
            Assert.Equal(111319.49, LocationHelper.GetDistance(0, 0, 0, 1), 2);
            // The radius 111320 is just above the 111319.49 distance, so the point counts as
            // inside; the tuple also returns that distance.
            var (inside, distance) = LocationHelper.IsCircle(1, 0, 0, 0, 111320);
            Assert.True(inside);
            Assert.Equal(111319.49, distance, 2);
            Assert.False(LocationHelper.IsCircle(0, 1, 0, 0, 1000).Item1);

            var square = JArray.Parse("[{\"lng\":0,\"lat\":0},{\"lng\":0,\"lat\":2},{\"lng\":2,\"lat\":2},{\"lng\":2,\"lat\":0}]");
            Assert.True(LocationHelper.IsPtInPoly(1, 1, square));
            Assert.False(LocationHelper.IsPtInPoly(3, 1, square));
            Assert.False(LocationHelper.IsPtInPoly(1, 3, square));
            // Boundary points count as inside: (0,0) is a corner and (0,1) lies on an edge.
            Assert.True(LocationHelper.IsPtInPoly(0, 0, square));
            Assert.True(LocationHelper.IsPtInPoly(0, 1, square));
            // A null polygon yields false rather than an exception.
            Assert.False(LocationHelper.IsPtInPoly(1, 1, null));
        }

        [Fact]
        public void IPHelper_RoundTripsIpv4()
        {
            // Octets are weighted 2^24, 2^16, 2^8 and 1: 16777216 + 131072 + 768 + 4 = 16909060.
            Assert.Equal(16909060, IPHelper.IpToNum("1.2.3.4"));
            Assert.Equal("1.2.3.4", IPHelper.NumToIp(16909060));
            // A first octet of 255 pushes the number above 2^31, so values past the signed 32-bit
            // range must survive the round trip.
            Assert.Equal("255.254.253.252", IPHelper.NumToIp(IPHelper.IpToNum("255.254.253.252")));
        }

        [Fact]
        public void DESHelper_RoundTripsStringsAndBytes()
        {
            var des = new DESHelper();
            var encrypted = des.Encrypt("中文abc");

            Assert.NotEqual("中文abc", encrypted);
            Assert.Equal("中文abc", des.Decrypt(encrypted));
            Assert.NotEqual(encrypted, new DESHelper("other key", "other iv").Encrypt("中文abc"));
            var bytes = Encoding.UTF8.GetBytes("bytes 字节");
            Assert.Equal(bytes, des.Decrypt(des.Encrypt(bytes)));
            var binary = new byte[] { 0, 0xFF, 0x80, 0xC3 };
            // Bytes that are not valid UTF-8 must survive, so the byte overloads cannot pass
            // through text.
            Assert.Equal(binary, des.Decrypt(des.Encrypt(binary)));
            // An empty ciphertext decrypts to an empty string.
            Assert.Equal("", des.Decrypt(""));
        }

        [Fact]
        public void PaymentHelper_RoundTripsAndSignsSortedPairs()
        {
            var key = "abcdefghijklmnopqrstuvwxyz012345";
            var encrypted = QuasaRioPaymentHelper.Encrypt("hello 中文", key);
            Assert.NotEqual("hello 中文", encrypted);
            Assert.Equal("hello 中文", QuasaRioPaymentHelper.Decode(encrypted, key));
            Assert.ThrowsAny<ArgumentException>(() => QuasaRioPaymentHelper.Encrypt("hello", "short key"));
            Assert.Throws<FormatException>(() => QuasaRioPaymentHelper.Decode("not base64", key));

            // Keys sorted, Sign and null or empty values skipped, objects as JSON, enums as
            // numbers, "&Key=" plus the key appended, then MD5 as upper-case hex.
            var expected = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes("a=x&b=2&o={\"z\":1}&s=1&Key=K")));
            // (PayType)1 has no named member and is written as 1.
            var values = new Dictionary<string, object> { { "b", 2 }, { "a", "x" }, { "Sign", "zz" }, { "n", null }, { "e", "" }, { "o", new { z = 1 } }, { "s", PayType.Cash + 1 } };
            Assert.Equal(expected, QuasaRioPaymentHelper.Sign(values, "K"));
            Assert.Equal(expected, QuasaRioPaymentHelper.Sign(new { b = 2, a = "x", Sign = "zz", e = "", o = new { z = 1 }, s = (PayType)1 }, "K"));
            // GetMD5String returns lower-case hex, unlike Sign.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", QuasaRioPaymentHelper.GetMD5String("abc"));
        }

        [Fact]
        public void UploadFile_SendsFileNameAndAbsoluteOffsets()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "data.bin");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // 0x2800 is 10240, so the file holds 20580 bytes: two full blocks and 100 more.
            var data = Enumerable.Range(0, 0x2800 * 2 + 100).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(path, data);
            var blocks = new List<(string Name, int Start, byte[] Data)>();
            // Copied so the recorded block keeps the bytes as they were at the moment of the call.
            UploadFileData handle = (string name, int start, byte[] bytes, out string msg) => { blocks.Add((name, start, bytes.ToArray())); msg = ""; return true; };
            FileHelper.UploadHandle = handle;
            FileThread.UploadHandle = handle;

            var first = new ManualResetEvent(false);
            // FileHelper sends the first 10240 bytes as one block.
            new FileHelper(0, 0x2800, path).UploadFile(first);
            var rest = new ManualResetEvent(false);
            // FileThread sends the other 10340 bytes as a full block at 0x2800 and a 100-byte
            // block at 0x5000, so offsets are absolute file positions.
            new FileThread(0x2800, data.Length - 0x2800, path).UploadFile(rest);

            // Both events are already set when UploadFile returns, so the upload completes
            // synchronously.
            Assert.True(first.WaitOne(0) && rest.WaitOne(0));
            Assert.All(blocks, b => Assert.Equal("data.bin", b.Name));
            Assert.Equal(new[] { 0, 0x2800, 0x5000 }, blocks.Select(b => b.Start));
            Assert.Equal(data, blocks.SelectMany(b => b.Data));

            var past = new ManualResetEvent(false);
            // This range asks for 10240 bytes where only 100 remain; the call must still return
            // within five seconds.
            Assert.True(Task.Run(() => new FileThread(0x5000, 0x2800, path).UploadFile(past)).Wait(5000));
        }

        [Fact]
        public void JsonToClassContent_BuildsClassesFromSample()
        {
            // A top-level array is modelled from its first element.
            var root = JsonToModel.JsonToClassContent("X", "N", "[{\"a\":1}]");
            Assert.Contains("public class X", root);
            Assert.Contains("public int a { get; set; }", root);

            // 1.5 maps to decimal, a string array to List<object> and a nested object to a class
            // named after its property.
            var paged = JsonToModel.JsonToClassContent("Page", "N", "{\"data\":{\"DataList\":[{\"Id\":1,\"Price\":1.5,\"Tags\":[\"x\"],\"Shop\":{\"Ok\":true}}]}}");
            Assert.Contains("public decimal Price { get; set; }", paged);
            Assert.Contains("public List<object> Tags { get; set; }", paged);
            Assert.Contains("public Shop Shop { get; set; }", paged);
            Assert.Contains("public bool Ok { get; set; }", paged);

            // A null data value yields null rather than an empty class.
            Assert.Null(JsonToModel.JsonToClassContent("X", "N", "{\"data\":null}"));
            // Two differently shaped "info" objects clash by name, so one is renamed info_0; a
            // number beyond int range maps to long.
            var nested = JsonToModel.JsonToClassContent("R", "N", "{\"a\":{\"info\":{\"x\":1}},\"b\":{\"info\":{\"y\":\"s\"}},\"t\":1700000000000}");
            Assert.Contains("public class info_0\r\n", nested);
            Assert.Contains("public info_0 info { get; set; }", nested);
            Assert.Contains("public long t { get; set; }", nested);
        }

        [Fact]
        public void TypeAndRequestChecks()
        {
            Assert.True(typeof(int).IsBulitinType() && typeof(string).IsBulitinType() && typeof(object).IsBulitinType());
            Assert.False(typeof(Row).IsBulitinType());
            Assert.True(typeof(int?).IsNullable());
            // Only Nullable<T> counts; a reference type such as string does not.
            Assert.False(typeof(string).IsNullable());
            Assert.Throws<ArgumentNullException>(() => ((Type)null).IsNullable());

            var context = new DefaultHttpContext();
            // Only the exact header value XMLHttpRequest counts; a missing header or another value
            // fails.
            Assert.False(context.Request.IsAjaxRequest());
            context.Request.Headers["X-Requested-With"] = "fetch";
            Assert.False(context.Request.IsAjaxRequest());
            context.Request.Headers["X-Requested-With"] = "XMLHttpRequest";
            Assert.True(context.Request.IsAjaxRequest());
        }
    }
}
