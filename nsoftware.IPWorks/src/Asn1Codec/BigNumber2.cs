/*
 * Implements signed multiprecision integer arithmetic on fixed-capacity arrays of 32-bit words
 * stored least significant first, with Length counting the words in use and a separate sign flag.
 * Most operations are static methods that write into a caller-supplied instance, so callers reuse
 * preallocated buffers. Comparisons and shifts assume normalized numbers, which Normalize and the
 * trimming loops maintain. Add and Subtract dispatch on signs to the magnitude helpers, flipping
 * operands' sign flags and restoring them unless the operand is also the result. ModPow chains
 * ExtendedEuclid, ReduceModulo, Multiply and MontgomeryMultiply for odd moduli, and
 * ToEncoded/FromEncoded convert to BigNumber's most-significant-first word order.
 */
using System;

namespace Asn1Codec
{
    /// <summary> A wrapper of a signed MPI (Multiprecision Integer). </summary>
    internal class BigNumber2
    {
        /// <summary>
        /// Number of low words of Digits that hold the value; normalized results keep the top word
        /// nonzero, except that zero keeps one word.
        /// </summary>
        public int Length;
        /// <summary>
        /// Magnitude as 32-bit words, least significant first. Every instance allocates MaxWords
        /// words, and words at or above Length can hold leftovers from earlier operations, which is
        /// why several methods clear them before use.
        /// </summary>
        public uint[] Digits;
        /// <summary>
        /// Sign kept apart from the magnitude; zero can carry either value, and IsEqualTo treats
        /// positive and negative zero as equal.
        /// </summary>
        public bool IsPositive;


        /// <summary>
        /// Parameterless construction yields the value 1, which ExtendedEuclid relies on for its
        /// first coefficient.
        /// </summary>
        public BigNumber2()
            : this(1u)
        {
        }

        /// <summary>
        /// Allocates the full MaxWords capacity up front so results of any permitted size can be
        /// written in place; the other words start at zero from array allocation.
        /// </summary>
        public BigNumber2(uint value)
        {
            Digits = new uint[(int)BigNumber2.MaxWords];
            Digits[0] = value;
            Length = 1;
            IsPositive = true;
        }

        public void Reset()
        {
            // Restores the value 1, the same state as a freshly constructed instance.
            BigNumber2.SetToOne(this);
        }

        public static void SetToOne(BigNumber2 number)
        {
            number.Length = 1;
            number.Digits[0] = 1u;
            // Words from index 1 up are cleared by copying from the shared Zero instance, so
            // Zero's digits must stay all zero for this and the other zero-fill copies.
            System.Array.Copy(Zero.Digits, 1, number.Digits, 1, (int)(BigNumber2.MaxWords - (short)1));
            number.IsPositive = true;
        }

        public static void Randomize(BigNumber2 number, int wordCount)
        {
            // wordCount must be below MaxWords.
            if (wordCount >= (int)MaxWords)
            {
                throw new InvalidPaddingException(OverflowMessage);
            }
            System.Security.Cryptography.RandomNumberGenerator generator = CryptoHelper.CreateRandomGenerator();
            byte[] buffer = new byte[4];
            // Each word comes from four fresh random bytes read as an int; Length is not trimmed
            // afterwards, so a random top word of zero leaves the number unnormalized.
            for (int i = 0; i < wordCount; i++)
            {
                CryptoHelper.FillRandomBytesFrom(generator, buffer);
                number.Digits[i] = (uint)CodecUtilities.ReadInt32(buffer);
            }
            number.Length = wordCount;
            number.IsPositive = true;
            // Clears every word above the random ones so later operations that read past Length
            // see zeros.
            System.Array.Copy(Zero.Digits, 0, number.Digits, number.Length, (int)(BigNumber2.MaxWords - (short)number.Length));
        }

        public static BigNumber ToEncoded(BigNumber2 number)
        {
            // BigNumber keeps MagnitudeWords most significant first, so the loop reverses word
            // order; e.g. Digits {0x5, 0x1} with Length 2 becomes {0x1, 0x5}.
            int length = number.Length;
            int[] words = new int[length];
            for (int i = 0; i < length; i++)
            {
                words[i] = (int)number.Digits[length - 1 - i];
            }
            // Sign is only 1 or -1, so a zero value also gets a nonzero sign taken from
            // IsPositive.
            return new BigNumber(new byte[1])
            {
                MagnitudeWords = words,
                Sign = (number.IsPositive ? 1 : -1)
            };
        }

        public static void FromEncoded(BigNumber source, BigNumber2 target)
        {
            // Words are reversed back into least-significant-first order; nothing is normalized,
            // so leading zero words in the source stay counted, and any nonnegative Sign, zero
            // included, becomes positive.
            int length = source.MagnitudeWords.Length;
            target.Length = length;
            for (int i = 0; i < length; i++)
            {
                target.Digits[length - 1 - i] = (uint)source.MagnitudeWords[i];
            }
            target.IsPositive = (source.Sign >= 0);
        }

        public static void FromBytes(byte[] data, BigNumber2 target)
        {
            FromBytesRange(data, 0, data.Length, target);
        }

        public static void FromBytesRange(byte[] data, int offset, int count, BigNumber2 target)
        {
            // The capacity check counts only whole four-byte groups, so count may give at most
            // MaxWords full words.
            if (count >> 2 > MaxWords)
            {
                throw new InvalidPaddingException(OverflowMessage);
            }
            // Bytes are read as big-endian: whole words are taken from the end of the range
            // backwards, so the last four bytes become Digits[0].
            target.Length = count >> 2;
            int remaining = count;
            int index = 0;
            for (; index < target.Length; index++)
            {
                target.Digits[index] = ((uint)(data[offset + remaining - 4] & 255) << 24) | ((uint)(data[offset + remaining - 3] & 255) << 16) | ((uint)(data[offset + remaining - 2] & 255) << 8) | (uint)(data[offset + remaining - 1] & 255);
                remaining -= 4;
            }
            // Leftover leading bytes when count is not a multiple of 4 form one extra top word,
            // built from the lowest remaining byte upward; e.g. bytes 01 02 03 04 05 give
            // Digits[0] = 0x02030405 and Digits[1] = 0x01.
            if (remaining > 0)
            {
                target.Length++;
                target.Digits[target.Length - 1] = 0u;
                index = 0;
                while (remaining > 0)
                {
                    target.Digits[target.Length - 1] |= (target.Digits[target.Length - 1] | (uint)((uint)(data[offset + remaining - 1] & 255) << index));
                    remaining--;
                    index += 8;
                }
            }
            // Trims high zero words produced by leading zero bytes, keeping at least one word.
            while (target.Digits[target.Length - 1] == 0u && target.Length > 1)
            {
                target.Length--;
            }
        }

