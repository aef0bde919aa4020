/*
 * Checks the Redis extensions and ActiveDirectory against servers whose addresses come from
 * environment variables, and SMTP against a listener running in the test process. The Redis test
 * uses keys under a fresh random prefix, deletes them, and then checks the connection's state
 * after Close in finally. MailTests writes an SMTP section to config.json, clears SMTP's cached
 * settings so they are read again, and then inspects what the listener recorded once its Done task
 * has ended.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using DNA.IO;
using DNA.Utils;
using ProtoBuf;
using StackExchange.Redis;
using Xunit;

namespace DNA.Tests
{
    /// <summary>
    /// Redis and Active Directory against the servers .ci/test starts; mail against a listener of the test's own.
    /// </summary>
    public class RedisTests
    {
        /// <summary>
        /// The int field is encoded as a varint and both strings as length-delimited fields, which
        /// is what the GetEx assertion below spells out.
        /// </summary>
        [ProtoContract]
        public class Person
        {
            [ProtoMember(1)] public int ID;
            [ProtoMember(2)] public string Name;
            [ProtoMember(3)] public string Email;
        }

        [Fact]
        public void ValuesAreReadAsBytesProtobufFieldsOrSortedSets()
        {
            var redis = new RedisConnection();
            redis.Init(TestEnv.Variable("DNA_TEST_REDIS"));
            try
            {
                var db = redis.Instance;
                // A random key prefix keeps each run from meeting keys left by earlier runs.
                var key = "dna-test-" + Guid.NewGuid().ToString("N");
                Assert.Null(db.Get(key + "missing"));
                db.StringSet(key + "bytes", new byte[] { 1, 2, 3 });
                Assert.Equal(new byte[] { 1, 2, 3 }, db.Get(key + "bytes"));

                var stream = new MemoryStream();
                Serializer.Serialize(stream, new Person { ID = 150, Name = "Ann", Email = "a@x" });
                db.StringSet(key + "person", stream.ToArray());
                // For a plain string value, GetEx decodes protobuf fields into one flat list: each
                // field's number and wire type, followed by the text for string fields. The varint
                // ID 150 therefore adds only 1 and Variant.
                var fields = db.GetEx(key + "person", out var isSortedSet);
                Assert.False(isSortedSet);
                Assert.Equal(new object[] { 1, WireType.Variant, 2, WireType.String, "Ann", 3, WireType.String, "a@x" }, fields);

                // The entries go in out of score order. GetEx reports a sorted set and returns
                // members by ascending score, so "a" (1) comes before "b" (2).
                db.SortedSetAdd(key + "set", new[] { new SortedSetEntry("b", 2), new SortedSetEntry("a", 1) });
                var members = db.GetEx(key + "set", out isSortedSet);
                Assert.True(isSortedSet);
                Assert.Equal(new[] { "a", "b" }, members.Select(m => m.ToString()));
                db.KeyDelete(new RedisKey[] { key + "bytes", key + "person", key + "set" });
            }
            finally { redis.Close(); }
            // After Close, Instance is null and the connection is no longer connected.
            Assert.Null(redis.Instance);
            Assert.False(redis.Connection.IsConnected);
            // ReadFully returns the stream's bytes as an array.
            Assert.Equal(new byte[] { 9, 8 }, RedisExtensions.ReadFully(new MemoryStream(new byte[] { 9, 8 })));
        }
    }

    public class ActiveDirectoryTests
    {
        /// <summary>
        /// These are read on each use, so a missing variable fails only the test that needs it.
        /// </summary>
        static string Server => TestEnv.Variable("DNA_TEST_AD_SERVER");
        static string Domain => TestEnv.Variable("DNA_TEST_AD_DOMAIN");

        [Fact]
        public void TheRightPasswordAuthenticates()
        {
            // Success leaves error as an empty string, not null.
            Assert.True(ActiveDirectory.Authenticate(Server, Domain, TestEnv.Variable("DNA_TEST_AD_USER"), TestEnv.Variable("DNA_TEST_AD_PASSWORD"), out var error));
            Assert.Equal("", error);
        }

        [Fact]
        public void AnAccountNameTheDirectoryLacksOrAWrongPasswordIsRefused()
        {
            // With no domain the name binds as given; a principal name binds, but no account is named so.
            var user = TestEnv.Variable("DNA_TEST_AD_USER");
            Assert.False(ActiveDirectory.Authenticate(Server, "", $"{user}@{Domain}", TestEnv.Variable("DNA_TEST_AD_PASSWORD"), out var error));
            Assert.Equal("The Username or Password is invalid.", error);
            // A wrong password for a known account produces a different message from the unknown
            // name above.
            Assert.False(ActiveDirectory.Authenticate(Server, Domain, user, "wrong", out error));
            Assert.StartsWith("Error authenticating user.", error);
        }
    }

    public class MailTests
    {
        /// <summary>
        /// Takes one SMTP conversation on 127.0.0.1 and keeps the envelope and the message.
        /// </summary>
        sealed class SmtpListener
        {
            /// <summary>
            /// Port 0 lets the system choose a free port, and Port reads it back after Start.
            /// </summary>
            readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;
            public string From;
            public List<string> Recipients = new List<string>();
            public string Data = "";
            public readonly Task Done;

            public SmtpListener()
            {
                listener.Start();
                // Handles exactly one connection on a background task. Done completes after QUIT,
                // or when the client closes the stream, and the listener is stopped then.
                Done = Task.Run(() =>
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var reader = new StreamReader(client.GetStream()))
                    using (var writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" })
                    {
                        writer.WriteLine("220 test");
                        for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
                        {
                            // The text after the colon is kept as sent, including the angle
                            // brackets that the asserts compare against.
                            if (line.StartsWith("MAIL FROM:")) From = line.Substring(10);
                            if (line.StartsWith("RCPT TO:")) Recipients.Add(line.Substring(8));
                            if (line == "DATA")
                            {
                                writer.WriteLine("354 go on");
                                // The body is read up to the lone "." line, which is not kept. The
                                // "250 ok" written below then answers the end of the data.
                                for (var data = reader.ReadLine(); data != "."; data = reader.ReadLine()) Data += data + "\n";
                            }
                            // Every other command, known or not, gets "250 ok".
                            writer.WriteLine(line == "QUIT" ? "221 bye" : "250 ok");
                            if (line == "QUIT") break;
                        }
                    }
                    listener.Stop();
                });
            }
        }

        [Fact]
        public void SendMailDeliversTheProfilesMessageToEveryRecipient()
        {
            var server = new SmtpListener();
            // server.Port in the anonymous object becomes a property named Port. DOWN points at a
            // port that was free a moment ago, so nothing answers there.
            TestEnv.WriteConfig(new
            {
                SMTP = new
                {
                    DEFAULT = new { Server = "127.0.0.1", server.Port, Username = "sender@dna.test", Recipients = "a@dna.test;b@dna.test", CC = "c@dna.test;", BCC = "d@dna.test", Subject = "Report" },
                    DOWN = new { Server = "127.0.0.1", Port = TestEnv.FreePort() }
                }
            });
            // Clears the cached settings so the config.json just written is the one read.
            SMTP._mSettings = null;
            SMTP.SendMail("The body");
            Assert.True(server.Done.Wait(10000));
            Assert.Equal("<sender@dna.test>", server.From);
            // To, CC and BCC addresses all become recipients, in that order, and the trailing ";"
            // in CC adds no empty address.
            Assert.Equal(new[] { "<a@dna.test>", "<b@dna.test>", "<c@dna.test>", "<d@dna.test>" }, server.Recipients);
            Assert.Contains("Subject: Report", server.Data);
            Assert.Contains("The body", server.Data);
            // The From header puts the service's display name in quotes before the sender address.
            Assert.Contains($"\"{ServiceHelper.Default.DisplayName}\" <sender@dna.test>", server.Data);
            // BCC appears in the envelope only, never in the message text.
            Assert.DoesNotContain("d@dna.test", server.Data);

            // TrySendMail selects the DOWN profile by name and reports failure through its result
            // and the exception instead of throwing.
            Assert.False(SMTP.TrySendMail("Nobody listens", out var exception, "DOWN"));
            Assert.NotNull(exception);
        }
    }
}
