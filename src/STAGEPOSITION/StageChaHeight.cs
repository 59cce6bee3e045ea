/*
 * Fills a static lookup from short string keys to float values once, when the class is first used;
 * Dictionary.Add throws on a repeated key, so each key occurs once.
 */
using System.Collections.Generic;

namespace STAGEPOSITION {
	class StageChaHeight {
		public static Dictionary<string, float> list_StatgeChaHeight;

		static StageChaHeight() {
			list_StatgeChaHeight = new Dictionary<string, float>();
			list_StatgeChaHeight.Add("CH", 43f);
			list_StatgeChaHeight.Add("CK", 53f);
			list_StatgeChaHeight.Add("KY", 35f);
			list_StatgeChaHeight.Add("MA", 37f);
			list_StatgeChaHeight.Add("RJ", 60f);
			list_StatgeChaHeight.Add("SK", 18f);
			list_StatgeChaHeight.Add("TT", 41f);
		}

	}
}
