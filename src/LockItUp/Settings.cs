/*
 * Constants: a table of code segments in 4 rows of 5, whose sizes c_codeLength and c_numSymbols
 * match, and the ZDO keys that hold a container's lock state.
 */
namespace LockItUp
{
    public static class Settings {
        public static class CodeSettings {
            public static string[,] c_codeSegments = new string[,] {
		    { "HUS", "SVE", "KUN", "TVE", "FJA" },
		    { "FOR", "MA",  "TOR", "GA",  "VAN" },
		    { "MAN", "VAR", "DRN", "RIG", "NOR" },
		    { "DU",  "ETR", "AGR", "IDR", "NDA" }
            };
	    public const int c_numSymbols = 5;
	    public const int c_codeLength = 4;
        }


	public static class ZDOSettings {
		/// <summary>
		/// These keys are stored in each container's ZDO, so renaming them drops the lock state
		/// saved under the old keys.
		/// </summary>
		public const string c_zdoHasLock = "cont_haslock";
		public const string c_zdoLockedTag = "cont_islocked";
		public const string c_zdoLockCode = "cont_code";
	}
   }
}