        /// <summary>
        /// Position is one-based: position 1 is bit 0 of Digits[0] and position 33 is bit 0 of
        /// Digits[1]; ReduceModulo and ModPow count bits this way.
        /// </summary>
        public static int GetBit(BigNumber2 number, int position)
        {
            return (int)(number.Digits[position - 1 >> 5] >> (position - 1 & 31)) & 1;
        }

        /// <summary>
        /// Position is zero-based, unlike GetBit; setting a bit above the top word raises Length to
        /// cover it, while clearing a bit never lowers Length.
        /// </summary>
        public static void SetBit(BigNumber2 number, int position, bool value)
        {
            if (number.Length > MaxWords || position >> 5 >= MaxWords)
            {
                throw new InvalidPaddingException(OverflowMessage);
            }
            if (value)
            {
                number.Digits[position >> 5] = number.Digits[position >> 5] | 1u << (position & 31);
            }
            else
            {
                number.Digits[position >> 5] = number.Digits[position >> 5] & ~(1u << (position & 31));
            }
            if (position >> 5 >= number.Length)
            {
                number.Length = (position >> 5) + 1;
            }
        }

        public static void Increment(BigNumber2 number)
        {
            // Goes through the signed Add, so a negative number moves toward zero; e.g. -1 is
            // routed to Subtract(One, 1) and becomes 0.
            Add(number, One, number);
        }

        public static void ShiftLeftOne(BigNumber2 number)
        {
            // The new top word is written at Digits[Length], so Length must be below MaxWords.
            if (number.Length >= MaxWords)
            {
                throw new InvalidPaddingException(OverflowMessage);
            }
            number.Digits[number.Length] = 0u;
            // Walks from the top down so each word still sees its lower neighbour's original bit
            // 31, which becomes its new bit 0.
            for (int i = number.Length; i >= 1; i--)
            {
                number.Digits[i] = (number.Digits[i] << 1 | number.Digits[i - 1] >> 31);
            }
            number.Digits[0] = number.Digits[0] << 1;
            // Length grows only when the old top bit moved into the extra word.
            if (number.Digits[number.Length] != 0u)
            {
                number.Length++;
            }
        }

        public static void ShiftLeft(BigNumber2 number, int bits)
        {
            if (bits == 0)
            {
                return;
            }
            // Splits the shift into whole words and leftover bits; e.g. 37 bits is one word plus 5
            // bits.
            int wordShift = bits >> 5;
            int bitShift = bits & 31;
            // The result's top word sits at index Length + wordShift, which must stay inside the
            // array.
            if (number.Length + wordShift >= MaxWords)
            {
                throw new InvalidPaddingException(OverflowMessage);
            }
            int i;
            if (bitShift == 0)
            {
                i = number.Length - 1;
                for (; i >= 0; i--)
                {
                    number.Digits[i + wordShift] = number.Digits[i];
                }
                i = wordShift - 1;
                for (; i >= 0; i--)
                {
                    number.Digits[i] = 0u;
                }
                number.Length += wordShift;
                return;
            }
            // Bits pushed out of the old top word land in a new word, which is counted in Length
            // only if nonzero.
            number.Digits[number.Length + wordShift] = number.Digits[number.Length - 1] >> 32 - bitShift;
            i = number.Length - 1;
            for (; i >= 1; i--)
            {
                number.Digits[i + wordShift] = (number.Digits[i] << bitShift | number.Digits[i - 1] >> 32 - bitShift);
            }
            number.Digits[wordShift] = number.Digits[0] << bitShift;
            i = wordShift - 1;
            for (; i >= 0; i--)
            {
                number.Digits[i] = 0u;
            }
            if (number.Digits[number.Length + wordShift] > 0u)
            {
                number.Length = number.Length + wordShift + 1;
                return;
            }
            number.Length += wordShift;
        }

        /// <summary>
        /// Writes source shifted left by bitOffset bits into result, one bit at a time; e.g. source
        /// 0b101 with bitOffset 3 gives 0b101000. The sign of result is not set.
        /// </summary>
        public static void ExpandBitsInto(BigNumber2 source, int bitOffset, BigNumber2 result)
        {
            int wordOffset = bitOffset >> 5;
            int bitShift = bitOffset % 32;
            // Room is needed for the shifted words plus one spill-over word.
            if (wordOffset + source.Length + 1 > MaxWords)
            {
                throw new InvalidPaddingException(OverflowMessage);
            }
            BigNumber2 remaining = new BigNumber2();
            // Works on a copy because the loop consumes it by shifting right, leaving source
            // unchanged.
            CopyFrom(ref remaining, source);
            ulong bitIndex = 0uL;
            // Clears every word the result can touch, since bits are only ORed in.
            for (; bitIndex < (ulong)((long)wordOffset + (long)source.Length + 1L); bitIndex += 1uL)
            {
                result.Digits[(int)bitIndex] = 0u;
            }
            bitIndex = 0uL;
            while (!IsZero(remaining))
            {
                int bit = (int)remaining.Digits[0] & 1;
                // The word index carries a +1 bias that the write below removes; bit b of source
                // lands at bit b + bitOffset, moving to the next word when the in-word shift
                // reaches 32.
                uint word = (uint)((ulong)(bitIndex >> 5) + (ulong)wordOffset + 1uL);
                int shift = (int)(bitIndex % 32uL) + bitShift;
                if (shift >= 32)
                {
                    shift -= 32;
                    word += 1u;
                }
                result.Digits[(int)word - 1] = (result.Digits[(int)word - 1] | (uint)(bit << shift));
                ShiftRightOne(remaining);
                bitIndex += 1uL;
            }
            // Length is set to the widest span the bits can cover, then trimmed by Normalize.
            result.Length = source.Length + wordOffset + 1;
            Normalize(result);
        }

        public static void ShiftRightOne(BigNumber2 number)
        {
            if (number.Length > MaxWords)
            {
                throw new InvalidPaddingException(OverflowMessage);
            }
            // Clears the word above the top so the top word's new bit 31 is filled with zero.
            number.Digits[number.Length] = 0u;
            for (int i = 0; i < number.Length; i++)
            {
                number.Digits[i] = (number.Digits[i] >> 1 | number.Digits[i + 1] << 31);
            }
            // A one-bit shift can empty at most one word, so a single check suffices.
            if (number.Digits[number.Length - 1] == 0u && number.Length > 1)
            {
                number.Length--;
            }
        }

