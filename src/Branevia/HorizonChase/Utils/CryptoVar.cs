using System;

namespace Branevia.HorizonChase.Utils
{
    /// <summary>
    /// Base for values stored XORed with a random per-byte key. Subclasses fix the byte count and
    /// the conversion.
    /// </summary>
    class CryptoVar
    {
        //xor operation between a byte stored for the 
        //value and a key
        //(stops the encrypted value from being wrong if
        //memory is scanned for an equivalent value - 
        //increased security for in-memory values)
        private readonly byte[] _data;
        private readonly byte[] _key;
        //used to send back an output
        private readonly byte[] _temp;
        private readonly Random _random; //key generator

        //make sure you instantiate an array of
        //corresponding length for the data type
        public CryptoVar(int dataSize)
        {
            // All three arrays share dataSize, so indexer positions must be below it.
            _data = new byte[dataSize];
            _key = new byte[dataSize];
            _temp = new byte[dataSize];

            _random = new Random();
            RefreshKey();
        }

        public byte this[int index]
        {
            get
            {
                var val = (byte)(_data[index] ^ _key[index]);
                //refresh the key after each access for area
                RefreshKey(index);
                _data[index] = (byte)(val ^ _key[index]);
                return val;

            }
            set
            {
                // The key is renewed before encoding, so storing the same byte again changes the
                // stored bytes.
                RefreshKey(index);
                _data[index] = (byte)(value ^ _key[index]);
            }
        }

        //assigns a new key for every index
        void RefreshKey()
        {
            for (var i = 0; i < _data.Length; i++)
                RefreshKey(i);
        }

        //assigns a new key for an index
        void RefreshKey(int index)
        {
            // Next(256) yields 0 to 255, covering every byte value.
            _key[index] = (byte)_random.Next(256);
        }

        /// <summary>
        /// Decodes into the shared _temp buffer at offset 0. The buffer is reused by later reads,
        /// so conversionFunc must not keep it.
        /// </summary>
        protected T Read<T>(
            Func<byte[], int, T> conversionFunc)
        {
            for (var i = 0; i < _data.Length; i++)
                _temp[i] = this[i];
            return conversionFunc(_temp, 0);
        }
    }
}
