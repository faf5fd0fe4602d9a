/*
 * Holds one static map from string keys to integer indexes, null until assigned.
 */
using System.Collections.Generic;

class NameIndexTable
{
	internal static Dictionary<string, int> NameIndex;

}
