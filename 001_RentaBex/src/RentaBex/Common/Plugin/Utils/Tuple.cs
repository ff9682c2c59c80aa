namespace RentaBex.Common.Plugin.Utils
{
    /// <summary>A pair of values, as sent to the game server (e.g. player id and score).</summary>
    [System.Serializable]
    [ProtoBuf.ProtoContract]
    public class Tuple<T1, T2>
    {
        [ProtoBuf.ProtoMember(1)]
        public T1 Item1 { get; set; }

        [ProtoBuf.ProtoMember(2)]
        public T2 Item2 { get; set; }

        public Tuple()
        {
        }

        public Tuple(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }
    }
}
