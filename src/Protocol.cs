/*
 * Appends a line prefixed with the current time to the first StringBuilder given; it does nothing
 * when none is passed, and any further builders are ignored.
 */
using System;
using System.Text;

namespace Zenbetec.CoordTrafo
    {
    class Protocol
        {
        internal static void Append(string s, params StringBuilder[] protocol)
            {
            if (protocol == null || protocol.Length == 0)
                {
                return;
                }

            protocol[0].AppendLine(string.Format("{0}: {1}", DateTime.Now, s));
            }
        }
    }
