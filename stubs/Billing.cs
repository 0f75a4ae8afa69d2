// Stand-in for the in-app billing library: plain .NET, no store. Nothing is bought unless a test marks it.
using System.Collections.Generic;

namespace Billing
{
    public static class Store
    {
        static readonly HashSet<string> purchased = new();

        public static bool IsPurchased(string productId)
        {
            lock (purchased)
            {
                return purchased.Contains(productId);
            }
        }

        public static void MarkPurchased(string productId)
        {
            lock (purchased)
            {
                purchased.Add(productId);
            }
        }

        internal static void Clear()
        {
            lock (purchased)
            {
                purchased.Clear();
            }
        }
    }
}
