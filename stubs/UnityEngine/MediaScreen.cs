// Stand-in for Unity's engine (part MEDIA: screen and quality), written from the game's calls. The native display is 1920x1080; as Unity does, the window size, fullscreen flag and quality level are kept in PlayerPrefs for the next start.
namespace UnityEngine
{
	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public static class Screen
	{
		public static int width => PlayerPrefs.GetInt("Screenmanager Resolution Width", 1920);
		public static int height => PlayerPrefs.GetInt("Screenmanager Resolution Height", 1080);
		public static bool fullScreen { get { return PlayerPrefs.GetInt("Screenmanager Is Fullscreen mode", 1) != 0; } set { PlayerPrefs.SetInt("Screenmanager Is Fullscreen mode", value ? 1 : 0); } }
		public static Resolution currentResolution { get { return new Resolution { width = 1920, height = 1080 }; } }

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			PlayerPrefs.SetInt("Screenmanager Resolution Width", width);
			PlayerPrefs.SetInt("Screenmanager Resolution Height", height);
			fullScreen = fullscreen;
		}
	}

	public static class QualitySettings
	{
		static readonly string[] s_names = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		static int s_level { get { return PlayerPrefs.GetInt("UnityGraphicsQuality", 5); } set { PlayerPrefs.SetInt("UnityGraphicsQuality", value); } }

		public static string[] names { get { return (string[])s_names.Clone(); } }
		public static int vSyncCount { get; set; } = 1;

		public static int GetQualityLevel() { return s_level; }

		// Also applies the level's own vsync: off for the first two levels, on for the rest.
		public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
		{
			s_level = Mathf.Clamp(index, 0, s_names.Length - 1);
			vSyncCount = s_level < 2 ? 0 : 1;
		}
	}
}