        public static void ShiftRight(BigNumber2 number, int bits)
        {
            if (bits == 0)
            {
                return;
            }
            if (number.Length > MaxWords)
            {
                throw new InvalidPaddingException(OverflowMessage);
            }
            int wordShift = bits >> 5;
            int bitShift = bits & 31;
            // Shifting out every word yields zero with Length 1; the sign flag is left alone.
            if (wordShift >= number.Length)
            {
                number.Length = 1;
                number.Digits[0] = 0u;
                return;
            }
            int i;
            if (bitShift == 0)
            {
                i = 0;
                for (; i < number.Length - wordShift; i++)
                {
                    number.Digits[i] = number.Digits[i + wordShift];
                }
                number.Length -= wordShift;
                return;
            }
            i = 0;
            // Each low word takes its upper bits from the next word up; e.g. 40 bits gives
            // wordShift 1 and bitShift 8, so the new Digits[0] is Digits[1] >> 8 combined with
            // Digits[2] << 24.
            for (; i < number.Length - wordShift - 1; i++)
            {
                number.Digits[i] = (number.Digits[i + wordShift + 1] << 32 - bitShift | number.Digits[i + wordShift] >> bitShift);
            }
            number.Digits[number.Length - wordShift - 1] = number.Digits[number.Length - 1] >> bitShift;
            // If the shifted top word is empty, one more word is dropped unless only one would
            // remain.
            if (number.Digits[number.Length - wordShift - 1] == 0u && number.Length - wordShift > 1)
            {
                number.Length -= wordShift + 1;
                return;
            }
            number.Length -= wordShift;
        }

        /// <summary>
        /// Adds one word to number's magnitude, writing into result; the sign flag of result is not
        /// touched.
        /// </summary>
        public static void AddWord(BigNumber2 number, uint value, BigNumber2 result)
        {
            if (number.Length > MaxWords)
            {
                throw new InvalidPaddingException(OverflowMessage);
            }
            result.Length = number.Length;
            if (number.Length == 0)
            {
                return;
            }
            // True exactly when Digits[0] + value overflows 32 bits, that is when Digits[0]
            // exceeds uint.MaxValue - value; e.g. 0xFFFFFFFF + 1.
            if ((long)((ulong)number.Digits[0]) > (long)(uint.MaxValue - ((uint)((ulong)value & (ulong)((long)LowWordMask)))))
            {
                result.Digits[0] = number.Digits[0] + value;
                int i = 1;
                // The carry turns each consecutive all-ones word into zero until a word can absorb
                // it.
                for (; i < number.Length && number.Digits[i] == 4294967295u; i++)
                {
                    result.Digits[i] = 0u;
                }
                if (i < number.Length)
                {
                    result.Digits[i] = number.Digits[i] + 1u;
                    for (i++; i < number.Length; i++)
                    {
                        result.Digits[i] = number.Digits[i];
                    }
                    return;
                }
                // The carry ran past the top word, so a new word 1 is appended, which needs spare
                // capacity.
                if (result.Length >= MaxWords)
                {
                    throw new InvalidPaddingException(OverflowMessage);
                }
                result.Digits[i] = 1u;
                result.Length++;
                return;
            }
            else
            {
                result.Digits[0] = number.Digits[0] + value;
                for (int i = 1; i < number.Length; i++)
                {
                    result.Digits[i] = number.Digits[i];
                }
                return;
            }
        }

        public static void Add(BigNumber2 left, BigNumber2 right, BigNumber2 result)
        {
            if (left.Length > MaxWords || right.Length > MaxWords)
            {
                throw new InvalidPaddingException(OverflowMessage);
            }

            // Mixed signs are routed to Subtract by making the negative operand positive for the
            // call and restoring its flag afterwards, unless it is the result, whose sign Subtract
            // has set.
            if (left.IsPositive && !right.IsPositive)
            {
                right.IsPositive = true;
                Subtract(left, right, result);
                if (right != result)
                {
                    right.IsPositive = false;
                    return;
                }
            }
            else if (!left.IsPositive && right.IsPositive)
            {
                left.IsPositive = true;
                Subtract(right, left, result);
                if (left != result)
                {
                    left.IsPositive = false;
                    return;
                }
            }
            else
            {
                // Same signs: magnitudes are added with the longer operand first, as AddMagnitudes
                // requires.
                BigNumber2 target = result;
                if (left.Length < right.Length)
                {
                    AddMagnitudes(right, left, target);
                    return;
                }
                AddMagnitudes(left, right, target);
                return;
            }
        }



        /// <summary>
        /// Requires longer.Length at least shorter.Length; result may be either operand because
        /// each word is read before the same index is written. The sum is negative only when both
        /// inputs are negative.
        /// </summary>
        private static void AddMagnitudes(BigNumber2 longer, BigNumber2 shorter, BigNumber2 result)
        {
            bool negative = !longer.IsPositive && !shorter.IsPositive;
            result.IsPositive = true;
            uint[] longWords = longer.Digits;
            uint[] shortWords = shorter.Digits;
            uint[] target = result.Digits;
            int longLength = longer.Length;
            int shortLength = shorter.Length;
            long sum = 0L;
            int i;
            for (i = 0; i < shortLength; i++)
            {
                // Each step adds two 32-bit words and the previous carry in a 64-bit long; sum >>
                // 32 is the next carry, 0 or 1.
                sum = (long)((longWords[i] & LowWordMask) + (shortWords[i] & LowWordMask)) + (sum >> 32);
                target[i] = (uint)sum;
            }
            bool carry = sum >> 32 != 0L;
            // Only a carry needs to ripple through the remaining longer words; it stops at the
            // first word that does not wrap to zero.
            for (; i < longLength && carry; i++)
            {
                carry = ((target[i] = longWords[i] + 1u) == 0u);
            }
            for (; i < longLength; i++)
            {
                target[i] = longWords[i];
            }
            // A carry out of the top word extends the result by one word.
            if (carry)
            {
                result.Digits[longLength] = 1u;
                result.Length = longLength + 1;
            }
            else
            {
                result.Length = longLength;
            }
            if (negative)
            {
                result.IsPositive = false;
            }
        }

