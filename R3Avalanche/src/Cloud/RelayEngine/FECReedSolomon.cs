/*
 * Encode prepends the data length as four bytes and splits the result into as few codewords as
 * hold at most 239 data bytes each. It appends 16 parity bytes to each codeword by polynomial
 * division and writes the codewords interleaved byte by byte. Decode infers the codeword count
 * from the datagram length, de-interleaves, repairs each codeword with correct, and accepts the
 * result only if the stored length reproduces the same layout. The static constructor fills the
 * log and antilog tables and builds the generator, and all field arithmetic goes through them.
 */
using System;

namespace R3.Avalanche.Utils
{
    /// <summary>
    /// Forward error correction for one UDP datagram: Reed-Solomon over GF(2^8) (polynomial 0x11D),
    /// PARITY_BYTES parity bytes per codeword of at most 255 bytes. The length-prefixed data is split
    /// into equal codewords whose bytes are interleaved, so a run of lost or damaged bytes is spread
    /// over all codewords; each codeword repairs up to PARITY_BYTES / 2 bad bytes. 16 parity bytes
    /// per 239 data bytes keep a full UdpFragment (MAX_PAYLOAD_SIZE) with its header within one
    /// 65507-byte datagram.
    /// </summary>
    public static class FECReedSolomon
    {
        public const int PARITY_BYTES = 16;
        const int MAX_CODEWORD = 255;
        const int MAX_DATA_PER_CODEWORD = MAX_CODEWORD - PARITY_BYTES;
        const int LENGTH_PREFIX = 4;

        /// <summary>
        /// exp repeats its first 255 entries, so mul can index log[a] + log[b] (at most 508)
        /// without a modulo.
        /// </summary>
        static readonly byte[] exp = new byte[2 * MAX_CODEWORD];
        static readonly int[] log = new int[256];
        static readonly byte[] generator;

        static FECReedSolomon()
        {
            int x = 1;
            for (int i = 0; i < MAX_CODEWORD; i++)
            {
                exp[i] = (byte)x;
                log[x] = i;
                x <<= 1;
                // A doubling that carries into bit 8 is reduced by 0x11D; for example a^7 = 0x80
                // doubles to 0x100 and becomes 0x1D.
                if ((x & 0x100) != 0) x ^= 0x11D;
            }
            for (int i = MAX_CODEWORD; i < exp.Length; i++) exp[i] = exp[i - MAX_CODEWORD];

            // g(x) = (x - a^0)(x - a^1)...(x - a^(PARITY_BYTES-1)), highest degree first
            generator = new byte[] { 1 };
            for (int i = 0; i < PARITY_BYTES; i++)
            {
                var next = new byte[generator.Length + 1];
                for (int j = 0; j < generator.Length; j++)
                {
                    next[j] ^= generator[j];
                    // Multiplies the generator by (x + a^i), which is (x - a^i) because
                    // subtraction in GF(2^8) is XOR.
                    next[j + 1] ^= mul(generator[j], exp[i]);
                }
                generator = next;
            }
        }

        static byte mul(byte a, byte b)
        {
            if (a == 0 || b == 0) return 0;
            return exp[log[a] + log[b]];
        }

        static byte div(byte a, byte b)
        {
            if (a == 0) return 0;
            // Callers pass a nonzero b: the previous discrepancy starts at 1 and is only replaced
            // by nonzero values, and the Forney denominator is checked before division.
            return exp[(log[a] - log[b] + MAX_CODEWORD) % MAX_CODEWORD];
        }

        static byte power(int exponent)
        {
            // Negative exponents wrap into 0..254; for example power(-3) gives exp[252], the
            // inverse of a^3.
            exponent %= MAX_CODEWORD;
            if (exponent < 0) exponent += MAX_CODEWORD;
            return exp[exponent];
        }

        static void layout(int messageLength, out int codewords, out int dataPerCodeword)
        {
            // Worked case: 500 data bytes give a 504-byte message. That needs ceil(504 / 239) = 3
            // codewords of ceil(504 / 3) = 168 data bytes, so the codewords are 184 bytes and the
            // datagram is 552. Empty data gives one 20-byte codeword.
            codewords = Math.Max(1, (messageLength + MAX_DATA_PER_CODEWORD - 1) / MAX_DATA_PER_CODEWORD);
            dataPerCodeword = (messageLength + codewords - 1) / codewords;
        }

