/*
 * Moves a UI reticle and publishes a screen point in `point`, which TankMovement uses to aim its
 * turret ray. The control scheme is read from StartUI.controlType once at Start, so a later change
 * does not affect this instance.
 */
using UnityEngine;

public class MousePoint : MonoBehaviour
{
    private RectTransform _rectTransform;
    public float sensitive = 1.0f;
    public Vector3 point;
    public Canvas canvas;
    private RectTransform _canvasRectTransform;

    private StartUI.ControlType _controlType;

    private void Start()
    {
        _rectTransform = GetComponent<RectTransform>();
        _canvasRectTransform = canvas.GetComponent<RectTransform>();
        _controlType = StartUI.controlType;
    }

    private void Update()
    {
        switch (_controlType)
        {
            case StartUI.ControlType.DualShock4:
                float yInput;
                // On macOS the right-stick Y axis is read through a separate input axis name.
                if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer) 
                {
                    yInput = Input.GetAxis("R Stick Y (OSX)");
                }
                else 
                {
                    yInput = Input.GetAxis("R Stick Y");
                }
                
                var xInput = Input.GetAxis("R Stick X");
                // Full stick deflection moves the reticle `sensitive` units per frame. Its
                // position has no bounds.
                _rectTransform.localPosition += new Vector3(sensitive * xInput, sensitive * yInput, 0);
                point = _rectTransform.position;
                break;
            case StartUI.ControlType.MouseKeyboard:
                // Converts the mouse's screen position into the canvas's local space so the
                // reticle sits under the cursor; `point` keeps the raw screen position.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    _canvasRectTransform, Input.mousePosition, canvas.worldCamera, out var localPoint);
                _rectTransform.anchoredPosition = localPoint;
                point = Input.mousePosition;
                break;
        }
    }
}
