/*
 * Stores a 32-bit integer in the byte-wise keyed storage of its base class, converting to and from
 * four bytes with BitConverter.
 */
using System;

namespace Branevia.HorizonChase.Utils
{
    class CryptoInt : CryptoVar
    {
        public CryptoInt()
            : base(sizeof(int))
        {
        }

        public int Value
        {
            get
            {
                return Read(BitConverter.ToInt32);
            }
            set
            {
                // Each byte goes through the indexer, which draws a fresh key for that index on
                // every write.
                var bytes = BitConverter.GetBytes(value);
                for (var i = 0; i < bytes.Length; i++)
                    this[i] = bytes[i];
            }
        }
    }
}
