/*
 * Shows an in-game log window drawn with IMGUI and opened by a touch. Its state is static, so log
 * calls from anywhere feed the same list. The Log methods append a message with a level and pin
 * the scroll view to the bottom. OnGUI draws the window only when debug buttons are allowed and
 * the console is shown. While the pointer is over the window, OnGUI turns off TouchManager
 * handling and the current EventSystem so touches don't reach the game.
 */
using UnityEngine;
using TelraTia.Extensions;
using UnityEngine.EventSystems;

public class GameConsole : SingletonComponent<GameConsole>
{
	private static float CONSOLE_WINDOW_W;
	private static float CONSOLE_WINDOW_H;

	private const float FONT_SCALE = 40;

	private static bool m_ShowConsole = false;

	private static float m_FontSize = 16;

	private static Rect m_ConsoleWindowRect;
	private static Vector2 m_ScrollPosition;
	private static float m_ScrollBarWidth;
	private static bool m_DisabledTocuhes = false;

	private enum eLevel
	{
		SUCCESS,
		INFO,
		WARNING,
		ERROR
	}

	private struct LogEvent
	{
		public string log;
		public eLevel level;
	}

	private static System.Collections.Generic.List<LogEvent> m_ConsoleContents = new System.Collections.Generic.List<LogEvent>();

	private static Texture2D m_BackgroundTexture = null;
	private static EventSystem m_CurrentEventSystem = null;

	protected override void Awake()
	{
		base.Awake();

		// The window covers about 77 percent of each screen dimension (1 / 1.3), centered
		// horizontally and 100 pixels from the top.
		CONSOLE_WINDOW_W = Screen.width / 1.3f;
		CONSOLE_WINDOW_H = Screen.height / 1.3f;
		m_ScrollBarWidth = Screen.width * 0.05f;

		m_ConsoleWindowRect = new Rect((Screen.width - CONSOLE_WINDOW_W) / 2, 100, CONSOLE_WINDOW_W, CONSOLE_WINDOW_H);

		// A 1×1 semi-transparent black texture that DrawConsoleWindow stretches over the window as
		// its backdrop.
		m_BackgroundTexture = new Texture2D(1, 1);
		m_BackgroundTexture.SetPixel(0,0, new Color(0,0,0,0.7f));
		m_BackgroundTexture.Apply();

		TouchManager.Instance.OnTouchEnded += OnTouchEnded;
	}

	private void OnTouchEnded(TouchEvent evt)
	{
		// A touch whose finger id is 4 or higher only opens the console; closing goes through the
		// Close button.
		if (evt.fingerId >= 4)
			ShowConsole = true;
	}

	protected void OnGUI()
	{
		if (!DisplayDebugButtons.DisplayDebugButton || !m_ShowConsole)
			return;

		GUI.skin.button.wordWrap = true;
		GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one);

		if(m_CurrentEventSystem == null)
		{
			m_CurrentEventSystem = EventSystem.current;
		}

		// Input is toggled on every GUI pass by where the pointer sits. Once the console hides,
		// OnGUI returns early and this code stops running, so the Close button has to restore
		// input itself.
		if(m_ConsoleWindowRect.Contains(Event.current.mousePosition))
		{
			TouchManager.Instance.IsHandlingTouches = false;
			m_DisabledTocuhes = true;
			if (m_CurrentEventSystem != null)
			{
				m_CurrentEventSystem.enabled = false;
			}
		}
		else
		{
			TouchManager.Instance.IsHandlingTouches = true;
			m_DisabledTocuhes = false;
			if (m_CurrentEventSystem != null)
			{
				m_CurrentEventSystem.enabled = true;
			}
		}

