/*
 * Deterministic pseudo-random generator with a five-word state: four previous 32-bit outputs and a
 * carry. Each NextUInt multiplies the four outputs by fixed weights, adds the carry, and splits
 * the sum into a new output and a new carry. The other Next methods all derive from NextUInt, so
 * any call advances the shared sequence.
 */
namespace App.Configuration {
    public class SeededRandom {
        private long[] mt = new long[5];

        public SeededRandom() {
            setSeed(0);
        }

        public SeededRandom(int seed) {
            setSeed(seed);
        }

        public uint NextUInt() {
            // Every state word is below 2^32, so the weighted sum stays within a long. The high 32
            // bits become the carry and the low 32 bits become the output.
            long y = 2111111111L * mt[3] + 1492 * mt[2] + 1776 * mt[1] + 5115 * mt[0] + mt[4];
            mt[4] = (y >> 32) & 0xffffffff;
            mt[3] = mt[2];
            mt[2] = mt[1];
            mt[1] = mt[0];
            mt[0] = y & 0xffffffff;
            return (uint)mt[0];
        }

        public double NextDouble() {
            double result = NextUInt();
            // Dividing by 2^32 - 1 gives a value from 0 to 1 with both ends included.
            result /= 4294967295.0;
            return result;
        }

        public float NextFloat() {
            float result = (float)NextUInt();
            result /= 4294967295.0f;
            return result;
        }

        public int NextIndex(int n) {
            // The value is taken modulo n, so n of zero throws a DivideByZeroException.
            uint c = NextUInt() % (uint)n;
            return (int)c;
        }

        public int NextRange(int low, int high) {
            // high is exclusive: NextRange(3, 7) yields 3 to 6.
            int c = NextIndex(high - low);
            return c + low;
        }

        /// <summary>
        /// After copying, both generators produce the same sequence.
        /// </summary>
        public void CopyStateFrom(SeededRandom r) {
            for(int i = 0; i < mt.Length; i++) {
                mt[i] = r.mt[i];
            }
        }

        /// <summary>
        /// A linear recurrence fills the five words from the seed. The 19 discarded outputs then
        /// mix the state before first use.
        /// </summary>
        private void setSeed(int seed) {
            uint mt0 = (uint)seed;
            for(int i = 0; i < 5; i++) {
                mt0 = mt0 * 29943829u + 0xffffffff;
                mt[i] = mt0;
            }
            for(int i = 0; i < 19; i++) {
                NextUInt();
            }
        }
    }
}
