/*
 * Turns a collider into a press-and-drag handle that slides its object up and down. OnMouseDown
 * records the cursor's world point 10 units in front of cam, applies pressedScale and sets
 * isPressed. While isPressed is set, Update moves the object along world y by the change in the
 * cursor's world z and reports that amount. OnMouseUp puts back the position and scale captured in
 * Awake. IsPointerOverUI makes presses and drags over UI get ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

[RequireComponent(typeof(Collider))]
public class ColliderButton: MonoBehaviour {

    public Action ActionOnMouseDown;
    public Action ActionOnMouseUp;
    public Action ActionOnMousePressed;

    /// <summary>
    /// Receives the same vertical step that Update has just added to the transform.
    /// </summary>
    public event Action<float> ActionMoveVerticalDelta;

    public Camera cam;

    public static Action OnDragStart;
    public static Action OnDragEnd;
    /// <summary>
    /// Each button's own, so Update moves only the one that is pressed.
    /// </summary>
    public bool isPressed;
    private Vector3 deltaMove;
    private Vector3 lastPosition;
    private Vector3 initPosition;
    private Vector3 initScale;
    public Vector3 pressedScale;

    private float moveSpeed = 3f;

    private void Awake()
    {
        // These are captured once, so every release snaps the object back to where it started,
        // however far the drags moved it.
        initPosition = transform.localPosition;
        initScale = transform.localScale;
    }

    protected virtual void OnMouseDown()
    {
        if (IsPointerOverUI())
        {
            return;
        }

        // Adding 10 along forward sets the screen point's depth, so the point lies 10 units from
        // cam. cam must be assigned before any press.
        lastPosition = cam.ScreenToWorldPoint(Input.mousePosition + Vector3.forward * 10f);
        transform.localScale = pressedScale;
        isPressed = true;

        if(ActionOnMouseDown != null)
        {
            ActionOnMouseDown();
        }
    }

    protected virtual void OnMouseUp()
    {
        // A release over UI still ends a press that began on the button.
        if(IsPointerOverUI() && !isPressed)
        {
            return;
        }
        isPressed = false;
        transform.localPosition = initPosition;
        transform.localScale = initScale;
        if(ActionOnMouseUp != null)
        {
            ActionOnMouseUp();
        }
    }

    protected virtual void OnMouseDrag()
    {
        if(IsPointerOverUI())
        {
            return;
        }
        isPressed = true;
        if(ActionOnMousePressed != null)
        {
            ActionOnMousePressed();
        }
    }

    private void Update()
    {
        if (isPressed)
        {
            var nowPos = cam.ScreenToWorldPoint(Input.mousePosition + Vector3.forward * 10f);
            // Only the z change of the cursor's world point drives movement, scaled by moveSpeed.
            // If it goes from z 2.0 to 2.5, the object rises 1.5 units along world y.
            var delta = nowPos - lastPosition;

            transform.position += new Vector3(0, delta.z * moveSpeed, 0);
            if (ActionMoveVerticalDelta != null)
            {
                ActionMoveVerticalDelta(delta.z * moveSpeed);
            }

            // Moving lastPosition forward means each frame applies only that frame's change, not
            // the total since the press.
            lastPosition = nowPos;

        }
        
    }

    public static bool IsPointerOverUI()
    {
        // The mouse pointer is checked first. The touch branches then catch a touch that has just
        // begun over UI, and any touch that is not ended or canceled and is over UI.
        if (EventSystem.current.IsPointerOverGameObject())
        {
            return true;
        }
        else
        if (Input.touchCount > 0 && Input.touches [0].phase == TouchPhase.Began && EventSystem.current.IsPointerOverGameObject (Input.touches [0].fingerId)) {
            return true;
        } else if (Input.touchCount > 0) {
            foreach (var _touch in Input.touches) {
                if (_touch.phase != TouchPhase.Ended && _touch.phase != TouchPhase.Canceled) {
                    if (EventSystem.current.IsPointerOverGameObject (_touch.fingerId)) {
                        return true;
                    }
                }
            }
        }

        return false;
    }
}
