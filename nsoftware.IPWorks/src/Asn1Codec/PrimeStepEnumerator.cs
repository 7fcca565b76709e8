using System;

namespace Asn1Codec {
  internal class PrimeStepEnumerator {
    // Divisor table size
    private const int DivisorTableSize = 3511;
    // Upper limit when to use divisor table
    private const int DivisorLimit = 32719;
    private const int MaxSieveSize = 32768;
    // Number of small primes used for trial division while building the table
    private const int TrialDivisorCount = 54;
    private BigNumber start;
    private BigNumber end;
    private BigNumber step;
    private int position;
    // Small primes up to the divisor limit
    private int[] divisors;
    // Sieve allocation array
    private bool[] sieve;

    /// <param name="startValue">StartValue.</param>
    /// <param name="endValue">EndValue.</param>
    /// <param name="increment">Incremental step.</param>
    public PrimeStepEnumerator(BigNumber startValue, BigNumber endValue, BigNumber increment) {
      divisors = new int[DivisorTableSize];
      start = startValue;
      end = endValue;
      step = increment;
      position = 0;
      BuildDivisorTable();
      FillSieve();
    }

    private void BuildDivisorTable() {
      int divisorCount = 1;
      int count = 0;
      int index = 0;
      // Entry 0 is 1, not a prime. MarkMultiples with prime 1 sees a remainder of 0 and marks
      // nothing.
      divisors[count++] = 1;
      for (int candidate = 3; candidate <= DivisorLimit; candidate += 2) {
        index = 1;
        for (; index < divisorCount; index++) {
          if (candidate % divisors[index] == 0) {
            break;
          }
        }
        if (index == divisorCount) {
          divisors[count] = candidate;
          // Only the first TrialDivisorCount found primes are used to test later candidates, which
          // is enough because 54 odd primes reach past the square root of 32719.
          divisorCount = TrialDivisorCount < count ? TrialDivisorCount : count;
          count++;
        }
      }
    }

    public BigNumber NextValue() {
      // generate the next number that has not been sieved out.
      int index = position;
      // Resumes from the saved position; true entries are multiples of a small divisor and are
      // skipped.
      for (; index < sieve.Length; index++) {
        if (!sieve[index]) {
          break;
        }
      }
      position = index;
      // reached the end of the array without finding an integer to return
      if (position == sieve.Length) {
        // update start value of the sieve
        start = start.Add(step.Multiply(BigNumber.ValueOf(sieve.Length)));
        // Test if there are any integers left between start and end value.
        if (start.CompareTo(end) > 0)
          return null;
        position = 0;
        // reinit the array
        FillSieve();
        // return the next item in the sequence
        return NextValue();
      }
      // this is required as we need to start the next search from the last + 1.
      position++;

      // Returns start + step*(position-1), the candidate at the index just found.
      return start.Add(step.Multiply(BigNumber.ValueOf(position - 1)));
    }

    /// <summary>
    /// Populates the allocation array with the result of the sieve.
    /// </summary>
    private void FillSieve() {
      // a zero step would never advance through the range.
      if (step.Equals(BigNumber.Zero))
        throw new InvalidPaddingException("m_Step should not be ZERO.");
      // Limit the allocation array to at most 32768 candidates.
      int count = end.Subtract(start).Divide(step).Add(BigNumber.Unity).IntValue();
      count = count < MaxSieveSize ? count : MaxSieveSize;
      sieve = new bool[count];
      {
        BigNumber stepRemainder;
        int index = 0;
        for (; index < DivisorTableSize; index++) {
          stepRemainder = step.ModInverse(BigNumber.ValueOf(divisors[index]));
          MarkMultiples(sieve, divisors[index], start, step, stepRemainder.IntValue());
        }
      }
    }

    /// <summary>
    /// Allocates into the sieve array where start value is divisible by a given
    /// prime number.
    /// </summary>
    /// <param name="sieveArray">The sieve allocation array.</param>
    /// <param name="prime">The prime.</param>
    /// <param name="startValue">The start value.</param>
    /// <param name="increment">Increment value.</param>
    /// <param name="stepRemainder">The value derived from the increment and the prime.</param>
    private void MarkMultiples(bool[] sieveArray, int prime, BigNumber startValue, BigNumber increment, int stepRemainder) {
      if (stepRemainder > 0) {
        BigNumber startRemainder = startValue.Mod(BigNumber.ValueOf(prime));
        // Index of the first candidate start+offset*step that is divisible by prime. This relies
        // on stepRemainder being used as the inverse of step mod prime.
        int offset = (prime - startRemainder.IntValue()) * stepRemainder % prime;
        // If the start value fits in a single word and the first position
        // equals the prime itself, that position is not excluded.
        if (!(((startValue.BitLength() + 31) / 32) > 1)
            && ((startValue.Add(increment.Multiply(BigNumber.ValueOf(offset)))).IntValue() == prime))
          offset += prime;
        // Every prime-th candidate after the first one is also divisible by prime.
        for (; offset < sieve.Length; offset += prime)
          sieveArray[offset] = true;
      }
    }
  }
}
