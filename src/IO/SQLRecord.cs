/*
 * Dapper.Contrib record: ID is the key, and Created is left out of inserts and updates.
 */
namespace DNA.IO
{
    public class SQLRecord
    {
        [Dapper.Contrib.Extensions.Key]
        public int ID { get; set; }

        [Dapper.Contrib.Extensions.Computed]
        public System.DateTime? Created { get; set; }
    }
}
