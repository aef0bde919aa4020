// Stand-in for the Dapper.Contrib package (not served here): the Key and Computed attributes and
// the Insert and Update extensions DNA calls, written for SQLite, the engine that stands in for a
// database on this machine. The SQL is handed to Dapper with the entity as its parameters.
using System;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Dapper.Contrib.Extensions
{
    [AttributeUsage(AttributeTargets.Property)]
    public class KeyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public class ComputedAttribute : Attribute { }

    public static class SqlMapperExtensions
    {
        /// <summary>
        /// Updates the row whose key matches the entity's; true when a row matched.
        /// </summary>
        public static bool Update<T>(this IDbConnection connection, T entityToUpdate, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
        {
            var key = KeyOf(typeof(T));
            var set = string.Join(", ", Columns(typeof(T)).Select(p => $"{p.Name} = @{p.Name}"));
            var sql = $"update {TableName(typeof(T))} set {set} where {key.Name} = @{key.Name}";
            return connection.Execute(sql, entityToUpdate, transaction, commandTimeout) > 0;
        }

        /// <summary>
        /// Inserts the entity without its key, sets the new key on it and returns it.
        /// </summary>
        public static long Insert<T>(this IDbConnection connection, T entityToInsert, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
        {
            var columns = Columns(typeof(T)).Select(p => p.Name).ToList();
            var sql = $"insert into {TableName(typeof(T))} ({string.Join(", ", columns)}) values ({string.Join(", ", columns.Select(c => "@" + c))}); select last_insert_rowid()";
            var id = connection.ExecuteScalar<long>(sql, entityToInsert, transaction, commandTimeout);
            var key = KeyOf(typeof(T));
            key.SetValue(entityToInsert, Convert.ChangeType(id, key.PropertyType));
            return id;
        }

        static string TableName(Type type) => type.Name + "s";

        static PropertyInfo KeyOf(Type type) =>
            type.GetProperties().First(p => p.GetCustomAttribute<KeyAttribute>() != null);

        static PropertyInfo[] Columns(Type type) =>
            type.GetProperties().Where(p => p.CanWrite && p.GetCustomAttribute<KeyAttribute>() == null && p.GetCustomAttribute<ComputedAttribute>() == null).ToArray();
    }
}
