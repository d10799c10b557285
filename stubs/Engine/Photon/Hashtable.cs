// Stand-in for Photon PUN 2 (ExitGames.Client.Photon): the Hashtable that carries custom properties and event
// content, EventData and SendOptions.
using System.Collections;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's Hashtable: a Dictionary whose indexer gives null for a missing key.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }
        public Hashtable(int x) : base(x) { }

        public new object this[object key]
        {
            get { object value; TryGetValue(key, out value); return value; }
            set { base[key] = value; }
        }

        public new IEnumerator<DictionaryEntry> GetEnumerator()
        {
            foreach (var pair in (Dictionary<object, object>)this) yield return new DictionaryEntry(pair.Key, pair.Value);
        }
    }

    /// <summary>An event as the client receives it.</summary>
    public class EventData
    {
        public byte Code;
        public int Sender { get; internal set; }
        public object CustomData { get; internal set; }
    }

    public struct SendOptions
    {
        public static readonly SendOptions SendReliable = new SendOptions { Reliability = true };
        public bool Reliability { get; set; }
    }
}
