/*
 * Static game tables read by index. EdonCost, StartHP and LandUnit are parallel per-unit-type
 * arrays. MAP_NAMES and MAP_SIZES share one map index.
 */
using UnityEngine;

namespace Battlemass.Common
{
	public static class Data
	{
		public static string GAME_VERSION = "203";
		public static int[] EdonCost = new int[] {0, 5, 0, 0, 1, 2, 4, 3, 5, 4};
		public static byte[] StartHP = new byte[] {0, 3, 10, 5, 4, 4, 5, 3, 3, 4};
		public static bool[] LandUnit = new bool[] {false, true, true, true, true, true, true, true, false, false};
		
		/// <summary>
		/// Entry 0 is a placeholder, so map ids start at 1.
		/// </summary>
		public static string[] MAP_NAMES = new string[] {"notused", "Close Encounters", "Island Nation", "Fortress", "Map Meh", "Two Nations", "The Gate", "Starmap", "BM v1", "Invaders", "Dissolution"};
		public static int[] MAP_SIZES = new int[] {0, 190, 190, 542, 570, 866, 366, 570, 570, 548, 544};
	}
}
