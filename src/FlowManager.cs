using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The screen and popup graph of the game, read from Resources/Flow/FlowGraph. Each node is a view (its key, the
/// name of its View class, whether it is a popup, the scene it needs, its default action and its actions, each
/// leading to a target key). <see cref="TriggerAction"/> follows the current node's action:
/// - to a popup: the popup opens over the current view;
/// - to an empty target (in a popup): the popup closes and the view below is current again;
/// - to any other view: every open view closes, then the target opens. A target that needs another scene than the
///   one the flow has loaded (or that is a bare scene, which is reloaded, as for a replay) has it loaded with the
///   given mode; the flow's previous scene is unloaded.
/// The view is made from the prefab at Prefabs/Views/&lt;key&gt; when there is one (a prefab is kept inactive as an
/// asset: its copy is activated), else as a new GameObject with the View class of the node, looked up by name when
/// it is reached. The view gets the action's parameters through <see cref="View.OnViewLoaded"/> (a popup's action
/// without parameters that leads to another view hands on the popup's own: the game over gets the run's results from
/// the continue popup). A node with a
/// next action follows it by itself once reached (the boot, and the intro movie, which the device's movie player
/// would play: that player cannot be had here, so the movie ends at once).
/// The flow is busy from an action until the view it opened has opened; actions triggered meanwhile wait their
/// turn. Observers are told <c>{"ACTION": key}</c> once an action has been followed. An action the current node
/// does not have is logged and changes nothing.
/// </summary>
public class FlowManager : SingletonComponent<FlowManager>, ISubject
{
    #region Nested Types

    /// <summary>
    /// A view of the graph.
    /// </summary>
    public class ViewNode
    {
        public string Key { get; set; }
        public string Class { get; set; }
        public string Scene { get; set; }
        public bool Popup { get; set; }
        public string DefaultAction { get; set; }
        public string Next { get; set; }
        public Dictionary<string, string> Actions { get; set; }
    }

    private class FlowGraph
    {
        public string Start { get; set; }
        public List<ViewNode> Views { get; set; }
    }

    /// <summary>
    /// An open node and the view made for it (none for a bare scene).
    /// </summary>
    private class OpenNode
    {
        public ViewNode Node;
        public View View;
    }

    private class FlowAction
    {
        public string Key;
        public Dictionary<string, object> Parameters;
        public Action Callback;
        public LoadSceneMode Mode;
    }

    #endregion

    #region Consts

    private const string GRAPH_PATH = "Flow/FlowGraph";
    private const string VIEW_PREFAB_PATH_FORMAT = "Prefabs/Views/{0}";
    private const string ACTION_KEY = "ACTION";

    #endregion

    #region Variables

    private readonly List<IObserver> m_Observers = new List<IObserver>();
    private readonly Dictionary<string, ViewNode> m_Nodes = new Dictionary<string, ViewNode>();
    private readonly List<OpenNode> m_OpenNodes = new List<OpenNode>();
    private readonly List<FlowAction> m_PendingActions = new List<FlowAction>();

    private string m_StartKey;
    private string m_CurrentScene = string.Empty;

    #endregion

    #region Properties

    /// <summary>
    /// The view on top: the current node's view (null for a bare scene, or before the flow has started).
    /// </summary>
    public View CurrentView
    {
        get { return m_OpenNodes.Count > 0 ? m_OpenNodes[m_OpenNodes.Count - 1].View : null; }
    }

    public ViewNode CurrentViewNode
    {
        get { return m_OpenNodes.Count > 0 ? m_OpenNodes[m_OpenNodes.Count - 1].Node : null; }
    }

    /// <summary>
    /// What the device's back button does, when a view sets it; else the back button triggers the current node's
    /// default action.
    /// </summary>
    public Action OnBackButtonPressed { get; set; }

    public bool IsBusy { get; private set; }

    #endregion

    #region Unity Methods

    protected override void Initialize()
    {
        base.Initialize();

        DontDestroyOnLoad(gameObject);

        FlowGraph graph = JsonConvert.DeserializeObject<FlowGraph>(Resources.Load<TextAsset>(GRAPH_PATH).text);
        m_StartKey = graph.Start;
        foreach (ViewNode node in graph.Views)
        {
            m_Nodes.Add(node.Key, node);
        }
    }

    private void Start()
    {
        ViewNode start = m_Nodes[m_StartKey];
        GameObject prefab;
        Type viewType;
        if (TryGetViewSource(start, out prefab, out viewType))
        {
            StartCoroutine(RunChanges(ChangeTo(start, prefab, viewType, null, LoadSceneMode.Single)));
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && !IsBusy)
        {
            if (OnBackButtonPressed != null)
            {
                OnBackButtonPressed();
            }
            else if (CurrentViewNode != null && !string.IsNullOrEmpty(CurrentViewNode.DefaultAction))
            {
                TriggerAction(CurrentViewNode.DefaultAction);
            }
        }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Follows the current node's action to its target (see the class summary). While the flow is busy, the action
    /// waits for the change under way to end. The callback runs once the action has been followed.
    /// </summary>
    public void TriggerAction(string action, Dictionary<string, object> parameters = null, Action callback = null, LoadSceneMode mode = LoadSceneMode.Single)
    {
        m_PendingActions.Add(new FlowAction { Key = action, Parameters = parameters ?? new Dictionary<string, object>(), Callback = callback, Mode = mode });

        if (!IsBusy)
        {
            StartCoroutine(RunChanges(null));
        }
    }

    public void RegisterObserver(IObserver aObserver)
    {
        if (aObserver != null && !m_Observers.Contains(aObserver))
        {
            m_Observers.Add(aObserver);
        }
    }

    public void UnregisterObserver(IObserver aObserver)
    {
        m_Observers.Remove(aObserver);
    }

    public void NotifyObservers(object args = null)
    {
        foreach (IObserver observer in m_Observers.ToArray())
        {
            observer.OnNotify(this, args);
        }
    }

    #endregion

    #region Flow

    /// <summary>
    /// Runs the first change, if any, then the actions waiting their turn, one change after the other.
    /// </summary>
    private IEnumerator RunChanges(IEnumerator firstChange)
    {
        IsBusy = true;

        if (firstChange != null)
        {
            yield return firstChange;
        }

        while (m_PendingActions.Count > 0)
        {
            FlowAction action = m_PendingActions[0];
            m_PendingActions.RemoveAt(0);

            ViewNode current = CurrentViewNode;
            string targetKey;
            if (current == null || current.Actions == null || !current.Actions.TryGetValue(action.Key ?? string.Empty, out targetKey))
            {
                Debug.LogWarning(string.Format("FlowManager: the view {0} has no action \"{1}\".", current != null ? current.Key : "(none)", action.Key));
                continue;
            }

            if (string.IsNullOrEmpty(targetKey))
            {
                if (!current.Popup)
                {
                    Debug.LogError(string.Format("FlowManager: the action \"{0}\" of {1} goes back, but {1} is not a popup.", action.Key, current.Key));
                    continue;
                }

                yield return CloseTopPopup(action.Parameters);
            }
            else
            {
                ViewNode target;
                if (!m_Nodes.TryGetValue(targetKey, out target))
                {
                    Debug.LogError(string.Format("FlowManager: the action \"{0}\" of {1} leads to {2}, which is not in the graph.", action.Key, current.Key, targetKey));
                    continue;
                }

                GameObject prefab;
                Type viewType;
                if (!TryGetViewSource(target, out prefab, out viewType))
                {
                    continue;
                }

                // A popup's action that leads on without parameters hands on the popup's own (the run's results).
                Dictionary<string, object> parameters = action.Parameters;
                if ((parameters == null || parameters.Count == 0) && current.Popup && CurrentView != null && CurrentView.Parameters != null)
                {
                    parameters = new Dictionary<string, object>(CurrentView.Parameters);
                }

                yield return ChangeTo(target, prefab, viewType, parameters, action.Mode);
            }

            Debug.Log(string.Format("FlowManager: {0} -> {1}", action.Key, CurrentViewNode.Key));

            NotifyObservers(new Dictionary<string, object> { { ACTION_KEY, action.Key } });

            if (action.Callback != null)
            {
                action.Callback();
            }
        }

        IsBusy = false;
    }

    /// <summary>
    /// Finds what the node's view is made from: its prefab, else its View class. False, with an error, when the
    /// node names a class that is not in the build.
    /// </summary>
    private bool TryGetViewSource(ViewNode node, out GameObject prefab, out Type viewType)
    {
        prefab = Resources.Load<GameObject>(string.Format(VIEW_PREFAB_PATH_FORMAT, node.Key));
        viewType = null;

        if (prefab == null && !string.IsNullOrEmpty(node.Class))
        {
            viewType = typeof(FlowManager).Assembly.GetType(node.Class);
            if (viewType == null || !typeof(View).IsAssignableFrom(viewType))
            {
                Debug.LogError(string.Format("FlowManager: the view class {0} of {1} is not in the build.", node.Class, node.Key));
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Makes the target node current: opens a popup over the current view, or closes every open view and opens the
    /// target, loading the scene it needs. Ends once the target's view has opened.
    /// </summary>
    private IEnumerator ChangeTo(ViewNode target, GameObject prefab, Type viewType, Dictionary<string, object> parameters, LoadSceneMode mode)
    {
        if (!target.Popup)
        {
            foreach (OpenNode open in m_OpenNodes)
            {
                if (open.View != null)
                {
                    open.View.CloseView(parameters);
                }
            }

            while (m_OpenNodes.Exists(open => open.View != null))
            {
                yield return null;
            }

            m_OpenNodes.Clear();

            string scene = target.Scene ?? string.Empty;
            bool isBareScene = prefab == null && viewType == null;
            if (scene != m_CurrentScene || (isBareScene && scene.Length > 0))
            {
                if (m_CurrentScene.Length > 0 && (mode == LoadSceneMode.Additive || scene.Length == 0))
                {
                    SceneManager.UnloadSceneAsync(m_CurrentScene);
                }

                if (scene.Length > 0)
                {
                    SceneManager.LoadScene(scene, mode);
                }

                m_CurrentScene = scene;
            }
        }

        View view = null;
        if (prefab != null)
        {
            GameObject instance = Instantiate(prefab);
            instance.SetActive(true);
            view = instance.GetComponent<View>();
        }
        else if (viewType != null)
        {
            view = (View)new GameObject(target.Key).AddComponent(viewType);
        }

        m_OpenNodes.Add(new OpenNode { Node = target, View = view });

        if (view != null)
        {
            // The view takes the touches, which the view before it may have held off (the events screen, closed while
            // its tiers' crates are given).
            if (!TouchManager.IsInstanceNull)
            {
                TouchManager.Instance.IsHandlingTouches = true;
            }

            view.Key = target.Key;
            view.OnViewLoaded(parameters);

            // The view opens on the next frame.
            yield return null;
            yield return new WaitForEndOfFrame();
        }

        if (!string.IsNullOrEmpty(target.Next))
        {
            m_PendingActions.Insert(0, new FlowAction { Key = target.Next, Mode = mode });
        }
    }

    /// <summary>
    /// Closes the popup on top; the view below is current again.
    /// </summary>
    private IEnumerator CloseTopPopup(Dictionary<string, object> parameters)
    {
        OpenNode top = m_OpenNodes[m_OpenNodes.Count - 1];
        if (top.View != null)
        {
            top.View.CloseView(parameters);
        }

        while (top.View != null)
        {
            yield return null;
        }

        m_OpenNodes.Remove(top);
    }

    #endregion
}