        public static void Subtract(BigNumber2 left, BigNumber2 right, BigNumber2 result)
        {
            // Cases by sign: mixed signs become an addition of magnitudes with the sign set
            // afterwards, two negatives become right minus left with both made positive, and two
            // positives subtract the smaller magnitude from the larger.
            if (!left.IsPositive && right.IsPositive)
            {
                left.IsPositive = true;
                Add(left, right, result);
                left.IsPositive = false;
                result.IsPositive = false;
                return;
            }
            if (left.IsPositive && !right.IsPositive)
            {
                right.IsPositive = true;
                Add(left, right, result);
                right.IsPositive = false;
                result.IsPositive = true;
                return;
            }
            if (!left.IsPositive && !right.IsPositive)
            {
                left.IsPositive = true;
                right.IsPositive = true;
                Subtract(right, left, result);
                // Flags are restored only on operands that are not the result, so the result keeps
                // the sign the recursive call set.
                if (right != result)
                {
                    right.IsPositive = false;
                }
                if (left != result)
                {
                    left.IsPositive = false;
                }
                return;
            }
            // IsGreaterThan compares magnitudes only; when right is larger the difference is taken
            // the other way and marked negative, e.g. 3 - 5 gives magnitude 2, negative.
            if (IsGreaterThan(right, left))
            {
                SubtractMagnitudes(right, left, result);
                result.IsPositive = false;
            }
            else
            {
                SubtractMagnitudes(left, right, result);
            }
            if (!left.IsPositive && !right.IsPositive)
            {
                result.IsPositive = !result.IsPositive;
            }
        }

        /// <summary>
        /// Precondition: larger's magnitude is at least smaller's. A nonzero result is marked
        /// positive; equal inputs return through SetToZero, which leaves the sign flag as it was.
        /// result may alias larger since each word is read before it is written.
        /// </summary>
        private static void SubtractMagnitudes(BigNumber2 larger, BigNumber2 smaller, BigNumber2 result)
        {
            if (IsEqualTo(larger, smaller))
            {
                SetToZero(result);
                return;
            }
            int largerLength = larger.Length;
            int smallerLength = smaller.Length;
            uint[] target = result.Digits;
            uint[] largerWords = larger.Digits;
            uint[] smallerWords = smaller.Digits;
            long difference = 0L;
            int i;
            for (i = 0; i < smallerLength; i++)
            {
                // After a borrow difference >> 32 is -1 by arithmetic shift, so adding it
                // subtracts the borrow; e.g. 0 - 1 stores 0xFFFFFFFF and carries -1 on.
                difference = (long)((largerWords[i] & LowWordMask) - (smallerWords[i] & LowWordMask)) + (difference >> 32);
                target[i] = (uint)difference;
            }
            // The borrow turns each zero word into 0xFFFFFFFF until a nonzero word can absorb it.
            for (bool borrow = difference >> 32 != 0L; i < largerLength && borrow; i++)
            {
                borrow = ((target[i] = largerWords[i] - 1u) == uint.MaxValue);
            }
            for (; i < largerLength; i++)
            {
                target[i] = largerWords[i];
            }
            result.Length = largerLength;
            // Trims high zero words left by cancellation.
            while (result.Digits[result.Length - 1] == 0u && result.Length > 1)
            {
                result.Length--;
            }
            result.IsPositive = true;
        }

        /// <summary>
        /// Multiplies the top count words of source, indices Length - count up to Length - 1, by
        /// multiplier, adds the products into target starting at offset, and returns the final
        /// carry word without storing it.
        /// </summary>
        private static uint MultiplyAdd(uint[] target, BigNumber2 source, int offset, int count, uint multiplier)
        {
            ulong factor = (ulong)multiplier & (ulong)LowWordMask;
            long carry = 0L;
            uint[] words = source.Digits;
            int length = source.Length;
            for (int i = length - count; i < length; i++)
            {
                long product = ((long)words[i] & LowWordMask) * (long)factor + ((long)target[offset] & LowWordMask) + carry;
                target[offset++] = (uint)product;
                carry = ((product >> 32) & LowWordMask);
            }
            return (uint)carry;
        }

        /// <summary>
        /// Adds value at words[offset + count], then ripples any carry upward through at most count
        /// more words; returns 1 if a carry is still pending after that.
        /// </summary>
        private static int PropagateCarry(uint[] words, int offset, int count, uint value)
        {
            offset = count + offset;
            long sum = (long)((ulong)words[offset] & (ulong)BigNumber2.LowWordMask) + ((long)((ulong)value & (ulong)BigNumber2.LowWordMask));
            words[offset] = (uint)sum;
            if (sum >> 32 == 0L)
            {
                return 0;
            }
            while ((count = count - 1) >= 0)
            {
                offset++;
                words[offset]++;
                if (words[offset] != 0u)
                {
                    return 0;
                }
            }
            return 1;
        }

        /// <summary>
        /// Shifts left by bits, which must lie between 1 and 31, without growing Length, so bits
        /// pushed out of the top word are lost; in Square the halved value leaves the top bit free.
        /// </summary>
        private static void ShiftBitsLeft(BigNumber2 number, int bits)
        {
            if (number.Length == 0 || bits == 0)
            {
                return;
            }
            int backShift = 32 - bits;
            uint upper;
            uint lower = number.Digits[number.Length - 1];
            for (int i = number.Length - 1; i >= 1; i--)
            {
                upper = lower;
                lower = number.Digits[i - 1];
                number.Digits[i] = (upper << bits | lower >> backShift);
            }
            number.Digits[0] <<= bits;
        }

