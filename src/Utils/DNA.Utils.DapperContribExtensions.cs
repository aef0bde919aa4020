/*
 * Adds update-or-insert to Dapper.Contrib connections: each entity is first updated by key and is
 * inserted only if the update reports that no row changed. The list overload repeats this for each
 * item and sums the results.
 */
using System.Collections.Generic;
using System.Data;
using Dapper.Contrib.Extensions;

namespace DNA.Utils {
    public static class DapperContribExtensions {
        public static long Upsert<T>(this IDbConnection connection, T entityToUpdate, IDbTransaction transaction = null, int? commandTimeout = null) where T : class {
            // A null entity does nothing and counts as zero.
            if (entityToUpdate == null) return 0;
            // Update returns false when no row with the entity's key changed, which is taken to
            // mean the row does not exist yet.
            long Count = connection.Update(entityToUpdate, transaction, commandTimeout) ? 1 : 0;
            if (Count == 0) {
                // Insert returns the new row's key, not a count.
                connection.Insert(entityToUpdate, transaction, commandTimeout);
                Count = 1;
            }
            return Count;
        }
        public static long Upsert<T>(this IDbConnection connection, List<T> entityToUpdate, IDbTransaction transaction = null, int? commandTimeout = null) where T : class {
            long Count = 0;
            if (entityToUpdate != null) {
                // Every item runs on the shared transaction, and each non-null item adds one, so
                // the total equals the number of non-null items.
                foreach (var o in entityToUpdate) {
                    Count += connection.Upsert(o, transaction, commandTimeout);
                }
            }
            return Count;
        }

    }
}
