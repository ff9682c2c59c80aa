using System.Numerics;

public static class MathUtil
{
    /// <summary>
    /// Number of ways to choose k items among n, C(n, k); 0 when k is out of range. A count too
    /// large for a ulong gives ulong.MaxValue. Example: C(5, 2) = 10.
    /// </summary>
    public static ulong Combinaison(int n, int k)
    {
        if (k < 0 || n < 0 || k > n)
        {
            return 0;
        }
        if (k > n - k)
        {
            k = n - k;
        }
        BigInteger lResult = BigInteger.One;
        for (int i = 1; i <= k; i++)
        {
            lResult = lResult * (n - k + i) / i;
        }
        if (lResult > ulong.MaxValue)
        {
            return ulong.MaxValue;
        }
        return (ulong)lResult;
    }
}
