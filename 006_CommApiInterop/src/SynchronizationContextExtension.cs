using System.Threading;

namespace CommApiInterop
{
    /// <summary>
    /// Posts or sends a callback to a captured context; where none was captured (a thread with no
    /// message loop) the callback runs at once on the calling thread.
    /// </summary>
    public static class SynchronizationContextExtension
    {
        public static void PostAndExecuteSecure(this SynchronizationContext context, SendOrPostCallback callback, object state)
        {
            if (context == null)
                callback(state);
            else
                context.Post(callback, state);
        }

        public static void SendAndExecuteSecure(this SynchronizationContext context, SendOrPostCallback callback, object state)
        {
            if (context == null)
                callback(state);
            else
                context.Send(callback, state);
        }
    }

    public static class ArrayExtensions
    {
        /// <summary>The array without the trailing elements equal to value (the zero padding of a native buffer).</summary>
        public static T[] Trim<T>(this T[] array, T value)
        {
            if (array == null)
                return new T[0];
            int length = array.Length;
            while (length > 0 && Equals(array[length - 1], value))
                length--;
            T[] result = new T[length];
            System.Array.Copy(array, result, length);
            return result;
        }

        public static bool SequenceEqual(this byte[] first, byte[] second)
        {
            if (first == null || second == null)
                return first == second;
            if (first.Length != second.Length)
                return false;
            for (int i = 0; i < first.Length; i++)
            {
                if (first[i] != second[i])
                    return false;
            }
            return true;
        }
    }
}
