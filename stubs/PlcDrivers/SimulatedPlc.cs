// Stand-in for the PLC itself: the memory that both driver stand-ins reach.
// Bit devices B and M, word devices W and D; tests set and read it here.
namespace PlcDrivers
{
    public static class SimulatedPlc
    {
        private const int Size = 0x10000;
        private static readonly bool[] B = new bool[Size], M = new bool[Size];
        private static readonly short[] W = new short[Size], D = new short[Size];
        private static readonly object Lock = new object();

        public static bool GetBit(char device, int address) { lock (Lock) return Bits(device)[address]; }

        public static void SetBit(char device, int address, bool value) { lock (Lock) Bits(device)[address] = value; }

        public static short GetWord(char device, int address) { lock (Lock) return Words(device)[address]; }

        public static void SetWord(char device, int address, short value) { lock (Lock) Words(device)[address] = value; }

        public static void Clear()
        {
            lock (Lock)
            {
                System.Array.Clear(B, 0, Size); System.Array.Clear(M, 0, Size);
                System.Array.Clear(W, 0, Size); System.Array.Clear(D, 0, Size);
            }
        }

        /// <summary>
        /// Moves words between the caller and the device; a bit device packs 16 bits a word from
        /// the start bit, low bit first. False for an unknown device or a range past the memory.
        /// </summary>
        internal static unsafe bool Transfer(char device, int start, int words, short* data, bool write)
        {
            bool isBit = device == 'B' || device == 'M';
            if (!(isBit || device == 'W' || device == 'D') || start < 0 || words < 0 || start + words * (isBit ? 16 : 1) > Size)
                return false;
            lock (Lock)
            {
                for (int i = 0; i < words; i++)
                {
                    if (!isBit)
                    {
                        if (write) Words(device)[start + i] = data[i];
                        else data[i] = Words(device)[start + i];
                        continue;
                    }
                    var bits = Bits(device);
                    int word = 0;
                    for (int k = 0; k < 16; k++)
                    {
                        if (write) bits[start + i * 16 + k] = (data[i] >> k & 1) == 1;
                        else if (bits[start + i * 16 + k]) word |= 1 << k;
                    }
                    if (!write) data[i] = (short)word;
                }
            }
            return true;
        }

        /// <summary>Splits a label such as "B10", "W100", "M200" or "D300": B and W hex, M and D decimal.</summary>
        internal static bool ParseLabel(string label, out char device, out int address)
        {
            device = string.IsNullOrEmpty(label) ? ' ' : char.ToUpperInvariant(label[0]);
            address = 0;
            var style = device == 'B' || device == 'W' ? System.Globalization.NumberStyles.HexNumber : System.Globalization.NumberStyles.None;
            return "BWMD".IndexOf(device) >= 0 && label.Length > 1 && int.TryParse(label.Substring(1), style, null, out address) && address < Size;
        }

        private static bool[] Bits(char device) => device == 'M' ? M : B;

        private static short[] Words(char device) => device == 'D' ? D : W;
    }
}
