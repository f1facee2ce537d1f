/*
 * Exposes two internal static Hashtables to the assembly; they start null until assigned.
 */
using System.Collections;

internal class LookupTables
{
    internal static Hashtable PrimaryTable;
    internal static Hashtable SecondaryTable;
}
