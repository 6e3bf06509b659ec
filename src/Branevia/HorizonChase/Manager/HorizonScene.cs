/*
 * Wraps scene names in shared static instances that convert implicitly to a name string or a Unity
 * Scene, so callers can pass them to either kind of API. None of the predefined instances sets the
 * race flag.
 */
using UnityEngine.SceneManagement;

namespace Branevia.HorizonChase.Manager
{
	public class HorizonScene
	{
		public static readonly HorizonScene UI = new HorizonScene ("UI");
		public static readonly HorizonScene Map = new HorizonScene ("map");
		public static readonly HorizonScene EmptyHolder = new HorizonScene ("awake_instances_holder");
		public static readonly HorizonScene CarSelection = new HorizonScene ("carselection");
		public static readonly HorizonScene Title = new HorizonScene ("title");
		public static readonly HorizonScene Splash = new HorizonScene ("splash");
		public static readonly HorizonScene Game = new HorizonScene ("game");
		public static readonly HorizonScene CampaignEnding = new HorizonScene ("ending_campaign");
		public static readonly HorizonScene TournamentPodium = new HorizonScene ("ending_tournament");
		public static readonly HorizonScene EndurancePodium = new HorizonScene ("ending_endurance");

		public HorizonScene (string name, bool isRace = false)
		{
			Name = name;
			IsRace = isRace;
		}

		public bool IsRace { get; private set; }

		/// <summary>
		/// The setter is public, so renaming a shared static instance changes the name every caller
		/// sees.
		/// </summary>
		public string Name { get; set; }

		public static implicit operator string (HorizonScene w)
		{
			// A null wrapper becomes the literal text "null" rather than throwing.
			return w != null ? w.Name : "null";
		}

		public static implicit operator Scene (HorizonScene w)
		{
			// Goes through the string conversion first, so a null wrapper looks up a scene named
			// "null".
			return SceneManager.GetSceneByName (w);
		}
	}
}
