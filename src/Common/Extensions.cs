/*
 * Adds an array Slice that copies an inclusive range from start to end.
 */
using System.Diagnostics.CodeAnalysis;

namespace FDOAddIn.Common
{
  public static class Extensions
  {
    [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "0#", Justification = "Reviewed.")]
    public static T[] Slice<T>(this T[] source, int start, int end)
    {
      // A negative end counts from the back and an end past the array is clamped: for length 5,
      // Slice(1, -1) gives indices 1 to 4.
      if (end < 0) // Keep this for negative end support
      {
        end = source.Length + end;
      }
      else if (end >= source.Length)
      {
        end = source.Length - 1;
      }

      int len = end - start + 1; // The length

      T[] res = new T[len];

      for (int i = 0; i < len; ++i)
      {
        res[i] = source[i + start];   // Copy the elements
      }

      return res;
    }
  }
}
