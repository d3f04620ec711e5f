using System;

namespace Zalbemex.DbTools.Common
{
    public static class Utils
    {
        /// <summary>
        /// The time that stands for "not set".
        /// </summary>
        public static readonly DateTime MinTime = new DateTime(1900, 1, 1);
    }
}
