/*
 * Holds one shared static string field whose value is "subtype".
 */
using System;

namespace MELVITIA.Neton
{
    public class NetonString
    {
				public static String strSubType = "subtype";
    }
}