        /// <summary>
        /// Computes the square as the halved sum of word squares plus each cross product once, then
        /// doubles everything. result must be a different instance from number, because number's
        /// words are read again after result's words are written.
        /// </summary>
        public static void Square(BigNumber2 number, ref BigNumber2 result)
        {
            int length = number.Length << 1;
            if (length > MaxWords)
            {
                throw new InvalidPaddingException(OverflowMessage);
            }
            result.Length = length;
            uint[] source = number.Digits;
            uint[] target = result.Digits;
            int lastLow = 0;
            // Squares are stored already halved: each 64-bit square is shifted right one bit, the
            // bit it loses dropping into bit 31 of the next lower square's upper word, and the
            // lowest lost bit is put back after the doubling.
            for (int i = length - 1, j = number.Length - 1; j >= 0; j--)
            {
                ulong word = (ulong)source[j] & 4294967295uL;
                ulong product = word * word;
                target[i--] = ((uint)lastLow << 31 | (uint)(product >> 33));
                target[i--] = (uint)(product >> 1);
                lastLow = (int)product;
            }
            // Adds each cross product word[i]·word[k] for k > i at word position i + k, starting
            // at position 2i + 1; PropagateCarry then pushes the leftover carry upward from
            // position Length + i.
            for (int i = 0, j = 1; i < number.Length; i++, j += 2)
            {
                uint word = source[i];
                word = BigNumber2.MultiplyAdd(target, number, j, number.Length - i - 1, word);
                BigNumber2.PropagateCarry(target, j - 1, number.Length - i, word);
            }
            // Doubling restores the halved squares and counts each cross product twice; the low
            // bit of word[0] squared equals the low bit of word[0], which the OR restores.
            // Example: 3 stores 9 >> 1 = 4, doubling gives 8, OR 1 gives 9.
            BigNumber2.ShiftBitsLeft(result, 1);
            target[0] |= (source[0] & 1u);
            BigNumber2.Normalize(result);
        }

        /// <summary>
        /// Schoolbook multiplication: the first row writes left word 0 times right, and each later
        /// row k adds left word k times right at offset k. result must be neither operand, since
        /// their words are read again after result's are written.
        /// </summary>
        public static void Multiply(BigNumber2 left, BigNumber2 right, ref BigNumber2 result)
        {
            if (left.Length > MaxWords || right.Length > MaxWords)
            {
                throw new InvalidPaddingException(OverflowMessage);
            }
            // Zero operands give zero through SetToZero, which leaves result's sign flag
            // unchanged.
            if (IsZero(left) || IsZero(right))
            {
                SetToZero(result);
                return;
            }
            long carry = 0L;
            int leftLength = left.Length;
            int rightLength = right.Length;
            uint[] leftWords = left.Digits;
            uint[] rightWords = right.Digits;
            uint[] target = result.Digits;
            int i = 0;
            int j = 0;
            for (; i < rightLength; i++)
            {
                long product = ((long)rightWords[i] & LowWordMask) * ((long)leftWords[0] & LowWordMask) + carry;
                target[j++] = (uint)product;
                carry = ((product >> 32) & LowWordMask);
            }
            target[j++] = (uint)carry;
            int k = 1;
            while (k < leftLength)
            {
                carry = 0L;
                j = k;
                i = 0;
                for (; i < rightLength; i++)
                {
                    long product = ((long)rightWords[i] & LowWordMask) * ((long)leftWords[k] & LowWordMask) + ((long)target[j] & LowWordMask) + carry;
                    target[j++] = (uint)product;
                    carry = ((product >> 32) & LowWordMask);
                }
                // The row's final carry goes to the word just above it, a position no earlier row
                // has written.
                target[rightLength + k] = (uint)carry;
                k++;
            }
            result.Length = leftLength + rightLength;
            // Positive exactly when both signs agree.
            if (left.IsPositive ^ right.IsPositive)
            {
                result.IsPositive = false;
            }
            else
            {
                result.IsPositive = true;
            }
            BigNumber2.Normalize(result);
        }

        /// <summary>
        /// Drops high zero words but keeps at least one, so zero ends with Length 1; the sign is
        /// untouched.
        /// </summary>
        public static void Normalize(BigNumber2 number)
        {
            if (number.Length > MaxWords)
            {
                throw new InvalidPaddingException(OverflowMessage);
            }
            int i = number.Length - 1;
            while (i > 0 && number.Digits[i] == 0u)
            {
                i--;
            }
            number.Length = i + 1;
        }

        /// <summary>
        /// Swaps the single elements of two one-slot arrays, letting ModPow and ExtendedEuclid
        /// trade working buffers without copying words.
        /// </summary>
        public static void SwapReferences(BigNumber2[] first, BigNumber2[] second)
        {
            BigNumber2 temp = first[0];
            first[0] = second[0];
            second[0] = temp;
        }

