/*
 * Dictionary whose entries expire. Each value is stored with an absolute expiry time, and members
 * treat an entry past that time as absent. Expired entries are removed lazily when ContainsKey,
 * the indexer getter, Contains or ForceGet touch them, or in bulk by Cleanup. Until then, they
 * still count in Count and appear in Keys. Add throws on a duplicate key even if the old entry has
 * expired, while the indexer setter overwrites it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DNA.Utils
{
    public class TimedDictionary<K, V> : IDictionary<K, V>
    {
        /// <summary>
        /// Lifetime used by the Add overloads that take no time, and by the indexer setter. A
        /// change affects only entries stored afterwards.
        /// </summary>
        public double DefaultExpiryMS = 600000; // 10 minutes

        Dictionary<K, Tuple<V, DateTime>> internalDict = new Dictionary<K, Tuple<V, DateTime>>();

        public void Add(K key, V value)
        {
            Tuple<V, DateTime> add = new Tuple<V, DateTime>(value, DateTime.Now.AddMilliseconds(DefaultExpiryMS));
            this.internalDict.Add(key, add);
        }

        /// <summary>
        /// expiry is absolute, so a time already past stores an entry that is treated as expired at
        /// once.
        /// </summary>
        public void Add(K key, V value, DateTime expiry)
        {
            Tuple<V, DateTime> add = new Tuple<V, DateTime>(value, expiry);
            this.internalDict.Add(key, add);
        }

        public void Add(KeyValuePair<K, V> item)
        {
            this.internalDict.Add(item.Key, new Tuple<V, DateTime>(item.Value, DateTime.Now.AddMilliseconds(DefaultExpiryMS)));
        }

        public void Add(KeyValuePair<K, V> item, DateTime expiry)
        {
            this.internalDict.Add(item.Key, new Tuple<V, DateTime>(item.Value, expiry));
        }

        /// <summary>
        /// The lifetime counts from the call, so 5000 expires the entry five seconds later.
        /// </summary>
        public void Add(K key, V value, double milliseconds)
        {
            Tuple<V, DateTime> add = new Tuple<V, DateTime>(value, DateTime.Now.AddMilliseconds(milliseconds));
            this.internalDict.Add(key, add);
        }

        public void Add(KeyValuePair<K, V> item, double milliseconds)
        {
            this.internalDict.Add(item.Key, new Tuple<V, DateTime>(item.Value, DateTime.Now.AddMilliseconds(milliseconds)));
        }

        public void Add(K key, V value, TimeSpan span)
        {
            Tuple<V, DateTime> add = new Tuple<V, DateTime>(value, DateTime.Now.Add(span));
            this.internalDict.Add(key, add);
        }

        public void Add(KeyValuePair<K, V> item, TimeSpan span)
        {
            this.internalDict.Add(item.Key, new Tuple<V, DateTime>(item.Value, DateTime.Now.Add(span)));
        }


        public bool ContainsKey(K key)
        {
            if (this.internalDict.ContainsKey(key))
            {
                // An entry is live only while its expiry is strictly later than now. An expired
                // entry is removed here and reported missing.
                if (this.internalDict[key].Item2 > DateTime.Now)
                    return true;
                else
                {
                    this.internalDict.Remove(key);
                    return false;
                }
            }
            else
                return false;
        }

        public ICollection<K> Keys
        {
            get { return this.internalDict.Keys; }
        }

        public bool Remove(K key)
        {
            return this.internalDict.Remove(key);
        }

        public bool TryGetValue(K key, out V value)
        {
            Tuple<V, DateTime> val = null;

            // Unlike ContainsKey, this reports an expired entry as missing but leaves it stored.
            if (this.internalDict.TryGetValue(key, out val) && val.Item2 > DateTime.Now)
            {
                value = val.Item1;
                return true;
            }
            else
            {
                value = default(V);
                return false;
            }
        }

        public ICollection<V> Values
        {
            get
            {
                DateTime now = DateTime.Now;
                // Returns a snapshot list of live values, so later changes to the dictionary don't
                // show in it.
                return this.internalDict.Values.Where(o => o.Item2 > now).Select(o => o.Item1).ToList();
            }
        }

        public V this[K key]
        {
            get
            {
                // A missing key throws KeyNotFoundException from the inner dictionary. An expired
                // key is removed and throws IndexOutOfRangeException naming its expiry time.
                if (this.internalDict[key].Item2 > DateTime.Now)
                    return internalDict[key].Item1;
                else
                {
                    DateTime expired = internalDict[key].Item2;
                    this.internalDict.Remove(key);
                    throw new IndexOutOfRangeException(String.Format("Key existed but has expired at {0}", expired.ToString()));
                }
            }
            set
            {
                // Assignment always uses DefaultExpiryMS, replacing any custom expiry the key had.
                this.internalDict[key] = new Tuple<V, DateTime>(value, DateTime.Now.AddMilliseconds(DefaultExpiryMS));
            }
        }
        public void Clear()
        {
            this.internalDict.Clear();
        }

        public bool Contains(KeyValuePair<K, V> item)
        {
            if (this.internalDict.ContainsKey(item.Key))
            {
                if (this.internalDict[item.Key].Item2 > DateTime.Now)
                {
                    // Values are compared with V's default equality comparer. An expired entry is
                    // dropped whatever its value.
                    if (EqualityComparer<V>.Default.Equals(this.internalDict[item.Key].Item1, item.Value))
                    {
                        return true;
                    }
                }
                else
                    this.internalDict.Remove(item.Key);
            }
            return false;
        }

        /// <summary>
        /// Returns the value even after expiry, removing the entry in that case. A missing key
        /// throws KeyNotFoundException.
        /// </summary>
        public V ForceGet(K key)
        {
            Tuple<V, DateTime> v = this.internalDict[key];
            if (v.Item2 <= DateTime.Now)
                this.internalDict.Remove(key);
            return v.Item1;
        }

        public void CopyTo(KeyValuePair<K, V>[] array, int arrayIndex)
        {
            // Only live pairs are copied, through the enumerator, and the array must have room for
            // them from arrayIndex onward.
            foreach (KeyValuePair<K, V> pair in this)
                array[arrayIndex++] = pair;
        }

        public int Count
        {
            get { return this.internalDict.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(KeyValuePair<K, V> item)
        {
            // Removes the entry only when the key is live and its value matches. Contains may
            // already have dropped an expired entry even when this returns false.
            return Contains(item) && this.internalDict.Remove(item.Key);
        }

        public int Cleanup()
        {
            List<K> list = new List<K>();
            foreach (KeyValuePair<K, Tuple<V, DateTime>> entry in this.internalDict)
            {
                // This test uses '<' while the other members use '>', so an entry expiring exactly
                // now stays. Keys are collected first, because removing during the enumeration
                // would throw.
                if (entry.Value.Item2 < DateTime.Now)
                    list.Add(entry.Key);
            }

            foreach (K key in list)
                this.internalDict.Remove(key);
            // Returns how many expired entries were removed.
            return list.Count;
        }

        public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
        {
            // One cut-off time applies to the whole pass. Iterating a copy lets the dictionary
            // change during enumeration. Expired entries are skipped but not removed.
            DateTime now = DateTime.Now;
            foreach (KeyValuePair<K, Tuple<V, DateTime>> entry in this.internalDict.ToList())
            {
                if (entry.Value.Item2 > now)
                    yield return new KeyValuePair<K, V>(entry.Key, entry.Value.Item1);
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

    }
}
