/*
 * Serializable game item for an extra feature, with a DefaultEnabled flag and static string ids
 * for the built-in extras.
 */
using System;

namespace com.branevia.retroracers.model.item.game.extras
{
[Serializable]
	public class ExtraUnlockable : GameItem
	{
		public ExtraUnlockable()
		{
		}

		public static string RetroMode = "retro_mode";

		public static string RetroSoundTrack = "retro_soundtrack";

		public static string TitleScreenMakeover = "title_screen_makeover";

		public static string MirrorMode = "mirror_mode";

		public bool DefaultEnabled;
	}
}
