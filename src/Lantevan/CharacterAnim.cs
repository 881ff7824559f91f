/*
 * Holds the animation names for characters as shared strings, so calls such as
 * PlayAnim(CharacterAnim.Run) and Character's currentAnimation comparison all use one spelling.
 */
using UnityEngine;

namespace Lantevan {
	/// <summary>
	/// Each value must match an animation name in the skeleton data exactly, spaces and hyphens
	/// included, because lookups go by the string and not by the field name.
	/// </summary>
	public static class CharacterAnim {
		public static readonly string Idle = "idle";
		public static readonly string Walk = "walk";
		public static readonly string Jump = "jump";
		public static readonly string Run = "run";
		public static readonly string JumpReachFail = "jump-reach-fail";

		public static readonly string Blink = "blink";

		public static readonly string Turn = "turn";

		public static readonly string Oooh = "oooh";
		public static readonly string OoohInBoots = "oooh-in-boots";

		public static readonly string Attention = "attention";
		public static readonly string Giggle = "giggle";
		public static readonly string Neutral = "neutral";
		public static readonly string Wave = "wave";

		public static readonly string Laugh = "laugh";
		public static readonly string LaughFall = "laugh-fall";
		public static readonly string LaughGetUp = "laugh-get-up";
		public static readonly string LaughLoop = "laugh-loop";

		public static readonly string Talk = "talk";

		public static readonly string Climb = "climb";
		public static readonly string Climbing = "climbing";
		public static readonly string ClimbingAttention = "climbing-attention";

		public static readonly string Driving = "driving";
		public static readonly string AttentionNeutral = "attention-neutral";
		public static readonly string TalkNeutral = "talk-neutral";

		/// <summary>
		/// These names use spaces instead of hyphens; the string, not the field, decides which
		/// animation plays.
		/// </summary>
		public static readonly string BackArmUp = "back arm up";
		public static readonly string BackArmUpShake = "back arm shake";
		public static readonly string BackArmDown = "back arm down";
		public static readonly string ArmsDown = "arms down";

		public static readonly string Hang = "hang";

		public static readonly string Snort = "snort";

		public static readonly string LookDownGlumly = "look-down-glumly";
		public static readonly string LookDownHappily = "look-down-happily";
		/// <summary>
		/// Field names say Leg while the strings say foot; callers use the field, and the animation
		/// data uses the string.
		/// </summary>
		public static readonly string BackLegUp = "back-foot-up";

		/// <summary>
		/// The value contains spaces and must be kept exactly as written.
		/// </summary>
		public static readonly string EvdavioSaysToThePark = "evdavio says to the park";

		public static readonly string JumpToVine = "jump-to-vine";

		public static readonly string FrontLegUp = "front-foot-up";

		public static readonly string LizardDanceOne = "lizard-dance-one";
		public static readonly string LizardDanceTwo = "lizard-dance-two";

		public static readonly string Balance = "balance";

	}
}
