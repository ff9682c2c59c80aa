/*
 * Hosts the node editor at runtime as a MonoBehaviour. Start initialises the editor and the user
 * cache and loads a canvas assigned in the inspector. Update forwards frame ticks to the editor
 * and the FPS counter. OnGUI draws the canvas with a 200-pixel control panel to its right. The
 * canvas and editor state live in the shared NodeEditorUserCache, which both drawing and the
 * panel's new, save and load actions use. A UnityException while drawing swaps in a new canvas and
 * reinitialises the editor.
 */
using NodeEditorFramework.Utilities;
using UnityEngine;

namespace NodeEditorFramework.Standard
{

    public class RTNodeEditor : MonoBehaviour
    {
        /// <summary>
        /// Rebuilt on every access, so it follows changes to the window size.
        /// </summary>
        private Rect screenRect
        {
            get
            {
                return new Rect(0, 0, Screen.width, Screen.height);
            }
        }

        /// <summary>
        /// These fixed rects are used only while screenSize is false; the canvas rect lies inside
        /// the root group.
        /// </summary>
        public Rect specifiedRootRect = new Rect(0, 0, 1000, 500);
        public Rect specifiedCanvasRect = new Rect(50, 50, 900, 400);
        public NodeCanvas canvas;
        public bool screenSize;

        private Rect canvasRect;
        /// <summary>
        /// Captured during Repaint and used on the next click to open each dropdown just below its
        /// button.
        /// </summary>
        private Rect loadScenePos, createCanvasPos;
        private string sceneCanvasName = string.Empty;
        public NodeEditorUserCache cache = new NodeEditorUserCache();

        // Handle initiation
        public void Start()
        {
            NodeEditor.checkInit(false);
            FPSCounter.Create();
            // Replaces the cache made by the field initialiser; a canvas is set only if one was
            // assigned.
            cache = new NodeEditorUserCache();
            if (canvas != null)
                cache.SetCanvas(canvas);
        }

        // Update all unity-side stuff (utility)
        public void Update()
        {
            NodeEditor.Update();
            FPSCounter.Update();
        }

        public void OnGUI()
        {
            // Handle initiation
            cache.AssureCanvas();
            NodeEditor.checkInit(true);
            // If initialisation failed, only the message is drawn and all editor drawing is
            // skipped.
            if (NodeEditor.InitiationError)
            {
                GUILayout.Label("Initiation failed! Check console for more information!");
                return;
            }

            // Perform GUI code
            try
            {
                GUI.BeginGroup(screenSize ? screenRect : specifiedRootRect, NodeEditorGUI.nodeSkin.box);

                NodeEditorGUI.StartNodeGUI();
                canvasRect = screenSize ? screenRect : specifiedCanvasRect;
                // Reserves 200 px on the right for the side panel. For example, the default
                // 900-wide canvas rect is drawn 700 wide, and the panel starts at x = 50 + 700 =
                // 750.
                canvasRect.width -= 200;
                cache.editorState.canvasRect = canvasRect;
                NodeEditor.DrawCanvas(cache.nodeCanvas, cache.editorState);
                // The panel's x is the canvas rect's x plus its reduced width, so the panel sits
                // directly right of the canvas with the same y and height.
                GUILayout.BeginArea(new Rect(canvasRect.x + cache.editorState.canvasRect.width, cache.editorState.canvasRect.y, 200, cache.editorState.canvasRect.height), NodeEditorGUI.nodeSkin.box);
                SideGUI();
                GUILayout.EndArea();
                NodeEditorGUI.EndNodeGUI();
                GUI.EndGroup();
            }
            catch (UnityException e)
            { // on exceptions in drawing flush the canvas to avoid locking the ui.
                cache.NewNodeCanvas(null); // new canvas cause ui is twitchy ...
                NodeEditor.ReInit(true);
                Debug.LogError("Unloaded Canvas due to exception in Draw!");
                Debug.LogException(e);
            }
        }

        public void SideGUI()
        {
            // Screensize rects
            screenSize = GUILayout.Toggle(screenSize, "Adapt to Screen");

            // FPS
            GUILayout.Label("FPS: " + FPSCounter.currentFPS);

            // Set NodeCanvas
            GUILayout.Label(new GUIContent("Node Editor (" + cache.nodeCanvas.name + ")"), NodeEditorGUI.nodeLabelBold);
            // The menu lists the canvas types, and picking one calls cache.NewNodeCanvas with that
            // choice.
            if (GUILayout.Button(new GUIContent("New Canvas", "Loads an Specified Empty CanvasType")))
            {
                GenericMenu menu = new GenericMenu();
                NodeCanvasManager.FillCanvasTypeMenu(ref menu, cache.NewNodeCanvas);
                menu.Show(createCanvasPos.position, createCanvasPos.width);
            }
            // GetLastRect gives a usable rect only during Repaint, so the position is stored then.
            // It is inset by 2 px and placed just below the button.
            if (Event.current.type == EventType.Repaint)
            {
                Rect rect = GUILayoutUtility.GetLastRect();
                createCanvasPos = new Rect(rect.x + 2, rect.yMax + 2, rect.width - 4, 0);
            }

            GUILayout.Space(6);

            // Scene NodeCanvas buttons
            GUILayout.BeginHorizontal();
            sceneCanvasName = GUILayout.TextField(sceneCanvasName, GUILayout.ExpandWidth(true));
            // Saves under whatever the text field holds, even an empty name.
            if (GUILayout.Button(new GUIContent("Save to Scene", "Saves the Canvas to the Scene"), GUILayout.ExpandWidth(false)))
                cache.SaveSceneNodeCanvas(sceneCanvasName);
            GUILayout.EndHorizontal();
            if (GUILayout.Button(new GUIContent("Load from Scene", "Loads the Canvas from the Scene")))
            {
                GenericMenu menu = new GenericMenu();
                string[] sceneSaves = NodeEditorSaveManager.GetSceneSaves();
                // Each scene save becomes a menu item whose user data is its name, which is passed
                // to LoadSceneCanvasCallback.
                foreach (string saveName in sceneSaves)
                    menu.AddItem(new GUIContent(saveName), false, LoadSceneCanvasCallback, (object)saveName);
                menu.Show(loadScenePos.position, loadScenePos.width);
            }
            if (Event.current.type == EventType.Repaint)
            {
                Rect rect = GUILayoutUtility.GetLastRect();
                loadScenePos = new Rect(rect.x + 2, rect.yMax + 2, rect.width - 4, 0);
            }

            GUILayout.Space(6);

            // NodeEditor controls
            if (GUILayout.Button(new GUIContent("Recalculate All", "Initiates complete recalculate. Usually does not need to be triggered manually.")))
                NodeEditor.RecalculateAll(cache.nodeCanvas);
            if (GUILayout.Button("Force Re-Init"))
                NodeEditor.ReInit(true);
            // Handle size is limited to 12–20 and zoom to 0.6–2.
            NodeEditorGUI.knobSize = RTEditorGUI.IntSlider(new GUIContent("Handle Size", "The size of the Node Input/Output handles"), NodeEditorGUI.knobSize, 12, 20);
            cache.editorState.zoom = RTEditorGUI.Slider(new GUIContent("Zoom", "Use the Mousewheel. Seriously."), cache.editorState.zoom, 0.6f, 2f);
        }

        private void LoadSceneCanvasCallback(object save)
        {
            // Unboxes the save name stored as the menu item's user data.
            cache.LoadSceneNodeCanvas((string)save);
        }
    }

}
