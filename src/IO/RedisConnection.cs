/*
 * Holds one StackExchange.Redis multiplexer and its default database: Init parses the connection
 * string, connects and selects the database, and Close drops the database handle and disposes the
 * multiplexer.
 */
using StackExchange.Redis;

namespace DNA.IO
{
    public class RedisConnection
    {
        public IDatabase Instance { set; get; }
        public ConnectionMultiplexer Connection { set; get; }
        public ConfigurationOptions Config { get; set; }

        public void Init(string connectionString)
        {
            Config = ConfigurationOptions.Parse(connectionString);
            Connection = ConnectionMultiplexer.Connect(Config);
            Instance = Connection.GetDatabase();
        }

        public void Close()
        {
            if(Connection != null)
            {
                Instance = null;
                Connection.Dispose();
            }
        }
    }
}
