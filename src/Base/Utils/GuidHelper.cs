using System;
using System.Security.Cryptography;

namespace Base.Utils
{
    public static class GuidHelper
    {
        /// <summary>
        /// A guid made from both, always the same for the same pair in the same order.
        /// </summary>
        public static Guid CombineGuid(Guid a, Guid b)
        {
            var bytes = new byte[32];
            a.ToByteArray().CopyTo(bytes, 0);
            b.ToByteArray().CopyTo(bytes, 16);
            using (MD5 md5 = MD5.Create()) {
                return new Guid(md5.ComputeHash(bytes));
            }
        }
    }
}
