using Soneta.Types;
using System;

namespace Soneta.Examples.Utils
{
    public static class Tools
    {
        /// <summary>
        /// Const values are compiled into callers, so changing this requires rebuilding them.
        /// </summary>
        public const string Version = "1.0";

        private static FromTo _ft = null;
    }
}
