/*
 * Reads Unity input every frame and reduces the first touch, or the left mouse button in the
 * editor, to one InputState, while tracking how long input has been idle. On Android or in the
 * editor, Update raises static events when the back, menu or enter keys are released. It then
 * raises on_input_changed_event with the previous and current states. Other code reads InputState
 * and IdleTime through the instance registered in Awake.
 */
using UnityEngine;

public class InputHandler : MonoBehaviourSingleton<InputHandler>
{
    public static event System.Action       on_android_back_button_event;

    public static event System.Action       on_android_menu_button_event;

    public static event System.Action       on_enter_button_event;

    public static event System.Action<InputState, InputState>   on_input_changed_event;



    public InputState   InputState      { get; private set; }

    public float        IdleTime        { get; private set; }

    //--------------------------------------------------------------------------

    InputState              m_previous_state;

    /// <summary>
    /// Mouse position from the previous frame of a press, used to measure drag distance in editor
    /// input.
    /// </summary>
    Vector2                 m_screen_point = new Vector2();

    /// <summary>
    /// Compared with the mouse movement per frame in screen pixels; any smaller movement counts as
    /// Hold.
    /// </summary>
    const float             DRAG_THRESHOLD = 0.018f;

    //--------------------------------------------------------------------------
    // private functions

    InputState fetch_editor_input()
    {
        // A press or release frame reports NewTouch or Release before the held-button check runs,
        // so one frame is never counted as both.
        if (Input.GetMouseButtonDown(0))
        {
            m_screen_point = Input.mousePosition;
            
            return InputState.NewTouch;
        }
        else if (Input.GetMouseButtonUp(0))
        {
            return InputState.Release;
        }
        else if (Input.GetMouseButton(0))
        {
            var drag_direction = (Vector2)Input.mousePosition - m_screen_point;

            m_screen_point = Input.mousePosition;

            // The stored point moves every frame, so Drag depends on movement since the previous
            // frame, not since the press.
            return drag_direction.magnitude < DRAG_THRESHOLD ? InputState.Hold : InputState.Drag;
        }
        else
        {
            return InputState.None;
        }
    }

    InputState fetch_device_input()
    {
        if (0 == Input.touchCount)
        {
            return InputState.None;
        }

        // Only the first touch is read; any further fingers are ignored.
        var phase = Input.GetTouch(0).phase;

        switch (phase)
        {
        case TouchPhase.Began:      return InputState.NewTouch;
        case TouchPhase.Ended:      return InputState.Release;
        case TouchPhase.Moved:      return InputState.Drag;
        case TouchPhase.Stationary: return InputState.Hold;
        default:                    return InputState.None;
        }
    }

    Vector3 get_world_point()
    {
        return Main.Camera.ScreenToWorldPoint(Input.GetTouch(0).position);
    }

    void Update()
    {
        if (RuntimePlatform.Android == Application.platform || Application.isEditor)
        {
            // Each key is checked only when the matching event has subscribers.
            if (null != on_android_back_button_event)
            {
                if (Input.GetKeyUp(KeyCode.Escape))
                {
                    on_android_back_button_event();
                }
            }

            if (null != on_android_menu_button_event)
            {
                // Releasing RightControl also raises the menu event.
                if (Input.GetKeyUp(KeyCode.Menu) || Input.GetKeyUp(KeyCode.RightControl))
                {
                    on_android_menu_button_event();
                }
            }

            if (null != on_enter_button_event)
            {
                if (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.KeypadEnter))
                {
                    on_enter_button_event();
                }
            }

            if (Input.GetKeyUp(KeyCode.F12))
            {
                // Saves a screenshot at four times the screen resolution.
                Application.CaptureScreenshot("Screenshot.png",4);
            }

            if (Debug.isDebugBuild && Application.isEditor)
            {
                // Both GetKeyDown checks must succeed in the same frame, so Ctrl and P have to go
                // down together for Debug.Break to pause the editor.
                if (Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown(KeyCode.RightControl))
                {
                    if (Input.GetKeyDown(KeyCode.P))
                    {
                        Debug.Break();
                    }
                }
            }
        }

        m_previous_state = InputState;

        // While the world is paused, input reads as None, so IdleTime keeps growing.
        if (true == Main.IsWorldPaused)
        {
            InputState = InputState.None;
        }
        else
        {
            InputState = Application.isEditor ? fetch_editor_input() : fetch_device_input();
        }

        if (InputState.None == InputState)
        {
            IdleTime += Time.deltaTime;

            // A None frame after a None frame raises no event; every other pair, including Hold
            // after Hold, raises on_input_changed_event in every frame.
            if (InputState.None == m_previous_state)
            {
                return;
            }
        }
        else
        {
            IdleTime = 0.0f;
        }

        if (null != on_input_changed_event)
        {
            on_input_changed_event(m_previous_state, InputState);
        }
    }

    //--------------------------------------------------------------------------
    // MonoBehaviourSingleton

    void Awake()
    {
        MonoBehaviourSingleton<InputHandler>.Instance = this;
    }
}
