/*
 * Checks DNA's smaller utilities against fixed expectations: image encoding, a dictionary whose
 * entries expire, task tags, a console progress meter, a timer, hashes and byte helpers, small
 * extension methods, HTML lookup by class, and web response payloads. Each test stands alone
 * except HashesAndBytes, which writes a file into a TestEnv scratch folder. The timing checks rely
 * on Thread.Sleep and allow wide ranges.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using DNA.Utils;
using DNA.Web;
using HtmlAgilityPack;
using Xunit;

namespace DNA.Tests
{
    public class HelpersTests
    {
        [Fact]
        public void ImagesBecomeBytes()
        {
            using (var image = new Bitmap(3, 2))
            {
                image.SetPixel(1, 1, Color.Red);
                var png = Drawing.ImageToByteMS(image);
                // ImageToByteMS output begins with the PNG signature bytes.
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4));
                // ImageToByte output is decoded back into a Bitmap. Colours are compared through
                // ToArgb, because Color equality also compares names.
                using (var back = new Bitmap(new MemoryStream(Drawing.ImageToByte(image))))
                    Assert.Equal((3, 2, Color.Red.ToArgb()), (back.Width, back.Height, back.GetPixel(1, 1).ToArgb()));
            }
        }

        [Fact]
        public void TimedDictionaryHidesAndDropsExpiredEntries()
        {
            var dictionary = new TimedDictionary<string, int>();
            // Expiry can be given as milliseconds, as an absolute DateTime or as a TimeSpan.
            // "long" gets none and stays valid through the test.
            dictionary.Add("short", 1, 300.0);
            dictionary.Add("gone", 2, DateTime.Now.AddMilliseconds(300));
            dictionary.Add("other", 3, TimeSpan.FromMilliseconds(300));
            dictionary.Add("long", 4);
            Assert.True(dictionary.ContainsKey("short"));
            Thread.Sleep(400);
            // After 400 ms the three 300 ms entries are gone from Values and from TryGetValue, yet
            // Count stays 4, so those reads hide expired entries without removing them.
            Assert.Equal(new[] { 4 }, dictionary.Values);
            Assert.False(dictionary.TryGetValue("short", out _));
            Assert.Equal(4, dictionary.Count);
            Assert.False(dictionary.ContainsKey("short"));
            // ContainsKey does remove the expired key it is asked about, so Count drops from 4 to
            // 3.
            Assert.Equal(3, dictionary.Count);
            Assert.Throws<IndexOutOfRangeException>(() => dictionary["gone"]);
            // The indexer dropped "gone" as it threw, leaving "other" and "long". Cleanup then
            // removes "other" and returns 1.
            Assert.Equal(1, dictionary.Cleanup());
            Assert.Equal(new[] { "long" }, dictionary.Select(p => p.Key));
            Assert.True(dictionary.Contains(new KeyValuePair<string, int>("long", 4)));
            Assert.Equal(4, dictionary["long"]);
            Assert.Equal(4, dictionary.ForceGet("long"));
            Assert.True(dictionary.ContainsKey("long"));
            dictionary.Add("old", 5, DateTime.Now.AddMinutes(-1));
            Assert.Equal(5, dictionary.ForceGet("old"));
            // ForceGet returns a value even when it has expired ("old" expired a minute ago), and
            // it removes that entry, so only "long" remains.
            Assert.Equal(1, dictionary.Count);
        }

        [Fact]
        public void TasksCarryTheirTags()
        {
            var task = Task.Delay(1);
            task.Tag("first");
            task.Tag("second");
            // A second Tag call replaces the first, and an untagged task reads null.
            Assert.Equal("second", task.Tag());
            Assert.Null(Task.Delay(1).Tag());
        }

        [Fact]
        public void ConsoleMeterDrawsProgress()
        {
            // The first argument is the total and the second the number of cells. Increment
            // returns false until the total is reached.
            var meter = new ConsoleMeter(10, 10).Start();
            Assert.False(meter.Increment(5));
            Assert.Equal("50%", meter.ToString());
            Assert.Equal("[#####-----]", meter.DrawBar());
            // The ten cells are split into five colour groups, ^4 to ^8, of two cells each.
            Assert.Equal("[^4##^5##^6#-^7--^8--]", meter.DrawBarColoured());
            Assert.Null(meter.GetDuration());
            // Going past the total returns true and fills the bar without overflowing it. The
            // duration is only known once the meter is done.
            Assert.True(meter.Increment(20));
            Assert.Equal("[##########]", meter.DrawBar());
            Assert.NotNull(meter.GetDuration());
            Assert.Equal(TimeSpan.Zero, meter.GetTimeLeft());
            var uneven = new ConsoleMeter(16, 16);
            uneven.Increment(8);
            // Sixteen cells split as 3, 3, 3, 3 and 4, so the remainder goes to the last group.
            Assert.Equal("[^4###^5###^6##-^7---^8----]", uneven.DrawBarColoured());
            var small = new ConsoleMeter(4, 3);
            small.Increment(2);
            // Half of three cells is 1.5, which gives one filled cell. Only three colour groups
            // appear, one cell each.
            Assert.Equal("[^4#^5-^6-]", small.DrawBarColoured());
        }

        [Fact]
        public void TimersMeasureElapsedAndRemainingTime()
        {
            var sw = SW.N;
            Thread.Sleep(50);
            Assert.InRange(sw.ms, 50, 5000);
            Assert.EndsWith("ms", sw.ToString());
            using (var timer = new TimerPlus { Interval = 10000 })
            {
                timer.Start();
                // TimeLeft counts down in milliseconds from the interval. The lower bound leaves
                // room for a slow machine.
                Assert.InRange(timer.TimeLeft, 9000, 10000);
            }
        }

        [Fact]
        public void HashesAndBytes()
        {
            Assert.Equal(3074457345618258791ul, Hash.KnuthHash(""));
            // A null part adds nothing, so the parts hash as if they were concatenated.
            Assert.Equal(Hash.KnuthHash("ab"), Hash.KnuthHash("a", null, "b"));
            // Order matters to the hash.
            Assert.NotEqual(Hash.KnuthHash("ab"), Hash.KnuthHash("ba"));
            var file = Path.Combine(TestEnv.Scratch(), "abc");
            File.WriteAllText(file, "abc");
            // The SHA-256 digest of the file comes back as lowercase hex without separators.
            Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", Hash.GetHashSha256(file));

            // Arrays are joined in argument order, and an empty one adds nothing.
            Assert.Equal(new byte[] { 1, 2, 3 }, Bytes.Combine(new byte[] { 1 }, new byte[0], new byte[] { 2, 3 }));
            Assert.Equal(new byte[] { 1, 2, 3 }, new byte[] { 1 }.AppendByteArray(new byte[] { 2 }, new byte[] { 3 }));
            Assert.Equal("é", Bytes.ToString("é".ToBytes()));
            // With "iso-8859-1" the character is the single byte 0xE9. Without an encoding,
            // ToBytes and ToString still round-trip it.
            Assert.Equal(new byte[] { 0xE9 }, "é".ToBytes("iso-8859-1"));
            Assert.Equal("é", Bytes.ToString(new byte[] { 0xE9 }, "iso-8859-1"));
        }

        [Fact]
        public void SmallExtensions()
        {
            // The underscore method runs the action on its receiver and returns the receiver, so
            // calls can chain.
            Assert.Equal(new[] { 1, 2 }, new List<int> { 1 }._(l => l.Add(2)));
            Assert.Equal(new List<string> { "a" }, "a".Solo());
            Assert.Equal(new[] { "a" }, "a".SoloArray());
            Assert.Equal(0L, ((object)null).CastOrDefault<long>());
            Assert.Equal(5, ((object)5).CastOrDefault<int>());
            // A boxed int unboxes only as int, so asking for long throws rather than converting.
            Assert.Throws<InvalidCastException>(() => ((object)5).CastOrDefault<long>());
            Assert.Equal("Abc", "abc".FirstCharToUpper());
            Assert.Throws<ArgumentException>(() => "".FirstCharToUpper());

            var tried = new List<int>();
            // Delegates run in order until one returns true. A throwing delegate counts as a
            // failure, so the third never runs.
            Assert.True(false.TryMany(() => { tried.Add(1); throw new Exception(); }, () => { tried.Add(2); return true; }, () => { tried.Add(3); return true; }));
            Assert.Equal(new[] { 1, 2 }, tried);
            // A true receiver gives true even though the only delegate throws.
            Assert.True(true.TryMany(() => throw new Exception()));
            Assert.False(false.TryMany(() => false));

            Assert.Equal(7, new Func<int>(() => 7).Bench("bench"));
            var seen = new List<string>();
            // For passes each index with its item, and here returns 2.
            Assert.Equal(2, new[] { "a", "b" }.For((i, s) => { seen.Add(i + s); return s; }));
            Assert.Equal(new[] { "0a", "1b" }, seen);
            // Try swallows the exception.
            TryCatch.Try(() => throw new Exception());

            var der = Convert.FromBase64String("MIIBcjCCARmgAwIBAgIUEnNQaTuMFbmFe5WmBkOYnyjzeEIwCgYIKoZIzj0EAwIwDjEMMAoGA1UEAwwDRE5BMCAXDTI2MTIxNDAwNDUyM1oYDzIxMjYxMTIwMDA0NTIzWjAOMQwwCgYDVQQDDANETkEwWTATBgcqhkjOPQIBBggqhkjOPQMBBwNCAATHHyNEQbdAy5sRPm5pkIiozuWsPqVR53lnqVCrV7KMs8eCX6R9gQohoAwpfU/L7c6UXJAeu/ZkFpHwGJgnZiNzo1MwUTAdBgNVHQ4EFgQUKr+9zi+ikW7JW6TVQsAUXyNDhJ4wHwYDVR0jBBgwFoAUKr+9zi+ikW7JW6TVQsAUXyNDhJ4wDwYDVR0TAQH/BAUwAwEB/zAKBggqhkjOPQQDAgNHADBEAiA5wevBucv9l6vhlrmcnWnfm+aOINyE0b78jevcLESUhQIgDBJ70O4ogltiBNf8sZbeqm6i3l7UnszkAV7t0D/lfb0=");
            var pem = new X509Certificate(der).ExportToPEM().Trim().Split('\n').Select(l => l.Trim()).ToList();
            Assert.Equal("-----BEGIN CERTIFICATE-----", pem.First());
            Assert.Equal("-----END CERTIFICATE-----", pem.Last());
            // The PEM body lines between the BEGIN and END markers, joined and decoded from
            // base64, must give back exactly the DER bytes.
            Assert.Equal(der, Convert.FromBase64String(string.Concat(pem.Skip(1).Take(pem.Count - 2))));
        }

        [Fact]
        public void HtmlElementsAreFoundByClass()
        {
            var html = new HtmlDocument();
            html.LoadHtml("<div class='item big'><a href='/x'>x</a></div><div class='other'></div><span class='item'></span><div data-kind='item'></div>");
            // "item" matches a class token, so "item big" counts. By default only div elements are
            // searched, so the span is skipped.
            var divs = html.DocumentNode.GetElementsByClassName("item");
            Assert.Equal("/x", divs.Single().Descendants("a").Single().href());
            // The second argument picks the tag to search.
            Assert.Single(html.DocumentNode.GetElementsByClassName("item", "span"));
            // The third argument names the attribute to match instead of class.
            Assert.Single(html.DocumentNode.GetElementsByClassName("item", "div", "data-kind"));
        }

        [Fact]
        public void PayloadsDescribeWebResponses()
        {
            Payload page = "<p>hi</p>";
            // A string converts implicitly into an HTML payload with status 200.
            Assert.Equal(("<p>hi</p>", "text/html", "200 OK"), ((string)page.Content, page.ContentType, page.ResponseCode));
            Assert.Equal("application/json; charset=UTF-8", new Payload(new object()).ContentType);
            // Byte content gets an empty content type, and any other object is labelled JSON.
            Assert.Equal("", new Payload(new byte[] { 1 }).ContentType);
            var redirect = Payload.Redirect("/login");
            // The redirect's only extra header holds the bare target path.
            Assert.Equal(("302 FOUND", "/login"), (redirect.ResponseCode, redirect.ExtraHeaders.Single()));
            Assert.Equal("404 Not Found", Payload.NotFound().ResponseCode);
            var unauthorized = Payload.Unauthorized();
            Assert.Equal("401 Unauthorized", unauthorized.ResponseCode);
            // Unauthorized adds a Basic authentication challenge header.
            Assert.StartsWith("WWW-Authenticate: Basic", unauthorized.ExtraHeaders.Single());
        }
    }
}