        public static byte[] Encode(byte[] data)
        {
            int messageLength = data.Length + LENGTH_PREFIX;
            int codewords, dataPerCodeword;
            layout(messageLength, out codewords, out dataPerCodeword);
            int codewordLength = dataPerCodeword + PARITY_BYTES;

            // When the split is uneven, the tail of the last block stays zero, and Decode drops it
            // by the stored length.
            var message = new byte[codewords * dataPerCodeword];
            Array.Copy(BitConverter.GetBytes(data.Length), message, LENGTH_PREFIX);
            Array.Copy(data, 0, message, LENGTH_PREFIX, data.Length);

            var result = new byte[codewords * codewordLength];
            var codeword = new byte[codewordLength];
            for (int block = 0; block < codewords; block++)
            {
                Array.Clear(codeword, 0, codewordLength);
                Array.Copy(message, block * dataPerCodeword, codeword, 0, dataPerCodeword);
                // remainder of message(x) * x^PARITY_BYTES divided by g(x)
                var remainder = new byte[codewordLength];
                Array.Copy(codeword, remainder, dataPerCodeword);
                // Synthetic division by the monic generator, highest degree first, leaves the
                // parity in the tail while the data stays unchanged at the front.
                for (int i = 0; i < dataPerCodeword; i++)
                {
                    byte coefficient = remainder[i];
                    if (coefficient == 0) continue;
                    for (int j = 1; j < generator.Length; j++)
                        remainder[i + j] ^= mul(generator[j], coefficient);
                }
                Array.Copy(remainder, dataPerCodeword, codeword, dataPerCodeword, PARITY_BYTES);
                // Byte i of block b goes to i * codewords + b. With 3 codewords, a 24-byte burst
                // costs each codeword 8 bytes, which can still be repaired.
                for (int i = 0; i < codewordLength; i++)
                    result[i * codewords + block] = codeword[i];
            }
            return result;
        }

        /// <summary>
        /// False when the datagram has no valid layout or holds more damage than the parity repairs.
        /// </summary>
        public static bool Decode(byte[] encoded, out byte[] data)
        {
            data = null;
            if (encoded == null) return false;
            int total = encoded.Length;
            int codewords = 0;
            // Picks the smallest count that divides the length into codewords of at most 255
            // bytes; for 552 bytes, counts 1 and 2 give 552 and 276, so 3 is chosen.
            for (int candidate = 1; candidate * (PARITY_BYTES + 1) <= total; candidate++)
            {
                if (total % candidate == 0 && total / candidate <= MAX_CODEWORD)
                {
                    codewords = candidate;
                    break;
                }
            }
            if (codewords == 0) return false;

            int codewordLength = total / codewords;
            int dataPerCodeword = codewordLength - PARITY_BYTES;
            var message = new byte[codewords * dataPerCodeword];
            var codeword = new byte[codewordLength];
            for (int block = 0; block < codewords; block++)
            {
                for (int i = 0; i < codewordLength; i++)
                    codeword[i] = encoded[i * codewords + block];
                if (!correct(codeword)) return false;
                Array.Copy(codeword, 0, message, block * dataPerCodeword, dataPerCodeword);
            }

            int length = BitConverter.ToInt32(message, 0);
            // The length read from the repaired bytes must be in range and must reproduce the
            // inferred layout, which rejects a datagram whose size only happens to divide.
            if (length < 0 || length > message.Length - LENGTH_PREFIX) return false;
            int expectedCodewords, expectedDataPerCodeword;
            layout(length + LENGTH_PREFIX, out expectedCodewords, out expectedDataPerCodeword);
            if (expectedCodewords != codewords || expectedDataPerCodeword != dataPerCodeword) return false;

            data = new byte[length];
            Array.Copy(message, LENGTH_PREFIX, data, 0, length);
            return true;
        }