        /// <summary>
        /// Checks only words below Length and ignores the sign; a Length below 1 also counts as
        /// zero.
        /// </summary>
        public static bool IsZero(BigNumber2 number)
        {
            if (number.Length < 1 || (number.Length == 1 && number.Digits[0] == 0u))
            {
                return true;
            }
            for (int i = 0; i < number.Length; i++)
            {
                if (number.Digits[i] != 0u)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Zero-based bit test, unlike GetBit; negative positions report false.
        /// </summary>
        public static bool TestBit(BigNumber2 number, int position)
        {
            if (position < 0)
            {
                return false;
            }
            return ((ulong)number.Digits[position >> 5] & (ulong)(1L << (position & 31))) != 0uL;
        }

        /// <summary>
        /// Compares magnitudes only and relies on both numbers being normalized, since a longer
        /// Length wins outright; equal values return false.
        /// </summary>
        public static bool IsGreaterThan(BigNumber2 left, BigNumber2 right)
        {
            int leftLength = left.Length;
            int rightLength = right.Length;
            if (leftLength == rightLength)
            {
                int i = leftLength - 1;
                while (i > 0 && left.Digits[i] == right.Digits[i])
                {
                    i--;
                }
                return left.Digits[i] > right.Digits[i];
            }
            return leftLength > rightLength;
        }

        /// <summary>
        /// Requires equal Length, so an unnormalized operand can compare unequal to the same value;
        /// differing signs are accepted only when both values are zero.
        /// </summary>
        public static bool IsEqualTo(BigNumber2 left, BigNumber2 right)
        {
            if (left.Length != right.Length)
            {
                return false;
            }
            if (left.IsPositive ^ right.IsPositive)
            {
                if (!BigNumber2.IsZero(left) || !BigNumber2.IsZero(right))
                {
                    return false;
                }
            }
            for (int i = 0; i < left.Length; i++)
            {
                if (left.Digits[i] != right.Digits[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Parity from bit 0 of Digits[0], regardless of sign.
        /// </summary>
        public static bool IsEven(BigNumber2 number)
        {
            if ((number.Digits[0] & 1u) == 0u)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears the whole word array from Zero and sets Length 1, leaving IsPositive as it was.
        /// </summary>
        public static void SetToZero(BigNumber2 number)
        {
            System.Array.Copy(Zero.Digits, 0, number.Digits, 0, (int)BigNumber2.MaxWords);
            number.Length = 1;
        }

        /// <summary>
        /// Copies all MaxWords words, not only those below Length, along with Length and sign.
        /// </summary>
        public static void CopyFrom(ref BigNumber2 target, BigNumber2 source)
        {
            System.Array.Copy(source.Digits, 0, target.Digits, 0, (int)BigNumber2.MaxWords);
            target.Length = source.Length;
            target.IsPositive = source.IsPositive;
        }

        /// <summary>
        /// Counts bits up to the highest set bit of the top word; e.g. 5 in one word gives 3, a top
        /// word 1 at index 1 gives 32 + 1 = 33, and zero gives 0.
        /// </summary>
        public static int BitLength(BigNumber2 number)
        {
            int i = number.Length - 1;
            while (i > 1 && number.Digits[i] == 0u)
            {
                i--;
            }
            uint word = number.Digits[i];
            i <<= 5;
            while (word > 0u)
            {
                word >>= 1;
                i++;
            }
            return i;
        }

        /// <summary>
        /// Multiplies the magnitude by 2^(32·count), moving words up from the top down and clearing
        /// the low count words.
        /// </summary>
        public static void InsertLowZeroWords(BigNumber2 number, int count)
        {
            if (number.Length + count > MaxWords)
            {
                throw new InvalidPaddingException(OverflowMessage);
            }
            if (count == 0)
            {
                return;
            }
            int i;
            for (i = number.Length - 1; i >= 0; i--)
            {
                number.Digits[count + i] = number.Digits[i];
            }
            for (i = 0; i < count; i++)
            {
                number.Digits[i] = 0u;
            }
            number.Length += count;
        }

        /// <summary>
        /// Bit-serial long division that keeps only the remainder; signs are ignored. remainder is
        /// cleared before value is read, so it must be a separate instance.
        /// </summary>
        public static void ReduceModulo(BigNumber2 value, BigNumber2 modulus, ref BigNumber2 remainder)
        {
            if (value.Length > MaxWords || modulus.Length > MaxWords || modulus.Length > BigNumber2.MaxWords)
            {
                throw new InvalidPaddingException(OverflowMessage);
            }
            if (IsZero(modulus))
            {
                throw new InvalidPaddingException(DivideByZeroMessage);
            }
            BigNumber2 difference = new BigNumber2();
            SetToZero(remainder);
            // Walks value's bits from the top. Since remainder stays below modulus, doubling and
            // adding one bit stays below twice the modulus, so one subtraction per step suffices.
            // Example: 13 mod 5 reads bits 1,1,0,1 and the remainder goes 1, 3, 6 - 5 = 1, 3.
            for (int j = BitLength(value); j >= 1; j--)
            {
                ShiftLeftOne(remainder);
                remainder.Digits[0] |= (uint)GetBit(value, j);
                if (IsGreaterThan(remainder, modulus))
                {
                    Subtract(remainder, modulus, difference);
                    CopyFrom(ref remainder, difference);
                }
                else if (IsEqualTo(remainder, modulus))
                {
                    SetToZero(remainder);
                }
            }
        }

        /// <summary>
        /// Multiplies the magnitude by one word into result, which may be number itself since each
        /// word is read before it is written; the sign is not set and the result is trimmed.
        /// </summary>
        public static void MultiplyByWord(BigNumber2 number, uint factor, BigNumber2 result)
        {
            if (number.Length > MaxWords)
            {
                throw new InvalidPaddingException(OverflowMessage);
            }
            int length = number.Length;
            uint[] source = number.Digits;
            uint[] target = result.Digits;
            long multiplier = (long)((ulong)factor & (ulong)LowWordMask);
            long carry = 0L;
            int i = 0;
            while (i < length)
            {
                long product = ((long)source[i] & LowWordMask) * multiplier + carry;
                target[i++] = (uint)product;
                carry = ((product >> 32) & LowWordMask);
            }
            if (carry != 0L)
            {
                if (length >= MaxWords)
                {
                    throw new InvalidPaddingException(OverflowMessage);
                }
                target[length] = (uint)carry;
                result.Length = length + 1;
            }
            else
            {
                result.Length = length;
            }
            int j = result.Length - 1;
            while (j > 0 && target[j] == 0u)
            {
                j--;
            }
            result.Length = j + 1;
        }

        /// <summary>
        /// Computes value^exponent mod modulus through Montgomery multiplication for odd moduli; an
        /// even modulus returns at once with result unchanged. It also zeroes value's words from
        /// value.Length up to the modulus word count.
        /// </summary>
        public static void ModPow(BigNumber2 value, BigNumber2 exponent, BigNumber2 modulus, ref BigNumber2 result)
        {
            if (value.Length > MaxWords || exponent.Length > MaxWords || modulus.Length > MaxWords)
            {
                throw new InvalidPaddingException(OverflowMessage);
            }
            if (IsZero(modulus))
            {
                throw new InvalidPaddingException(DivideByZeroMessage);
            }
            if (IsEven(modulus))
            {
                return;
            }
            BigNumber2[] current = new BigNumber2[1];
            BigNumber2[] scratch = new BigNumber2[1];
            BigNumber2 radix = new BigNumber2();
            current[0] = new BigNumber2();
            scratch[0] = new BigNumber2();
            BigNumber2 montgomeryValue = new BigNumber2();
            // radix is 2^32 here; ExtendedEuclid on the modulus's low word and 2^32 yields a
            // coefficient whose negation modulo 2^32 becomes inverse, the per-word constant
            // MontgomeryMultiply uses to pick each quotient.
            radix.Length = 2;
            radix.Digits[0] = 0u;
            radix.Digits[1] = 1u;
            current[0].Digits[0] = modulus.Digits[0];
            BigNumber2.ExtendedEuclid(current[0], radix, ref montgomeryValue, ref scratch[0]);
            uint inverse = 4294967295u - scratch[0].Digits[0] + 1u;
            int wordCount = modulus.Length;
            // radix becomes R = 2^(32·wordCount), one word longer than the modulus.
            radix.Length = wordCount + 1;
            radix.Digits[radix.Length - 1] = 1u;
            int k;
            for (k = 0; k < wordCount; k++)
            {
                radix.Digits[k] = 0u;
            }
            for (k = value.Length; k < wordCount; k++)
            {
                value.Digits[k] = 0u;
            }
            // R mod m times value, reduced again, gives value·R mod m, the Montgomery form of
            // value; it is padded to wordCount words because MontgomeryMultiply reads exactly that
            // many.
            BigNumber2.ReduceModulo(radix, modulus, ref current[0]);
            BigNumber2.Multiply(current[0], value, ref scratch[0]);
            BigNumber2.ReduceModulo(scratch[0], modulus, ref montgomeryValue);
            for (int i = montgomeryValue.Length; i < wordCount; i++)
            {
                montgomeryValue.Digits[i] = 0u;
            }
            montgomeryValue.Length = wordCount;
            BigNumber2.CopyFrom(ref current[0], montgomeryValue);
            // Left-to-right square-and-multiply: the top exponent bit is covered by starting from
            // value, and each lower bit (GetBit is one-based, so j runs from BitLength - 1 down to
            // 1) squares and, if set, multiplies by value. Example: value 3, exponent 5 (101) goes
            // 3, 9, 81·3 = 243, all in Montgomery form.
            int j = BigNumber2.BitLength(exponent) - 1;
            while (j >= 1)
            {
                BigNumber2.MontgomeryMultiply(current[0], current[0], modulus, inverse, wordCount, ref scratch[0]);
                if (BigNumber2.GetBit(exponent, j) == 1)
                {
                    BigNumber2.MontgomeryMultiply(scratch[0], montgomeryValue, modulus, inverse, wordCount, ref current[0]);
                }
                else
                {
                    // On a clear bit the square in scratch becomes current by swapping array slots
                    // instead of copying.
                    BigNumber2.SwapReferences(current, scratch);
                }
                j--;
            }
            // Montgomery multiplication by plain 1 divides by R once more, taking the result out
            // of Montgomery form.
            scratch[0].Length = 1;
            scratch[0].Digits[0] = 1u;
            for (k = 1; k < wordCount; k++)
            {
                scratch[0].Digits[k] = 0u;
            }
            BigNumber2.MontgomeryMultiply(current[0], scratch[0], modulus, inverse, wordCount, ref result);
            BigNumber2.Normalize(result);
        }

        /// <summary>
        /// Binary extended Euclid. Shared factors of two are moved into a multiplier 2^k; on return
        /// gcd holds the full gcd and coefficient holds a nonnegative D with D·left' ≡ gcd / 2^k
        /// (mod right'), where left' and right' are the inputs divided by 2^k. ModPow calls it with
        /// an odd left and right = 2^32.
        /// </summary>
        public static void ExtendedEuclid(BigNumber2 left, BigNumber2 right, ref BigNumber2 gcd, ref BigNumber2 coefficient)
        {
            if (right.Length > MaxWords || left.Length > MaxWords)
            {
                throw new InvalidPaddingException(OverflowMessage);
            }
            if (BigNumber2.IsZero(right) || BigNumber2.IsZero(left))
            {
                throw new InvalidPaddingException(DivideByZeroMessage);
            }
            BigNumber2 rightCopy = new BigNumber2();
            BigNumber2 leftCopy = new BigNumber2();
            BigNumber2 u = new BigNumber2();
            BigNumber2 v = new BigNumber2();
            BigNumber2 factor = new BigNumber2();
            BigNumber2 coefficientValue = new BigNumber2();
            BigNumber2[] temp = new BigNumber2[1];
            BigNumber2[] coefA = new BigNumber2[1];
            BigNumber2[] coefB = new BigNumber2[1];
            BigNumber2[] coefC = new BigNumber2[1];
            BigNumber2[] coefD = new BigNumber2[1];
            BigNumber2[] factorRef = new BigNumber2[1];
            temp[0] = new BigNumber2();
            // coefA starts at 1 from the parameterless constructor, giving the starting pairs (A,
            // B) = (1, 0) and (C, D) = (0, 1).
            coefA[0] = new BigNumber2();
            coefB[0] = new BigNumber2();
            coefC[0] = new BigNumber2();
            coefD[0] = coefficientValue;
            BigNumber2.CopyFrom(ref rightCopy, right);
            BigNumber2.CopyFrom(ref leftCopy, left);
            factorRef[0] = factor;
            factorRef[0].Length = 1;
            factorRef[0].Digits[0] = 1u;
            // Shared factors of two are divided out of both copies and accumulated in factor.
            while (BigNumber2.IsEven(rightCopy) && BigNumber2.IsEven(leftCopy))
            {
                BigNumber2.ShiftRightOne(rightCopy);
                BigNumber2.ShiftRightOne(leftCopy);
                BigNumber2.ShiftLeftOne(factorRef[0]);
            }
            BigNumber2.CopyFrom(ref u, rightCopy);
            BigNumber2.CopyFrom(ref v, leftCopy);
            BigNumber2.SetToZero(coefB[0]);
            BigNumber2.SetToZero(coefC[0]);
            coefD[0].Length = 1;
            coefD[0].Digits[0] = 1u;
            // The loop keeps A·right' + B·left' = u and C·right' + D·left' = v. When a pair cannot
            // simply be halved, adding left' to A and subtracting right' from B leaves that sum
            // unchanged before halving; the C, D branch does the same.
            do
            {
                if (BigNumber2.IsEven(u))
                {
                    BigNumber2.ShiftRightOne(u);
                    if (BigNumber2.IsEven(coefA[0]) && BigNumber2.IsEven(coefB[0]))
                    {
                        BigNumber2.ShiftRightOne(coefA[0]);
                        BigNumber2.ShiftRightOne(coefB[0]);
                    }
                    else
                    {
                        BigNumber2.Add(coefA[0], leftCopy, temp[0]);
                        BigNumber2.SwapReferences(coefA, temp);
                        BigNumber2.ShiftRightOne(coefA[0]);
                        BigNumber2.Subtract(coefB[0], rightCopy, temp[0]);
                        BigNumber2.SwapReferences(coefB, temp);
                        BigNumber2.ShiftRightOne(coefB[0]);
                    }
                }
                else
                {
                    while (BigNumber2.IsEven(v))
                    {
                        BigNumber2.ShiftRightOne(v);
                        if (BigNumber2.IsEven(coefC[0]) && BigNumber2.IsEven(coefD[0]))
                        {
                            BigNumber2.ShiftRightOne(coefC[0]);
                            BigNumber2.ShiftRightOne(coefD[0]);
                        }
                        else
                        {
                            BigNumber2.Add(coefC[0], leftCopy, temp[0]);
                            BigNumber2.SwapReferences(coefC, temp);
                            BigNumber2.ShiftRightOne(coefC[0]);
                            BigNumber2.Subtract(coefD[0], rightCopy, temp[0]);
                            BigNumber2.SwapReferences(coefD, temp);
                            BigNumber2.ShiftRightOne(coefD[0]);
                        }
                    }
                    // Subtracting the smaller of u and v from the larger, together with the
                    // matching coefficient pair, keeps both identities; the loop ends when u
                    // reaches zero, leaving the odd part of the gcd in v.
                    if (BigNumber2.IsGreaterThan(u, v) || BigNumber2.IsEqualTo(u, v))
                    {
                        BigNumber2.Subtract(u, v, u);
                        BigNumber2.Subtract(coefA[0], coefC[0], temp[0]);
                        BigNumber2.SwapReferences(coefA, temp);
                        BigNumber2.Subtract(coefB[0], coefD[0], temp[0]);
                        BigNumber2.SwapReferences(coefB, temp);
                    }
                    else
                    {
                        BigNumber2.Subtract(v, u, v);
                        BigNumber2.Subtract(coefC[0], coefA[0], temp[0]);
                        BigNumber2.SwapReferences(coefC, temp);
                        BigNumber2.Subtract(coefD[0], coefB[0], temp[0]);
                        BigNumber2.SwapReferences(coefD, temp);
                    }
                }
            }
            while (!BigNumber2.IsZero(u));
            // Multiplying v by the saved power of two gives the full gcd.
            BigNumber2.Multiply(factorRef[0], v, ref temp[0]);
            BigNumber2.SwapReferences(factorRef, temp);
            // After slot swaps the locals can point at stale buffers, so they are refreshed from
            // the slots before the final copies.
            if (factorRef[0] != factor)
            {
                factor = factorRef[0];
            }
            // D is raised by right until nonnegative, which keeps its residue modulo right'.
            while (!coefD[0].IsPositive)
            {
                BigNumber2.Add(coefD[0], right, temp[0]);
                BigNumber2.SwapReferences(temp, coefD);
            }
            if (coefficientValue != coefD[0])
            {
                coefficientValue = coefD[0];
            }
            BigNumber2.CopyFrom(ref gcd, factor);
            BigNumber2.CopyFrom(ref coefficient, coefficientValue);
        }

        /// <summary>
        /// Word-by-word Montgomery product: each round adds leftWord·right and quotient·modulus to
        /// the running result and drops its low word, dividing by 2^32, so after wordCount rounds
        /// the result is (left·right + Q·modulus) / 2^(32·wordCount). left and right need zero
        /// words up to wordCount, and result must be a separate instance since it is cleared first.
        /// </summary>
        public static void MontgomeryMultiply(BigNumber2 left, BigNumber2 right, BigNumber2 modulus, uint inverse, int wordCount, ref BigNumber2 result)
        {
            if (left.Length > MaxWords || right.Length > MaxWords || modulus.Length > MaxWords || wordCount >= MaxWords)
            {
                throw new InvalidPaddingException(OverflowMessage);
            }
            if (BigNumber2.IsZero(modulus))
            {
                throw new InvalidPaddingException(DivideByZeroMessage);
            }
            int i;
            for (i = 0; i < wordCount + 1; i++)
            {
                result.Digits[i] = 0u;
            }
            uint rightLow = right.Digits[0];
            for (i = 0; i < wordCount; i++)
            {
                uint leftWord = left.Digits[i];
                // quotient is chosen so that the low word of result + leftWord·right +
                // quotient·modulus is zero when inverse ≡ -modulus⁻¹ (mod 2^32); that low word is
                // therefore never stored.
                uint quotient = (result.Digits[0] + leftWord * rightLow) * inverse;
                uint high = 0u;
                uint low = 0u;
                int j;
                ulong productA = ((ulong)leftWord & 4294967295uL) * ((ulong)right.Digits[0] & 4294967295uL);
                ulong productM = ((ulong)quotient & 4294967295uL) * ((ulong)modulus.Digits[0] & 4294967295uL);
                ulong sum = ((productA & 4294967295uL) + (productM & 4294967295uL) + (ulong)result.Digits[0] + (low & 4294967295uL));
                // low and high together carry each column's upper part into the next, since two
                // products plus a word can exceed 64 bits.
                sum = (sum >> 32) + (productA >> 32) + (productM >> 32) + (high & 4294967295uL);
                low = (uint)sum;
                high = (uint)(sum >> 32);
                for (j = 1; j < wordCount; j++)
                {
                    productA = ((ulong)leftWord & 4294967295uL) * ((ulong)right.Digits[j] & 4294967295uL);
                    productM = ((ulong)quotient & 4294967295uL) * ((ulong)modulus.Digits[j] & 4294967295uL);
                    sum = ((productA & 4294967295uL) + (productM & 4294967295uL) + (ulong)result.Digits[j] + (low & 4294967295uL));
                    // Writing to j - 1 shifts the accumulated value down one word.
                    result.Digits[j - 1] = (uint)sum;
                    sum = (sum >> 32) + (productA >> 32) + (productM >> 32) + (high & 4294967295uL);
                    low = (uint)sum;
                    high = (uint)(sum >> 32);
                }
                sum = ((ulong)result.Digits[wordCount] & 4294967295uL) + (low & 4294967295uL);
                result.Digits[wordCount - 1] = (uint)sum;
                sum = (sum >> 32) + (high & 4294967295uL);
                result.Digits[wordCount] = (uint)sum;
            }
            result.Length = wordCount + 1;
            BigNumber2.Normalize(result);
            // At most one subtraction of the modulus is done here.
            if (BigNumber2.IsGreaterThan(result, modulus))
            {
                BigNumber2.Subtract(result, modulus, result);
            }
            // Length is forced back to wordCount so ModPow always sees exactly the modulus width,
            // leading zero words included.
            result.Length = wordCount;
        }


        /// <summary>
        /// Mask for the low 32 bits when widening words into 64-bit arithmetic.
        /// </summary>
        public static long LowWordMask = 4294967295L;
        /// <summary>
        /// Capacity of every Digits array in 32-bit words, 24576 bits, and the bound the overflow
        /// checks test against.
        /// </summary>
        public static short MaxWords = 768;
        public static string OverflowMessage = "Number too large";
        public static string DivideByZeroMessage = "Division by zero";
        /// <summary>
        /// Shared constants; Zero's all-zero digits are the source for the zero-fill copies, so
        /// neither instance should be written as a result.
        /// </summary>
        public static BigNumber2 Zero = new BigNumber2(0u);
        public static BigNumber2 One = new BigNumber2(1u);

    }
}