		// GUILayout.Window returns the rect after any drag, so storing it keeps the window where
		// the user left it.
		m_ConsoleWindowRect = GUILayout.Window(
			0,
			m_ConsoleWindowRect,
			DrawConsoleWindow,
			"Game Logs",
			GUI.skin.textArea);
	}

	/// <summary>
	/// Calls to the Log methods are dropped unless the GAME_CONSOLE symbol is defined. Setting the
	/// scroll y to positive infinity makes the next scroll view clamp to the bottom, so the newest
	/// line shows.
	/// </summary>
	[System.Diagnostics.Conditional("GAME_CONSOLE")]
	public static void LogInfo(string log)
	{
		m_ConsoleContents.Add(new LogEvent() { log = log, level = eLevel.INFO });
		m_ScrollPosition.y = float.PositiveInfinity;
	}

	[System.Diagnostics.Conditional("GAME_CONSOLE")]
	public static void LogWarning(string log)
	{
		m_ConsoleContents.Add(new LogEvent() { log = log, level = eLevel.WARNING });
		m_ScrollPosition.y = float.PositiveInfinity;
	}

	[System.Diagnostics.Conditional("GAME_CONSOLE")]
	public static void LogSuccess(string log)
	{
		m_ConsoleContents.Add(new LogEvent() { log = log, level = eLevel.SUCCESS });
		m_ScrollPosition.y = float.PositiveInfinity;
	}

	[System.Diagnostics.Conditional("GAME_CONSOLE")]
	public static void LogError(string log)
	{
		m_ConsoleContents.Add(new LogEvent() { log = log, level = eLevel.ERROR });
		m_ScrollPosition.y = float.PositiveInfinity;
	}

	public static bool ShowConsole
	{
		get
		{
			return m_ShowConsole;
		}
		set
		{
			m_ShowConsole = value;
		}
	}

	private static void DrawConsoleWindow(int id)
	{
		GUI.DrawTexture(new Rect(0,0, m_ConsoleWindowRect.width, m_ConsoleWindowRect.height), m_BackgroundTexture);

		GUILayout.BeginHorizontal(
			GUILayout.MaxWidth(m_ConsoleWindowRect.width),
			GUILayout.MaxHeight(m_ConsoleWindowRect.height / 10));

		// Font size follows the smaller screen dimension: 1080 / 40 gives 27.
		m_FontSize = Mathf.Min(Screen.width, Screen.height) / FONT_SCALE;
		GUI.skin.button.fontSize = (int)m_FontSize;
		GUI.skin.label.fontSize = (int)m_FontSize;

		if (GUILayout.Button("Clear Console"))
		{
			m_ConsoleContents.Clear();
		}
		if (GUILayout.Button("Close"))
		{
			if(m_DisabledTocuhes == true)
			{
				TouchManager.Instance.IsHandlingTouches = true;
				m_DisabledTocuhes = false;
				if (m_CurrentEventSystem != null)
				{
					m_CurrentEventSystem.enabled = true;
				}
			}
			ShowConsole = false;
		}

		GUILayout.EndHorizontal();

		m_ScrollPosition = GUILayout.BeginScrollView(
					m_ScrollPosition);

		for (int i=0; i<m_ConsoleContents.Count; ++i)
		{
			LogEvent log = m_ConsoleContents[i];

			switch(log.level)
			{
				case eLevel.SUCCESS:
					GUI.contentColor = Color.green;
					break;
				case eLevel.ERROR:
					GUI.contentColor = Color.red;
					break;
				case eLevel.WARNING:
					GUI.contentColor = Color.yellow;
					break;
				default:
					GUI.contentColor = Color.white;
					break;
			}

			GUI.skin.label.fontSize = (int)m_FontSize;
			GUILayout.Label(log.log);
		}

		GUI.skin.verticalScrollbar.fixedWidth = m_ScrollBarWidth;
		GUI.skin.verticalScrollbarThumb.fixedWidth = m_ScrollBarWidth;
		GUILayout.EndScrollView();

		// The drag area spans the full initial window size, so the whole window acts as a drag
		// handle.
		GUI.DragWindow(new Rect(0, 0, CONSOLE_WINDOW_W, CONSOLE_WINDOW_H));
	}

	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
	private static void LoadConsole()
	{
	}
}