        static byte[] syndromes(byte[] codeword)
        {
            // S_j is the codeword, highest degree first, evaluated at a^j by Horner's rule for j =
            // 0..15, the roots of the generator; all zeros means a valid codeword.
            var syndrome = new byte[PARITY_BYTES];
            for (int j = 0; j < PARITY_BYTES; j++)
            {
                byte value = 0;
                byte root = exp[j];
                foreach (byte coefficient in codeword)
                    value = (byte)(mul(value, root) ^ coefficient);
                syndrome[j] = value;
            }
            return syndrome;
        }

        // evaluates a polynomial given lowest degree first
        static byte evaluate(byte[] polynomial, byte x)
        {
            byte value = 0;
            for (int i = polynomial.Length - 1; i >= 0; i--)
                value = (byte)(mul(value, x) ^ polynomial[i]);
            return value;
        }

        /// <summary>
        /// Berlekamp-Massey for the error locator, Chien search for the positions, Forney for the
        /// values. Corrects the codeword in place.
        /// </summary>
        static bool correct(byte[] codeword)
        {
            int n = codeword.Length;
            var syndrome = syndromes(codeword);
            bool clean = true;
            foreach (byte s in syndrome) clean &= s == 0;
            if (clean) return true;

            // error locator, lowest degree first
            var locator = new byte[PARITY_BYTES + 1];
            var previous = new byte[PARITY_BYTES + 1];
            locator[0] = previous[0] = 1;
            int errors = 0, shift = 1;
            byte previousDiscrepancy = 1;
            for (int step = 0; step < PARITY_BYTES; step++)
            {
                // Berlekamp-Massey state: errors is the locator length, previous and
                // previousDiscrepancy are saved at the last length change, and shift counts the
                // steps since then.
                byte discrepancy = syndrome[step];
                for (int i = 1; i <= errors; i++)
                    discrepancy ^= mul(locator[i], syndrome[step - i]);
                if (discrepancy == 0)
                {
                    shift++;
                    continue;
                }
                byte factor = div(discrepancy, previousDiscrepancy);
                var saved = (byte[])locator.Clone();
                for (int i = 0; i + shift <= PARITY_BYTES; i++)
                    locator[i + shift] ^= mul(factor, previous[i]);
                if (2 * errors <= step)
                {
                    errors = step + 1 - errors;
                    previous = saved;
                    previousDiscrepancy = discrepancy;
                    shift = 1;
                }
                else
                {
                    shift++;
                }
            }
            // More than 8 errors in a codeword with 16 parity bytes cannot be repaired.
            if (2 * errors > PARITY_BYTES) return false;

            // error evaluator: S(x) * locator(x) mod x^PARITY_BYTES
            var evaluator = new byte[PARITY_BYTES];
            for (int i = 0; i < PARITY_BYTES; i++)
                for (int j = 0; j <= i && j <= errors; j++)
                    evaluator[i] ^= mul(locator[j], syndrome[i - j]);

            var derivative = new byte[PARITY_BYTES + 1];
            // Formal derivative in characteristic 2: even-degree terms vanish, and each odd term i
            // moves down to degree i - 1 with its coefficient unchanged.
            for (int i = 1; i <= errors; i += 2) derivative[i - 1] = locator[i];

            int found = 0;
            for (int position = 0; position < n; position++)
            {
                // codeword[0] is the highest-degree coefficient, so position p has degree n - 1 -
                // p; that position is in error when the locator vanishes at a^-degree.
                int degree = n - 1 - position;
                byte inverse = power(-degree);
                if (evaluate(locator, inverse) != 0) continue;
                found++;
                byte denominator = evaluate(derivative, inverse);
                if (denominator == 0) return false;
                // Forney's formula with first root a^0: the error value is a^degree times the
                // evaluator divided by the derivative, both taken at the inverse.
                byte magnitude = mul(power(degree), div(evaluate(evaluator, inverse), denominator));
                codeword[position] ^= magnitude;
            }
            // A root count that differs from the locator length, or a nonzero syndrome after
            // repair, means more damage than the parity covers.
            if (found != errors) return false;

            foreach (byte s in syndromes(codeword))
                if (s != 0) return false;
            return true;
        }
    }
}
