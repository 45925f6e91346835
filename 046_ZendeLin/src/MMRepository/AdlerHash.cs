/*
 * Turns a string into a short uppercase hex checksum built from two running sums over its UTF-8
 * bytes.
 */
using QuanoLix;

namespace ZendeLin.MMRepository;
public static class AdlerHash
{
    public static string CalculateAdlerHash(this string data)
    {
        byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(data);
        int byteArrayLength = byteArray.Length;
        int byteArrayIndex;
        int sum1 = 1;
        int sum2 = 0;

        for (byteArrayIndex = 0; byteArrayIndex < byteArrayLength; byteArrayIndex++)
        {
            sum1 += byteArray[byteArrayIndex];
            sum2 += sum1;
        }

        // Puts sum2 in the high part and sum1 in the low part. For example, one byte of value 1
        // gives sum1 = 2 and sum2 = 2, so 2 * 65536 + 2 = 0x20002, which is returned as "20002".
        int hashValue = (sum2 * 65536) + sum1;

        return $"{hashValue:X}";
    }
}
