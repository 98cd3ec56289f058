/*
 * Replace an array through ref with a copy one element longer or shorter, leaving the old array
 * object unchanged. Insert accepts an index from 0 to Length, where Length appends; Slice removes
 * the element at index, e.g. [a, b, c] at 1 gives [a, c].
 */
using System;

namespace FastVSL.Utils
{
  public static class ArrayExtension
  {
    public static void Insert<T>(ref T[] array, T element, int index)
    {
      if (index < 0 || index > array.Length)
        throw new IndexOutOfRangeException(
          "Index " + index + " is out of range possible values: 0 - " + array.Length);

      var newArray = new T[array.Length + 1];
      if (index > 0) Array.Copy(array, 0, newArray, 0, index);

      if (index < array.Length) Array.Copy(array, index, newArray, index + 1, array.Length - index);

      newArray[index] = element;

      array = newArray;
    }

    public static void Slice<T>(ref T[] array, int index)
    {
      if (index < 0 || index >= array.Length)
        throw new IndexOutOfRangeException("Index " + index + " is out of range possible values: 0 - " +
                                           (array.Length - 1));

      var newArray = new T[array.Length - 1];
      if (index > 0) Array.Copy(array, 0, newArray, 0, index);

      // Index now points past the removed element, so the tail is copied one slot to the left.
      index++;
      if (index < array.Length) Array.Copy(array, index, newArray, index - 1, array.Length - index);

      array = newArray;
    }
  }
}
